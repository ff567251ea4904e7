// Stand-in for the core market-data server (part): accounts and holdings, the parameters tree
// and inflation sets, user storages and formula fields (metadata read and written; an Excel
// storage's values read from its workbook with ExcelDataReader), popup message groups and day
// history.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ExcelDataReader;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Lanralin.CoreServer
{
	public partial class CoreServer
	{
		class AccountRec
		{
			public string Id;
			public string Name;
			public readonly Dictionary<string, Dictionary<string, double>> Holdings =
				new Dictionary<string, Dictionary<string, double>>(StringComparer.OrdinalIgnoreCase);
		}

		class UserFileRec
		{
			public string Source;
			public XmlElement Xml;
			public UserFileInfo Info;
			public List<string> Fields = new List<string>();
		}

		readonly List<AccountRec> m_Accounts = new List<AccountRec>();
		readonly XmlDocument m_Params = new XmlDocument();
		readonly Dictionary<string, UserFileRec> m_UserFiles = new Dictionary<string, UserFileRec>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, MsgGroup> m_MsgGroups = new Dictionary<string, MsgGroup>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, List<string[]>> m_History = new Dictionary<string, List<string[]>>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string[]> m_HistoryColumns = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

		void LoadAccounts(XmlElement accounts)
		{
			foreach (XmlElement a in Children(accounts, "account"))
			{
				var acc = new AccountRec { Id = a.GetAttribute("id"), Name = a.GetAttribute("n") };
				foreach (XmlElement h in Children(a, "h"))
				{
					var d = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
					foreach (XmlAttribute at in h.Attributes)
						if (at.Name != "s")
							d[at.Name] = double.Parse(at.Value, CultureInfo.InvariantCulture);
					acc.Holdings[h.GetAttribute("s")] = d;
				}
				m_Accounts.Add(acc);
			}
		}

		void LoadMetadata(XmlElement root)
		{
			m_Params.AppendChild(m_Params.ImportNode(root["params"]["tree"], true));
			foreach (XmlElement s in Children(root["storages"], "Storage"))
				DefineUserFile("storage", s, s["Values"]);
			foreach (XmlElement u in Children(root["userformulas"], "UserFormula"))
				DefineUserFile("userformula", u, null);
			foreach (XmlElement g in Children(root["msggroups"], "group"))
			{
				var mg = new MsgGroup(g.GetAttribute("id"));
				foreach (XmlElement m in Children(g, "m"))
					mg.Msgs.Add(new MsgGroupItem(m.InnerText, m_DataDate.Add(TimeSpan.Parse(m.GetAttribute("t"), CultureInfo.InvariantCulture)), Attr(m, "link")));
				m_MsgGroups[mg.Id] = mg;
			}
			foreach (XmlElement h in Children(root["history"], "h"))
			{
				m_HistoryColumns[h.GetAttribute("s")] = h.GetAttribute("cols").Split(',');
				m_History[h.GetAttribute("s")] = h.InnerText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(r => r.Trim().Split(',')).ToList();
			}
		}

		#region Accounts

		AccountRec Account(string id)
		{
			return id == null ? null : m_Accounts.FirstOrDefault(a => a.Id == id);
		}

		/// <summary>
		/// The items an account holds (amount not zero), with the account as their context.
		/// </summary>
		List<Item> Holdings(string account)
		{
			AccountRec acc = Account(account);
			if (acc == null)
				return new List<Item>();
			return acc.Holdings.Where(h => m_Items.ContainsKey(h.Key) && h.Value.ContainsKey("amount") && h.Value["amount"] != 0)
				.Select(h => (Item)CopyInfo(m_Items[h.Key].Info, "account:" + acc.Id)).ToList();
		}

		Dictionary<string, double> Holding(string account, string symbol)
		{
			AccountRec acc = Account(account);
			Dictionary<string, double> h;
			return acc != null && acc.Holdings.TryGetValue(symbol, out h) ? h : null;
		}

		public XElement GetAccounts()
		{
			lock (m_Lock)
			{
				var res = new XElement("Accounts");
				if (m_Accounts.Count > 0)
					res.Add(new XElement("Account", new XAttribute("Id", string.Empty), new XAttribute("Name", "ללא")));
				foreach (AccountRec a in m_Accounts)
					res.Add(new XElement("Account", new XAttribute("Id", a.Id), new XAttribute("Name", a.Name)));
				return res;
			}
		}

		#endregion

		#region Parameters

		XmlElement ParamNode(string path)
		{
			string[] parts = (path ?? string.Empty).Split('/');
			// "inflation/set/name" names a parameter of an inflation set, a calc of its own.
			if (parts.Length == 3 && parts[0] == "inflation")
				parts = new[] { parts[1], parts[2] };
			XmlElement node = m_Params.DocumentElement.SelectSingleNode(string.Format("calc[@id='{0}']", parts[0].Replace("'", ""))) as XmlElement;
			for (int i = 1; node != null && i < parts.Length; i++)
				node = node.SelectSingleNode(string.Format("*[@id='{0}']", parts[i].Replace("'", ""))) as XmlElement;
			return node == null || node.Name == "calc" ? null : node;
		}

		static XmlElement SelectedItem(XmlElement param)
		{
			return param.SelectSingleNode("combo/item[1 + ../@selectedIndex]") as XmlElement;
		}

		static string ParamText(XmlElement param)
		{
			if (param == null)
				return null;
			if (param.Name == "constParam")
				return param.GetAttribute("value");
			XmlElement sel = SelectedItem(param);
			return sel == null ? null : sel.GetAttribute("value");
		}

		double ParamNumber(string path, double def)
		{
			double d;
			return double.TryParse(ParamText(ParamNode(path)), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : def;
		}

		public string GetParams()
		{
			lock (m_Lock)
				return m_Params.DocumentElement.OuterXml;
		}

		/// <summary>
		/// Replaces the parameters tree (root "tree"); values computed from it follow at once.
		/// </summary>
		public string SetParams(string xml)
		{
			var doc = new XmlDocument();
			try
			{
				doc.LoadXml(xml);
			}
			catch (XmlException ex)
			{
				return "!error! " + ex.Message;
			}
			if (doc.DocumentElement.Name != "tree")
				return "!error! parameters root must be 'tree'";
			lock (m_Lock)
			{
				m_Params.RemoveAll();
				m_Params.AppendChild(m_Params.ImportNode(doc.DocumentElement, true));
			}
			Broadcast("Params");
			OnValuesChanged();
			return null;
		}

		public string GetParamValues(string names)
		{
			lock (m_Lock)
				return string.Join("|", (names ?? string.Empty).Split('|').Select(n => ParamText(ParamNode(n.Trim())) ?? "!error!").ToArray());
		}

		/// <summary>
		/// Sets '|'-separated parameters to the matching values. A selkind names the combo item
		/// to select (added when missing); without it the selected item's value changes.
		/// Returns the stored values joined the same way.
		/// </summary>
		public string SetParamValues(string names, string selkind, string values)
		{
			string[] n = (names ?? string.Empty).Split('|');
			string[] v = (values ?? string.Empty).Split('|');
			var res = new List<string>();
			lock (m_Lock)
			{
				for (int i = 0; i < n.Length; i++)
				{
					XmlElement p = ParamNode(n[i].Trim());
					string val = i < v.Length ? v[i] : string.Empty;
					if (p == null)
					{
						res.Add("!error!");
						continue;
					}
					if (p.Name == "constParam")
					{
						res.Add(p.GetAttribute("value"));
						continue;
					}
					XmlElement combo = p["combo"];
					if (combo == null)
					{
						combo = m_Params.CreateElement("combo");
						combo.SetAttribute("selectedIndex", "0");
						p.AppendChild(combo);
					}
					XmlElement item = string.IsNullOrEmpty(selkind) ? SelectedItem(p) : combo.SelectSingleNode(string.Format("item[@id='{0}']", selkind.Replace("'", ""))) as XmlElement;
					if (item == null)
					{
						item = m_Params.CreateElement("item");
						item.SetAttribute("id", string.IsNullOrEmpty(selkind) ? "user" : selkind);
						combo.AppendChild(item);
					}
					item.SetAttribute("value", val);
					combo.SetAttribute("selectedIndex", combo.SelectNodes("item").Cast<XmlNode>().ToList().IndexOf(item).ToString(CultureInfo.InvariantCulture));
					res.Add(val);
				}
			}
			Broadcast("Params");
			OnValuesChanged();
			return string.Join("|", res.ToArray());
		}

		public string[] GetInflationSets()
		{
			lock (m_Lock)
			{
				return m_Params.DocumentElement.SelectNodes("calc[param/@id='cpiseason' and @id!='inflation']").Cast<XmlElement>()
					.Select(c => c.GetAttribute("id") + "," + c.GetAttribute("header")).ToArray();
			}
		}

		/// <summary>
		/// "add" copies the inflation parameters into a new set, "remove" deletes a set and
		/// "rename" renames it. Returns "" or an error text.
		/// </summary>
		public string InflationSetCommand(string id, string name, string command)
		{
			lock (m_Lock)
			{
				if (string.IsNullOrEmpty(id) || id.Contains("'"))
					return "מזהה סט לא חוקי";
				XmlElement set = m_Params.DocumentElement.SelectSingleNode(string.Format("calc[@id='{0}']", id)) as XmlElement;
				switch ((command ?? string.Empty).ToLowerInvariant())
				{
					case "add":
					case "new":
						if (set != null)
							return "סט בשם זה כבר קיים";
						set = (XmlElement)m_Params.DocumentElement.SelectSingleNode("calc[@id='inflation']").CloneNode(true);
						set.SetAttribute("id", id);
						set.SetAttribute("header", name ?? id);
						XmlNode setName = set.SelectSingleNode("param[@id='infsetname']");
						if (setName != null)
							set.RemoveChild(setName);
						m_Params.DocumentElement.AppendChild(set);
						break;
					case "remove":
					case "delete":
						if (set == null || id == "inflation")
							return "הסט לא קיים";
						set.ParentNode.RemoveChild(set);
						break;
					case "rename":
						if (set == null)
							return "הסט לא קיים";
						set.SetAttribute("header", name ?? id);
						break;
					default:
						return "פקודה לא מוכרת: " + command;
				}
			}
			Broadcast("Params");
			return string.Empty;
		}

		#endregion

		#region User metadata

		string StorageKey(string symbol, FieldDef def, string account)
		{
			UserFieldInfo ufi = def.Info as UserFieldInfo;
			UserFileRec file = ufi == null ? null : m_UserFiles.Values.FirstOrDefault(f => f.Fields.Contains(def.Info.FullSymbol));
			return file != null && file.Info.IsAccount ? symbol + "|" + account : symbol;
		}

		static XmlElement MetadataOf(XmlElement file)
		{
			return file.SelectSingleNode("Metadata") as XmlElement;
		}

		/// <summary>
		/// Adds (or replaces) a storage or formula file and the fields it defines. Returns null or
		/// an error text.
		/// </summary>
		string DefineUserFile(string source, XmlElement xml, XmlElement values)
		{
			XmlElement md = MetadataOf(xml);
			UserFileInfo info = StorageMetadata.LoadInfoFromXml(xml);
			if (md == null || info == null || string.IsNullOrEmpty(info.Symbol))
				return "מטא-דאטה לא תקין";
			var rec = new UserFileRec { Source = source, Info = info };
			var defs = new List<FieldDef>();
			foreach (XmlElement f in Children(md, "Field"))
			{
				string sym = f.GetAttribute("Symbol");
				string ns = Attr(f, "NameSpace", info.NameSpace);
				if (string.IsNullOrEmpty(sym) || !Field.IsValidNamspace(ns))
					return "סמל שדה לא חוקי";
				var ufi = new UserFieldInfo(sym, ns, Attr(f, "Name", sym), f.GetAttribute("Header"), source == "storage" ? "Storage" : "UserFormula",
					source != "storage" || f.GetAttribute("ReadOnly") == "True", f.GetAttribute("Format"), null);
				var def = new FieldDef { Info = ufi };
				if (source == "storage")
					def.Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				else
				{
					try
					{
						def.Calc = ExpNode.Parse(f.GetAttribute("Formula"));
					}
					catch (FormatException ex)
					{
						return "נוסחה לא חוקית: " + ex.Message;
					}
				}
				FieldDef old;
				UserFileRec owner = m_UserFiles.Values.FirstOrDefault(u => u.Fields.Contains(ufi.FullSymbol));
				if (owner != null && owner.Info.Symbol != info.Symbol || m_Fields.TryGetValue(ufi.FullSymbol, out old) && !(old.Info is UserFieldInfo))
					return "שדה בשם זה כבר קיים: " + ufi.FullSymbol;
				if (old != null && old.Values != null && def.Values != null)
					foreach (var kv in old.Values)
						def.Values[kv.Key] = kv.Value;
				XlsFieldReference xr;
				if (def.Values != null && info.FileType == UserFileType.Xls && f.HasAttribute("FieldKeyRef") &&
					XlsFieldReference.TryParse(f.GetAttribute("FieldKeyRef"), f.GetAttribute("FieldColumn"), out xr) == null)
				{
					string err = ReadSheetValues(info, xr, def);
					if (err != null)
						return err;
				}
				defs.Add(def);
			}
			UserFileRec previous;
			if (m_UserFiles.TryGetValue(info.Symbol, out previous))
				RemoveUserFile(previous, false);
			foreach (FieldDef def in defs)
			{
				m_Fields[def.Info.FullSymbol] = def;
				m_FieldOrder.Add(def.Info.FullSymbol);
				rec.Fields.Add(def.Info.FullSymbol);
			}
			foreach (XmlElement v in Children(values, "v"))
			{
				FieldDef def = FindField(v.GetAttribute("f"));
				if (def != null && def.Values != null)
					def.Values[StorageKeyFor(v.GetAttribute("s"), info, Attr(v, "a"))] = ParseTyped(def.Info.DataTypeString, v.GetAttribute("v"));
			}
			var doc = new XmlDocument();
			rec.Xml = (XmlElement)doc.ImportNode(xml, true);
			XmlNode vals = rec.Xml.SelectSingleNode("Values");
			if (vals != null)
				rec.Xml.RemoveChild(vals);
			m_UserFiles[info.Symbol] = rec;
			RebuildUserChains();
			return null;
		}

		/// <summary>
		/// Reads an Excel storage field's values from the storage's workbook: from the key
		/// reference's first row on, the item in its column, the value in the field's column (and
		/// the account in the account column). Returns null or an error text.
		/// </summary>
		static string ReadSheetValues(UserFileInfo info, XlsFieldReference xr, FieldDef def)
		{
			var rows = new List<object[]>();
			try
			{
				using (FileStream fs = File.Open(info.DataFileName ?? string.Empty, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (IExcelDataReader r = ExcelReaderFactory.CreateReader(fs))
				{
					while (!string.Equals(r.Name, xr.KeyRef.SheetName, StringComparison.OrdinalIgnoreCase))
						if (!r.NextResult())
							return "הגליון לא נמצא בקובץ: " + xr.KeyRef.SheetName;
					while (r.Read())
					{
						var row = new object[r.FieldCount];
						for (int i = 0; i < row.Length; i++)
							row[i] = r.GetValue(i);
						rows.Add(row);
					}
				}
			}
			catch (Exception ex)
			{
				return "לא ניתן לקרוא את קובץ האקסל: " + ex.Message;
			}
			Func<object[], string, string> cell = (row, col) =>
			{
				int i = col == null ? -1 : col.Aggregate(0, (n, c) => n * 26 + c - 'A' + 1) - 1;
				return i >= 0 && i < row.Length && row[i] != null ? Convert.ToString(row[i], CultureInfo.InvariantCulture).Trim() : string.Empty;
			};
			foreach (object[] row in rows.Skip(xr.KeyRef.FirstRow - 1))
			{
				string symbol = cell(row, xr.KeyRef.ItemColumn), value = cell(row, xr.FieldColumn);
				if (symbol.Length > 0 && value.Length > 0)
					def.Values[StorageKeyFor(symbol, info, cell(row, xr.KeyRef.ContextColumn))] = ParseTyped(def.Info.DataTypeString, value);
			}
			return null;
		}

		static string StorageKeyFor(string symbol, UserFileInfo info, string account)
		{
			return info.IsAccount ? symbol + "|" + account : symbol;
		}

		void RemoveUserFile(UserFileRec rec, bool rebuild)
		{
			foreach (string f in rec.Fields)
			{
				m_Fields.Remove(f);
				m_FieldOrder.Remove(f);
			}
			m_UserFiles.Remove(rec.Info.Symbol);
			if (rebuild)
				RebuildUserChains();
		}

		/// <summary>
		/// The "storage" and "userformula" branches of the field tree: a sub-chain per file.
		/// </summary>
		void RebuildUserChains()
		{
			foreach (string source in new[] { "storage", "userformula" })
			{
				foreach (string old in m_FieldChains.Keys.Where(k => k.StartsWith(source + ".")).ToList())
					m_FieldChains.Remove(old);
				FieldChainRec top;
				if (!m_FieldChains.TryGetValue(source, out top))
					continue;
				top.Content.Clear();
				foreach (UserFileRec f in m_UserFiles.Values.Where(u => u.Source == source))
				{
					var fc = new FieldChainRec { Symbol = source + "." + f.Info.Symbol, Name = string.IsNullOrEmpty(f.Info.NameSpace) ? f.Info.Symbol : f.Info.NameSpace };
					fc.Content.AddRange(f.Fields);
					m_FieldChains[fc.Symbol] = fc;
					top.Content.Add(fc.Symbol);
				}
			}
		}

		UserFileRec FileOfField(string source, string fullSymbol)
		{
			FieldDef def = FindField(fullSymbol);
			string sym = def == null ? fullSymbol : def.Info.FullSymbol;
			return m_UserFiles.Values.FirstOrDefault(u => u.Source == source && u.Fields.Contains(sym));
		}

		static XElement Error(string text)
		{
			return new XElement("Error", text);
		}

		public XElement GetUserMetadata(string source, string name, UserActionType action)
		{
			source = (source ?? string.Empty).ToLowerInvariant();
			lock (m_Lock)
			{
				if (source == "userformula" && name == "file:Example")
					return XElement.Parse("<UserFormula FileName=\"example.xml\"><Metadata Symbol=\"example\" NameSpace=\"udf\" IsUserNS=\"True\">" +
						"<Field Symbol=\"spread\" Name=\"מרווח\" Header=\"מרווח\" Formula=\"ask - bid\" Format=\"#,##0.00\"/></Metadata></UserFormula>");
				if (source == "storage" && action == UserActionType.Create)
				{
					int n = 1;
					while (m_UserFiles.ContainsKey("userstorage" + n))
						n++;
					string sym = "userstorage" + n;
					return XElement.Parse(string.Format("<Storage IsLocal=\"True\"><Metadata Symbol=\"{0}\" NameSpace=\"\" IsUserNS=\"True\" IsAccount=\"False\" " +
						"DataFileKind=\"Xml\" FileName=\"{0}.xml\"><Field Symbol=\"\" Name=\"\" Header=\"\" Source=\"Storage\" ReadOnly=\"False\" Format=\"\"/></Metadata></Storage>", sym));
				}
				if (source != "storage" && source != "userformula")
					return Error("מקור לא מוכר: " + source);
				UserFileRec rec = FileOfField(source, name);
				if (rec == null)
					return Error("השדה אינו שייך לקובץ משתמש: " + name);
				XElement x = XElement.Parse(rec.Xml.OuterXml);
				XElement md = x.Element("Metadata");
				if (action == UserActionType.Edit)
				{
					XElement fe = md.Elements("Field").FirstOrDefault(f => FullSymbolOf(f, rec.Info) == FindField(name).Info.FullSymbol);
					if (fe != null)
					{
						fe.Remove();
						md.Add(fe);
					}
				}
				else if (action == UserActionType.AddField)
					md.Add(new XElement("Field", new XAttribute("Symbol", string.Empty), new XAttribute("NameSpace", rec.Info.NameSpace ?? string.Empty),
						new XAttribute("Name", string.Empty), new XAttribute("Header", string.Empty), new XAttribute("Source", "Storage"),
						new XAttribute("ReadOnly", "False"), new XAttribute("Format", string.Empty)));
				return x;
			}
		}

		static string FullSymbolOf(XElement f, UserFileInfo info)
		{
			string ns = (string)f.Attribute("NameSpace") ?? info.NameSpace;
			string sym = (string)f.Attribute("Symbol");
			return string.IsNullOrEmpty(ns) ? sym : ns + ":" + sym;
		}

		/// <summary>
		/// Creates, edits or deletes a user storage or formula file: data is the file's XML, or a
		/// field's full symbol for RemoveField and Delete. Returns null or an error text.
		/// </summary>
		public string SetUserMetadata(string source, UserActionType action, string data)
		{
			source = (source ?? string.Empty).ToLowerInvariant();
			if (source != "storage" && source != "userformula")
				return "מקור לא מוכר: " + source;
			string err;
			lock (m_Lock)
				err = ApplyUserMetadata(source, action, data);
			if (err != null)
				return err;
			Broadcast("FieldChains");
			OnValuesChanged();
			return null;
		}

		string ApplyUserMetadata(string source, UserActionType action, string data)
		{
			if (action == UserActionType.Delete || action == UserActionType.RemoveField)
			{
				UserFileRec rec = FileOfField(source, data);
				if (rec == null)
					return "השדה אינו שייך לקובץ משתמש: " + data;
				if (action == UserActionType.Delete)
				{
					RemoveUserFile(rec, true);
					return null;
				}
				string full = FindField(data).Info.FullSymbol;
				XmlElement md = MetadataOf(rec.Xml);
				foreach (XmlElement f in Children(md, "Field").ToList())
					if (FullSymbolOf(XElement.Parse(f.OuterXml), rec.Info) == full)
						md.RemoveChild(f);
				return DefineUserFile(source, rec.Xml, ValuesOf(rec));
			}
			var doc = new XmlDocument();
			try
			{
				doc.LoadXml(data ?? string.Empty);
			}
			catch (XmlException ex)
			{
				return ex.Message;
			}
			UserFileInfo info = StorageMetadata.LoadInfoFromXml(doc.DocumentElement);
			if (info == null || string.IsNullOrEmpty(info.Symbol))
				return "מטא-דאטה לא תקין";
			UserFileRec existing;
			m_UserFiles.TryGetValue(info.Symbol, out existing);
			switch (action)
			{
				case UserActionType.Create:
					if (existing != null && source == "storage")
						return "קובץ בשם זה כבר קיים: " + info.Symbol;
					return DefineUserFile(source, doc.DocumentElement, null);
				case UserActionType.Get:
					return "פעולה לא נתמכת";
				default:
					if (existing == null)
						return "הקובץ לא קיים: " + info.Symbol;
					if (action == UserActionType.Edit && source == "storage")
					{
						XmlElement newMd = MetadataOf(doc.DocumentElement);
						foreach (XmlElement f in Children(newMd, "Field").ToList())
							newMd.RemoveChild(f);
						foreach (XmlElement f in Children(MetadataOf(existing.Xml), "Field"))
							newMd.AppendChild(doc.ImportNode(f, true));
					}
					return DefineUserFile(source, doc.DocumentElement, ValuesOf(existing));
			}
		}

		/// <summary>
		/// The stored values of a storage as a Values element, to carry them over a redefinition.
		/// </summary>
		XmlElement ValuesOf(UserFileRec rec)
		{
			var doc = new XmlDocument();
			XmlElement vals = doc.CreateElement("Values");
			foreach (string f in rec.Fields)
			{
				FieldDef def = m_Fields[f];
				if (def.Values == null)
					continue;
				foreach (var kv in def.Values)
				{
					XmlElement v = doc.CreateElement("v");
					string[] key = kv.Key.Split('|');
					v.SetAttribute("s", key[0]);
					if (key.Length > 1)
						v.SetAttribute("a", key[1]);
					v.SetAttribute("f", f);
					v.SetAttribute("v", Invariant(kv.Value, def));
					vals.AppendChild(v);
				}
			}
			return vals;
		}

		#endregion

		#region Messages and history

		public MsgGroup GetMsgGroup(string branch)
		{
			lock (m_Lock)
			{
				MsgGroup g;
				if (branch == null || !m_MsgGroups.TryGetValue(branch, out g))
					return null;
				var copy = new MsgGroup(g.Id);
				copy.Msgs.AddRange(g.Msgs);
				return copy;
			}
		}

		/// <summary>
		/// Publishes a message in a group (created when missing), stamped with the current time.
		/// </summary>
		public void PostMessage(string branch, string text, string link)
		{
			lock (m_Lock)
			{
				MsgGroup g;
				if (!m_MsgGroups.TryGetValue(branch, out g))
					m_MsgGroups[branch] = g = new MsgGroup(branch);
				g.Msgs.Add(new MsgGroupItem(text, DateTime.Now, link));
			}
		}

		/// <summary>
		/// Day history: query "field,field[;days=N]". Past days come from the history data, the
		/// last row is today's from the current values.
		/// </summary>
		public LanralinDayResponse DayQuery(string fullSymbol, string query)
		{
			string ctx;
			string symbol = CoreSymbol(fullSymbol, out ctx);
			var res = new LanralinDayResponse { Symbol = symbol, Query = query, Rows = new List<string[]>() };
			string[] parts = (query ?? string.Empty).Split(';');
			string[] cols = parts[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
			int days = int.MaxValue;
			foreach (string p in parts.Skip(1))
			{
				string[] kv = p.Split('=');
				if (kv.Length != 2 || kv[0].Trim() != "days" || !int.TryParse(kv[1], out days))
				{
					res.Error = "שאילתה לא חוקית: " + p;
					return res;
				}
			}
			if (cols.Length == 0)
			{
				res.Error = "שאילתה ללא שדות";
				return res;
			}
			res.Columns = cols;
			lock (m_Lock)
			{
				if (!m_Items.ContainsKey(symbol))
				{
					res.Error = CoreResult.UnknownItem.ToString();
					return res;
				}
				string[] hcols;
				List<string[]> hist;
				if (m_History.TryGetValue(symbol, out hist) && m_HistoryColumns.TryGetValue(symbol, out hcols))
				{
					foreach (string[] row in hist)
						res.Rows.Add(cols.Select(c => Array.IndexOf(hcols, c) is int i && i >= 0 && i < row.Length ? row[i] : string.Empty).ToArray());
				}
				res.Rows.Add(cols.Select(c =>
				{
					if (c == "date")
						return m_DataDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
					FieldDef def = FindField(c);
					object v = def == null ? null : Value(symbol, def, AccountOf(ctx));
					return v == null || v is CoreError ? string.Empty : Invariant(v, def);
				}).ToArray());
				if (res.Rows.Count > days)
					res.Rows = res.Rows.Skip(res.Rows.Count - days).ToList();
			}
			return res;
		}

		#endregion
	}
}
