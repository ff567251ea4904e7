// Stand-in for the core market-data server that CoreClient talks to: it runs in-process, loads
// its securities, fields, market tree, accounts, alert templates, parameters and user metadata
// from coredata.xml at connect, and computes every answer from that data and from what the
// program sends (SetValue, alerts, parameters, metadata).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Lanralin.CoreServer
{
	/// <summary>
	/// Finds the core for an address. Only this machine is served; one core per process.
	/// </summary>
	public static class CoreServerHost
	{
		static CoreServer s_Server;
		static readonly object s_Lock = new object();

		/// <summary>
		/// The data file; by default LANRALIN_CORE_DATA, then coredata.xml beside the program
		/// (or in its Core folder), then stubs/Core/coredata.xml above it.
		/// </summary>
		public static string DataFile { get; set; }

		public static CoreServer Open(string host)
		{
			lock (s_Lock)
			{
				if (s_Server == null)
					s_Server = new CoreServer(FindDataFile());
				return s_Server;
			}
		}

		/// <summary>
		/// Drops the running core, so the next Open loads the data file again.
		/// </summary>
		public static void Reset()
		{
			lock (s_Lock)
			{
				if (s_Server != null)
					s_Server.StopTicker();
				s_Server = null;
			}
		}

		static string FindDataFile()
		{
			if (!string.IsNullOrEmpty(DataFile))
				return DataFile;
			string env = Environment.GetEnvironmentVariable("LANRALIN_CORE_DATA");
			if (!string.IsNullOrEmpty(env) && File.Exists(env))
				return env;
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string p in new[] { Path.Combine(dir, "coredata.xml"), Path.Combine(Path.Combine(dir, "Core"), "coredata.xml") })
				if (File.Exists(p))
					return p;
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
			{
				string p = Path.Combine(d.FullName, Path.Combine("stubs", Path.Combine("Core", "coredata.xml")));
				if (File.Exists(p))
					return p;
			}
			throw new FileNotFoundException("core data file coredata.xml not found (set CoreServerHost.DataFile or LANRALIN_CORE_DATA)");
		}
	}

	public partial class CoreServer : ICoreServer
	{
		class FieldDef
		{
			public FieldInfo Info;
			public ExpNode Calc;
			public string Special;
			public bool Sum;
			public Dictionary<string, object> Values;
		}

		class ItemRec
		{
			public ItemInfo Info;
			public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			public string[] Related = new string[0];
			public string Underlying;
		}

		class ChainRec
		{
			public ItemInfo Info;
			public readonly List<string> Children = new List<string>();
		}

		class FieldChainRec
		{
			public string Symbol;
			public string Name;
			public readonly List<string> Content = new List<string>();
		}

		class Session
		{
			public ICoreServerCallback Callback;
			public string UserId;
		}

		readonly object m_Lock = new object();
		readonly string m_DataFile;
		readonly Dictionary<string, string> m_Props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> m_UserProps = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> m_Urls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, FieldDef> m_Fields = new Dictionary<string, FieldDef>(StringComparer.OrdinalIgnoreCase);
		readonly List<string> m_FieldOrder = new List<string>();
		readonly Dictionary<string, FieldChainRec> m_FieldChains = new Dictionary<string, FieldChainRec>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, ItemRec> m_Items = new Dictionary<string, ItemRec>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, ChainRec> m_Chains = new Dictionary<string, ChainRec>(StringComparer.OrdinalIgnoreCase);
		readonly List<Session> m_Sessions = new List<Session>();
		readonly Dictionary<string, DateTime> m_Stamps = new Dictionary<string, DateTime>();
		string m_RootChain;
		double m_Version;
		DateTime m_DataDate;
		Timer m_Ticker;
		readonly Random m_Random = new Random();

		internal CoreServer(string dataFile)
		{
			m_DataFile = Path.GetFullPath(dataFile);
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(m_DataFile);
			Load(doc.DocumentElement);
			DateTime now = DateTime.Now;
			foreach (string k in new[] { "hier", "Account", "FieldChains", "Params", "yahoo" })
				m_Stamps[k] = now;
		}

		#region Loading

		static string Attr(XmlElement e, string name, string def = null)
		{
			return e.HasAttribute(name) ? e.GetAttribute(name) : def;
		}

		static IEnumerable<XmlElement> Children(XmlElement e, string name)
		{
			if (e == null)
				yield break;
			foreach (XmlNode n in e.ChildNodes)
			{
				XmlElement c = n as XmlElement;
				if (c != null && (name == null || c.Name == name))
					yield return c;
			}
		}

		void Load(XmlElement root)
		{
			m_Version = double.Parse(Attr(root, "version", "0"), CultureInfo.InvariantCulture);
			m_DataDate = DateTime.ParseExact(Attr(root, "date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
			foreach (XmlElement p in Children(root["properties"], "p"))
				m_Props[p.GetAttribute("n")] = p.GetAttribute("v");
			foreach (XmlElement p in Children(root["userproperties"], "p"))
				m_UserProps[p.GetAttribute("n")] = p.GetAttribute("v");
			foreach (XmlElement u in Children(root["urls"], "url"))
				m_Urls[u.GetAttribute("f")] = u.GetAttribute("v");
			foreach (XmlElement f in Children(root["fields"], "f"))
				AddField(f);
			foreach (XmlElement c in Children(root["fieldchains"], "chain"))
			{
				var fc = new FieldChainRec { Symbol = c.GetAttribute("s"), Name = c.GetAttribute("n") };
				fc.Content.AddRange(c.InnerText.Split(new[] { ' ', ',', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));
				m_FieldChains[fc.Symbol] = fc;
			}
			foreach (XmlElement i in Children(root["items"], "i"))
				AddItem(i);
			XmlElement tree = root["market"];
			m_RootChain = LoadChain(Children(tree, "chain").First());
			LoadAccounts(root["accounts"]);
			LoadMetadata(root);
			LoadAlerts(root["alerttemplates"], root["alerts"]);
		}

		void AddField(XmlElement f)
		{
			string sym = f.GetAttribute("s");
			var fi = new FieldInfo(sym, Attr(f, "n", sym));
			fi.Header = Attr(f, "h", fi.Name);
			fi.DataTypeString = Attr(f, "t", "double");
			string fmt = Attr(f, "fmt");
			if (fmt == null)
				fmt = fi.DataTypeString == "date" ? "yyyy-MM-dd" : fi.DataTypeString == "time" ? "HH:mm:ss" : fi.DataTypeString == "double" ? "#,##0.##" : string.Empty;
			fi.Formatter = new Formatter(fmt);
			fi.Stance = new FieldStance((StanceType)Enum.Parse(typeof(StanceType), Attr(f, "st", "None")));
			fi.Category = (FieldCategory)Enum.Parse(typeof(FieldCategory), Attr(f, "c", "General"));
			fi.Align = Attr(f, "a", fi.DataTypeString == "string" ? "left" : "right");
			fi.RightToLeft = fi.DataTypeString == "string";
			fi.IsInternal = Attr(f, "internal") == "true";
			fi.IsEditable = Attr(f, "edit") == "true";
			fi.InternalId = m_FieldOrder.Count + 1;
			var def = new FieldDef { Info = fi, Sum = Attr(f, "total") == "sum" };
			string calc = Attr(f, "calc");
			if (calc != null && calc.StartsWith("="))
				def.Special = calc.Substring(1);
			else if (calc != null)
				def.Calc = ExpNode.Parse(calc);
			m_Fields[sym] = def;
			m_FieldOrder.Add(sym);
		}

		void AddItem(XmlElement e)
		{
			var rec = new ItemRec();
			rec.Info = new ItemInfo(e.GetAttribute("s"), e.GetAttribute("n"),
				(ItemType)Enum.Parse(typeof(ItemType), Attr(e, "t", "Generic").Replace(' ', ',')), false);
			rec.Info.EnglishName = Attr(e, "en", string.Empty);
			rec.Info.ViewType = Attr(e, "vt");
			rec.Related = Attr(e, "rel", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			rec.Underlying = Attr(e, "und");
			foreach (XmlAttribute a in e.Attributes)
			{
				if (Array.IndexOf(new[] { "s", "n", "en", "t", "vt", "rel", "und" }, a.Name) >= 0)
					continue;
				rec.Values[a.Name] = ParseValue(a.Name, a.Value);
			}
			rec.Values["updatetime"] = m_DataDate.AddHours(10);
			m_Items[rec.Info.Symbol] = rec;
		}

		string LoadChain(XmlElement e)
		{
			var ch = new ChainRec { Info = new ItemInfo(e.GetAttribute("s"), e.GetAttribute("n"), ItemType.None, true) };
			ch.Info.EnglishName = Attr(e, "en", string.Empty);
			foreach (XmlElement c in Children(e, "chain"))
				ch.Children.Add(LoadChain(c));
			ch.Children.AddRange(Attr(e, "items", string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			m_Chains[ch.Info.Symbol] = ch;
			return ch.Info.Symbol;
		}

		object ParseValue(string field, string text)
		{
			FieldDef def;
			string type = m_Fields.TryGetValue(field, out def) ? def.Info.DataTypeString : null;
			return ParseTyped(type, text);
		}

		static object ParseTyped(string type, string text)
		{
			if (text == null)
				return null;
			double d;
			DateTime dt;
			switch (type)
			{
				case "string":
				case "bool":
					return text;
				case "date":
				case "time":
					if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
						return dt;
					return text;
				default:
					if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
						return d;
					return text;
			}
		}

		#endregion

		#region Sessions and properties

		public XElement Login(string userId, ICoreServerCallback callback)
		{
			lock (m_Lock)
			{
				m_Sessions.RemoveAll(s => s.Callback == callback);
				m_Sessions.Add(new Session { Callback = callback, UserId = userId });
				return new XElement("Session",
					new XAttribute("UserId", userId ?? string.Empty),
					new XAttribute("SessionId", Guid.NewGuid().ToString("N")),
					new XAttribute("Token", Convert.ToBase64String(Guid.NewGuid().ToByteArray())),
					new XAttribute("TokenId", userId ?? string.Empty),
					new XAttribute("Version", m_Version.ToString(CultureInfo.InvariantCulture)),
					CoreInfo());
			}
		}

		public void Logout(ICoreServerCallback callback)
		{
			lock (m_Lock)
			{
				m_Sessions.RemoveAll(s => s.Callback == callback);
				foreach (string id in m_Clusters.Where(kv => kv.Value.Callback == callback).Select(kv => kv.Key).ToList())
					m_Clusters.Remove(id);
			}
		}

		XElement CoreInfo()
		{
			Func<string, string> st = k => m_Stamps[k].ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
			return new XElement("CoreInfo",
				new XElement("hier", new XAttribute("HierarchyChanged", st("hier"))),
				new XElement("yahoo", new XAttribute("LastItemsChanged", st("yahoo")), new XAttribute("Dynamic", "0")),
				new XElement("Account", new XAttribute("Update", st("Account"))),
				new XElement("FieldChains", new XAttribute("UpdateTime", st("FieldChains"))),
				new XElement("Params", new XAttribute("Update", st("Params"))));
		}

		/// <summary>
		/// Marks a part of the core as changed and tells every session (call without the lock).
		/// </summary>
		void Broadcast(string stamp)
		{
			XElement info;
			List<Session> sessions;
			lock (m_Lock)
			{
				DateTime now = DateTime.Now;
				if (now <= m_Stamps[stamp])
					now = m_Stamps[stamp].AddTicks(1);
				m_Stamps[stamp] = now;
				info = CoreInfo();
				sessions = new List<Session>(m_Sessions);
			}
			foreach (Session s in sessions)
				s.Callback.OnCoreInfo(info);
		}

		public string GetProperty(string name)
		{
			if (name == null)
				return null;
			if (name == "CoreRoot")
				return Path.GetDirectoryName(m_DataFile);
			string v;
			lock (m_Lock)
			{
				if (!m_Props.TryGetValue(name, out v))
					return null;
			}
			// folders are given relative to the core's root
			return name.EndsWith("Path") && !Path.IsPathRooted(v) ? Path.Combine(Path.GetDirectoryName(m_DataFile), v) : v;
		}

		public string GetUserProperty(string userId, string name)
		{
			string v;
			lock (m_Lock)
				return name != null && m_UserProps.TryGetValue(name, out v) ? v : null;
		}

		#endregion

		#region Items

		ItemInfo CopyInfo(ItemInfo src, string context)
		{
			var ii = new ItemInfo(src.Symbol, src.Name, src.ItemType, src.IsChain);
			ii.EnglishName = src.EnglishName;
			ii.ViewType = src.ViewType;
			if (!string.IsNullOrEmpty(context))
				ii.Context = new Context(context);
			return ii;
		}

		ItemInfo FindInfo(string symbol)
		{
			if (string.IsNullOrEmpty(symbol))
				return null;
			ChainRec ch;
			if (m_Chains.TryGetValue(symbol, out ch))
				return ch.Info;
			ItemRec it;
			return m_Items.TryGetValue(symbol, out it) ? it.Info : null;
		}

		public ItemInfo GetItemInfo(string symbol, string context)
		{
			string ctx;
			symbol = CoreSymbol(symbol, out ctx);
			lock (m_Lock)
			{
				ItemInfo ii = FindInfo(string.IsNullOrEmpty(symbol) ? m_RootChain : symbol);
				if (ii == null && symbol == "#")
					ii = new ItemInfo("#", "אחזקות החשבון", ItemType.None, true);
				return ii == null ? null : CopyInfo(ii, context ?? ctx);
			}
		}

		static string CoreSymbol(string full, out string context)
		{
			Item i = new Item(full ?? string.Empty);
			context = i.Context == null ? null : i.Context.ToString();
			return i.Symbol;
		}

		public ChainNode GetChain(string symbol)
		{
			lock (m_Lock)
			{
				ChainRec ch;
				if (!m_Chains.TryGetValue(string.IsNullOrEmpty(symbol) ? m_RootChain : symbol, out ch))
					return null;
				var content = ch.Children.Select(FindInfo).Where(i => i != null).Select(i => CopyInfo(i, null)).ToArray();
				return new ChainNode(CopyInfo(ch.Info, null), content);
			}
		}

		/// <summary>
		/// The items of a chain, sub-chains included, in tree order.
		/// </summary>
		List<string> ChainItems(string chain)
		{
			var res = new List<string>();
			ChainRec ch;
			if (!m_Chains.TryGetValue(chain, out ch))
				return res;
			foreach (string c in ch.Children)
			{
				if (m_Chains.ContainsKey(c))
					res.AddRange(ChainItems(c).Where(x => !res.Contains(x)));
				else if (!res.Contains(c))
					res.Add(c);
			}
			return res;
		}

		public ItemSearchInfo[] SearchItems(string pattern, ItemSearchOptions options)
		{
			Regex rx;
			try
			{
				rx = new Regex(pattern ?? string.Empty, RegexOptions.IgnoreCase);
			}
			catch (ArgumentException)
			{
				rx = new Regex(Regex.Escape(pattern ?? string.Empty), RegexOptions.IgnoreCase);
			}
			var res = new List<ItemSearchInfo>();
			lock (m_Lock)
			{
				IEnumerable<ItemInfo> all = m_Items.Values.Select(i => i.Info);
				if ((options & ItemSearchOptions.Chains) != 0)
					all = all.Concat(m_Chains.Values.Where(c => c.Info.Symbol != m_RootChain).Select(c => c.Info));
				foreach (ItemInfo ii in all)
				{
					ItemSearchOptions by = ItemSearchOptions.None;
					if ((options & ItemSearchOptions.Name) != 0 && rx.IsMatch(ii.Name))
						by = ItemSearchOptions.Name;
					else if ((options & ItemSearchOptions.InternalName) != 0 && rx.IsMatch(ii.EnglishName ?? string.Empty))
						by = ItemSearchOptions.InternalName;
					else if ((options & ItemSearchOptions.Symbols) != 0 && rx.IsMatch(ii.Symbol))
						by = ItemSearchOptions.Symbols;
					if (by != ItemSearchOptions.None)
						res.Add(new ItemSearchInfo(ii, by));
				}
			}
			return res.OrderBy(r => r.IsChain ? 0 : 1).ThenBy(r => r.MatchedBy).ThenBy(r => r.Name, StringComparer.Ordinal).ToArray();
		}

		public ItemInfo[] GetRelatedItems(string symbol)
		{
			lock (m_Lock)
			{
				ItemRec it;
				if (symbol == null || !m_Items.TryGetValue(symbol, out it))
					return null;
				return it.Related.Select(FindInfo).Where(i => i != null).Select(i => CopyInfo(i, null)).ToArray();
			}
		}

		public string GetItemUrl(string symbol, string formatSymbol)
		{
			lock (m_Lock)
			{
				string fmt;
				ItemInfo ii = FindInfo(symbol);
				if (ii == null || !m_Urls.TryGetValue(formatSymbol ?? string.Empty, out fmt))
					return null;
				return fmt.Replace("{symbol}", Uri.EscapeDataString(ii.Symbol)).Replace("{name}", Uri.EscapeDataString(ii.EnglishName ?? ii.Name));
			}
		}

		public List<Tuple<string, string>> GetBaseAssets()
		{
			lock (m_Lock)
			{
				return m_Items.Values.Where(i => i.Underlying != null).Select(i => i.Underlying).Distinct()
					.Select(s => Tuple.Create(s, FindInfo(s) == null ? s : FindInfo(s).Name)).ToList();
			}
		}

		#endregion

		#region Fields

		FieldInfo CopyField(FieldDef def, string context)
		{
			var fi = new FieldInfo(def.Info);
			if (!string.IsNullOrEmpty(context))
				fi.Context = new Context(context);
			return fi;
		}

		FieldDef FindField(string fullSymbol)
		{
			if (string.IsNullOrEmpty(fullSymbol))
				return null;
			FieldDef def;
			if (m_Fields.TryGetValue(fullSymbol, out def))
				return def;
			Field f = new Field(fullSymbol);
			if (f.Context != null && m_Fields.TryGetValue(f.FullSymbol, out def))
				return def;
			// "solvelin:last" and other prefixed forms name the core's own fields
			return f.NameSpace != null && m_Fields.TryGetValue(f.Symbol, out def) && def.Info.NameSpace == null ? def : null;
		}

		public FieldInfo GetFieldInfo(string symbol, string context)
		{
			lock (m_Lock)
			{
				FieldDef def = FindField(symbol);
				if (def != null)
					return CopyField(def, context);
				FieldChainRec fc;
				if (symbol != null && m_FieldChains.TryGetValue(symbol, out fc))
					return new FieldChain(fc.Symbol, fc.Name);
				return null;
			}
		}

		public FieldChain GetFieldChain(string symbol)
		{
			lock (m_Lock)
			{
				FieldChainRec fc;
				if (!m_FieldChains.TryGetValue(symbol ?? string.Empty, out fc))
					return null;
				var chain = new FieldChain(fc.Symbol, fc.Name);
				var content = new List<FieldInfo>();
				foreach (string s in fc.Content)
				{
					FieldChainRec sub;
					FieldDef def;
					if (m_FieldChains.TryGetValue(s, out sub))
						content.Add(new FieldChain(sub.Symbol, sub.Name));
					else if ((def = FindField(s)) != null)
						content.Add(CopyField(def, null));
				}
				chain.Content = content.ToArray();
				return chain;
			}
		}

		public FieldInfo[] SearchFields(string pattern, FieldSearchOptions options)
		{
			Regex rx;
			try
			{
				rx = new Regex(pattern ?? string.Empty, RegexOptions.IgnoreCase);
			}
			catch (ArgumentException)
			{
				rx = new Regex(Regex.Escape(pattern ?? string.Empty), RegexOptions.IgnoreCase);
			}
			lock (m_Lock)
			{
				return m_FieldOrder.Select(s => m_Fields[s])
					.Where(d => (options & FieldSearchOptions.Name) != 0 && rx.IsMatch(d.Info.Name) ||
						(options & FieldSearchOptions.Symbol) != 0 && rx.IsMatch(d.Info.FullSymbol))
					.Select(d => CopyField(d, null)).ToArray();
			}
		}

		#endregion

		#region Values

		/// <summary>
		/// A field's value for an item: double, DateTime or string, or a CoreError. The context
		/// names the account for holding fields and account storages.
		/// </summary>
		object Value(string symbol, FieldDef def, string account)
		{
			ItemRec it;
			if (!m_Items.TryGetValue(symbol ?? string.Empty, out it))
			{
				ItemInfo chain = FindInfo(symbol);
				if (chain != null && def.Info.Symbol == "name")
					return chain.Name;
				return chain != null ? (object)CoreResult.NoData : CoreResult.UnknownItem;
			}
			if (def.Values != null)
			{
				object v;
				return def.Values.TryGetValue(StorageKey(symbol, def, account), out v) ? v : CoreResult.NoData;
			}
			if (def.Special != null)
				return SpecialValue(it, def.Special, account);
			object raw;
			if (it.Values.TryGetValue(def.Info.FullSymbol, out raw))
				return raw;
			if (def.Calc == null)
				return CoreResult.NoData;
			object r = def.Calc.Evaluate(f => RawValue(it, f, account));
			if (r == null)
				return CoreResult.CalcError;
			return r is bool ? (object)((bool)r ? "true" : "false") : r;
		}

		object RawValue(ItemRec it, string field, string account)
		{
			FieldDef def = FindField(field);
			if (def == null)
				return null;
			object v = Value(it.Info.Symbol, def, account);
			return v is CoreError ? null : v;
		}

		object SpecialValue(ItemRec it, string special, string account)
		{
			switch (special)
			{
				case "name": return it.Info.Name;
				case "symbol": return it.Info.Symbol;
				case "yield_bruto": return BondValue(it, false, false);
				case "yield_neto": return BondValue(it, true, false);
				case "duration_bruto": return BondValue(it, false, true);
				case "duration_neto": return BondValue(it, true, true);
			}
			if (special.StartsWith("holding."))
			{
				Dictionary<string, double> h = Holding(account, it.Info.Symbol);
				double d;
				return h != null && h.TryGetValue(special.Substring(8), out d) ? (object)d : CoreResult.NoData;
			}
			return CoreResult.CalcError;
		}

		/// <summary>
		/// Yield to maturity (percent) or Macaulay duration (years) of a bond with an annual coupon,
		/// from its price (percent of par); net figures pay the coupons less the tax parameter.
		/// </summary>
		object BondValue(ItemRec it, bool net, bool duration)
		{
			object p, c, r;
			if (!it.Values.TryGetValue("last", out p) || !(p is double) || !it.Values.TryGetValue("coupon", out c) || !(c is double)
				|| !it.Values.TryGetValue("redemptiondate", out r) || !(r is DateTime))
				return CoreResult.CalcError;
			object vd;
			DateTime valuation = it.Values.TryGetValue("last_rate_date", out vd) && vd is DateTime ? (DateTime)vd : m_DataDate;
			double price = (double)p, coupon = (double)c;
			if (net)
				coupon *= 1 - ParamNumber("bond/taxrate", 25) / 100;
			var times = new List<double>();
			var flows = new List<double>();
			DateTime red = (DateTime)r;
			for (DateTime d = red; d > valuation; d = d.AddYears(-1))
			{
				times.Insert(0, (d - valuation).TotalDays / 365);
				flows.Insert(0, coupon + (d == red ? 100 : 0));
			}
			if (times.Count == 0 || price <= 0)
				return CoreResult.CalcError;
			Func<double, double> pv = y => flows.Select((f, i) => f / Math.Pow(1 + y, times[i])).Sum();
			double lo = -0.5, hi = 2;
			for (int i = 0; i < 100; i++)
			{
				double mid = (lo + hi) / 2;
				if (pv(mid) > price)
					lo = mid;
				else
					hi = mid;
			}
			double yld = (lo + hi) / 2;
			if (!duration)
				return Math.Round(yld * 100, 4);
			double sum = flows.Select((f, i) => times[i] * f / Math.Pow(1 + yld, times[i])).Sum();
			return Math.Round(sum / pv(yld), 4);
		}

		public object GetData(string symbol, string field, string context)
		{
			string ctx;
			symbol = CoreSymbol(symbol, out ctx);
			lock (m_Lock)
			{
				FieldDef def = FindField(field);
				if (def == null)
					return CoreResult.UnknownField;
				object v = Value(symbol, def, AccountOf(context ?? ctx));
				return v is CoreError ? v : Invariant(v, def);
			}
		}

		static string Invariant(object v, FieldDef def)
		{
			if (v is double)
				return ((double)v).ToString("R", CultureInfo.InvariantCulture);
			if (v is DateTime)
				return ((DateTime)v).ToString(def.Info.DataTypeString == "time" ? "HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		static string AccountOf(string context)
		{
			if (string.IsNullOrEmpty(context))
				return null;
			try
			{
				return new Context(context)["account"];
			}
			catch (FormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// Sets a value: a market value of an item or a value of an editable user field. Clusters
		/// and alerts that read it are updated at once. Returns null or an error text.
		/// </summary>
		public string SetValue(string symbol, string field, object value, string context)
		{
			return SetValues(new[] { Tuple.Create(symbol, field, value, context) });
		}

		public string SetValues(IEnumerable<Tuple<string, string, object, string>> values)
		{
			lock (m_Lock)
			{
				foreach (var t in values)
				{
					ItemRec it;
					FieldDef def = FindField(t.Item2);
					if (!m_Items.TryGetValue(t.Item1 ?? string.Empty, out it))
						return CoreResult.UnknownItem.ToString();
					if (def == null)
						return CoreResult.UnknownField.ToString();
					object v = t.Item3 is string ? ParseTyped(def.Info.DataTypeString, (string)t.Item3) : t.Item3;
					if (v is int || v is decimal || v is float || v is long)
						v = Convert.ToDouble(v, CultureInfo.InvariantCulture);
					if (def.Values != null)
					{
						if (!def.Info.IsEditable)
							return "השדה אינו ניתן לעריכה";
						def.Values[StorageKey(it.Info.Symbol, def, AccountOf(t.Item4))] = v;
						continue;
					}
					if (def.Calc != null || def.Special != null)
						return "השדה מחושב ואינו ניתן לעדכון";
					it.Values[def.Info.FullSymbol] = v;
					it.Values["updatetime"] = DateTime.Now;
				}
			}
			OnValuesChanged();
			return null;
		}

		/// <summary>
		/// Recomputes the live clusters and the alerts after a change, and pushes the results.
		/// </summary>
		void OnValuesChanged()
		{
			List<Action> pushes;
			lock (m_Lock)
			{
				EvaluateAlerts(DateTime.Now);
				pushes = CollectClusterPushes(false);
			}
			foreach (Action a in pushes)
				a();
		}

		/// <summary>
		/// Moves market values while the program runs: every period a few prices take a small
		/// random step and their volumes grow. Tests move values with SetValue instead. The changes
		/// reach the program on the thread that started the ticker, as a SetValue made there does.
		/// </summary>
		public void StartTicker(int periodMs)
		{
			StopTicker();
			SynchronizationContext ui = SynchronizationContext.Current;
			m_Ticker = new Timer(s => { if (ui == null) Tick(s); else ui.Post(Tick, s); }, null, periodMs, periodMs);
		}

		public void StopTicker()
		{
			Timer t = m_Ticker;
			m_Ticker = null;
			if (t != null)
				t.Dispose();
		}

		void Tick(object state)
		{
			var changes = new List<Tuple<string, string, object, string>>();
			lock (m_Lock)
			{
				var priced = m_Items.Values.Where(i => i.Values.ContainsKey("last") && i.Values["last"] is double).ToList();
				for (int n = 0; n < 3 && priced.Count > 0; n++)
				{
					ItemRec it = priced[m_Random.Next(priced.Count)];
					double last = (double)it.Values["last"];
					double step = (it.Info.ItemType & ItemType.Bond) != 0 ? 0.0005 : 0.003;
					double next = Math.Round(last * (1 + step * (m_Random.NextDouble() * 2 - 1)), 2);
					changes.Add(Tuple.Create(it.Info.Symbol, "last", (object)next, (string)null));
					object vol;
					if (it.Values.TryGetValue("volume", out vol) && vol is double)
						changes.Add(Tuple.Create(it.Info.Symbol, "volume", (object)((double)vol + m_Random.Next(1, 50) * 100), (string)null));
				}
			}
			if (changes.Count > 0)
				SetValues(changes);
		}

		#endregion
	}
}
