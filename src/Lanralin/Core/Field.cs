using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Lanralin.Core
{
	/// <summary>
	/// A field reference: "symbol" or "namespace:symbol".
	/// </summary>
	[Serializable]
	public class Field : CoreStringObject
	{
		static readonly Regex s_NsRx = new Regex(@"^[A-Za-z_][A-Za-z0-9_.\-]*$");

		public Field()
		{
		}

		public Field(string fullSymbol)
		{
			string ctx;
			string full = SplitContext(fullSymbol, out ctx);
			int i = full.LastIndexOf(':');
			if (i > 0)
			{
				NameSpace = full.Substring(0, i);
				Symbol = full.Substring(i + 1);
			}
			else
				Symbol = full;
			if (!string.IsNullOrEmpty(ctx))
				Context = new Context(ctx);
		}

		public string NameSpace { get; set; }

		public Context Context { get; set; }

		public override string FullSymbol
		{
			get { return string.IsNullOrEmpty(NameSpace) ? Symbol : NameSpace + ":" + Symbol; }
		}

		/// <summary>
		/// No namespace is valid; otherwise Latin letters, digits, '_', '.' and '-' only.
		/// </summary>
		public static bool IsValidNamspace(string nameSpace)
		{
			return string.IsNullOrEmpty(nameSpace) || s_NsRx.IsMatch(nameSpace);
		}

		public string GetContextString()
		{
			return Context == null ? string.Empty : Context.ToString();
		}
	}

	[Serializable]
	public class FieldInfo : Field
	{
		public FieldInfo()
		{
			Name = Header = string.Empty;
			DataTypeString = "string";
			Stance = new FieldStance(StanceType.None);
		}

		public FieldInfo(string fullSymbol)
			: this(fullSymbol, null)
		{
		}

		public FieldInfo(string fullSymbol, string name)
			: base(fullSymbol)
		{
			Name = name ?? string.Empty;
			Header = Name;
			DataTypeString = "string";
			Stance = new FieldStance(StanceType.None);
			Source = "core";
			Align = "right";
		}

		public FieldInfo(FieldInfo other)
		{
			Symbol = other.Symbol;
			NameSpace = other.NameSpace;
			Context = other.Context == null ? null : new Context(other.Context);
			Name = other.Name;
			Header = other.Header;
			Width = other.Width;
			Formatter = other.Formatter == null ? null : new Formatter(other.Formatter.FormatString);
			DataTypeString = other.DataTypeString;
			Align = other.Align;
			InternalId = other.InternalId;
			IsChain = other.IsChain;
			IsEditable = other.IsEditable;
			IsInternal = other.IsInternal;
			RightToLeft = other.RightToLeft;
			Source = other.Source;
			Stance = other.Stance;
			Category = other.Category;
		}

		public string Name { get; set; }
		public string Header { get; set; }
		/// <summary>
		/// Column width in pixels; 0 lets the view choose.
		/// </summary>
		public int Width { get; set; }
		public Formatter Formatter { get; set; }
		/// <summary>
		/// "double", "int", "date", "time", "bool" or "string".
		/// </summary>
		public string DataTypeString { get; set; }
		public string Align { get; set; }
		public int InternalId { get; set; }
		public bool IsChain { get; set; }
		public bool IsEditable { get; set; }
		public bool IsInternal { get; set; }
		public bool RightToLeft { get; set; }
		/// <summary>
		/// Where the values come from: "core", "storage" or "userformula".
		/// </summary>
		public string Source { get; set; }
		public FieldStance Stance { get; set; }
		public FieldCategory Category { get; set; }

		public Type DataType
		{
			get
			{
				switch (DataTypeString)
				{
					case "double": return typeof(double);
					case "int": return typeof(int);
					case "date":
					case "time": return typeof(DateTime);
					case "bool": return typeof(bool);
					default: return typeof(string);
				}
			}
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(Name) ? FullSymbol : Name;
		}
	}

	/// <summary>
	/// How a field's value is coloured: by the item's change (Primary), by its own sign
	/// (SecondaryAsc / SecondaryDesc inverted), or with strong levels (Review).
	/// </summary>
	[Serializable]
	public class FieldStance
	{
		public FieldStance(StanceType type)
		{
			Type = type;
		}

		public StanceType Type { get; private set; }
	}

	public enum StanceType
	{
		None,
		Primary,
		SecondaryAsc,
		SecondaryDesc,
		Review
	}

	public enum StanceValue
	{
		None = 0,
		Unchanged = 1,
		Up = 2,
		Down = 3,
		StrongUp = 4,
		StrongDown = 5
	}

	public static class StanceValueExtensions
	{
		/// <summary>
		/// The skin's stance name, or null for a value with no stance colour.
		/// </summary>
		public static string StyleString(this StanceValue stance)
		{
			switch (stance)
			{
				case StanceValue.Up: return "Up";
				case StanceValue.Down: return "Down";
				case StanceValue.StrongUp: return "StrongUp";
				case StanceValue.StrongDown: return "StrongDown";
				default: return null;
			}
		}
	}

	public enum FieldCategory
	{
		[Description("כללי")]
		General,
		[Description("מחירים")]
		Price,
		[Description("מחזורים")]
		Volume,
		[Description("אג\"ח")]
		Bond,
		[Description("נתונים פונדמנטליים")]
		Fundamental,
		[Description("שדות משתמש")]
		User
	}

	[Flags]
	public enum FieldSearchOptions
	{
		None = 0,
		Name = 1,
		Symbol = 2
	}

	public class FieldInfoList : List<FieldInfo>
	{
		public FieldInfoList()
		{
		}

		public FieldInfoList(IEnumerable<FieldInfo> fields)
			: base(fields)
		{
		}
	}

	public class FieldList : List<Field>
	{
	}

	/// <summary>
	/// A node of the field tree: its content is fields and sub-chains.
	/// </summary>
	[Serializable]
	public class FieldChain : FieldInfo
	{
		public FieldChain(string fullSymbol, string name)
			: base(fullSymbol, name)
		{
			IsChain = true;
			Content = new FieldInfo[0];
		}

		public FieldInfo[] Content { get; set; }
	}

	public class FieldChainList : List<FieldChain>
	{
	}
}
