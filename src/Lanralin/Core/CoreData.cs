using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Lanralin.Core
{
	/// <summary>
	/// A value the core could not produce. Shown as "!Name!".
	/// </summary>
	[Serializable]
	public sealed class CoreError
	{
		public CoreError(string name, string description)
		{
			Name = name;
			Description = description;
		}

		public string Name { get; private set; }
		public string Description { get; private set; }

		public override string ToString()
		{
			return "!" + Name + "!";
		}
	}

	public static class CoreResult
	{
		static readonly Regex s_ErrRx = new Regex(@"^\s*!\w+!");

		public static readonly CoreError InvalidParameters = new CoreError("InvalidParameters", "invalid parameters");
		public static readonly CoreError CalcError = new CoreError("CalcError", "calculation failed");
		public static readonly CoreError DBError = new CoreError("DBError", "data not found");
		public static readonly CoreError NoData = new CoreError("NoData", "no value");
		public static readonly CoreError UnknownItem = new CoreError("UnknownItem", "unknown item");
		public static readonly CoreError UnknownField = new CoreError("UnknownField", "unknown field");
		public static readonly CoreError NotConnected = new CoreError("NotConnected", "not connected to the core");

		/// <summary>
		/// True for a CoreError and for text in the "!name!" error form.
		/// </summary>
		public static bool IsCoreError(object value)
		{
			if (value is CoreError)
				return true;
			string s = value as string;
			return s != null && s_ErrRx.IsMatch(s);
		}
	}

	/// <summary>
	/// One cell of a cluster grid. Row 0 holds the column titles and column 0 the item names;
	/// data starts at row 1, column 1.
	/// </summary>
	public class ClusterCellUpdate
	{
		public int RowIndex { get; set; }
		public int ColumnIndex { get; set; }
		public Item Item { get; set; }
		public FieldInfo Field { get; set; }
		public string Value { get; set; }
		public StanceValue Stance { get; set; }
	}

	public class CellValue
	{
		public CellValue(int row, int column, object value)
		{
			Row = row;
			Column = column;
			Value = value;
		}

		public int Row { get; private set; }
		public int Column { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>
	/// A whole cluster grid, fetched at once (for export).
	/// </summary>
	public class CellArrayResponse
	{
		public CellArrayResponse()
		{
			Cells = new List<CellValue>();
		}

		public List<CellValue> Cells { get; private set; }
		public int RowsCount { get; set; }
		public string Error { get; set; }
	}

	/// <summary>
	/// Result of a day-history query: one row per trading day.
	/// </summary>
	public class LanralinDayResponse
	{
		public string Symbol { get; set; }
		public string Query { get; set; }
		public string[] Columns { get; set; }
		public List<string[]> Rows { get; set; }
		public string Error { get; set; }
	}

	/// <summary>
	/// A group of short messages published by the core (popup messages).
	/// </summary>
	public class MsgGroup
	{
		public MsgGroup(string id)
		{
			Id = id;
			Msgs = new List<MsgGroupItem>();
		}

		public string Id { get; private set; }
		public List<MsgGroupItem> Msgs { get; private set; }
	}

	public class MsgGroupItem
	{
		public MsgGroupItem(string msg)
			: this(msg, DateTime.MinValue, null)
		{
		}

		public MsgGroupItem(string msg, DateTime time, string link)
		{
			Msg = msg ?? string.Empty;
			Time = time;
			Link = link;
		}

		public string Msg { get; private set; }
		public DateTime Time { get; private set; }
		public string Link { get; private set; }

		public bool IsEmptyMsg
		{
			get { return Msg.Trim().Length == 0; }
		}

		public override bool Equals(object obj)
		{
			MsgGroupItem o = obj as MsgGroupItem;
			return o != null && o.Msg == Msg && o.Time == Time && o.Link == Link;
		}

		public override int GetHashCode()
		{
			return Msg.GetHashCode() ^ Time.GetHashCode() ^ (Link ?? string.Empty).GetHashCode();
		}

		public override string ToString()
		{
			return Msg;
		}
	}
}
