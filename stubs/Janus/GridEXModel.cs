// Stand-in for the third-party Janus.Windows.GridEX grid library: the grid's model (tables, columns,
// groups, sort keys, format styles and conditions, rows, cells, layouts, event arguments).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace Janus.Windows.GridEX
{
    /// <summary>
    /// Models the grid's table, columns, groups, sort keys, format conditions, rows, cells and
    /// saved layouts for the GridEX control class. Inserting, replacing, removing or clearing items
    /// in the table's collections calls the grid's Refetch through GridEXTable.OnStructureChanged.
    /// Setting a column's caption, width or visibility calls the grid's OnColumnsChanged. Setting a
    /// cell's value, or changing the style of a format condition that is in the collection, calls
    /// the grid's Invalidate. GridEXLayout writes the table to XML and reads it back; reading
    /// clears the sort keys, groups and columns, adds the columns, and then matches groups and sort
    /// keys to the new columns by key.
    /// </summary>
    public enum InheritableBoolean { Default, True, False }
    public enum CellToolTip { NoToolTip, TruncatedText }
    public enum ColumnAutoSizeMode { None, DiaplayedCellsAndHeader }
    public enum Appearance { Flat, Raised }
    public enum TextAlignment { Empty, Near, Center, Far }
    [Flags]
    public enum ThemedArea { None = 0, Headers = 1 }
    public enum RowType { Record, GroupHeader }
    /// <summary>FullFeature: new groups start expanded; Collapsed: new groups start collapsed.</summary>
    public enum GroupMode { FullFeature, Collapsed }
    /// <summary>WithoutFocus: the selection is not drawn while the grid has no focus.</summary>
    public enum HideSelection { Highlight, WithoutFocus }
    public enum GridArea { Nothing, Cell, ColumnHeader, GroupRow, GroupByBox, TotalRow, FilterRow }
    public enum ConditionOperator { Equal, NotEqual, GreaterThan, GreaterThanOrEqualTo, LessThan, LessThanOrEqualTo, Contains }

    public delegate void RowActionEventHandler(object sender, RowActionEventArgs e);
    public delegate void RowLoadEventHandler(object sender, RowLoadEventArgs e);

    public class RowActionEventArgs : EventArgs
    {
        public RowActionEventArgs(GridEXRow row) { Row = row; }
        public GridEXRow Row { get; private set; }
    }

    public class RowLoadEventArgs : EventArgs
    {
        public RowLoadEventArgs(GridEXRow row) { Row = row; }
        public GridEXRow Row { get; private set; }
    }

    /// <summary>
    /// Colours, font and alignment of a part of the grid. Empty colours, a null font and an Empty
    /// alignment are taken from the style below it.
    /// </summary>
    public class GridEXFormatStyle
    {
        private Color m_BackColor = Color.Empty;
        private Color m_ForeColor = Color.Empty;
        private Font m_Font;
        private Appearance m_Appearance;
        private TextAlignment m_TextAlignment;

        internal event EventHandler Changed;

        public Color BackColor { get { return m_BackColor; } set { m_BackColor = value; OnChanged(); } }
        public Color ForeColor { get { return m_ForeColor; } set { m_ForeColor = value; OnChanged(); } }
        public Font Font { get { return m_Font; } set { m_Font = value; OnChanged(); } }
        public Appearance Appearance { get { return m_Appearance; } set { m_Appearance = value; OnChanged(); } }
        public TextAlignment TextAlignment { get { return m_TextAlignment; } set { m_TextAlignment = value; OnChanged(); } }

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        /// <summary>Overlays the set values of s on this style (used on a working copy).</summary>
        internal void Apply(GridEXFormatStyle s)
        {
            if (s == null) return;
            if (!s.m_BackColor.IsEmpty) m_BackColor = s.m_BackColor;
            if (!s.m_ForeColor.IsEmpty) m_ForeColor = s.m_ForeColor;
            if (s.m_Font != null) m_Font = s.m_Font;
            if (s.m_Appearance != Appearance.Flat) m_Appearance = s.m_Appearance;
            if (s.m_TextAlignment != TextAlignment.Empty) m_TextAlignment = s.m_TextAlignment;
        }
    }

    /// <summary>A collection that tells its table when it changes, so the grid rebuilds its rows.</summary>
    public class GridEXCollection<T> : Collection<T>
    {
        internal GridEXTable Table;

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Attach(item); Touch(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Attach(item); Touch(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Touch(); }
        protected override void ClearItems() { base.ClearItems(); Touch(); }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var i in items)
                Add(i);
        }

        protected virtual void Attach(T item) { }

        internal void Touch()
        {
            if (Table != null)
                Table.OnStructureChanged();
        }
    }

    public class GridEXColumnCollection : GridEXCollection<GridEXColumn>
    {
        public GridEXColumn Add(string key)
        {
            var c = new GridEXColumn(key);
            Add(c);
            return c;
        }

        /// <summary>The column with this key (case-insensitive), or null.</summary>
        public GridEXColumn this[string key]
        {
            get
            {
                foreach (var c in this)
                    if (string.Equals(c.Key, key, StringComparison.OrdinalIgnoreCase))
                        return c;
                return null;
            }
        }

        public bool Contains(string key)
        {
            return this[key] != null;
        }

        protected override void InsertItem(int index, GridEXColumn item)
        {
            // A new column goes after the others in display order unless it says otherwise.
            if (item.Position < 0)
                item.Position = Count;
            base.InsertItem(index, item);
        }

        protected override void Attach(GridEXColumn item)
        {
            item.Table = Table;
        }
    }

    public class GridEXGroupCollection : GridEXCollection<GridEXGroup> { }
    public class GridEXSortKeyCollection : GridEXCollection<GridEXSortKey> { }

    public class GridEXFormatConditionCollection : GridEXCollection<GridEXFormatCondition>
    {
        protected override void Attach(GridEXFormatCondition item)
        {
            item.FormatStyle.Changed -= StyleChanged;
            item.FormatStyle.Changed += StyleChanged;
        }

        private void StyleChanged(object sender, EventArgs e)
        {
            if (Table != null && Table.GridEX != null)
                Table.GridEX.Invalidate();
        }
    }

    /// <summary>The grid's table: its columns, groups, sort keys and format conditions.</summary>
    public class GridEXTable
    {
        public GridEXTable(GridEX grid)
        {
            GridEX = grid;
            Columns = new GridEXColumnCollection { Table = this };
            Groups = new GridEXGroupCollection { Table = this };
            SortKeys = new GridEXSortKeyCollection { Table = this };
            FormatConditions = new GridEXFormatConditionCollection { Table = this };
        }

        public GridEX GridEX { get; private set; }
        public string Key { get; set; }
        public GridEXColumnCollection Columns { get; private set; }
        public GridEXGroupCollection Groups { get; private set; }
        public GridEXSortKeyCollection SortKeys { get; private set; }
        public GridEXFormatConditionCollection FormatConditions { get; private set; }

        internal void OnStructureChanged()
        {
            if (GridEX != null)
                GridEX.Refetch();
        }

        /// <summary>Visible columns in display order.</summary>
        internal List<GridEXColumn> DisplayColumns()
        {
            var l = new List<GridEXColumn>();
            foreach (var c in Columns)
                if (c.Visible)
                    l.Add(c);
            l.Sort((a, b) => a.Position != b.Position ? a.Position.CompareTo(b.Position) : Columns.IndexOf(a).CompareTo(Columns.IndexOf(b)));
            return l;
        }
    }

    public class GridEXColumn
    {
        private int m_Width = 100;
        private bool m_Visible = true;
        private string m_Caption;

        public GridEXColumn() : this(null) { }

        public GridEXColumn(string key)
        {
            Key = key;
            Position = -1;
            CellStyle = new GridEXFormatStyle();
        }

        public GridEXColumn(string key, string dataMember) : this(key)
        {
            DataMember = dataMember;
        }

        public GridEXTable Table { get; internal set; }
        public string Key { get; set; }
        /// <summary>The property of the bound item shown in the column; null for an unbound column.</summary>
        public string DataMember { get; set; }
        public string Caption { get { return m_Caption ?? Key; } set { m_Caption = value; Repaint(); } }
        public string FormatString { get; set; }
        public GridEXFormatStyle CellStyle { get; private set; }
        public int Position { get; set; }
        public int Width { get { return m_Width; } set { m_Width = Math.Max(0, value); Repaint(); } }
        public bool Visible { get { return m_Visible; } set { m_Visible = value; Repaint(); } }
        public bool Bound { get { return !string.IsNullOrEmpty(DataMember); } }
        public int Index { get { return Table == null ? -1 : Table.Columns.IndexOf(this); } }

        private void Repaint()
        {
            if (Table != null && Table.GridEX != null)
                Table.GridEX.OnColumnsChanged();
        }

        /// <summary>The value as the column shows it.</summary>
        internal string FormatValue(object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            var f = value as IFormattable;
            if (f != null && !string.IsNullOrEmpty(FormatString))
                return f.ToString(FormatString, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public class GridEXGroup
    {
        public GridEXGroup(GridEXColumn column) { Column = column; }
        public GridEXColumn Column { get; private set; }
    }

    public class GridEXSortKey
    {
        public GridEXSortKey(GridEXColumn column, System.Windows.Forms.SortOrder order)
        {
            Column = column;
            SortOrder = order;
        }
        public GridEXColumn Column { get; private set; }
        public System.Windows.Forms.SortOrder SortOrder { get; private set; }
    }

    /// <summary>A style applied to every record row whose cell in Column satisfies the operator.</summary>
    public class GridEXFormatCondition
    {
        public GridEXFormatCondition(GridEXColumn column, ConditionOperator conditionOperator, object value1)
        {
            Column = column;
            ConditionOperator = conditionOperator;
            Value1 = value1;
            FormatStyle = new GridEXFormatStyle();
            Enabled = true;
        }

        public GridEXColumn Column { get; private set; }
        public ConditionOperator ConditionOperator { get; set; }
        public object Value1 { get; set; }
        public GridEXFormatStyle FormatStyle { get; private set; }
        public bool Enabled { get; set; }

        internal bool Evaluate(GridEXRow row)
        {
            if (!Enabled || Column == null || row.RowType != RowType.Record)
                return false;
            var v = row.Cells[Column].Value;
            if (ConditionOperator == ConditionOperator.Contains)
                return Convert.ToString(v ?? "").IndexOf(Convert.ToString(Value1 ?? ""), StringComparison.CurrentCultureIgnoreCase) >= 0;
            int c = GridEXRow.CompareValues(v, Value1);
            switch (ConditionOperator)
            {
                case ConditionOperator.Equal: return c == 0;
                case ConditionOperator.NotEqual: return c != 0;
                case ConditionOperator.GreaterThan: return c > 0;
                case ConditionOperator.GreaterThanOrEqualTo: return c >= 0;
                case ConditionOperator.LessThan: return c < 0;
                default: return c <= 0;
            }
        }
    }

    public class GridEXCell
    {
        private object m_Value;

        internal GridEXCell(GridEXRow row, GridEXColumn column)
        {
            Row = row;
            Column = column;
        }

        public GridEXRow Row { get; private set; }
        public GridEXColumn Column { get; private set; }
        /// <summary>The cell's own style, over the row's and the column's.</summary>
        public GridEXFormatStyle FormatStyle { get; set; }

        public object Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                if (Row.Grid != null)
                    Row.Grid.Invalidate();
            }
        }

        public string Text { get { return Column.FormatValue(m_Value); } }

        internal void Load(object value) { m_Value = value; }
    }

    public class GridEXCellCollection : IEnumerable<GridEXCell>
    {
        private readonly GridEXRow m_Row;
        private readonly Dictionary<GridEXColumn, GridEXCell> m_Cells = new Dictionary<GridEXColumn, GridEXCell>();

        internal GridEXCellCollection(GridEXRow row) { m_Row = row; }

        public GridEXCell this[GridEXColumn column]
        {
            get
            {
                GridEXCell c;
                if (!m_Cells.TryGetValue(column, out c))
                    m_Cells[column] = c = new GridEXCell(m_Row, column);
                return c;
            }
        }

        /// <summary>
        /// The cell of the column with this key. A key the table does not have yet becomes a new
        /// unbound column, so values that row loaders compute are shown even without a layout.
        /// </summary>
        public GridEXCell this[string key]
        {
            get
            {
                var col = m_Row.Grid.RootTable.Columns[key] ?? m_Row.Grid.AddUnboundColumn(key);
                return this[col];
            }
        }

        public GridEXCell this[int index] { get { return this[m_Row.Grid.RootTable.Columns[index]]; } }

        public int Count { get { return m_Row.Grid.RootTable.Columns.Count; } }

        public IEnumerator<GridEXCell> GetEnumerator()
        {
            foreach (var col in m_Row.Grid.RootTable.Columns)
                yield return this[col];
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// A record row (bound to one item of the data source) or a group row (holding the rows whose
    /// grouped column has one value).
    /// </summary>
    public class GridEXRow
    {
        internal readonly List<GridEXRow> Children = new List<GridEXRow>();
        internal int Level;
        internal string GroupPath;
        internal bool IsExpanded = true;

        internal GridEXRow(GridEX grid, RowType type, object dataRow, int rowIndex)
        {
            Grid = grid;
            RowType = type;
            DataRow = dataRow;
            RowIndex = rowIndex;
            Cells = new GridEXCellCollection(this);
        }

        internal GridEX Grid { get; private set; }
        public RowType RowType { get; private set; }
        /// <summary>The bound item; null for a group row.</summary>
        public object DataRow { get; private set; }
        /// <summary>Index of the item in the data source; -1 for a group row.</summary>
        public int RowIndex { get; private set; }
        public GridEXCellCollection Cells { get; private set; }
        /// <summary>A style over the grid's row style for this row alone.</summary>
        public GridEXFormatStyle RowStyle { get; set; }
        /// <summary>The group row that holds this row, or null at the top.</summary>
        public GridEXRow Group { get; internal set; }
        public GridEXColumn GroupColumn { get; internal set; }
        public object GroupValue { get; internal set; }

        public string GroupCaption
        {
            get { return GroupColumn == null ? null : GroupColumn.Caption + ": " + GroupColumn.FormatValue(GroupValue); }
        }

        /// <summary>Place of the row among the shown rows; -1 when hidden in a collapsed group.</summary>
        public int Position { get { return Grid.PositionOf(this); } }

        /// <summary>
        /// For a group row, whether it shows its rows; for a record row, whether every group that
        /// holds it is expanded.
        /// </summary>
        public bool Expanded
        {
            get
            {
                if (RowType == RowType.GroupHeader && !Grid.GroupExpanded(this))
                    return false;
                return Group == null || Group.Expanded;
            }
            set
            {
                if (value) Expand(); else Collapse();
            }
        }

        /// <summary>Expands this group row and the groups that hold it.</summary>
        public void Expand()
        {
            for (var r = RowType == RowType.GroupHeader ? this : Group; r != null; r = r.Group)
                r.IsExpanded = true;
            Grid.OnExpandChanged();
        }

        public void Collapse()
        {
            if (RowType != RowType.GroupHeader) return;
            IsExpanded = false;
            Grid.OnExpandChanged();
        }

        public GridEXRow[] GetChildRows()
        {
            return Children.ToArray();
        }

        internal static int CompareValues(object a, object b)
        {
            if (a == null || a is DBNull) return (b == null || b is DBNull) ? 0 : -1;
            if (b == null || b is DBNull) return 1;
            try
            {
                if (a.GetType() != b.GetType() && a is IConvertible && b is IConvertible)
                    b = Convert.ChangeType(b, a.GetType(), CultureInfo.InvariantCulture);
                var ca = a as IComparable;
                if (ca != null)
                    return ca.CompareTo(b);
            }
            catch (Exception)
            {
            }
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
        }
    }

    public class GridEXSelectedItem
    {
        private readonly GridEXRow m_Row;
        internal GridEXSelectedItem(GridEXRow row) { m_Row = row; }
        public RowType RowType { get { return m_Row.RowType; } }
        public int Position { get { return m_Row.Position; } }
        public GridEXRow GetRow() { return m_Row; }
    }

    public class GridEXSelectedItemCollection : ReadOnlyCollection<GridEXSelectedItem>
    {
        internal GridEXSelectedItemCollection(IList<GridEXSelectedItem> items) : base(items) { }
    }

    /// <summary>
    /// A saved arrangement of the table, as XML:
    /// &lt;GridEXLayoutData&gt;&lt;RootTable Key=".."&gt;&lt;Column Key= DataMember= Caption= Width=
    /// Visible= Position= FormatString= /&gt;...&lt;Group Column= /&gt;&lt;SortKey Column= Order= /&gt;
    /// &lt;/RootTable&gt;&lt;/GridEXLayoutData&gt;
    /// </summary>
    public class GridEXLayout
    {
        public string LayoutString { get; set; }

        internal static string Write(GridEXTable t)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("GridEXLayoutData"));
            var tab = (XmlElement)root.AppendChild(doc.CreateElement("RootTable"));
            if (t.Key != null) tab.SetAttribute("Key", t.Key);
            foreach (var c in t.Columns)
            {
                var e = (XmlElement)tab.AppendChild(doc.CreateElement("Column"));
                e.SetAttribute("Key", c.Key ?? "");
                if (c.Bound) e.SetAttribute("DataMember", c.DataMember);
                e.SetAttribute("Caption", c.Caption ?? "");
                e.SetAttribute("Width", c.Width.ToString(CultureInfo.InvariantCulture));
                e.SetAttribute("Visible", c.Visible ? "true" : "false");
                e.SetAttribute("Position", c.Position.ToString(CultureInfo.InvariantCulture));
                if (!string.IsNullOrEmpty(c.FormatString)) e.SetAttribute("FormatString", c.FormatString);
            }
            foreach (var g in t.Groups)
                ((XmlElement)tab.AppendChild(doc.CreateElement("Group"))).SetAttribute("Column", g.Column.Key);
            foreach (var s in t.SortKeys)
            {
                var e = (XmlElement)tab.AppendChild(doc.CreateElement("SortKey"));
                e.SetAttribute("Column", s.Column.Key);
                e.SetAttribute("Order", s.SortOrder.ToString());
            }
            return doc.OuterXml;
        }

        /// <summary>Replaces the table's columns, groups and sort keys with the layout's.</summary>
        internal static bool Read(string layout, GridEXTable t)
        {
            if (string.IsNullOrEmpty(layout)) return false;
            var doc = new XmlDocument();
            try { doc.LoadXml(layout); }
            catch (XmlException) { return false; }
            var tab = doc.SelectSingleNode("/GridEXLayoutData/RootTable") as XmlElement;
            if (tab == null) return false;
            var cols = new List<GridEXColumn>();
            foreach (XmlElement e in tab.SelectNodes("Column"))
            {
                var c = new GridEXColumn(e.GetAttribute("Key"));
                if (e.HasAttribute("DataMember")) c.DataMember = e.GetAttribute("DataMember");
                if (e.HasAttribute("Caption")) c.Caption = e.GetAttribute("Caption");
                if (e.HasAttribute("FormatString")) c.FormatString = e.GetAttribute("FormatString");
                int n;
                if (int.TryParse(e.GetAttribute("Width"), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) c.Width = n;
                if (int.TryParse(e.GetAttribute("Position"), NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) c.Position = n;
                c.Visible = e.GetAttribute("Visible") != "false";
                cols.Add(c);
            }
            t.Key = tab.HasAttribute("Key") ? tab.GetAttribute("Key") : null;
            t.SortKeys.Clear();
            t.Groups.Clear();
            t.Columns.Clear();
            t.Columns.AddRange(cols);
            foreach (XmlElement e in tab.SelectNodes("Group"))
            {
                var c = t.Columns[e.GetAttribute("Column")];
                if (c != null) t.Groups.Add(new GridEXGroup(c));
            }
            foreach (XmlElement e in tab.SelectNodes("SortKey"))
            {
                var c = t.Columns[e.GetAttribute("Column")];
                System.Windows.Forms.SortOrder o;
                if (c != null && Enum.TryParse(e.GetAttribute("Order"), out o))
                    t.SortKeys.Add(new GridEXSortKey(c, o));
            }
            return true;
        }
    }
}
