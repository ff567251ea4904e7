using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Lanralin.Core
{
	/// <summary>
	/// Base of the core's named objects (items and fields): a symbol and an optional context.
	/// </summary>
	public abstract class CoreStringObject
	{
		protected string m_Symbol = string.Empty;

		public string Symbol
		{
			get { return m_Symbol; }
			set { m_Symbol = value ?? string.Empty; }
		}

		public abstract string FullSymbol { get; }

		public override bool Equals(object obj)
		{
			CoreStringObject o = obj as CoreStringObject;
			return o != null && (o is Item) == (this is Item)
				&& string.Equals(o.FullSymbol, FullSymbol, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return FullSymbol.ToLowerInvariant().GetHashCode();
		}

		public override string ToString()
		{
			return FullSymbol;
		}

		/// <summary>
		/// Splits "symbol{ctx}" into its symbol and context text (without braces).
		/// </summary>
		internal static string SplitContext(string full, out string context)
		{
			context = null;
			if (full == null)
				return string.Empty;
			full = full.Trim();
			int i = full.IndexOf('{');
			if (i >= 0 && full.EndsWith("}"))
			{
				context = full.Substring(i + 1, full.Length - i - 2);
				return full.Substring(0, i).Trim();
			}
			return full;
		}
	}

	/// <summary>
	/// A security (or chain) reference: "symbol" or "symbol{account:5}".
	/// </summary>
	[Serializable]
	public class Item : CoreStringObject
	{
		public static readonly Item Empty = new Item(string.Empty);

		public Item()
		{
		}

		public Item(string fullSymbol)
		{
			string ctx;
			Symbol = SplitContext(fullSymbol, out ctx);
			if (!string.IsNullOrEmpty(ctx))
				Context = new Context(ctx);
		}

		public Context Context { get; set; }

		/// <summary>
		/// Kind of details page for the item ("s" stock, "b" bond, ...); null when unknown.
		/// </summary>
		public string ViewType { get; set; }

		public override string FullSymbol
		{
			get
			{
				if (Context == null || Context.Count == 0)
					return Symbol;
				return Symbol + "{" + Context.ToString() + "}";
			}
		}

		public bool IsEmpty
		{
			get { return string.IsNullOrEmpty(Symbol); }
		}

		public bool SameSymbol(Item other)
		{
			return other != null && string.Equals(Symbol, other.Symbol, StringComparison.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// A group header row in a cluster. Its symbol encodes id, level and caption as
	/// "[id:level:caption]".
	/// </summary>
	[Serializable]
	public class ItemHeader : Item
	{
		static readonly Regex s_Rx = new Regex(@"^\[([^:\]]*):(\d+):([^\]]*)\]$");

		public ItemHeader(string encoded)
		{
			Match m = s_Rx.Match(encoded ?? string.Empty);
			if (m.Success)
			{
				Id = m.Groups[1].Value;
				Level = int.Parse(m.Groups[2].Value);
				Caption = m.Groups[3].Value;
			}
			else
			{
				Id = string.Empty;
				Caption = encoded ?? string.Empty;
			}
			Symbol = Encode(Caption, Id, Level);
		}

		public ItemHeader(string caption, string id, int level)
		{
			Caption = caption ?? string.Empty;
			Id = id ?? string.Empty;
			Level = level;
			Symbol = Encode(Caption, Id, Level);
		}

		public string Caption { get; private set; }
		public string Id { get; private set; }
		public int Level { get; private set; }

		internal static string Encode(string caption, string id, int level)
		{
			return string.Format("[{0}:{1}:{2}]", id, level, caption.Replace("]", ")"));
		}
	}

	/// <summary>
	/// The totals row of a cluster.
	/// </summary>
	[Serializable]
	public class ItemFooter : Item
	{
		public ItemFooter(string caption)
		{
			Symbol = "[total]";
			Caption = caption;
		}

		public string Caption { get; private set; }
	}

	[Serializable]
	public class ItemInfo : Item
	{
		public ItemInfo()
		{
			Name = string.Empty;
		}

		public ItemInfo(string symbol, string name, ItemType type, bool isChain)
			: base(symbol)
		{
			Name = name ?? string.Empty;
			ItemType = type;
			IsChain = isChain;
		}

		public string Name { get; set; }
		public string EnglishName { get; set; }
		public ItemType ItemType { get; set; }
		public bool IsChain { get; set; }

		public override string ToString()
		{
			return string.IsNullOrEmpty(Name) ? FullSymbol : Name;
		}
	}

	/// <summary>
	/// A search hit: the item plus what matched.
	/// </summary>
	[Serializable]
	public class ItemSearchInfo : ItemInfo
	{
		public ItemSearchInfo(ItemInfo info, ItemSearchOptions matchedBy)
			: base(info.FullSymbol, info.Name, info.ItemType, info.IsChain)
		{
			EnglishName = info.EnglishName;
			ViewType = info.ViewType;
			MatchedBy = matchedBy;
		}

		public ItemSearchOptions MatchedBy { get; private set; }
	}

	[Flags]
	public enum ItemType
	{
		None = 0,
		Stock = 0x1,
		TASEBond = 0x2,
		Maam2 = 0x4,
		StockportfolioABorBond = 0x8,
		Bond = TASEBond | Maam2 | StockportfolioABorBond,
		Index = 0x10,
		Fund = 0x20,
		ProvidentFund = 0x40,
		Call = 0x80,
		Put = 0x100,
		Option = Call | Put,
		Maof = 0x200,
		FutureSeries = 0x400,
		OptionSeries = 0x800,
		Derivative = Option | Maof | FutureSeries | OptionSeries,
		ItemTypeWarrant = 0x1000,
		Currency = 0x2000,
		Generic = 0x4000,
		OutOfMainManager = 0x8000,
		ItemTypeMask = 0xFFFF,
		All = ItemTypeMask,
		Any = ItemTypeMask
	}

	public static class TradeTags
	{
		public const ItemType TradableTypes = ItemType.Stock | ItemType.Bond | ItemType.Fund | ItemType.Derivative | ItemType.ItemTypeWarrant;
	}

	[Flags]
	public enum ItemSearchOptions
	{
		None = 0,
		Name = 1,
		InternalName = 2,
		Symbols = 4,
		Chains = 8
	}

	public class ItemInfoList : List<ItemInfo>
	{
		public ItemInfoList()
		{
		}

		public ItemInfoList(IEnumerable<ItemInfo> items)
			: base(items)
		{
		}
	}

	/// <summary>
	/// A chain (a node of the market tree) and its direct children.
	/// </summary>
	public class ChainNode
	{
		public ChainNode(ItemInfo chain, ItemInfo[] content)
		{
			Chain = chain;
			Content = content;
		}

		public ItemInfo Chain { get; private set; }
		public ItemInfo[] Content { get; set; }
	}

	/// <summary>
	/// Key/value pairs that qualify a cluster, item or field; the "account" entry is the symbol.
	/// Text form: "account:5,date:2020-01-01" (braces optional).
	/// </summary>
	[Serializable]
	public class Context
	{
		readonly Dictionary<string, string> m_Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly List<string> m_Order = new List<string>();

		public Context(string text)
		{
			text = (text ?? string.Empty).Trim();
			if (text.StartsWith("{") && text.EndsWith("}"))
				text = text.Substring(1, text.Length - 2).Trim();
			if (text.Length == 0)
				return;
			if (text.IndexOf(':') < 0)
			{
				this["account"] = text;
				return;
			}
			foreach (string part in text.Split(','))
			{
				int i = part.IndexOf(':');
				if (i <= 0)
					throw new FormatException("bad context entry: " + part);
				this[part.Substring(0, i).Trim()] = part.Substring(i + 1).Trim();
			}
		}

		public Context(Context other)
		{
			if (other == null)
				return;
			foreach (string k in other.m_Order)
				this[k] = other.m_Values[k];
		}

		/// <summary>
		/// A null value removes the entry.
		/// </summary>
		public string this[string key]
		{
			get
			{
				string v;
				return m_Values.TryGetValue(key, out v) ? v : null;
			}
			set
			{
				if (value == null)
				{
					if (m_Values.Remove(key))
						m_Order.RemoveAll(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
					return;
				}
				if (!m_Values.ContainsKey(key))
					m_Order.Add(key);
				m_Values[key] = value;
			}
		}

		public int Count
		{
			get { return m_Values.Count; }
		}

		/// <summary>
		/// The account the context points at, or empty.
		/// </summary>
		public string Symbol
		{
			get { return this["account"] ?? string.Empty; }
		}

		public IDictionary<string, string> Values
		{
			get
			{
				var d = new Dictionary<string, string>();
				foreach (string k in m_Order)
					d[k] = m_Values[k];
				return d;
			}
		}

		/// <summary>
		/// Entries of the newer context win; a null side gives the other (copied).
		/// </summary>
		public static Context MergeContexts(Context older, Context newer)
		{
			if (older == null && newer == null)
				return null;
			Context res = new Context(older);
			if (newer != null)
			{
				foreach (string k in newer.m_Order)
					res[k] = newer.m_Values[k];
			}
			return res;
		}

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (string k in m_Order)
				parts.Add(k + ":" + m_Values[k]);
			return string.Join(",", parts.ToArray());
		}

		public override bool Equals(object obj)
		{
			Context o = obj as Context;
			return o != null && o.ToString() == ToString();
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}

	/// <summary>
	/// Menu entries handed to the host: each a dictionary of name, command and text.
	/// </summary>
	public class LanralinAttribsList : List<Dictionary<string, object>>
	{
	}
}
