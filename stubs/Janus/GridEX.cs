// Stand-in for the third-party Janus.Windows.GridEX grid library: the GridEX control, a drawn grid
// that binds a list, groups and sorts its rows, applies its format styles and conditions, keeps a
// current row and a selection, raises its row events, and loads and saves its layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;

namespace Janus.Windows.GridEX
{
    public class GridEX : Control, ISupportInitialize
    {
        private const int GlyphWidth = 16;

        private object m_DataSource;
        private IList m_List;
        private IBindingList m_BindingList;
        private bool m_Dirty = true;
        private bool m_Building;
        private bool m_NewSource = true;
        private bool m_Initializing;
        private bool m_AutoColumns;
        private int m_Suppress;
        private List<GridEXRow> m_Records = new List<GridEXRow>();
        private List<GridEXRow> m_Top = new List<GridEXRow>();
        private readonly List<GridEXRow> m_Shown = new List<GridEXRow>();
        private readonly Dictionary<GridEXRow, int> m_Positions = new Dictionary<GridEXRow, int>();
        private readonly Dictionary<string, bool> m_GroupState = new Dictionary<string, bool>();
        private List<GridEXRow> m_Selected = new List<GridEXRow>();
        private GridEXRow m_Current;
        private GridEXColumn m_CurrentColumn;
        private GridEXLayout m_DesignTimeLayout;
        private readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();
        private string m_BuiltInTextsData;
        private readonly VScrollBar m_VScroll = new VScrollBar();
        private readonly HScrollBar m_HScroll = new HScrollBar();
        private readonly ToolTip m_ToolTip = new ToolTip();
        private string m_ToolTipText;
        private GridEXColumn m_ResizeCol;
        private int m_ResizeX, m_ResizeWidth;
        private GridEXColumn m_DragCol;

        public GridEX()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.Selectable | ControlStyles.UserMouse, true);
            BackColor = SystemColors.Window;
            RootTable = new GridEXTable(this);
            RowFormatStyle = NewStyle();
            HeaderFormatStyle = NewStyle();
            GroupRowFormatStyle = NewStyle();
            SelectedFormatStyle = NewStyle();
            FocusCellFormatStyle = NewStyle();
            AllowColumnDrag = true;
            GroupByBoxVisible = true;
            ThemedAreas = ThemedArea.Headers;
            CellToolTip = CellToolTip.TruncatedText;
            m_VScroll.Visible = m_HScroll.Visible = false;
            m_VScroll.ValueChanged += (s, e) => Invalidate();
            m_HScroll.ValueChanged += (s, e) => Invalidate();
            Controls.Add(m_VScroll);
            Controls.Add(m_HScroll);
        }

        private GridEXFormatStyle NewStyle()
        {
            var s = new GridEXFormatStyle();
            s.Changed += (o, e) => Invalidate();
            return s;
        }

        #region Events
        public event RowActionEventHandler RowDoubleClick;
        /// <summary>Raised for each row as the grid builds it, so its cells can be filled.</summary>
        public event RowLoadEventHandler LoadingRow;
        public event EventHandler CurrentCellChanged;
        public event EventHandler SelectionChanged;

        protected virtual void OnRowDoubleClick(RowActionEventArgs e)
        {
            if (RowDoubleClick != null) RowDoubleClick(this, e);
        }

        protected virtual void OnLoadingRow(RowLoadEventArgs e)
        {
            if (LoadingRow != null) LoadingRow(this, e);
        }

        /// <summary>True while the rows are rebuilt from the data source (the current row then moves by itself).</summary>
        protected bool BuildingRows { get { return m_Building; } }

        protected virtual void OnCurrentCellChanged(EventArgs e)
        {
            if (CurrentCellChanged != null) CurrentCellChanged(this, e);
        }

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            if (SelectionChanged != null) SelectionChanged(this, e);
        }
        #endregion

        #region Properties
        public GridEXTable RootTable { get; private set; }
        public GridEXFormatStyle RowFormatStyle { get; private set; }
        public GridEXFormatStyle HeaderFormatStyle { get; private set; }
        public GridEXFormatStyle GroupRowFormatStyle { get; private set; }
        public GridEXFormatStyle SelectedFormatStyle { get; private set; }
        public GridEXFormatStyle FocusCellFormatStyle { get; private set; }

        /// <summary>Whether a column header can be dragged to another place.</summary>
        public bool AllowColumnDrag { get; set; }
        /// <summary>Cells are shown, not edited: the grid has no editor.</summary>
        public InheritableBoolean AllowEdit { get; set; }
        /// <summary>
        /// CardBorders and ExpandableCards are only stored in this stub: nothing here reads them,
        /// and it draws every row as a grid line with no card view, whereas the library uses them
        /// to draw and expand its cards.
        /// </summary>
        public bool CardBorders { get; set; }
        public bool ExpandableCards { get; set; }
        public CellToolTip CellToolTip { get; set; }
        public ColumnAutoSizeMode ColumnAutoSizeMode { get; set; }
        public int FrozenColumns { get; set; }
        public bool MultiSelect { get; set; }

        private InheritableBoolean m_ExpandableGroups;
        /// <summary>False keeps every group expanded and hides the expand glyphs.</summary>
        public InheritableBoolean ExpandableGroups
        {
            get { return m_ExpandableGroups; }
            set { m_ExpandableGroups = value; OnExpandChanged(); }
        }

        private bool m_GroupByBoxVisible;
        public bool GroupByBoxVisible
        {
            get { return m_GroupByBoxVisible; }
            set { m_GroupByBoxVisible = value; PerformLayout(); Invalidate(); }
        }

        private ThemedArea m_ThemedAreas;
        public ThemedArea ThemedAreas { get { return m_ThemedAreas; } set { m_ThemedAreas = value; Invalidate(); } }
        public GroupMode GroupMode { get; set; }
        private HideSelection m_HideSelection;
        public HideSelection HideSelection { get { return m_HideSelection; } set { m_HideSelection = value; Invalidate(); } }
        private bool m_CompatibleText;
        public bool UseCompatibleTextRendering { get { return m_CompatibleText; } set { m_CompatibleText = value; Invalidate(); } }

        /// <summary>Texts the grid shows, as XML: &lt;LocalizableData&gt;&lt;GroupByBoxInfo&gt;...</summary>
        public string BuiltInTextsData
        {
            get { return m_BuiltInTextsData; }
            set
            {
                m_BuiltInTextsData = value;
                m_Texts.Clear();
                if (string.IsNullOrEmpty(value)) return;
                var doc = new XmlDocument();
                try { doc.LoadXml(value); }
                catch (XmlException) { return; }
                foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                    if (n is XmlElement)
                        m_Texts[n.Name] = n.InnerText;
                Invalidate();
            }
        }

        public object DataSource
        {
            get { return m_DataSource; }
            set
            {
                if (m_BindingList != null)
                    m_BindingList.ListChanged -= HandleListChanged;
                m_DataSource = value;
                m_List = value == null ? null : ListBindingHelper.GetList(value) as IList;
                m_BindingList = m_List as IBindingList;
                if (m_BindingList != null)
                    m_BindingList.ListChanged += HandleListChanged;
                if (m_AutoColumns)
                {
                    m_AutoColumns = false;
                    Suppressed(() => RootTable.Columns.Clear());
                }
                m_NewSource = true;
                EnsureColumns();
                Refetch();
            }
        }

        /// <summary>Without columns, the grid takes one column per property of the bound items.</summary>
        private void EnsureColumns()
        {
            if (m_Initializing || RootTable.Columns.Count > 0 || m_DataSource == null) return;
            var props = ListBindingHelper.GetListItemProperties(m_DataSource);
            if (props == null) return;
            Suppressed(() =>
            {
                foreach (PropertyDescriptor pd in props)
                    RootTable.Columns.Add(new GridEXColumn(pd.Name, pd.Name) { Caption = pd.DisplayName });
            });
            m_AutoColumns = true;
        }

        public GridEXLayout DesignTimeLayout
        {
            get { return m_DesignTimeLayout; }
            set
            {
                m_DesignTimeLayout = value;
                if (!m_Initializing && value != null)
                    LoadLayout(value);
            }
        }

        public GridEXRow CurrentRow
        {
            get { EnsureRows(); return m_Current; }
            set { EnsureRows(); SetCurrent(value, m_CurrentColumn, true); }
        }

        public GridEXColumn CurrentColumn
        {
            get { return m_CurrentColumn; }
            set { EnsureRows(); SetCurrent(m_Current, value, false); }
        }

        /// <summary>Position of the current row among the shown rows; out of range leaves no current row.</summary>
        public int Row
        {
            get { EnsureRows(); return m_Current == null ? -1 : PositionOf(m_Current); }
            set
            {
                EnsureRows();
                var r = value >= 0 && value < m_Shown.Count ? m_Shown[value] : null;
                SetCurrent(r, m_CurrentColumn, true);
            }
        }

        /// <summary>Position of the first row in view.</summary>
        public int FirstRow
        {
            get { EnsureRows(); return m_VScroll.Visible ? m_VScroll.Value : 0; }
            set
            {
                EnsureRows();
                if (!m_VScroll.Visible) return;
                m_VScroll.Value = Math.Max(0, Math.Min(value, m_VScroll.Maximum - m_VScroll.LargeChange + 1));
            }
        }

        public int RowCount { get { EnsureRows(); return m_Shown.Count; } }

        public GridEXSelectedItemCollection SelectedItems
        {
            get
            {
                EnsureRows();
                return new GridEXSelectedItemCollection(m_Selected.Select(r => new GridEXSelectedItem(r)).ToList());
            }
        }
        #endregion

        #region Rows
        /// <summary>Rebuilds the rows from the data source at the next use.</summary>
        public void Refetch()
        {
            if (m_Suppress > 0) return;
            m_Dirty = true;
            if (!m_Building)
                Invalidate();
        }

        public GridEXRow GetRow()
        {
            return CurrentRow;
        }

        public GridEXRow GetRow(int position)
        {
            EnsureRows();
            return position >= 0 && position < m_Shown.Count ? m_Shown[position] : null;
        }

        /// <summary>The top rows: the group rows of the first group, or the records when ungrouped.</summary>
        public GridEXRow[] GetRows()
        {
            EnsureRows();
            return m_Top.ToArray();
        }

        /// <summary>Every record row, in the order shown.</summary>
        public GridEXRow[] GetDataRows()
        {
            EnsureRows();
            return m_Records.ToArray();
        }

        /// <summary>Makes current the record of this index in the data source, opening its groups.</summary>
        public void MoveToRowIndex(int rowIndex)
        {
            EnsureRows();
            var row = m_Records.FirstOrDefault(r => r.RowIndex == rowIndex);
            if (row == null) return;
            if (!row.Expanded)
                row.Expand();
            SetCurrent(row, m_CurrentColumn, true);
        }

        public void EnsureVisible(int position)
        {
            EnsureRows();
            if (position < 0 || position >= m_Shown.Count || !m_VScroll.Visible) return;
            int first = m_VScroll.Value, n = VisibleRowCapacity();
            if (position < first)
                FirstRow = position;
            else if (position >= first + n)
                FirstRow = position - n + 1;
        }

        public void ExpandGroups()
        {
            SetAllGroups(true);
        }

        public void CollapseGroups()
        {
            SetAllGroups(false);
        }

        private void SetAllGroups(bool expanded)
        {
            EnsureRows();
            foreach (var g in AllGroups(m_Top))
                g.IsExpanded = expanded;
            OnExpandChanged();
        }

        private static IEnumerable<GridEXRow> AllGroups(List<GridEXRow> rows)
        {
            foreach (var r in rows)
            {
                if (r.RowType != RowType.GroupHeader) continue;
                yield return r;
                foreach (var c in AllGroups(r.Children))
                    yield return c;
            }
        }

        public GridEXLayout GetLayout()
        {
            return new GridEXLayout { LayoutString = GridEXLayout.Write(RootTable) };
        }

        /// <summary>Takes the columns, groups and sort keys of the layout; an unreadable layout changes nothing.</summary>
        public void LoadLayout(GridEXLayout layout)
        {
            if (layout == null) return;
            bool ok = false;
            Suppressed(() => ok = GridEXLayout.Read(layout.LayoutString, RootTable));
            if (!ok) return;
            m_AutoColumns = false;
            Refetch();
            PerformLayout();
        }

        internal int PositionOf(GridEXRow row)
        {
            EnsureRows();
            int p;
            return m_Positions.TryGetValue(row, out p) ? p : -1;
        }

        internal bool GroupExpanded(GridEXRow g)
        {
            return m_ExpandableGroups == InheritableBoolean.False || g.IsExpanded;
        }

        internal GridEXColumn AddUnboundColumn(string key)
        {
            var col = new GridEXColumn(key);
            Suppressed(() => RootTable.Columns.Add(col));
            OnColumnsChanged();
            return col;
        }

        internal void OnColumnsChanged()
        {
            if (m_Building) return;
            PerformLayout();
            Invalidate();
        }

        internal void OnExpandChanged()
        {
            if (m_Dirty || m_Building) return;
            foreach (var g in AllGroups(m_Top))
                m_GroupState[g.GroupPath] = g.IsExpanded;
            Flatten();
            // A current row hidden in a collapsed group hands the place to its visible group row.
            var cur = m_Current;
            while (cur != null && !m_Positions.ContainsKey(cur))
                cur = cur.Group;
            if (cur != m_Current)
                SetCurrent(cur, m_CurrentColumn, true);
            PerformLayout();
            Invalidate();
        }

        private void Suppressed(Action a)
        {
            m_Suppress++;
            try { a(); }
            finally { m_Suppress--; }
        }

        private void HandleListChanged(object sender, ListChangedEventArgs e)
        {
            Refetch();
        }

        private void EnsureRows()
        {
            if (!m_Dirty || m_Building || m_Initializing) return;
            m_Dirty = false;
            m_Building = true;
            try
            {
                BuildRows();
            }
            finally
            {
                m_Building = false;
            }
            PerformLayout();
        }

        private void BuildRows()
        {
            var old = m_Current;
            int oldPos = old == null ? -1 : m_Shown.IndexOf(old);
            var selData = new HashSet<object>(m_Selected.Where(r => r.DataRow != null).Select(r => r.DataRow));
            var selGroups = new HashSet<string>(m_Selected.Where(r => r.GroupPath != null).Select(r => r.GroupPath));

            EnsureColumns();
            var props = m_DataSource == null ? null : ListBindingHelper.GetListItemProperties(m_DataSource);

            var records = new List<GridEXRow>();
            if (m_List != null)
            {
                var bound = new List<KeyValuePair<GridEXColumn, PropertyDescriptor>>();
                foreach (var c in RootTable.Columns)
                {
                    var pd = c.Bound && props != null ? props.Find(c.DataMember, true) : null;
                    if (pd != null)
                        bound.Add(new KeyValuePair<GridEXColumn, PropertyDescriptor>(c, pd));
                }
                for (int i = 0; i < m_List.Count; i++)
                {
                    var item = m_List[i];
                    var row = new GridEXRow(this, RowType.Record, item, i);
                    foreach (var b in bound)
                    {
                        object v;
                        try { v = b.Value.GetValue(item); }
                        catch (Exception) { v = null; }
                        row.Cells[b.Key].Load(v);
                    }
                    records.Add(row);
                    OnLoadingRow(new RowLoadEventArgs(row));
                }
            }
            m_Records = Sort(records);
            m_Top = Group(m_Records, 0, null, "");
            Flatten();
            if (m_AutoColumns && ColumnAutoSizeMode == ColumnAutoSizeMode.DiaplayedCellsAndHeader && m_NewSource)
                AutoSizeColumns();

            GridEXRow cur = null;
            if (m_NewSource)
                cur = m_Shown.FirstOrDefault();
            else if (old != null)
            {
                cur = old.DataRow != null
                    ? m_Records.FirstOrDefault(r => ReferenceEquals(r.DataRow, old.DataRow))
                    : AllGroups(m_Top).FirstOrDefault(g => g.GroupPath == old.GroupPath);
                if (cur == null && m_Shown.Count > 0)
                    cur = m_Shown[Math.Min(Math.Max(oldPos, 0), m_Shown.Count - 1)];
            }
            m_NewSource = false;
            m_Selected = m_Shown.Where(r => r.DataRow != null ? selData.Contains(r.DataRow) : selGroups.Contains(r.GroupPath)).ToList();
            if (cur != null && !m_Selected.Contains(cur))
                m_Selected = new List<GridEXRow> { cur };
            var changed = cur != old;
            m_Current = cur;
            if (changed)
            {
                OnCurrentCellChanged(EventArgs.Empty);
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        private List<GridEXRow> Sort(List<GridEXRow> rows)
        {
            var keys = RootTable.SortKeys.Where(k => k.Column != null && k.SortOrder != SortOrder.None).ToList();
            if (keys.Count == 0) return rows;
            var idx = rows.Select((r, i) => new KeyValuePair<GridEXRow, int>(r, i)).ToList();
            idx.Sort((a, b) =>
            {
                foreach (var k in keys)
                {
                    int c = GridEXRow.CompareValues(a.Key.Cells[k.Column].Value, b.Key.Cells[k.Column].Value);
                    if (c != 0) return k.SortOrder == SortOrder.Descending ? -c : c;
                }
                return a.Value.CompareTo(b.Value);
            });
            return idx.Select(p => p.Key).ToList();
        }

        private List<GridEXRow> Group(List<GridEXRow> rows, int level, GridEXRow parent, string path)
        {
            if (level >= RootTable.Groups.Count || RootTable.Groups[level].Column == null)
            {
                foreach (var r in rows)
                {
                    r.Group = parent;
                    r.Level = level;
                }
                return rows;
            }
            var col = RootTable.Groups[level].Column;
            var groups = new List<GridEXRow>();
            var byValue = new Dictionary<object, GridEXRow>();
            foreach (var r in rows)
            {
                var v = r.Cells[col].Value ?? DBNull.Value;
                GridEXRow g;
                if (!byValue.TryGetValue(v, out g))
                {
                    g = new GridEXRow(this, RowType.GroupHeader, null, -1);
                    g.GroupColumn = col;
                    g.GroupValue = v is DBNull ? null : v;
                    g.Level = level;
                    g.Group = parent;
                    g.GroupPath = path + "\u0001" + col.Key + "=" + Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                    bool e;
                    g.IsExpanded = m_GroupState.TryGetValue(g.GroupPath, out e) ? e : GroupMode != GroupMode.Collapsed;
                    byValue[v] = g;
                    groups.Add(g);
                }
                g.Children.Add(r);
            }
            groups.Sort((a, b) => GridEXRow.CompareValues(a.GroupValue, b.GroupValue));
            foreach (var g in groups)
            {
                var kids = Group(new List<GridEXRow>(g.Children), level + 1, g, g.GroupPath);
                g.Children.Clear();
                g.Children.AddRange(kids);
                OnLoadingRow(new RowLoadEventArgs(g));
            }
            return groups;
        }

        private void Flatten()
        {
            m_Shown.Clear();
            m_Positions.Clear();
            AddShown(m_Top);
        }

        private void AddShown(List<GridEXRow> rows)
        {
            foreach (var r in rows)
            {
                m_Positions[r] = m_Shown.Count;
                m_Shown.Add(r);
                if (r.RowType == RowType.GroupHeader && GroupExpanded(r))
                    AddShown(r.Children);
            }
        }

        private void SetCurrent(GridEXRow row, GridEXColumn col, bool select)
        {
            bool selChanged = false;
            if (select)
            {
                var sel = row == null ? new List<GridEXRow>() : new List<GridEXRow> { row };
                selChanged = !sel.SequenceEqual(m_Selected);
                m_Selected = sel;
            }
            bool changed = row != m_Current || col != m_CurrentColumn;
            m_Current = row;
            m_CurrentColumn = col;
            if (row != null)
                EnsureVisible(PositionOf(row));
            Invalidate();
            if (changed)
                OnCurrentCellChanged(EventArgs.Empty);
            if (selChanged)
                OnSelectionChanged(EventArgs.Empty);
        }
        #endregion

        #region Geometry
        private Font RowFont { get { return RowFormatStyle.Font ?? Font; } }
        private int RowHeight { get { return RowFont.Height + 6; } }
        private int HeaderHeight { get { return (HeaderFormatStyle.Font ?? Font).Height + 8; } }
        private int GroupBoxHeight { get { return m_GroupByBoxVisible ? Font.Height + 14 : 0; } }
        private bool Rtl { get { return RightToLeft == RightToLeft.Yes; } }
        private int Indent { get { return RootTable.Groups.Count * GlyphWidth; } }

        private Rectangle DataRect
        {
            get
            {
                var r = ClientRectangle;
                if (m_VScroll.Visible)
                {
                    r.Width -= m_VScroll.Width;
                    if (Rtl) r.X += m_VScroll.Width;
                }
                if (m_HScroll.Visible)
                    r.Height -= m_HScroll.Height;
                return r;
            }
        }

        private int RowsTop { get { return DataRect.Top + GroupBoxHeight + HeaderHeight; } }

        private int VisibleRowCapacity()
        {
            return Math.Max(1, (DataRect.Bottom - RowsTop) / RowHeight);
        }

        private int TotalWidth()
        {
            return Indent + RootTable.DisplayColumns().Sum(c => c.Width);
        }

        private Rectangle Mirror(Rectangle r)
        {
            if (!Rtl) return r;
            var d = DataRect;
            return new Rectangle(d.Left + d.Right - r.Right, r.Y, r.Width, r.Height);
        }

        /// <summary>Columns in display order with their bounds; frozen columns do not scroll.</summary>
        private List<KeyValuePair<GridEXColumn, Rectangle>> ColumnBounds(int top, int height)
        {
            var res = new List<KeyValuePair<GridEXColumn, Rectangle>>();
            var d = DataRect;
            int x = Indent, scroll = m_HScroll.Visible ? m_HScroll.Value : 0;
            var cols = RootTable.DisplayColumns();
            for (int i = 0; i < cols.Count; i++)
            {
                int lx = i < FrozenColumns ? x : x - scroll;
                res.Add(new KeyValuePair<GridEXColumn, Rectangle>(cols[i], Mirror(new Rectangle(d.Left + lx, top, cols[i].Width, height))));
                x += cols[i].Width;
            }
            return res;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (m_VScroll == null) return;
            int rows = m_Dirty ? 0 : m_Shown.Count;
            int sw = SystemInformation.VerticalScrollBarWidth, sh = SystemInformation.HorizontalScrollBarHeight;
            int avail = ClientSize.Height - GroupBoxHeight - HeaderHeight;
            bool v = rows * RowHeight > avail;
            bool h = TotalWidth() > ClientSize.Width - (v ? sw : 0);
            if (h && !v)
                v = rows * RowHeight > avail - sh;
            m_VScroll.Visible = v;
            m_HScroll.Visible = h;
            int hh = h ? sh : 0;
            m_VScroll.SetBounds(Rtl ? 0 : ClientSize.Width - sw, 0, sw, Math.Max(0, ClientSize.Height - hh));
            m_HScroll.SetBounds(Rtl && v ? sw : 0, ClientSize.Height - sh, Math.Max(0, ClientSize.Width - (v ? sw : 0)), sh);
            if (v)
            {
                int cap = VisibleRowCapacity();
                m_VScroll.Maximum = Math.Max(0, rows - 1);
                m_VScroll.LargeChange = cap;
                m_VScroll.SmallChange = 1;
                m_VScroll.Value = Math.Min(m_VScroll.Value, Math.Max(0, rows - cap));
            }
            else
                m_VScroll.Value = 0;
            if (h)
            {
                m_HScroll.Maximum = TotalWidth();
                m_HScroll.LargeChange = Math.Max(1, DataRect.Width);
                m_HScroll.SmallChange = 20;
                m_HScroll.Value = Math.Min(m_HScroll.Value, Math.Max(0, TotalWidth() - DataRect.Width));
            }
            else
                m_HScroll.Value = 0;
        }
        #endregion

        #region Painting
        private GridEXFormatStyle Compose(params GridEXFormatStyle[] styles)
        {
            var s = new GridEXFormatStyle { BackColor = BackColor, ForeColor = ForeColor, Font = Font, TextAlignment = TextAlignment.Near };
            foreach (var x in styles)
                s.Apply(x);
            return s;
        }

        private bool ShowSelection { get { return m_HideSelection != HideSelection.WithoutFocus || Focused; } }

        protected override void OnPaint(PaintEventArgs e)
        {
            EnsureRows();
            var g = e.Graphics;
            var d = DataRect;
            g.FillRectangle(SystemBrushes.ControlDark, ClientRectangle);
            using (var b = new SolidBrush(BackColor))
                g.FillRectangle(b, d);
            if (m_GroupByBoxVisible)
                PaintGroupByBox(g, new Rectangle(d.Left, d.Top, d.Width, GroupBoxHeight));
            int top = d.Top + GroupBoxHeight;
            var clip = g.Clip;
            g.SetClip(d);
            PaintHeader(g, top);
            int rh = RowHeight, y = RowsTop;
            g.SetClip(Rectangle.FromLTRB(d.Left, y, d.Right, d.Bottom));
            for (int p = m_VScroll.Visible ? m_VScroll.Value : 0; p < m_Shown.Count && y < d.Bottom; p++, y += rh)
            {
                var row = m_Shown[p];
                if (row.RowType == RowType.GroupHeader)
                    PaintGroupRow(g, row, y, rh);
                else
                    PaintRecord(g, row, y, rh);
            }
            g.Clip = clip;
            var drag = ColumnBounds(top, HeaderHeight).FirstOrDefault(c => c.Key == m_DragCol);
            if (m_DragCol != null && drag.Key != null)
                ControlPaint.DrawFocusRectangle(g, drag.Value);
        }

        private void PaintGroupByBox(Graphics g, Rectangle r)
        {
            g.FillRectangle(SystemBrushes.AppWorkspace, r);
            string text;
            if (RootTable.Groups.Count > 0)
                text = string.Join("  >  ", RootTable.Groups.Where(x => x.Column != null).Select(x => x.Column.Caption));
            else if (!m_Texts.TryGetValue("GroupByBoxInfo", out text))
                text = "Drag a column header here to group by that column.";
            DrawText(g, text, Font, SystemColors.ControlLightLight, Rectangle.Inflate(r, -6, 0), TextAlignment.Near);
        }

        private void PaintHeader(Graphics g, int top)
        {
            var s = Compose(new GridEXFormatStyle { BackColor = SystemColors.Control, ForeColor = SystemColors.ControlText }, HeaderFormatStyle);
            var full = new Rectangle(DataRect.Left, top, DataRect.Width, HeaderHeight);
            using (var b = new SolidBrush(s.BackColor))
                g.FillRectangle(b, full);
            bool themed = (m_ThemedAreas & ThemedArea.Headers) != 0 && VisualStyleRenderer.IsSupported;
            foreach (var c in ColumnBounds(top, HeaderHeight))
            {
                var r = c.Value;
                if (themed)
                    new VisualStyleRenderer(VisualStyleElement.Header.Item.Normal).DrawBackground(g, r);
                else
                {
                    using (var b = new SolidBrush(s.BackColor))
                        g.FillRectangle(b, r);
                    if (s.Appearance == Appearance.Raised)
                        ControlPaint.DrawBorder3D(g, r, Border3DStyle.Raised);
                    else
                        ControlPaint.DrawBorder(g, r, SystemColors.ControlDark, ButtonBorderStyle.Solid);
                }
                var k = RootTable.SortKeys.FirstOrDefault(x => x.Column == c.Key);
                var text = c.Key.Caption + (k == null ? "" : k.SortOrder == SortOrder.Descending ? " \u25BC" : " \u25B2");
                DrawText(g, text, s.Font, s.ForeColor, Rectangle.Inflate(r, -3, 0), s.TextAlignment);
            }
        }

        private void PaintGroupRow(Graphics g, GridEXRow row, int y, int rh)
        {
            bool sel = ShowSelection && m_Selected.Contains(row);
            var s = Compose(new GridEXFormatStyle { BackColor = SystemColors.ControlLight }, GroupRowFormatStyle, row.RowStyle, sel ? SelectedFormatStyle : null);
            var d = DataRect;
            int indent = row.Level * GlyphWidth;
            var r = Mirror(new Rectangle(d.Left + indent, y, d.Width - indent, rh));
            using (var b = new SolidBrush(s.BackColor))
                g.FillRectangle(b, r);
            int textStart = indent + 4;
            if (m_ExpandableGroups != InheritableBoolean.False)
            {
                var gr = Mirror(new Rectangle(d.Left + indent + 3, y + (rh - 9) / 2, 9, 9));
                g.FillRectangle(SystemBrushes.Window, gr);
                g.DrawRectangle(SystemPens.ControlDark, gr);
                g.DrawLine(SystemPens.ControlText, gr.Left + 2, gr.Top + 4, gr.Right - 2, gr.Top + 4);
                if (!row.IsExpanded)
                    g.DrawLine(SystemPens.ControlText, gr.Left + 4, gr.Top + 2, gr.Left + 4, gr.Bottom - 2);
                textStart = indent + GlyphWidth;
            }
            var text = row.GroupCaption + " (" + CountRecords(row) + ")";
            DrawText(g, text, s.Font, s.ForeColor, Mirror(new Rectangle(d.Left + textStart, y, d.Width - textStart, rh)), TextAlignment.Near);
            g.DrawLine(SystemPens.ControlDark, r.Left, y + rh - 1, r.Right, y + rh - 1);
        }

        private static int CountRecords(GridEXRow g)
        {
            return g.Children.Sum(c => c.RowType == RowType.GroupHeader ? CountRecords(c) : 1);
        }

        private GridEXFormatStyle RowStyleOf(GridEXRow row)
        {
            var s = Compose(RowFormatStyle);
            foreach (var fc in RootTable.FormatConditions)
                if (fc.Evaluate(row))
                    s.Apply(fc.FormatStyle);
            s.Apply(row.RowStyle);
            return s;
        }

        private void PaintRecord(Graphics g, GridEXRow row, int y, int rh)
        {
            bool sel = ShowSelection && m_Selected.Contains(row);
            var rs = RowStyleOf(row);
            using (var b = new SolidBrush(rs.BackColor))
                g.FillRectangle(b, Mirror(new Rectangle(DataRect.Left + Indent, y, Math.Max(0, TotalWidth() - Indent), rh)));
            var bounds = ColumnBounds(y, rh);
            // Scrolling columns first, so the frozen ones are drawn over them.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < bounds.Count; i++)
                {
                    if ((i < FrozenColumns) != (pass == 1)) continue;
                    var col = bounds[i].Key;
                    var r = bounds[i].Value;
                    var cell = row.Cells[col];
                    var s = Compose(rs, col.CellStyle, cell.FormatStyle, sel ? SelectedFormatStyle : null,
                        sel && col == m_CurrentColumn && row == m_Current ? FocusCellFormatStyle : null);
                    using (var b = new SolidBrush(s.BackColor))
                        g.FillRectangle(b, r);
                    var img = cell.Value as Image;
                    if (img != null)
                        g.DrawImage(img, r.Left + (r.Width - img.Width) / 2, r.Top + (r.Height - img.Height) / 2, img.Width, img.Height);
                    else
                        DrawText(g, cell.Text, s.Font, s.ForeColor, Rectangle.Inflate(r, -3, 0), s.TextAlignment);
                    g.DrawLine(SystemPens.ControlLight, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
                    g.DrawLine(SystemPens.ControlLight, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
                }
            }
        }

        private void DrawText(Graphics g, string text, Font font, Color color, Rectangle r, TextAlignment align)
        {
            bool far = align == TextAlignment.Far;
            if (m_CompatibleText)
            {
                using (var sf = new StringFormat(StringFormatFlags.NoWrap))
                using (var b = new SolidBrush(color))
                {
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Trimming = StringTrimming.EllipsisCharacter;
                    sf.Alignment = align == TextAlignment.Center ? StringAlignment.Center : far ? StringAlignment.Far : StringAlignment.Near;
                    if (Rtl) sf.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                    g.DrawString(text, font, b, r, sf);
                }
                return;
            }
            var f = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
            if (align == TextAlignment.Center)
                f |= TextFormatFlags.HorizontalCenter;
            else
                f |= far != Rtl ? TextFormatFlags.Right : TextFormatFlags.Left;
            if (Rtl) f |= TextFormatFlags.RightToLeft;
            TextRenderer.DrawText(g, text, font, r, color, f);
        }

        /// <summary>Sizes every shown column to its header and the cells in view.</summary>
        public void AutoSizeColumns()
        {
            foreach (var c in RootTable.DisplayColumns())
                AutoSizeColumn(c);
        }

        public void AutoSizeColumn(GridEXColumn col)
        {
            EnsureRows();
            int w = TextRenderer.MeasureText(col.Caption ?? "", HeaderFormatStyle.Font ?? Font).Width + 16;
            int first = m_VScroll.Visible ? m_VScroll.Value : 0;
            foreach (var row in m_Shown.Skip(first).Take(VisibleRowCapacity()).Where(r => r.RowType == RowType.Record))
            {
                var cell = row.Cells[col];
                var img = cell.Value as Image;
                w = Math.Max(w, img != null ? img.Width + 6 : TextRenderer.MeasureText(cell.Text, RowFont).Width + 8);
            }
            col.Width = w;
        }
        #endregion

        #region Mouse and keys
        private class Hit
        {
            public GridArea Area;
            public GridEXRow Row;
            public GridEXColumn Column;
            public Rectangle CellBounds;
            public bool OnGlyph;
            public GridEXColumn Border;
        }

        private Hit HitAt(Point pt)
        {
            EnsureRows();
            var h = new Hit();
            var d = DataRect;
            if (!d.Contains(pt)) return h;
            int top = d.Top + GroupBoxHeight;
            if (pt.Y < top)
            {
                h.Area = GridArea.GroupByBox;
                return h;
            }
            int rh = pt.Y < RowsTop ? HeaderHeight : RowHeight;
            int y = pt.Y < RowsTop ? top : RowsTop + (pt.Y - RowsTop) / rh * rh;
            foreach (var c in ColumnBounds(y, rh))
            {
                if (!c.Value.Contains(pt)) continue;
                h.Column = c.Key;
                h.CellBounds = c.Value;
                int edge = Rtl ? pt.X - c.Value.Left : c.Value.Right - pt.X;
                if (pt.Y < RowsTop && edge <= 3)
                    h.Border = c.Key;
            }
            if (pt.Y < RowsTop)
            {
                h.Area = h.Column != null ? GridArea.ColumnHeader : GridArea.Nothing;
                return h;
            }
            int p = (m_VScroll.Visible ? m_VScroll.Value : 0) + (pt.Y - RowsTop) / rh;
            if (p >= m_Shown.Count) return h;
            h.Row = m_Shown[p];
            if (h.Row.RowType == RowType.GroupHeader)
            {
                h.Area = GridArea.GroupRow;
                var gr = Mirror(new Rectangle(d.Left + h.Row.Level * GlyphWidth, y, GlyphWidth, rh));
                h.OnGlyph = m_ExpandableGroups != InheritableBoolean.False && gr.Contains(pt);
            }
            else if (h.Column != null)
                h.Area = GridArea.Cell;
            return h;
        }

        public GridArea HitTest(int x, int y)
        {
            return HitAt(new Point(x, y)).Area;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            var h = HitAt(e.Location);
            if (e.Button == MouseButtons.Left && h.Border != null)
            {
                m_ResizeCol = h.Border;
                m_ResizeX = e.X;
                m_ResizeWidth = h.Border.Width;
                return;
            }
            if (e.Button == MouseButtons.Left && h.Area == GridArea.ColumnHeader && AllowColumnDrag)
            {
                m_DragCol = h.Column;
                return;
            }
            if (h.Row == null) return;
            if (h.OnGlyph && e.Button == MouseButtons.Left)
            {
                h.Row.Expanded = !h.Row.IsExpanded;
                return;
            }
            if (e.Button == MouseButtons.Right && m_Selected.Contains(h.Row))
            {
                SetCurrent(h.Row, h.Column ?? m_CurrentColumn, false);
                return;
            }
            if (MultiSelect && e.Button == MouseButtons.Left && (ModifierKeys & (Keys.Control | Keys.Shift)) != 0)
            {
                ExtendSelection(h.Row, (ModifierKeys & Keys.Shift) != 0);
                SetCurrent(h.Row, h.Column ?? m_CurrentColumn, false);
                return;
            }
            SetCurrent(h.Row, h.Column ?? m_CurrentColumn, true);
        }

        private void ExtendSelection(GridEXRow row, bool range)
        {
            if (range && m_Current != null)
            {
                int a = PositionOf(m_Current), b = PositionOf(row);
                m_Selected = m_Shown.Skip(Math.Min(a, b)).Take(Math.Abs(a - b) + 1).ToList();
            }
            else if (!m_Selected.Remove(row))
                m_Selected.Add(row);
            OnSelectionChanged(EventArgs.Empty);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_ResizeCol != null)
            {
                m_ResizeCol.Width = Math.Max(8, m_ResizeWidth + (Rtl ? m_ResizeX - e.X : e.X - m_ResizeX));
                return;
            }
            var h = HitAt(e.Location);
            Cursor = h.Border != null ? Cursors.VSplit : Cursors.Default;
            if (m_DragCol != null)
            {
                Invalidate();
                return;
            }
            string tip = null;
            if (CellToolTip == CellToolTip.TruncatedText && h.Area == GridArea.Cell)
            {
                var text = h.Row.Cells[h.Column].Text;
                if (TextRenderer.MeasureText(text, RowFont).Width > h.CellBounds.Width - 6)
                    tip = text;
            }
            if (tip != m_ToolTipText)
            {
                m_ToolTipText = tip;
                m_ToolTip.SetToolTip(this, tip);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            m_ResizeCol = null;
            if (m_DragCol == null) return;
            var target = HitAt(e.Location);
            var drag = m_DragCol;
            m_DragCol = null;
            if (target.Area == GridArea.ColumnHeader && target.Column != drag)
            {
                var cols = RootTable.DisplayColumns();
                int at = cols.IndexOf(target.Column);
                cols.Remove(drag);
                cols.Insert(at, drag);
                for (int i = 0; i < cols.Count; i++)
                    cols[i].Position = i;
            }
            OnColumnsChanged();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button != MouseButtons.Left) return;
            var h = HitAt(e.Location);
            if (h.Border != null)
            {
                if (ColumnAutoSizeMode == ColumnAutoSizeMode.DiaplayedCellsAndHeader)
                    AutoSizeColumn(h.Border);
                return;
            }
            if (h.Row == null || h.OnGlyph) return;
            if (h.Row.RowType == RowType.GroupHeader && m_ExpandableGroups != InheritableBoolean.False)
                h.Row.Expanded = !h.Row.IsExpanded;
            OnRowDoubleClick(new RowActionEventArgs(h.Row));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            FirstRow = FirstRow - Math.Sign(e.Delta) * SystemInformation.MouseWheelScrollLines;
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
                case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            EnsureRows();
            if (m_Shown.Count == 0) return;
            int p = Row, n = VisibleRowCapacity();
            switch (e.KeyCode)
            {
                case Keys.Up: p--; break;
                case Keys.Down: p++; break;
                case Keys.PageUp: p -= n; break;
                case Keys.PageDown: p += n; break;
                case Keys.Home: p = 0; break;
                case Keys.End: p = m_Shown.Count - 1; break;
                case Keys.Left:
                case Keys.Right:
                    if (m_Current != null && m_Current.RowType == RowType.GroupHeader && m_ExpandableGroups != InheritableBoolean.False)
                        m_Current.Expanded = (e.KeyCode == Keys.Right) != Rtl;
                    e.Handled = true;
                    return;
                default:
                    return;
            }
            Row = Math.Max(0, Math.Min(m_Shown.Count - 1, p));
            e.Handled = true;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnRightToLeftChanged(EventArgs e)
        {
            base.OnRightToLeftChanged(e);
            PerformLayout();
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            PerformLayout();
        }
        #endregion

        #region ISupportInitialize
        public void BeginInit()
        {
            m_Initializing = true;
        }

        public void EndInit()
        {
            m_Initializing = false;
            if (m_DesignTimeLayout != null)
                LoadLayout(m_DesignTimeLayout);
            EnsureColumns();
            Refetch();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_BindingList != null)
                    m_BindingList.ListChanged -= HandleListChanged;
                m_ToolTip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
