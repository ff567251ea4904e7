// Stand-in for the core market-data server (part): live clusters. The server resolves a cluster
// text into rows and cells and pushes them to the client: all at once when the cluster is
// enabled, then the changed cells whenever a value changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Lanralin.CoreServer
{
	public partial class CoreServer
	{
		class Grid
		{
			public List<Item> Rows = new List<Item>();
			public List<FieldDef> Columns = new List<FieldDef>();
			public List<FieldInfo> ColumnInfos = new List<FieldInfo>();
			public readonly Dictionary<long, ClusterCellUpdate> Cells = new Dictionary<long, ClusterCellUpdate>();
		}

		class ClusterRec
		{
			public ICoreServerCallback Callback;
			public Cluster Cluster;
			public bool Enabled;
			public Grid Sent;
		}

		readonly Dictionary<string, ClusterRec> m_Clusters = new Dictionary<string, ClusterRec>();
		int m_NextClusterId;

		static long CellKey(int row, int col)
		{
			return (long)row << 20 | (uint)col;
		}

		Cluster ParseCluster(string query)
		{
			Cluster c = new Cluster();
			c.Parse(query ?? string.Empty);
			return c;
		}

		/// <summary>
		/// Registers a cluster text (disabled) and returns its id; bad text throws FormatException.
		/// </summary>
		public string RegisterCluster(ICoreServerCallback callback, string query)
		{
			Cluster c = ParseCluster(query);
			lock (m_Lock)
			{
				string id = "cl" + (++m_NextClusterId).ToString(CultureInfo.InvariantCulture);
				m_Clusters[id] = new ClusterRec { Callback = callback, Cluster = c };
				return id;
			}
		}

		public void UnregisterCluster(string clusterId)
		{
			lock (m_Lock)
				m_Clusters.Remove(clusterId ?? string.Empty);
		}

		public void EnableCluster(string clusterId, bool enabled)
		{
			Action push = null;
			lock (m_Lock)
			{
				ClusterRec rec;
				if (!m_Clusters.TryGetValue(clusterId, out rec) || rec.Enabled == enabled)
					return;
				rec.Enabled = enabled;
				rec.Sent = null;
				if (enabled)
					push = MakePush(clusterId, rec, true);
			}
			if (push != null)
				push();
		}

		public void SendUpdatesNow(ICoreServerCallback callback, bool full)
		{
			List<Action> pushes;
			lock (m_Lock)
				pushes = CollectClusterPushes(full, callback);
			foreach (Action a in pushes)
				a();
		}

		List<Action> CollectClusterPushes(bool full, ICoreServerCallback only = null)
		{
			var res = new List<Action>();
			foreach (var kv in m_Clusters)
			{
				if (!kv.Value.Enabled || only != null && kv.Value.Callback != only)
					continue;
				Action a = MakePush(kv.Key, kv.Value, full);
				if (a != null)
					res.Add(a);
			}
			return res;
		}

		/// <summary>
		/// Computes the grid and the cells to send: all of them (inside the bounds) for a full
		/// update or a changed row list, else the changed ones. Null when nothing changed.
		/// </summary>
		Action MakePush(string id, ClusterRec rec, bool full)
		{
			Grid g = BuildGrid(rec.Cluster);
			bool rowsChanged = rec.Sent == null || !rec.Sent.Rows.SequenceEqual(g.Rows);
			full |= rowsChanged;
			var updates = new ClusterUpdates { RowsCount = g.Rows.Count };
			Cluster c = rec.Cluster;
			foreach (var kv in g.Cells)
			{
				ClusterCellUpdate cell = kv.Value;
				int dataRow = cell.RowIndex - 1;
				if (cell.RowIndex > 0 && (c.RowStart >= 0 && dataRow < c.RowStart || c.RowEnd >= 0 && dataRow > c.RowEnd))
					continue;
				if (cell.ColumnIndex > 0 && (c.ColumnStart >= 0 && cell.ColumnIndex < c.ColumnStart || c.ColumnEnd >= 0 && cell.ColumnIndex > c.ColumnEnd))
					continue;
				ClusterCellUpdate old;
				if (!full && rec.Sent.Cells.TryGetValue(kv.Key, out old) && old.Value == cell.Value && old.Stance == cell.Stance)
					continue;
				updates.Cells.Add(Copy(cell));
			}
			rec.Sent = g;
			if (updates.Cells.Count == 0 && !full)
				return null;
			updates.Cells.Sort((a, b) => a.RowIndex != b.RowIndex ? a.RowIndex.CompareTo(b.RowIndex) : a.ColumnIndex.CompareTo(b.ColumnIndex));
			List<Item> rows = rowsChanged ? g.Rows.Select(CopyRow).ToList() : null;
			ICoreServerCallback cb = rec.Callback;
			return () => cb.OnClusterUpdate(id, updates, rows);
		}

		static ClusterCellUpdate Copy(ClusterCellUpdate c)
		{
			return new ClusterCellUpdate
			{
				RowIndex = c.RowIndex,
				ColumnIndex = c.ColumnIndex,
				Item = c.Item == null ? null : CopyRow(c.Item),
				Field = c.Field == null ? null : new FieldInfo(c.Field),
				Value = c.Value,
				Stance = c.Stance
			};
		}

		static Item CopyRow(Item i)
		{
			if (i is ItemHeader)
				return new ItemHeader(i.Symbol);
			if (i is ItemFooter)
				return new ItemFooter(((ItemFooter)i).Caption);
			ItemInfo s = (ItemInfo)i;
			var ii = new ItemInfo(s.Symbol, s.Name, s.ItemType, s.IsChain) { EnglishName = s.EnglishName, ViewType = s.ViewType };
			if (s.Context != null)
				ii.Context = new Context(s.Context);
			return ii;
		}

		public List<Item> EvaluateCluster(string query)
		{
			Cluster c = ParseCluster(query);
			lock (m_Lock)
				return ResolveRows(c).Select(CopyRow).ToList();
		}

		public CellArrayResponse GetClusterValues(string query, int rowStart, int rowEnd)
		{
			var res = new CellArrayResponse();
			Cluster c;
			try
			{
				c = ParseCluster(query);
			}
			catch (FormatException ex)
			{
				res.Error = ex.Message;
				return res;
			}
			lock (m_Lock)
			{
				Grid g = BuildGrid(c);
				res.RowsCount = g.Rows.Count;
				foreach (ClusterCellUpdate cell in g.Cells.Values.OrderBy(x => x.RowIndex).ThenBy(x => x.ColumnIndex))
				{
					int dataRow = cell.RowIndex - 1;
					if (cell.RowIndex == 0 || dataRow >= rowStart && dataRow <= rowEnd)
						res.Cells.Add(new CellValue(cell.RowIndex, cell.ColumnIndex, cell.Value));
				}
			}
			return res;
		}

		public ClusterSearchResponse FindItemInClusters(IList<string> clusterIds, string symbol)
		{
			lock (m_Lock)
			{
				foreach (string id in clusterIds)
				{
					ClusterRec rec;
					if (id == null || !m_Clusters.TryGetValue(id, out rec))
						continue;
					List<Item> rows = rec.Sent != null ? rec.Sent.Rows : ResolveRows(rec.Cluster);
					int i = rows.FindIndex(r => !(r is ItemHeader) && string.Equals(r.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
					if (i >= 0)
						return new ClusterSearchResponse(id, i + 1);
				}
			}
			return new ClusterSearchResponse(null, 0);
		}

		#region Resolving

		/// <summary>
		/// The rows of a cluster: its elements combined left to right by their operators, then the
		/// filter, top and sort clauses, group headers and the total row.
		/// </summary>
		List<Item> ResolveRows(Cluster c)
		{
			bool headers = !c.HeadersOption.Contains("none");
			string clusterAccount = c.Context == null ? null : c.Context["account"];
			var result = new List<Item>();
			var reorder = new List<Item>();
			string op = null;
			bool first = true;
			foreach (ClusterElement el in c.Elements)
			{
				if (el.Kind == ClusterElementKind.Operator)
				{
					if (el.Symbol == "$&" || el.Symbol == "$+")
					{
						var hold = Holdings(clusterAccount);
						if (el.Symbol == "$&")
							result.RemoveAll(i => !(i is ItemHeader) && !hold.Any(h => h.Symbol == i.Symbol));
						else
							result.AddRange(hold.Where(h => !result.Any(i => i.Symbol == h.Symbol)));
						first = false;
					}
					else
						op = el.Symbol;
					continue;
				}
				if (el.Kind == ClusterElementKind.Footer)
					continue;
				string account = string.IsNullOrEmpty(el.Context) ? clusterAccount : AccountOf(el.Context);
				List<Item> operand = Operand(el, account, headers);
				if (el.Kind == ClusterElementKind.UnitIndex || op == "<")
				{
					reorder.AddRange(operand);
					continue;
				}
				if (first)
					result.AddRange(operand);
				else
				{
					switch (op)
					{
						case "-":
							result.RemoveAll(i => !(i is ItemHeader) && operand.Any(o => o.Symbol == i.Symbol));
							break;
						case "&":
							result.RemoveAll(i => !(i is ItemHeader) && !operand.Any(o => o.Symbol == i.Symbol));
							break;
						case "/":
							result.AddRange(operand);
							break;
						default:
							result.AddRange(operand.Where(o => o is ItemHeader || !result.Any(i => i.Symbol == o.Symbol)));
							break;
					}
				}
				first = false;
				op = null;
			}
			if (reorder.Count > 0)
			{
				var front = reorder.Where(r => result.Any(i => i.Symbol == r.Symbol)).Select(r => result.First(i => i.Symbol == r.Symbol)).Distinct().ToList();
				result = front.Concat(result.Where(i => !front.Contains(i))).ToList();
			}

			Func<Item, string, object> value = (i, f) =>
			{
				FieldDef d = FindField(f);
				if (d == null || i is ItemHeader)
					return null;
				object v = Value(i.Symbol, d, clusterAccount);
				return v is CoreError ? null : v;
			};
			if (c.Filter != null)
				result.RemoveAll(i => !(i is ItemHeader) && !c.Filter.IsTrue(f => value(i, f)));

			Cluster.TopOperator top = Cluster.TopOperator.None;
			int count = 0;
			string topField = null;
			c.GetTop(ref top, ref count, ref topField);
			if (top != Cluster.TopOperator.None || c.SortFields.Count > 0)
				result.RemoveAll(i => i is ItemHeader);
			if (top != Cluster.TopOperator.None)
			{
				var ordered = result.Where(i => value(i, topField) is double).OrderBy(i => (double)value(i, topField));
				result = (top == Cluster.TopOperator.Top ? ordered.Reverse() : ordered).Take(count).ToList();
			}
			if (c.SortFields.Count > 0)
				result = SortRows(result, c.SortFields, value);

			for (int i = result.Count - 1; i >= 0; i--)
			{
				if (result[i] is ItemHeader && (i == result.Count - 1 || result[i + 1] is ItemHeader))
					result.RemoveAt(i);
			}
			if (!c.HeadersOption.Contains("nototal") && result.Any(i => !(i is ItemHeader)))
				result.Add(new ItemFooter("סה\"כ"));
			return result;
		}

		static List<Item> SortRows(List<Item> rows, List<string> sortFields, Func<Item, string, object> value)
		{
			var list = rows.Select((r, i) => Tuple.Create(r, i)).ToList();
			list.Sort((a, b) =>
			{
				foreach (string s in sortFields)
				{
					bool desc = s.EndsWith("-");
					string f = desc ? s.Substring(0, s.Length - 1) : s;
					object x = value(a.Item1, f), y = value(b.Item1, f);
					int cmp = x == null ? (y == null ? 0 : 1) : y == null ? -1 :
						x is double && y is double ? ((double)x).CompareTo((double)y) :
						string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.Ordinal);
					if (cmp != 0)
						return desc && x != null && y != null ? -cmp : cmp;
				}
				return a.Item2.CompareTo(b.Item2);
			});
			return list.Select(t => t.Item1).ToList();
		}

		List<Item> Operand(ClusterElement el, string account, bool headers)
		{
			var res = new List<Item>();
			if (el.Kind == ClusterElementKind.Header)
			{
				res.Add(new ItemHeader(el.Symbol));
				return res;
			}
			if (el.Kind == ClusterElementKind.Link)
			{
				ItemRec it;
				if (m_Items.TryGetValue(el.Symbol, out it))
					res.AddRange(it.Related.Where(m_Items.ContainsKey).Select(s => (Item)CopyInfo(m_Items[s].Info, null)));
				return res;
			}
			if (el.Symbol == "#")
				return Holdings(account);
			ChainRec ch;
			if (m_Chains.TryGetValue(el.Symbol, out ch))
			{
				if (headers)
					res.Add(new ItemHeader(ch.Info.Name, ch.Info.Symbol, 1));
				res.AddRange(ChainItems(el.Symbol).Select(s => (Item)CopyInfo(m_Items[s].Info, null)));
				return res;
			}
			ItemRec rec;
			if (m_Items.TryGetValue(el.Symbol, out rec))
				res.Add(CopyInfo(rec.Info, string.IsNullOrEmpty(el.Context) ? null : el.Context));
			else
				res.Add(new ItemInfo(el.Symbol, el.Symbol, ItemType.None, false));
			return res;
		}

		#endregion

		#region Grid

		Grid BuildGrid(Cluster c)
		{
			var g = new Grid { Rows = ResolveRows(c) };
			string clusterAccount = c.Context == null ? null : c.Context["account"];
			foreach (FieldInfo col in c.Columns)
			{
				FieldDef def = FindField(col.FullSymbol);
				g.Columns.Add(def);
				FieldInfo info = def == null ? new FieldInfo(col.FullSymbol, col.FullSymbol) : CopyField(def, col.GetContextString());
				info.Width = col.Width;
				g.ColumnInfos.Add(info);
			}
			for (int col = 0; col < g.Columns.Count; col++)
				Put(g, 0, col + 1, null, g.ColumnInfos[col], g.ColumnInfos[col].Header, StanceValue.None);

			var totals = new double[g.Columns.Count];
			for (int r = 0; r < g.Rows.Count; r++)
			{
				Item row = g.Rows[r];
				ItemHeader hdr = row as ItemHeader;
				ItemFooter foot = row as ItemFooter;
				string name = hdr != null ? hdr.Caption : foot != null ? foot.Caption : ((ItemInfo)row).Name;
				Put(g, r + 1, 0, row, null, name, StanceValue.None);
				for (int col = 0; col < g.Columns.Count; col++)
				{
					FieldDef def = g.Columns[col];
					FieldInfo info = g.ColumnInfos[col];
					string text;
					StanceValue stance = StanceValue.None;
					if (hdr != null)
						text = string.Empty;
					else if (foot != null)
						text = def != null && def.Sum ? Format(def, totals[col]) : string.Empty;
					else if (def == null)
						text = CoreResult.UnknownField.ToString();
					else
					{
						string account = info.Context != null ? info.Context["account"] : row.Context != null ? row.Context["account"] : clusterAccount;
						object v = Value(row.Symbol, def, account);
						text = v is CoreError ? v.ToString() : Format(def, v);
						if (v is double)
						{
							totals[col] += (double)v;
							stance = Stance(row.Symbol, def, (double)v, account);
						}
					}
					Put(g, r + 1, col + 1, row, info, text, stance);
				}
			}
			return g;
		}

		static void Put(Grid g, int row, int col, Item item, FieldInfo field, string value, StanceValue stance)
		{
			g.Cells[CellKey(row, col)] = new ClusterCellUpdate
			{
				RowIndex = row,
				ColumnIndex = col,
				Item = item,
				Field = field,
				Value = value ?? string.Empty,
				Stance = stance
			};
		}

		static string Format(FieldDef def, object v)
		{
			if (v == null)
				return string.Empty;
			Formatter f = def.Info.Formatter;
			if (f == null || string.IsNullOrEmpty(f.FormatString))
				return Convert.ToString(v, CultureInfo.InvariantCulture);
			return f.ToString(v, v.GetType(), 0);
		}

		StanceValue Stance(string symbol, FieldDef def, double value, string account)
		{
			double sign;
			switch (def.Info.Stance.Type)
			{
				case StanceType.Primary:
				case StanceType.Review:
					FieldDef pct = FindField("percentchange");
					object p = pct == null ? null : Value(symbol, pct, account);
					if (!(p is double))
						return StanceValue.None;
					sign = (double)p;
					if (def.Info.Stance.Type == StanceType.Review && Math.Abs(sign) >= 5)
						return sign > 0 ? StanceValue.StrongUp : StanceValue.StrongDown;
					break;
				case StanceType.SecondaryAsc:
					sign = value;
					break;
				case StanceType.SecondaryDesc:
					sign = -value;
					break;
				default:
					return StanceValue.None;
			}
			return sign > 0 ? StanceValue.Up : sign < 0 ? StanceValue.Down : StanceValue.Unchanged;
		}

		#endregion
	}
}
