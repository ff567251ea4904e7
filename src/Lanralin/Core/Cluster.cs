using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Lanralin.CoreClient;

namespace Lanralin.Core
{
	public enum ClusterElementKind
	{
		Item,
		Chain,
		Operator,
		Header,
		Footer,
		/// <summary>
		/// An item named after a "&lt;" operator: it is moved to the front, in order.
		/// </summary>
		UnitIndex,
		/// <summary>
		/// "@symbol": the items related to the symbol.
		/// </summary>
		Link
	}

	public class ClusterElement
	{
		public ClusterElement(string symbol, ClusterElementKind kind, string context)
		{
			Symbol = symbol;
			Kind = kind;
			Context = context;
		}

		public string Symbol { get; set; }
		public ClusterElementKind Kind { get; set; }
		/// <summary>
		/// Context text without braces ("account:5"), or null.
		/// </summary>
		public string Context { get; set; }

		public override string ToString()
		{
			string s = Kind == ClusterElementKind.Link ? "@" + Symbol : Symbol;
			if (!string.IsNullOrEmpty(Context))
				s += "{" + Context + "}";
			return s;
		}
	}

	/// <summary>
	/// A query over securities and fields, in the text form
	/// "select f1,f2 from A+B-C where expr top 10 by f sort f-,g bounds 0,50,-1,-1 headers none,nototal context {account:5}".
	/// Every clause is optional. Query gives a text set (by Parse or the setter) only while the
	/// parts still read the same; once they change, also directly in Elements or Columns, it is
	/// built from the parts as they stand.
	/// </summary>
	public class Cluster
	{
		public enum JoinAction
		{
			NoChange,
			Replace,
			Add,
			AddReplace
		}

		public enum TopOperator
		{
			None,
			Top,
			Bottom
		}

		static readonly string[] s_Keywords = { "select", "from", "where", "top", "bottom", "sort", "bounds", "headers", "context" };
		internal static readonly string[] Operators = { "+", "-", "&", "<", "/", "$&", "$+" };

		string m_Query;
		string m_QueryParts;
		HashSet<string> m_HeadersOption = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		TopOperator m_TopOperator;
		int m_TopCount;
		string m_TopField;

		public Cluster()
		{
			Elements = new List<ClusterElement>();
			Columns = new FieldInfoList();
			SortFields = new List<string>();
			RowStart = RowEnd = ColumnStart = ColumnEnd = -1;
		}

		public Cluster(ICoreClient core)
			: this()
		{
			Core = core;
		}

		public ICoreClient Core { get; protected set; }
		public List<ClusterElement> Elements { get; private set; }
		public FieldInfoList Columns { get; private set; }
		public List<string> SortFields { get; private set; }
		public Context Context { get; set; }
		public ExpNode Filter { get; set; }
		public int RowStart { get; private set; }
		public int RowEnd { get; private set; }
		public int ColumnStart { get; private set; }
		public int ColumnEnd { get; private set; }

		public HashSet<string> HeadersOption
		{
			get { return m_HeadersOption; }
			set { m_HeadersOption = value ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase); m_Query = null; }
		}

		/// <summary>
		/// The cluster text. Null is never returned: a cleared or outdated text is rebuilt from the parts.
		/// </summary>
		public string Query
		{
			get
			{
				string built = Build();
				return m_Query != null && m_QueryParts == built ? m_Query : built;
			}
			set
			{
				m_Query = value;
				m_QueryParts = value == null ? null : Build();
			}
		}

		public override string ToString()
		{
			return Query;
		}

		#region Items

		public void Add(Item item)
		{
			if (item == null)
				return;
			if (Elements.Count > 0 && Elements[Elements.Count - 1].Kind != ClusterElementKind.Operator)
				Elements.Add(new ClusterElement("+", ClusterElementKind.Operator, null));
			Elements.Add(ToElement(item));
			m_Query = null;
		}

		public void AddRange(IEnumerable<Item> items)
		{
			foreach (Item i in items)
				Add(i);
		}

		public void InsertItem(Item item, int index)
		{
			if (item == null)
				return;
			Elements.Insert(Math.Max(0, Math.Min(index, Elements.Count)), ToElement(item));
			m_Query = null;
		}

		/// <summary>
		/// Removes every operand with the item's symbol together with the operator that joins it.
		/// </summary>
		public void Remove(Item item)
		{
			if (item == null)
				return;
			for (int i = 0; i < Elements.Count; i++)
			{
				ClusterElement el = Elements[i];
				if (el.Kind == ClusterElementKind.Operator || !string.Equals(el.Symbol, item.Symbol, StringComparison.OrdinalIgnoreCase))
					continue;
				int start = i, count = 1;
				if (i > 0 && Elements[i - 1].Kind == ClusterElementKind.Operator)
				{
					start = i - 1;
					count = 2;
				}
				else if (i + 1 < Elements.Count && Elements[i + 1].Kind == ClusterElementKind.Operator)
					count = 2;
				Elements.RemoveRange(start, count);
				i = start - 1;
			}
			m_Query = null;
		}

		public void Clear()
		{
			Elements.Clear();
			m_Query = null;
		}

		ClusterElement ToElement(Item item)
		{
			string ctx = item.Context == null || item.Context.Count == 0 ? null : item.Context.ToString();
			if (item is ItemHeader)
				return new ClusterElement(item.Symbol, ClusterElementKind.Header, null);
			if (item is ItemFooter)
				return new ClusterElement(item.Symbol, ClusterElementKind.Footer, null);
			ItemInfo info = item as ItemInfo;
			bool chain = info != null ? info.IsChain : IsChainSymbol(item.Symbol);
			return new ClusterElement(item.Symbol, chain ? ClusterElementKind.Chain : ClusterElementKind.Item, ctx);
		}

		bool IsChainSymbol(string symbol)
		{
			if (symbol == "#")
				return true;
			if (Core == null || Core.GetConnectionStatus() != ConnectionStatus.Connected)
				return false;
			ItemInfo ii = Core.GetItemInfo(symbol, string.Empty);
			return ii != null && ii.IsChain;
		}

		#endregion

		#region Fields

		public void AddField(FieldInfo field)
		{
			if (field == null)
				return;
			Columns.Add(field);
			m_Query = null;
		}

		public void AddFields(FieldInfoList fields)
		{
			foreach (FieldInfo f in fields)
				AddField(f);
		}

		public void InsertField(int index, FieldInfo field)
		{
			if (field == null)
				return;
			Columns.Insert(Math.Max(0, Math.Min(index, Columns.Count)), field);
			m_Query = null;
		}

		public void InsertFields(int index, FieldInfoList fields)
		{
			for (int i = fields.Count - 1; i >= 0; i--)
				InsertField(index, fields[i]);
		}

		public void SetColumns(FieldInfoList fields)
		{
			var copy = new List<FieldInfo>(fields);
			Columns.Clear();
			Columns.AddRange(copy);
			m_Query = null;
		}

		public static string FieldInfoListTostring(FieldInfoList fields, ICoreClient core)
		{
			var parts = new List<string>();
			foreach (FieldInfo f in fields)
			{
				string s = f.FullSymbol;
				if (f.Context != null && f.Context.Count > 0)
					s += "{" + f.Context + "}";
				if (f.Width > 0)
					s += "@" + f.Width.ToString(CultureInfo.InvariantCulture);
				parts.Add(s);
			}
			return string.Join(",", parts.ToArray());
		}

		#endregion

		#region Top and bounds

		public void GetTop(ref TopOperator op, ref int count, ref string field)
		{
			op = m_TopOperator;
			count = m_TopCount;
			field = m_TopField;
		}

		public void SetTop(TopOperator op, int count, string field)
		{
			m_TopOperator = op;
			m_TopCount = count;
			m_TopField = field;
			m_Query = null;
		}

		/// <summary>
		/// Limits the rows (and columns) sent; -1 leaves a side open.
		/// </summary>
		public void SetBounds(int rowStart, int rowEnd, int columnStart, int columnEnd)
		{
			RowStart = rowStart;
			RowEnd = rowEnd;
			ColumnStart = columnStart;
			ColumnEnd = columnEnd;
			m_Query = null;
		}

		#endregion

		#region Parse

		/// <summary>
		/// Replaces every part of the cluster with the text's. Throws FormatException on bad text,
		/// leaving the cluster unchanged.
		/// </summary>
		public void Parse(string text)
		{
			var tmp = new Cluster(Core);
			tmp.ParseInto(text ?? string.Empty);
			Elements.Clear();
			Elements.AddRange(tmp.Elements);
			Columns.Clear();
			Columns.AddRange(tmp.Columns);
			SortFields.Clear();
			SortFields.AddRange(tmp.SortFields);
			m_HeadersOption = tmp.m_HeadersOption;
			Context = tmp.Context;
			Filter = tmp.Filter;
			m_TopOperator = tmp.m_TopOperator;
			m_TopCount = tmp.m_TopCount;
			m_TopField = tmp.m_TopField;
			RowStart = tmp.RowStart;
			RowEnd = tmp.RowEnd;
			ColumnStart = tmp.ColumnStart;
			ColumnEnd = tmp.ColumnEnd;
			Query = text ?? string.Empty;
		}

		void ParseInto(string text)
		{
			FCLexer lx = new FCLexer(text);
			if (lx.Accept("select"))
				ParseColumns(lx);
			lx.Accept("from");
			ParseElements(lx);
			while (lx.Peek().Kind != FCTokenKind.End)
			{
				FCToken t = lx.Next();
				switch (t.Text.ToLowerInvariant())
				{
					case "where":
						Filter = ExpNode.Parse(lx);
						break;
					case "top":
					case "bottom":
						m_TopOperator = t.Is("top") ? TopOperator.Top : TopOperator.Bottom;
						m_TopCount = ReadInt(lx);
						lx.Accept("by");
						m_TopField = ReadSymbol(lx);
						break;
					case "sort":
						do
						{
							string f = ReadSymbol(lx);
							SortFields.Add(lx.Accept("-") ? f + "-" : f);
						}
						while (lx.Accept(","));
						break;
					case "bounds":
						RowStart = ReadInt(lx);
						lx.Expect(",");
						RowEnd = ReadInt(lx);
						ColumnStart = lx.Accept(",") ? ReadInt(lx) : -1;
						ColumnEnd = lx.Accept(",") ? ReadInt(lx) : -1;
						break;
					case "headers":
						do
							m_HeadersOption.Add(lx.Next().Text);
						while (lx.Accept(","));
						break;
					case "context":
						lx.Expect("{");
						Context = new Context(string.Empty);
						if (!ParseContext(Context, lx))
							throw new FormatException("bad context in cluster");
						break;
					default:
						throw new FormatException(string.Format("unexpected {0} at {1} in cluster \"{2}\"", t, t.Position, text));
				}
			}
		}

		void ParseColumns(FCLexer lx)
		{
			do
			{
				string sym = ReadSymbol(lx);
				FieldInfo fi = null;
				if (Core != null && Core.GetConnectionStatus() == ConnectionStatus.Connected)
					fi = Core.GetFieldInfo(sym, string.Empty);
				fi = fi == null || string.IsNullOrEmpty(fi.Symbol) ? new FieldInfo(sym, sym) : new FieldInfo(fi);
				if (lx.Accept("{"))
				{
					fi.Context = new Context(string.Empty);
					if (!ParseContext(fi.Context, lx))
						throw new FormatException("bad field context");
				}
				if (lx.Accept("@"))
					fi.Width = ReadInt(lx);
				Columns.Add(fi);
			}
			while (lx.Accept(","));
		}

		void ParseElements(FCLexer lx)
		{
			bool reorder = false;
			while (true)
			{
				FCToken t = lx.Peek();
				if (t.Kind == FCTokenKind.End || t.Kind == FCTokenKind.Word && IsKeyword(t.Text))
					return;
				if (t.Kind == FCTokenKind.Punct && Array.IndexOf(Operators, t.Text) >= 0)
				{
					lx.Next();
					Elements.Add(new ClusterElement(t.Text, ClusterElementKind.Operator, null));
					reorder = t.Text == "<";
					continue;
				}
				ClusterElement el;
				if (t.Kind == FCTokenKind.Bracket)
				{
					lx.Next();
					el = new ClusterElement(t.Text, t.Text == "[total]" ? ClusterElementKind.Footer : ClusterElementKind.Header, null);
				}
				else if (lx.Accept("@"))
					el = new ClusterElement(ReadSymbol(lx), ClusterElementKind.Link, null);
				else
				{
					string sym = ReadSymbol(lx);
					ClusterElementKind kind = reorder ? ClusterElementKind.UnitIndex :
						IsChainSymbol(sym) ? ClusterElementKind.Chain : ClusterElementKind.Item;
					el = new ClusterElement(sym, kind, null);
				}
				if (lx.Accept("{"))
				{
					var ctx = new Context(string.Empty);
					if (!ParseContext(ctx, lx))
						throw new FormatException("bad item context");
					el.Context = ctx.ToString();
				}
				Elements.Add(el);
			}
		}

		static bool IsKeyword(string word)
		{
			foreach (string k in s_Keywords)
				if (string.Equals(k, word, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}

		static string ReadSymbol(FCLexer lx)
		{
			FCToken t = lx.Next();
			if (t.Kind != FCTokenKind.Word)
				throw new FormatException(string.Format("expected a symbol but found {0} at {1}", t, t.Position));
			string sym = t.Text;
			while (lx.Peek().Is(":"))
			{
				lx.Next();
				sym += ":" + lx.Next().Text;
			}
			return sym;
		}

		static int ReadInt(FCLexer lx)
		{
			bool neg = lx.Accept("-");
			FCToken t = lx.Next();
			int v;
			if (!int.TryParse(t.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
				throw new FormatException(string.Format("expected a number but found {0} at {1}", t, t.Position));
			return neg ? -v : v;
		}

		/// <summary>
		/// Reads "key:value,...}" (the opening brace already read) into ctx. False on bad text.
		/// </summary>
		public static bool ParseContext(Context ctx, FCLexer lexer)
		{
			if (ctx == null || lexer == null)
				return false;
			if (lexer.Accept("}"))
				return true;
			while (true)
			{
				string key = lexer.ReadUntil(':', ',', '}');
				if (key.Length == 0 || !lexer.Accept(":"))
					return false;
				string val = lexer.ReadUntil(',', '}');
				ctx[key] = val;
				FCToken t = lexer.Next();
				if (t.Is("}"))
					return true;
				if (!t.Is(","))
					return false;
			}
		}

		#endregion

		#region Print

		string Build()
		{
			var parts = new List<string>();
			if (Columns.Count > 0)
				parts.Add("select " + FieldInfoListTostring(Columns, Core));
			if (Elements.Count > 0)
			{
				var sb = new StringBuilder("from ");
				ClusterElement prev = null;
				foreach (ClusterElement el in Elements)
				{
					if (prev != null && prev.Kind != ClusterElementKind.Operator && el.Kind != ClusterElementKind.Operator)
						sb.Append(' ');
					sb.Append(el);
					prev = el;
				}
				parts.Add(sb.ToString());
			}
			if (Filter != null)
				parts.Add("where " + Filter);
			if (m_TopOperator != TopOperator.None)
				parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} by {2}",
					m_TopOperator == TopOperator.Top ? "top" : "bottom", m_TopCount, m_TopField));
			if (SortFields.Count > 0)
				parts.Add("sort " + string.Join(",", SortFields.ToArray()));
			if (RowStart != -1 || RowEnd != -1 || ColumnStart != -1 || ColumnEnd != -1)
				parts.Add(string.Format(CultureInfo.InvariantCulture, "bounds {0},{1},{2},{3}", RowStart, RowEnd, ColumnStart, ColumnEnd));
			if (m_HeadersOption.Count > 0)
				parts.Add("headers " + string.Join(",", new List<string>(m_HeadersOption).ToArray()));
			if (Context != null && Context.Count > 0)
				parts.Add("context {" + Context + "}");
			return string.Join(" ", parts.ToArray());
		}

		#endregion

		/// <summary>
		/// Reads a cluster saved by SaveCluster: an XML file whose "Cluster" element holds the text.
		/// </summary>
		public bool LoadFromFile(string fileName, ref string err)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(fileName);
				XmlNode node = doc.SelectSingleNode("/Cluster");
				if (node == null)
				{
					err = "הקובץ אינו קובץ אוכלוסיה: " + Path.GetFileName(fileName);
					return false;
				}
				Parse(node.InnerText.Trim());
				m_Query = null;
				return true;
			}
			catch (Exception ex)
			{
				err = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Combines two clusters part by part: items, columns, context, filter, top, sort, headers,
		/// bounds. NoChange keeps the first's part, Replace takes the second's, Add combines them
		/// and AddReplace combines them letting the second win where they clash.
		/// </summary>
		public static Cluster JoinClusters(ICoreClient core, Cluster c1, Cluster c2, JoinAction items, JoinAction columns,
			JoinAction context, JoinAction filter, JoinAction top, JoinAction sort, JoinAction headers, JoinAction bounds)
		{
			if (c1 == null || c2 == null)
				return null;
			Cluster r = new Cluster(core);

			r.Elements.AddRange(Pick(items, c1.Elements, c2.Elements, delegate(List<ClusterElement> l)
			{
				var res = new List<ClusterElement>(c1.Elements);
				if (res.Count > 0 && l.Count > 0 && !SameElements(res, l))
					res.Add(new ClusterElement("+", ClusterElementKind.Operator, null));
				if (!SameElements(res, l))
					res.AddRange(l);
				return res;
			}));

			r.Columns.AddRange(Pick(columns, c1.Columns, c2.Columns, delegate(FieldInfoList l)
			{
				var res = new FieldInfoList(c1.Columns);
				foreach (FieldInfo f in l)
				{
					int i = res.FindIndex(x => x.FullSymbol == f.FullSymbol);
					if (i < 0)
						res.Add(f);
					else if (columns == JoinAction.AddReplace)
						res[i] = f;
				}
				return res;
			}));

			switch (context)
			{
				case JoinAction.NoChange: r.Context = c1.Context; break;
				case JoinAction.Replace: r.Context = c2.Context; break;
				case JoinAction.Add: r.Context = Context.MergeContexts(c2.Context, c1.Context); break;
				default: r.Context = Context.MergeContexts(c1.Context, c2.Context); break;
			}

			ExpNode f1 = c1.Filter, f2 = c2.Filter;
			switch (filter)
			{
				case JoinAction.NoChange: r.Filter = f1; break;
				case JoinAction.Replace: r.Filter = f2; break;
				default:
					if (f1 == null || f2 == null || f1.ToString() == f2.ToString())
						r.Filter = f1 ?? f2;
					else
						r.Filter = filter == JoinAction.AddReplace ? f2 : new ExpNode(ExpNodeKind.Binary, "and", f1, f2);
					break;
			}

			Cluster topFrom = c1;
			if (top == JoinAction.Replace || top != JoinAction.NoChange && c2.m_TopOperator != TopOperator.None &&
				(top == JoinAction.AddReplace || c1.m_TopOperator == TopOperator.None))
				topFrom = c2;
			r.SetTop(topFrom.m_TopOperator, topFrom.m_TopCount, topFrom.m_TopField);

			r.SortFields.AddRange(Pick(sort, c1.SortFields, c2.SortFields, delegate(List<string> l)
			{
				var res = new List<string>(sort == JoinAction.AddReplace ? l : c1.SortFields);
				foreach (string s in sort == JoinAction.AddReplace ? c1.SortFields : l)
					if (!res.Contains(s))
						res.Add(s);
				return res;
			}));

			var hdr = new HashSet<string>(headers == JoinAction.Replace ? c2.HeadersOption : c1.HeadersOption, StringComparer.OrdinalIgnoreCase);
			if (headers == JoinAction.Add || headers == JoinAction.AddReplace)
				hdr.UnionWith(c2.HeadersOption);
			r.HeadersOption = hdr;

			Cluster b = bounds == JoinAction.Replace || bounds == JoinAction.AddReplace && c2.RowStart != -1 ? c2 : c1;
			r.SetBounds(b.RowStart, b.RowEnd, b.ColumnStart, b.ColumnEnd);
			r.m_Query = null;
			return r;
		}

		static T Pick<T>(JoinAction a, T first, T second, Func<T, T> combine)
		{
			switch (a)
			{
				case JoinAction.NoChange: return first;
				case JoinAction.Replace: return second;
				default: return combine(second);
			}
		}

		static bool SameElements(List<ClusterElement> a, List<ClusterElement> b)
		{
			if (a.Count != b.Count)
				return false;
			for (int i = 0; i < a.Count; i++)
				if (a[i].ToString() != b[i].ToString() || a[i].Kind != b[i].Kind)
					return false;
			return true;
		}
	}
}
