/*
 * Shows and edits the cluster of whichever view is active on the page, as a sequence of operand
 * and operator elements in a two-column grid. The control keeps its own working Cluster,
 * GridCluster. When the source control raises ClusterChanged, the source's cluster text is parsed
 * into GridCluster and the grid is redrawn. Local edits change GridCluster and then call
 * OnClusterChanged, which pushes the text back to the source and redraws. These edits come from
 * drag-drop, the Delete key, the context menu, the edit dialog and loading a file. SetItemsGrid
 * stores in each cell's Tag the element index that cell stands for, and every edit method reads
 * those Tags back to find its elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Solvelin.Ace.Util;
using Lanralin;
using Lanralin.Core;
using Aochs.MziTrees;

using Solvelin.Ace.Forms;
using Solvelin.Ace.Tools;
using Welvavel.Ocrn.MziViews.Manishtree;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// A clusters viewer control.
    /// </summary>
    [MziControlAttribute("אוכלוסיה", "הצגת אוכלוסיה", "__binoculars.png",
        MziControlUsage.MziWorkBar, "פרטים")]
    class ClusterControl : AceRTControlBase
    {
        /// <summary>
        /// Tag value for both cells of the filter row. It differs from -1, which marks a cell
        /// standing for no element, so delete, replace and selection code can tell the filter row
        /// apart from ordinary rows.
        /// </summary>
        private const int FilterId = -2;

        #region Member Variables

        /// <summary>
        /// Selected index provided by optional index parameter of context
        /// menu items.
        /// </summary>
        private int m_SelectedIndex = -1;

        /// <summary>
        /// Column 0 holds operator text and column 1 operand text. Each cell's Tag is an index into
        /// GridCluster.Elements, -1 or FilterId, and is rebuilt on every SetItemsGrid call.
        /// </summary>
        private DataGridView m_ItemsList;
        private DataGridViewTextBoxColumn m_OperatorColumn;
        private DataGridViewTextBoxColumn m_OperandColumn;
        private Label m_TitleLabel;
        private Panel m_Panel;
        private PictureBox m_DragablePictureBox;
        private Button m_EditClusterbutton;
        /// <summary>
        /// Page whose ActiveControlChanged event is subscribed. It is kept so the handler can be
        /// removed when ChangeMziControl runs again or on Dispose.
        /// </summary>
        private MziPage m_Page;
        private Button m_SaveButton;
        private Button m_OpenButton;
        /// <summary>
        /// Makes the picture box a drag source. HandlePicDSHelperBeforeStartDrag supplies the
        /// dragged data or cancels the drag.
        /// </summary>
        private DragSourceHelper m_PicDragSourceHelper;
        private ToolTip m_ToolTip;

        #endregion

        /// <summary>
        /// The source MziControl of this control.
        /// </summary>
        private AceRTControlBase m_MziControl;

        /// <summary>
        /// Working copy edited by this control. Its ToString text is what OnClusterChanged hands to
        /// m_MziControl, and it is replaced whenever the source's cluster is parsed into it.
        /// </summary>
        private Cluster GridCluster;
           

        /// <summary>
        /// Operators offered for replacing an operator in the cluster.
        /// </summary>
        private List<string> m_OperatorList;

        #region Construction and Initialization

        /// <summary>
        /// c'tor
        /// </summary>
        public ClusterControl()
        {
            // Must run first, because the lines below attach handlers to the grid and picture box
            // it creates.
            InitializeComponent();

            // In the designer only the designer-built children exist: no cluster, operator list or
            // event handlers are created.
            if (this.InDesignMode)
                return;

            GridCluster = new Cluster(CoreClient);

            // Order matters: the ReplaceItem menu command carries a position in this list, and
            // GetOperators builds its menu entries in this order, so index 1 means "-".
            m_OperatorList = new List<string>(
                new String[] { "+", "-", "&" });

            // Right-click handling so the context menu acts on the row under the mouse.
            this.m_ItemsList.CellMouseDown +=
                new DataGridViewCellMouseEventHandler(
                    HandleItemsListCellMouseDown);

            // Delete key removes the selected rows; see HandleKeyUp.
            this.m_ItemsList.KeyUp += new KeyEventHandler(HandleKeyUp);

            // Event when skin changes:
            //
            AceSkinManager.Instance.CurrentSkinChanged +=
                new SkinEventHandler(HandleCurrentSkinChanged);

            // Dragging the picture box exports the whole cluster as text.
            this.m_PicDragSourceHelper = new DragSourceHelper(
                this.m_DragablePictureBox);
            this.m_PicDragSourceHelper.BeforeStartDrag +=
                new DragSourceHelperEventHandler(
                    HandlePicDSHelperBeforeStartDrag);
        }

        /// <summary>
        /// Attaches a new source. A value that is not an AceRTControlBase is ignored and the
        /// current source is kept. The old source's handler is removed before the new one is added,
        /// so only one source feeds GridCluster, and setting the same source twice leaves a single
        /// subscription.
        /// </summary>
        public IMziControl MziControl
        {
            set
            {
                // m_MziControl is possibly an IMziControl only:
                AceRTControlBase mziReportView = value as AceRTControlBase;
                if (mziReportView == null)
                    return;

                if (m_MziControl != null)
                {
                    m_MziControl.ClusterChanged -=
                        HandleControlItemClusterChanged;
                }

                m_MziControl = mziReportView;

                m_MziControl.ClusterChanged +=
                    HandleControlItemClusterChanged;

                MziControlDescription mcd =
                    AceControlsManager.Instance.GetMziControlDescription(m_MziControl);

                // Title combines a fixed prefix with the name from the source's control
                // description.
                m_TitleLabel.Text = "אוכלוסיה של " + mcd.Name;

                // These are shown once a source exists; OnControlActivate hides them again when
                // the active panel has no view.
                m_DragablePictureBox.Visible = true;
                m_EditClusterbutton.Visible = true;
                m_OpenButton.Visible = true;
                m_SaveButton.Visible = true;
                
                try
                {
                    // The grid is not redrawn here: Initialize and HandleActiveControlChanged call
                    // SetItemsGrid right after ChangeMziControl. If parsing fails, the error is
                    // swallowed and GridCluster keeps whatever Parse left.
                    GridCluster.Parse(m_MziControl.Cluster.ToString());
                }
                catch
                {
                    // this call (set_MziControl) can be ahead of
                    // m_MziControl being initialized, in which case
                    // this line would produce a NullReferenceException.
                }
                
                // Goes through the ClusterFileName override, which also writes the same name back
                // to m_MziControl.
                this.ClusterFileName = m_MziControl.ClusterFileName;
            }
        }

        public override string Caption
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Order: skin colours and images first, then attach the source (this needs the page from
        /// MziPage.GetPage), then draw the grid from the parsed cluster.
        /// </summary>
        public override bool Initialize()
        {
            OnSkinChanged();
            ChangeMziControl();
            SetItemsGrid();

            return base.Initialize();
            
        }


        #endregion

        #region Drag over

        /// <summary>
        /// Single-item sources get their whole cluster replaced by the dropped item. Other sources
        /// get the item inserted at the row under the cursor, or appended when the drop is not over
        /// a row.
        /// </summary>
        protected override void HandleDragDrop(object sender, DragEventArgs e)
        {
            IDataObject data = e.Data;

            // HitTest needs grid client coordinates, so the screen cursor position is converted to
            // the grid's own coordinates.
            Point clientPoint =
                m_ItemsList.PointToClient(Cursor.Position);

            if (m_MziControl == null)
                 return;

            if (m_MziControl.IsSingleItem)
            {
                ReplaceItemInCluster(data);
                return;
            }

            // Not a single item control
            //
            DataGridView.HitTestInfo hitTestInfo =
                m_ItemsList.HitTest(clientPoint.X, clientPoint.Y);

            int rowIndex = hitTestInfo.RowIndex;

            // A negative row from HitTest reaches AddDataToCluster as -1, which AddItem treats as
            // append.
            if (rowIndex >= 0)
                AddDataToCluster(rowIndex, data);
            else
                AddDataToCluster(-1, data);
        }

        /// <summary>
        /// A locked control refuses drops outright. Otherwise the base decides the effect, and the
        /// source may still veto data it cannot accept.
        /// </summary>
        protected override void HandleDragOver(object sender, DragEventArgs e)
        {
            if (Locked)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            base.HandleDragOver(sender, e);

            if (m_MziControl == null)
                return;

            if (!m_MziControl.CanAcceptDragDrop(e.Data))
                e.Effect = DragDropEffects.None;
        }
        #endregion

        #region Cluster File Support

        /// <summary>
        /// The file name is mirrored to the source so both report the same saved cluster file.
        /// </summary>
        public override String ClusterFileName
        {
            get { return base.ClusterFileName; }
            set
            {
                base.ClusterFileName = value;

                if (m_MziControl != null)
                    m_MziControl.ClusterFileName = value;
            }
        }
        #endregion

        #region Skinning and Size
        /// <summary>
        /// The single point where local edits reach the source, followed by a redraw. The source is
        /// left untouched when its cluster is null. SetCluster is called only when the texts
        /// differ, so the ClusterChanged round trip back into HandleControlItemClusterChanged
        /// settles after one pass.
        /// </summary>
        protected override void OnClusterChanged()
        {
            String filteredClusterStr = GridCluster.ToString();

            if (m_MziControl != null)
            {
                // As in HandleControlItemClusterChanged, a view with no cluster is left alone.
                if (m_MziControl.Cluster != null &&
                    m_MziControl.Cluster.ToString() != filteredClusterStr)
                {
                    // the "if" avoids re-entrancy
                    //
                    m_MziControl.SetCluster(filteredClusterStr);
                }
                // The file name is pushed even when the cluster text was equal.
                m_MziControl.ClusterFileName = this.ClusterFileName;
            }

            // Always redraws, so the grid Tags match the new element positions before any further
            // edit reads them.
            SetItemsGrid();
        }

        /// <summary>
        /// Uses the parent's draw style, or this control's when it has no parent yet. Any exception
        /// stops the remaining assignments and is only logged, so a failing image load leaves the
        /// later images unset.
        /// </summary>
        protected override void OnSkinChanged()
        {
            DrawStyle drawStyle =
                AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this.Parent ?? this);

            try
            {
                m_ItemsList.BackgroundColor = drawStyle.BackColor;
                m_ItemsList.GridColor = drawStyle.ForeColor;
                this.BackColor = drawStyle.BackColor;
                this.ForeColor = drawStyle.ForeColor;

                m_TitleLabel.BackColor = drawStyle.BackColor;
                m_ItemsList.ForeColor = drawStyle.ForeColor;

                // Seems that setting the grid's background
                // leaves non-set columns with SystemColor.Control.
                //
                int columnCount = m_ItemsList.Columns.Count;

                // Guarded by count, so the grid's column styles are only set for columns that
                // exist.
                if (columnCount > 0)
                    m_ItemsList.Columns[0].DefaultCellStyle.BackColor = drawStyle.BackColor;

                if (columnCount > 1)
                    m_ItemsList.Columns[1].DefaultCellStyle.BackColor = drawStyle.BackColor;

                m_ItemsList.Font = drawStyle.Font;
                
                m_SaveButton.Image = ImageLoader.Load("SaveCluster.png");
                m_OpenButton.Image = ImageLoader.Load("OpenCluster.png");
                m_EditClusterbutton.Image = ImageLoader.Load("EditCluster.png");
                m_DragablePictureBox.Image = ImageLoader.Load("Directions.png");
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex);
            }
        }

        /// <summary>
        /// The skin handler is removed only while the application bar is not disposed. The page and
        /// source handlers are removed so those objects stop calling back into this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !MziGui.Application.AceBar.IsDisposed)
            {
                AceSkinManager.Instance.CurrentSkinChanged -=
                    HandleCurrentSkinChanged;
            }
            if (disposing && m_Page != null)
                m_Page.ActiveControlChanged -= HandleActiveControlChanged;
            if (disposing && m_MziControl != null)
                m_MziControl.ClusterChanged -= HandleControlItemClusterChanged;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only the display is reset: GridCluster and m_MziControl stay as they were. The reset
        /// happens when the active panel holds no article with a current view; with no page, mesh
        /// or active panel nothing changes.
        /// </summary>
        protected override void OnControlActivate(bool firstTime)
        {
            base.OnControlActivate(firstTime);

            if (m_Page != null && m_Page.MziMesh != null && 
                m_Page.MziMesh.ActivePanel != null)
            {
                MziArticle mziArticle = m_Page.MziMesh.ActivePanel.Control as MziArticle;
                if (mziArticle != null && mziArticle.CurrentControlView != null)
                    return;

                this.m_ItemsList.Rows.Clear();
                this.m_TitleLabel.Text = "";
                this.m_DragablePictureBox.Visible = false;
                this.m_EditClusterbutton.Visible = false;
                this.m_OpenButton.Visible = false;
                this.m_SaveButton.Visible = false;
            }
        }
        #endregion

        #region Event Handlers

        private void HandleCurrentSkinChanged(object sender, SkinEventArgs e)
        {
            OnSkinChanged();
        }

        private void HandleActiveControlChanged(object sender, EventArgs e)
        {
            ChangeMziControl();
            SetItemsGrid();
        }

        /// <summary>
        /// A right-click on an unselected row makes it the only selection. A right-click inside an
        /// existing multi-row selection keeps it, so menu commands act on all selected rows; header
        /// clicks (row -1) are ignored.
        /// </summary>
        private void HandleItemsListCellMouseDown(object sender,
                        DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;

            if ((e.RowIndex >= 0) && !m_ItemsList.Rows[e.RowIndex].Selected)
            {
                m_ItemsList.ClearSelection();
                m_ItemsList.Rows[e.RowIndex].Selected = true;
            }
        }

        /// <summary>
        /// The drag payload is the cluster text under the "Cluster" data format; an empty element
        /// list cancels the drag.
        /// </summary>
        private void HandlePicDSHelperBeforeStartDrag(object sender,
            DragSourceHelperEventArgs e)
        {
            // don't start dragging on an empty cluster
            if (GridCluster.Elements.Count == 0)
            {
                e.Cancel = true;
                return;
            }

            DataObject dataObj = new DataObject(
                "Cluster", GridCluster.ToString());

            e.Data = dataObj;
        }

        #endregion

        /// <summary>
        /// Called again on every page ActiveControlChanged, so the handler is removed before it is
        /// re-added to avoid duplicates. With no page, no mesh or no hot article with a view, the
        /// current source is kept.
        /// </summary>
        internal void ChangeMziControl()
        {
            if (m_Page != null)
                m_Page.ActiveControlChanged -= HandleActiveControlChanged;

            MziPage mziPage = MziPage.GetPage(this);
            if (mziPage == null)
                return;

            m_Page = mziPage;

            m_Page.ActiveControlChanged += HandleActiveControlChanged;

            if ((m_Page.MziMesh == null) || m_Page.MziMesh.HotArticle == null)
                return;

            MziArticle article = m_Page.MziMesh.HotArticle;

            if (article != null && article.CurrentControlView != null)
            {
                // Goes through the MziControl setter, which moves the ClusterChanged subscription
                // and reparses.
                this.MziControl = article.CurrentControlView.MziControl;
            }
        }

        /// <summary>
        /// Reacts to edits made in the source. It does not call OnClusterChanged, so nothing is
        /// written back. A parse failure is logged with the offending text, and the grid is still
        /// redrawn from whatever GridCluster holds.
        /// </summary>
        protected void HandleControlItemClusterChanged(object sender, EventArgs e)
        {
            // This handler is only subscribed after m_MziControl is set, so m_MziControl is not
            // null here.
            if ( m_MziControl.Cluster == null)
                return;

            String mziClusterStr = m_MziControl.Cluster.ToString();

            // Try parsing control's cluster
            //
            try
            {
                GridCluster.Parse(mziClusterStr);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "Bad cluster " + mziClusterStr);
            }

            SetItemsGrid();
        }

        /// <summary>
        /// Adds the dragged item(s) to the cluster at the given row.
        /// </summary>
        private void AddDataToCluster(int i, IDataObject data)
        {
            // ItemInfoList must proceed ItemInfo ...
            //
            ItemInfoList itemInfoList =
                data.GetData(typeof(ItemInfoList)) as ItemInfoList;

            // ItemInfo is assigned into an Item variable, so a dropped ItemInfo wins over a plain
            // Item. The list is used only when neither is present.
            ItemInfo toInsert1 = data.GetData(typeof(ItemInfo)) as ItemInfo;

            Item item = data.GetData(typeof(Item)) as Item;
            if (toInsert1 != null)
                item = toInsert1;

            if (item != null)
                AddItem(item, i, 1);
            else if (itemInfoList != null)
            {
                // Each AddItem call ends in OnClusterChanged, which redraws the grid, so every
                // list entry reads row i's Tag afresh after the previous insertion.
                foreach (ItemInfo toInsert2 in itemInfoList)
                    AddItem(toInsert2, i, 1);
            }
        }

        private void ShowFilter()
        {
            m_MziControl.OpenFilterDialog();
        }

        /// <summary>
        /// Replaces the contents of the cluster with the dragged item (for
        /// single item controls).
        /// </summary>
        private void ReplaceItemInCluster(IDataObject data)
        {
            // Same precedence as AddDataToCluster: ItemInfo over Item. Data with neither leaves
            // the cluster unchanged.
            Item item = data.GetData(typeof(Item)) as Item;

            ItemInfo itemInfo;
            if ((itemInfo = data.GetData(typeof(ItemInfo)) as ItemInfo) != null)
                item = itemInfo;

            if (item == null)
                return;

            // The cluster is emptied first so it holds exactly the dropped item before syncing.
            GridCluster.Clear();
            GridCluster.Add(item);
            OnClusterChanged();
        }

        /// <summary>
        /// Updates the items displayed in the cluster grid.
        /// </summary>
        private void SetItemsGrid()
        {
            try
            {
                // Grid rows may only be touched on the UI thread, so an off-thread call re-posts
                // itself through the application bar and returns. Exceptions from this check are
                // swallowed, and drawing then continues on the calling thread.
                if (AceBase.Application.AceBar.InvokeRequired)
                {
                    Action action = delegate() { SetItemsGrid(); /* re-enter */ };
                    AceBase.Application.AceBar.BeginInvoke(action);
                    return;
                }
            }
            catch
            {
            }
            m_ItemsList.Rows.Clear();

            // An empty element list shows no rows at all, not even the filter row.
            if (GridCluster.Elements.Count == 0)
                return;

            // Row 0 is created up front with both Tags -1 so a leading operand fills its operand
            // cell. For [A, +, B, -, C] the Tags come out as (-1,0), (1,2), (3,4).
            int rowIndex = m_ItemsList.Rows.Add();
            DataGridViewRow dataGridViewRow = m_ItemsList.Rows[rowIndex];
            dataGridViewRow.Cells[0].Tag = dataGridViewRow.Cells[1].Tag = -1;

            bool minusCoalesce = false;
            bool minusBlock = false;
            int elemIndex = 0;
            foreach (ClusterElement elem in GridCluster.Elements)
            {
                if (elem.Kind == ClusterElementKind.Operator)
                {
                    string sym = OperatorToHeb(elem.Symbol);

                    // These two operators get a row of their own. The operator index is stored in
                    // the operand cell's Tag, column 0's Tag is -1, and the next operand starts a
                    // new row.
                    if (elem.Symbol == "$&" ||
                        elem.Symbol == "$+")
                    {
                        if (dataGridViewRow == null)
                        {
                            rowIndex = m_ItemsList.Rows.Add();
                            dataGridViewRow = m_ItemsList.Rows[rowIndex];
                        }
                        dataGridViewRow.Cells[0].Value = sym;
                        dataGridViewRow.Cells[1].Tag = elemIndex;
                        dataGridViewRow.Cells[0].Tag = -1;

                        ++elemIndex;
                        dataGridViewRow = null;
                    }
                    else
                    {
                        // A "<" opens one row for a whole run of reorder blocks. A "<" whose
                        // previous operator was also "<" adds no row, so [<, x, <, y] shows a
                        // single row tagged 0.
                        minusBlock = (elem.Symbol == "<");
                        if (!minusCoalesce && minusBlock != false ||
                            !minusBlock)
                        {
                            // An operator at index 0 reuses the pre-created row 0 instead of
                            // adding one.
                            if (elemIndex > 0)
                                rowIndex = m_ItemsList.Rows.Add();

                            dataGridViewRow = m_ItemsList.Rows[rowIndex];

                            dataGridViewRow.Cells[0].Value = sym;
                            dataGridViewRow.Cells[0].Tag = elemIndex;
                        }
                        // minusBlock stays set until the next operator outside "$&" and "$+"
                        // resets it, and it hides every operand met meanwhile.
                        minusCoalesce = minusBlock;
                        ++elemIndex;
                    }
                }
                else if (minusBlock)
                {
                    // Operands inside a reorder block are not shown but are still counted, so
                    // later Tags stay aligned with Elements.
                    ++elemIndex;
                }
                else
                {
                    // replace the symbol by the item name if known
                    string item = elem.Symbol;
                    // Unit indexes and links show the name CoreClient reports. An empty or missing
                    // name falls back to the raw symbol.
                    if (elem.Kind == ClusterElementKind.UnitIndex ||
                        elem.Kind == ClusterElementKind.Link)
                    {
                        string itemName = CoreClient.GetItemName(elem.Symbol);
                        if (!string.IsNullOrEmpty(itemName))
                            item = itemName;
                    }

                    if (dataGridViewRow != null)
                    {
                        dataGridViewRow.Cells[1].Value = item;
                        dataGridViewRow.Cells[1].Tag = elemIndex++;

                    }
                    else
                    {
                        // An operand with no pending operator row gets a row with the join text
                        // and column-0 Tag -1. For [A, B], B's row has Tags (-1,1).
                        // ReplaceOperator later recognises such rows by this text.
                        rowIndex = m_ItemsList.Rows.Add();
                        dataGridViewRow = m_ItemsList.Rows[rowIndex];

                        dataGridViewRow.Cells[0].Value = "וגם";
                        dataGridViewRow.Cells[1].Value = item;
                        dataGridViewRow.Cells[0].Tag = -1;
                        dataGridViewRow.Cells[1].Tag = elemIndex++;
                    }
                    dataGridViewRow = null;
                }
            }

            // Filter:
            //
            ExpNode filter = GridCluster.Filter;
            // The filter has no element index, so both cells get FilterId, and delete, replace and
            // selection checks detect it by that value.
            if (filter != null)
            {
                rowIndex = m_ItemsList.Rows.Add();
                dataGridViewRow = m_ItemsList.Rows[rowIndex];

                dataGridViewRow.Cells[0].Value = "וגם";
                dataGridViewRow.Cells[1].Value = "חיתוך";
                dataGridViewRow.Cells[0].Tag = FilterId; // no Operator
                dataGridViewRow.Cells[1].Tag = FilterId;
            }
        }

        /// <summary>
        /// Returns the Hebrew text of an operator
        /// </summary>
        private static string OperatorToHeb(string symbol)
        {
            // Symbols not listed are shown unchanged. "+" maps to the same join text used for
            // implicit joins, which ReplaceOperator matches by value.
            string heb = symbol;
            switch (symbol)
            {
            case "+": 
                heb = "וגם";
                break;
            case "-":
                heb = "פחות";
                break;
            case "<":
                heb = "מיון מחדש";
                break;
            case "$&":
                heb = "בחיתוך עם החשבון";
                break;
            case "$+":
                heb = "איחוד עם החשבון";
                break;
            case "/":
                heb = "ועוד";
                break;
            case "&":
                heb = "בחיתוך";
                break;
            }
            return heb;
        }


        /// <summary>
        /// MenuClick passes cell 0. A Tag naming an operator element has its symbol replaced. A
        /// cell showing the join text without such a Tag is an implicit join: the new operator is
        /// inserted before the operand named by that row's column-1 Tag, so for [A, B] choosing "-"
        /// on row 1 gives [A, -, B]. Any other cell changes nothing.
        /// </summary>
        private void ReplaceOperator(string symbol, int rowIndex, int cellIndex)
        {
            int index = (int)m_ItemsList.Rows[rowIndex].Cells[cellIndex].Tag;

            if (index == FilterId)
                throw new AceException(
                    "ReplaceOperator - change of filter item not allowed");

            if (index >= 0 && index < GridCluster.Elements.Count &&
                GridCluster.Elements[index].Kind == ClusterElementKind.Operator)
            {
                GridCluster.Elements[index].Symbol = symbol;
            }
            else if ((string)m_ItemsList.Rows[rowIndex].Cells[cellIndex].Value == "וגם" )
            {
                index = (int)m_ItemsList.Rows[rowIndex].Cells[1].Tag;

                GridCluster.Elements.Insert(index,
                    new ClusterElement(
                        symbol, ClusterElementKind.Operator, null));
            }
            else
                return;
            
            // Clearing Query accompanies every element change here, AddItem, DeleteItem,
            // DeleteCluster and LoadCluster.
            GridCluster.Query = null;
            OnClusterChanged();
        }

        /// <summary>
        /// Drops pass cellIndex 1, so the operand Tag chooses the position. A row of -1, a null
        /// Tag, FilterId or an out-of-range index all fall through to append.
        /// </summary>
        private void AddItem(Item item, int rowIndex, int cellIndex)
        {
            int index = -1;

            if ((rowIndex != -1) &&
                m_ItemsList.Rows[rowIndex].Cells[cellIndex].Tag != null)
            {
                index = (int)m_ItemsList.Rows[rowIndex].Cells[cellIndex].Tag;
            }

            if (index >= 0 && index < GridCluster.Elements.Count)
            {
                // At the front, the item goes to position 0 and a "+" joins it to the old first
                // element.
                if (index == 0)
                {
                    GridCluster.InsertItem(item, index);
                    GridCluster.Elements.Insert(index + 1,
                        new ClusterElement("+",
                            ClusterElementKind.Operator, null));
                }
                else
                {
                    ClusterElement curClusterElement = 
                        GridCluster.Elements[index];
                    ClusterElement prevClusterElement = 
                        GridCluster.Elements[index - 1];

                    // Reached when the Tag names an operator, as on a "$&"/"$+" row. The item goes
                    // in at index, then a "+" is inserted at the same index, in front of the item.
                    if (curClusterElement.Kind == ClusterElementKind.Operator)
                    {
                        GridCluster.InsertItem(item, index);
                        GridCluster.Elements.Insert(index,
                            new ClusterElement("+",
                                ClusterElementKind.Operator, null));
                    }
                    else if (curClusterElement.Kind != ClusterElementKind.Operator &&
                        prevClusterElement.Kind == ClusterElementKind.Operator)
                    {
                        // For [A, -, B] dropped on B's row (Tag 2), the previous element is "-",
                        // so index becomes 1. The item goes in at 1 and a "+" is then inserted at
                        // 1, in front of it, ahead of the "-".
                        --index;
                        GridCluster.InsertItem(item, index);
                        GridCluster.Elements.Insert(index,
                            new ClusterElement("+",
                                ClusterElementKind.Operator, null));
                    }
                    else
                    {
                        GridCluster.InsertItem(item, index);
                    }
                }
            }
            else
            {
                // A "+" joins the appended item to existing elements. The first item into an empty
                // cluster needs no operator.
                if (GridCluster.Elements.Count > 0)
                {
                    GridCluster.Elements.Add(
                        new ClusterElement("+",
                            ClusterElementKind.Operator, null));
                }
                GridCluster.Add(item);
            }
            GridCluster.Query = null;
            OnClusterChanged();
        }

        private void DeleteItem(int rowIndex)
        {
            // Each call redraws the grid, which renumbers the Tags of this row and the rows below
            // it, so DeleteItemsByIndex deletes from the last row up.
            int operIndex = m_ItemsList.Rows[rowIndex].Cells[0].Tag == null ?
                -1 : (int)m_ItemsList.Rows[rowIndex].Cells[0].Tag;

            int elemIndex = m_ItemsList.Rows[rowIndex].Cells[1].Tag == null ?
                -1 : (int)m_ItemsList.Rows[rowIndex].Cells[1].Tag;

            // Remove filter
            //
            if (elemIndex == FilterId)
            {
                GridCluster.Filter = null;
            }
            // Remove operator (with following operand)?
            //
            else if (operIndex != -1 && GridCluster.Elements[operIndex].Kind ==
                ClusterElementKind.Operator)
            {
                // A reorder row stands for a whole run of elements, so it is removed by
                // DeleteReorder, which also syncs. OnClusterChanged then runs a second time below.
                if (GridCluster.Elements[operIndex].Symbol == "<")
                {
                    DeleteReorder(operIndex);
                }
                else
                {
                    // For [A, +, B], deleting row 1 (operator Tag 1) removes "+" and B, leaving
                    // [A].
                    int count = 2; // operator + 1 operand
                    if (operIndex + 1 >= GridCluster.Elements.Count)
                        count = 1; // operator only

                    GridCluster.Elements.RemoveRange(operIndex, count);
                }
            }
            // Remove operand (with a preceding operator, if any)?
            //
            else if (elemIndex >= 0 && elemIndex < GridCluster.Elements.Count)
            {
                int count = 1; // element
                int index = elemIndex;
                int prevIndex = elemIndex - 1;

                // remove following operator in case of 1st/single element
                if (elemIndex == 0 && elemIndex + 1 < GridCluster.Elements.Count &&
                    GridCluster.Elements[elemIndex + 1].Kind == ClusterElementKind.Operator)
                {
                    count = 2;
                }
                // remove preceding operator otherwise
                else if (prevIndex >= 0 &&
                    GridCluster.Elements[prevIndex].Kind ==
                    ClusterElementKind.Operator)
                {
                    index = prevIndex;
                    count = 2;
                }

                GridCluster.Elements.RemoveRange(index, count);
            }
            GridCluster.Query = null;
            OnClusterChanged();
        }

        /// <summary>
        /// Removes a reorder operator and the run that SetItemsGrid folds into its row. Throws on
        /// an out-of-range index.
        /// </summary>
        private void DeleteReorder(int index)
        {
            if (index < 0 || index >= GridCluster.Elements.Count)
                throw new AceException("DeleteReorder() - index out of range");

            ClusterElement element = GridCluster.Elements[index];
            if (element.Kind != ClusterElementKind.Operator &&
                element.Symbol != "<")
                throw new AceException("DeleteReorder() - bad index?");

            // The re-order operator block includes the operator and all the
            // operands after (and not inclusive) it.
            //
            int count = 1;
            // Counting stops at the first element that is neither a unit index nor another "<".
            // For [A, <, u1, <, u2, +, B] at index 1, count reaches 4 and the result is [A, +, B].
            for (int i = index + 1; i < GridCluster.Elements.Count; ++i, ++count)
            {
                ClusterElement element1 = GridCluster.Elements[i];
                if (element1.Kind != ClusterElementKind.UnitIndex &&
                    (element1.Kind != ClusterElementKind.Operator ||
                    element1.Symbol != "<"))
                    break;
            }
            GridCluster.Elements.RemoveRange(index, count);
            OnClusterChanged();
        }

        /// <summary>
        /// Clears all elements and the query, then pushes the empty cluster to the source.
        /// </summary>
        private void DeleteCluster()
        {
            GridCluster.Clear();
            GridCluster.Query = null;
            OnClusterChanged();
        }

        private void HandleKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Handled)
                return;

            if (e.KeyCode != Keys.Delete)
                return;

            // A locked source consumes the key without deleting anything.
            if (m_MziControl != null && m_MziControl.Locked)
            {
                e.Handled = true;
                return;
            }

            int[] indexes = GetIndexes();
            if (indexes == null)
                return;

            // Deleting child control(s)
            //
            DeleteItemsByIndex(indexes);
            e.Handled = true;
        }

        private void DeleteItemsByIndex(IEnumerable<int> indexes)
        {
            // Works whether rows come from the selection or from the single menu row.
            foreach (int rowIndex in indexes.OrderByDescending(i => i))
                DeleteItem(rowIndex);
        }

        /// <summary>
        /// Returns the selected indexes in the cluster items grid.
        /// </summary>
        private int[] GetIndexes()
        {
            // Returns null rather than an empty array when nothing is selected; both callers test
            // for null. The order is that of SelectedRows, and DeleteItemsByIndex sorts it.
            DataGridViewSelectedRowCollection selRows =
                m_ItemsList.SelectedRows;

            int i = 0;
            int[] indexes = null;
            if (selRows.Count > 0)
            {
                indexes = new int[selRows.Count];
                foreach (DataGridViewRow dgvRow in selRows)
                    indexes[i++] = dgvRow.Index;
            }

            return indexes;
        }

        #region Designer Support Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                typeof(ClusterControl));

            this.m_ItemsList = new DataGridView();
            this.m_OperatorColumn = new DataGridViewTextBoxColumn();
            this.m_OperandColumn = new DataGridViewTextBoxColumn();
            this.m_TitleLabel = new Label();
            this.m_Panel = new Panel();
            this.m_SaveButton = new Button();
            this.m_OpenButton = new Button();
            this.m_DragablePictureBox = new PictureBox();
            this.m_EditClusterbutton = new Button();
            this.m_ToolTip = new ToolTip();
            ((System.ComponentModel.ISupportInitialize)(m_ItemsList)).BeginInit();
            this.m_Panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(m_DragablePictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_ItemsList
            // 
            this.m_ItemsList.AllowUserToAddRows = false;
            this.m_ItemsList.AllowUserToDeleteRows = false;
            this.m_ItemsList.AllowUserToResizeRows = false;
            this.m_ItemsList.ColumnHeadersVisible = false;
            this.m_ItemsList.Columns.AddRange(new DataGridViewColumn[] {
            this.m_OperatorColumn,
            this.m_OperandColumn});
            this.m_ItemsList.Dock = DockStyle.Fill;
            this.m_ItemsList.GridColor = Color.Black;
            this.m_ItemsList.Location = new Point(0, 27);
            this.m_ItemsList.Name = "m_ItemsList";
            this.m_ItemsList.RightToLeft = RightToLeft.Yes;
            this.m_ItemsList.RowHeadersVisible = false;
            this.m_ItemsList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.m_ItemsList.Size = new Size(200, 123);
            this.m_ItemsList.TabIndex = 0;
            // 
            // m_OperatorColumn
            // 
            this.m_OperatorColumn.AutoSizeMode =
                DataGridViewAutoSizeColumnMode.AllCells;
            this.m_OperatorColumn.HeaderText = "";
            this.m_OperatorColumn.Name = "m_OperatorColumn";
            this.m_OperatorColumn.ReadOnly = true;
            this.m_OperatorColumn.Width = 5;
            // 
            // m_OperandColumn
            // 
            this.m_OperandColumn.AutoSizeMode =
                DataGridViewAutoSizeColumnMode.Fill;
            this.m_OperandColumn.HeaderText = "";
            this.m_OperandColumn.Name = "m_OperandColumn";
            this.m_OperandColumn.ReadOnly = true;
            // 
            // m_TitleLabel
            // 
            this.m_TitleLabel.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right)));
            this.m_TitleLabel.BackColor = SystemColors.Control;
            this.m_TitleLabel.Location = new Point(72, 0);
            this.m_TitleLabel.Name = "m_TitleLabel";
            this.m_TitleLabel.RightToLeft = RightToLeft.Yes;
            this.m_TitleLabel.Size = new Size(102, 27);
            this.m_TitleLabel.TabIndex = 1;
            this.m_TitleLabel.Text = "אוכלוסיה ";
            this.m_TitleLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // m_Panel
            // 
            this.m_Panel.Controls.Add(this.m_SaveButton);
            this.m_Panel.Controls.Add(this.m_OpenButton);
            this.m_Panel.Controls.Add(this.m_DragablePictureBox);
            this.m_Panel.Controls.Add(this.m_EditClusterbutton);
            this.m_Panel.Controls.Add(this.m_TitleLabel);
            this.m_Panel.Dock = DockStyle.Top;
            this.m_Panel.Location = new Point(0, 0);
            this.m_Panel.Name = "m_Panel";
            this.m_Panel.Size = new Size(200, 27);
            this.m_Panel.TabIndex = 2;
            // 
            // m_SaveButton
            // 
            this.m_SaveButton.Dock = DockStyle.Left;
            this.m_SaveButton.Location = new Point(54, 0);
            this.m_SaveButton.Name = "m_SaveButton";
            this.m_SaveButton.FlatAppearance.BorderSize = 0;
            this.m_SaveButton.FlatStyle = FlatStyle.Flat;
            this.m_SaveButton.Size = new Size(27, 27);
            this.m_SaveButton.TabIndex = 6;
            this.m_SaveButton.TabStop = false;
            this.m_SaveButton.Text = "";
            this.m_SaveButton.UseVisualStyleBackColor = true;
            this.m_SaveButton.Visible = false;
            this.m_SaveButton.Click += new EventHandler(m_SaveButton_Click);
            this.m_SaveButton.MouseHover += new EventHandler(m_SaveButton_MouseHover);
            // 
            // m_OpenButton
            // 
            this.m_OpenButton.Dock = DockStyle.Left;
            this.m_OpenButton.Location = new Point(27, 0);
            this.m_OpenButton.Name = "m_OpenButton";
            this.m_OpenButton.FlatAppearance.BorderSize = 0;
            this.m_OpenButton.FlatStyle = FlatStyle.Flat;
            this.m_OpenButton.Size = new Size(27, 27);
            this.m_OpenButton.TabIndex = 5;
            this.m_OpenButton.TabStop = false;
            this.m_OpenButton.Text = "";
            this.m_OpenButton.UseVisualStyleBackColor = true;
            this.m_OpenButton.Visible = false;
            this.m_OpenButton.Click += new EventHandler(m_OpenButton_Click);
            this.m_OpenButton.MouseHover += new EventHandler(m_OpenButton_MouseHover);
            // 
            // m_EditClusterbutton
            // 
            this.m_EditClusterbutton.Dock = DockStyle.Left;
            this.m_EditClusterbutton.Location = new Point(0, 0);
            this.m_EditClusterbutton.Name = "m_EditClusterbutton";
            this.m_EditClusterbutton.FlatAppearance.BorderSize = 0;
            this.m_EditClusterbutton.FlatStyle = FlatStyle.Flat;
            this.m_EditClusterbutton.Size = new Size(27, 27);
            this.m_EditClusterbutton.TabIndex = 4;
            this.m_EditClusterbutton.TabStop = false;
            this.m_EditClusterbutton.Text = "...";
            this.m_EditClusterbutton.UseVisualStyleBackColor = true;
            this.m_EditClusterbutton.Visible = false;
            this.m_EditClusterbutton.Click += new EventHandler(m_EditClusterbutton_Click);
            this.m_EditClusterbutton.MouseHover += new EventHandler(m_EditClusterbutton_MouseHover);
            // 
            // m_DragablePictureBox
            // 
            this.m_DragablePictureBox.BackColor = Color.Transparent;
            this.m_DragablePictureBox.Dock = DockStyle.Right;
            this.m_DragablePictureBox.Location = new Point(180, 0);
            this.m_DragablePictureBox.Name = "m_DragablePictureBox";
            this.m_DragablePictureBox.Size = new Size(27, 27);
            this.m_DragablePictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.m_DragablePictureBox.TabIndex = 3;
            this.m_DragablePictureBox.TabStop = false;
            this.m_DragablePictureBox.Visible = false;
            // 
            // ClusterControl
            // 
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.m_ItemsList);
            this.Controls.Add(this.m_Panel);
            this.Name = "ClusterControl";
            this.Size = new Size(200, 150);
            ((System.ComponentModel.ISupportInitialize)(m_ItemsList)).EndInit();
            this.m_Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(m_DragablePictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        void m_OpenButton_MouseHover(object sender, EventArgs e)
        {
            m_ToolTip.SetToolTip(m_OpenButton,"פתיחה");
        }

        void m_SaveButton_MouseHover(object sender, EventArgs e)
        {
            m_ToolTip.SetToolTip(m_SaveButton, "שמירה");
        }

        void m_EditClusterbutton_MouseHover(object sender, EventArgs e)
        {
            m_ToolTip.SetToolTip(m_EditClusterbutton, "עריכה");
        }

        private void m_EditClusterbutton_Click(object sender, EventArgs e)
        {
            // The dialog starts with the cluster text as formatted by doBeautify, left-to-right
            // and without an accept button.
            ClusterInputForm inputForm = new ClusterInputForm();
            inputForm.Header = "הזן מחרוזת אוכלוסיה";
            String clusterStr = GridCluster.ToString();
            inputForm.Text = inputForm.doBeautify(true, clusterStr);

            inputForm.StartPosition = FormStartPosition.CenterScreen;
            inputForm.Hebrew = false;
            inputForm.AcceptButton = null;
            inputForm.VerticalScrollBar = true;
            inputForm.ClientSize = new System.Drawing.Size(400, 500);
            inputForm.TextRightToLeft = RightToLeft.No;
            inputForm.FormBorderStyle = FormBorderStyle.Sizable;


            // A cancelled dialog leaves the cluster untouched.
            if (inputForm.ShowDialog(this) != DialogResult.OK)
                return;

            clusterStr = inputForm.Text;
            try
            {
                // If Parse throws, OnClusterChanged is skipped, so neither the source nor the grid
                // is updated, and only a verbose log line records the text.
                GridCluster.Parse(clusterStr);
                OnClusterChanged();
            }
            catch (Exception)
            {
                // bad filtered cluster
                Logger.WriteVerbose("Edit Cluster: bad filtered cluster: {0}",
                    clusterStr);
            }
        }

        /// <summary>
        /// Looks only at the row from GetSelectedRowIndex and tests its operand Tag against
        /// FilterId.
        /// </summary>
        private bool IsSelContainsFilter
        {
            get
            {
                int rowIndex = GetSelectedRowIndex();
                if (rowIndex < 0)
                    return false;

                object tag = m_ItemsList.Rows[rowIndex].Cells[1].Tag;
                return (tag != null) && ((int) tag == FilterId);
            }
        }

        /// <summary>
        /// An implicit-join row (Tag -1) or the filter row (FilterId) counts as not an operator;
        /// only an in-range Tag naming an operator element does.
        /// </summary>
        private bool IsOperator
        {
            get
            {
                int rowIndex = GetSelectedRowIndex();
                if (rowIndex < 0)
                    return false;

                int index = -1;

                if (m_ItemsList.Rows[rowIndex].Cells[0].Tag != null)
                {
                    index = (int)m_ItemsList.Rows[rowIndex].Cells[0].Tag;
                }

                // filter?
                if (index < 0 || index >= GridCluster.Elements.Count)
                    return false;

                return GridCluster.Elements[index].Kind == ClusterElementKind.Operator;
            }
        }

        /// <summary>
        /// True only when a file name is set and that file exists on disk. The save button uses
        /// this to choose between saving in place and Save As.
        /// </summary>
        private bool IsSavedCluster
        {
            get
            {
                return ClusterFileName != null && File.Exists(ClusterFileName);
            }
        }

        #region Selection and Operators

        /// <summary>
        /// Returns -1 with no selection; otherwise the index of the first entry in SelectedRows.
        /// </summary>
        private int GetSelectedRowIndex()
        {
            if (m_ItemsList.SelectedRows.Count == 0)
                return -1;

            return m_ItemsList.SelectedRows[0].Index;
        }

        private LanralinAttribsList GetOperators()
        {
            LanralinAttribsList ops = new LanralinAttribsList();
            for (int i = 0; i < m_OperatorList.Count; i++)
            {
                String oper = m_OperatorList[i];

                Dictionary<string, object> attribs =
                    new Dictionary<string, object>();

                // The index embedded in the name and command is the list position that MenuClick's
                // ReplaceItem case reads back from parm and looks up in m_OperatorList.
                string name = String.Format("ReplaceItem{0}", i);
                string cmd = String.Format("ReplaceItem({0})", i);

                attribs.Add("name", name);
                attribs.Add("command", cmd);
                attribs.Add("text", OperatorToHeb(oper));

                ops.Add(attribs);
            }
            return ops;
        }
        #endregion

        #region IAceMenuHandler Members

        /// <summary>
        /// Processes a clicked context menu item.
        /// </summary>
        public override void MenuClick(string component, string cmd, string parm)
        {
            switch (cmd)
            {
            case "DeleteCluster":
                DeleteCluster();
                break;

            case "DeleteItemsByIndex":
                // Row-dependent commands do nothing unless a row was selected when the menu opened
                // (see OnBeforeShowMenu).
                if (m_SelectedIndex < 0)
                    return;

                // The current selection is preferred; if it is empty, only the row recorded at
                // menu time is deleted.
                int[] indexes = GetIndexes();
                if (indexes == null)
                {
                    indexes = new int[] { m_SelectedIndex } ;
                }

                DeleteItemsByIndex(indexes);
                break;

            case "ShowFilter":
                if (m_SelectedIndex < 0)
                    return;
                ShowFilter();
                // The base also receives ShowFilter after the source's filter dialog is opened.
                base.MenuClick(component, cmd, parm);
                break;

            case "SaveCluster":
                SaveCluster(ClusterFileName, GridCluster);
                break;
            
            case "SaveAsCluster":
                SaveAsCluster(GridCluster);
                break;

            case "LoadCluster":
                LoadCluster();
                break;

            case "ReplaceItem":
                if (m_SelectedIndex < 0)
                    return;

                int index = -1;

                // parm must be a valid position in m_OperatorList; anything else is ignored.
                if (!int.TryParse(parm, out index) || index < 0 ||
                    index >= m_OperatorList.Count)
                    return;

                string sOperator = m_OperatorList[index];
                ReplaceOperator(sOperator, m_SelectedIndex, 0);

                break;

            default:
                base.MenuClick(component, cmd, parm);
                break;
            }
        }

        #endregion // IAceMenuHandler Members

        protected override void OnBeforeShowMenu(Point pt)
        {
            base.OnBeforeShowMenu(pt);
            // Records the selected row when the menu opens; MenuClick uses it later for
            // row-dependent commands.
            m_SelectedIndex = GetSelectedRowIndex();
        }
        #endregion

        private void m_OpenButton_Click(object sender, EventArgs e)
        {
            LoadCluster();
        }

        private void m_SaveButton_Click(object sender, EventArgs e)
        {
            // An existing file is overwritten in place; otherwise the user is asked for a name.
            if (IsSavedCluster)
                SaveCluster(ClusterFileName, GridCluster);
            else
                SaveAsCluster(GridCluster);
        }

        protected override void LoadCluster()
        {
            // An empty or null returned name keeps the current ClusterFileName.
            String fileName = LoadCluster(GridCluster);

            if (!String.IsNullOrEmpty(fileName))
                ClusterFileName = fileName;

            if (m_MziControl != null && m_MziControl.Cluster != null)
            {
                // Columns and header options are copied from the source's cluster, cast to
                // Cluster, over whatever the loaded file set, so the view keeps its own layout.
                // Columns are copied only when the source has at least one.
                if (((Cluster)m_MziControl.Cluster).Columns != null && 
                   ((Cluster)m_MziControl.Cluster).Columns.Count > 0)
                {
                    // copy columns
                    GridCluster.Columns.Clear();
                    GridCluster.Columns.AddRange(((Cluster) m_MziControl.Cluster).Columns);
                }
                // copy header options
                if (((Cluster)m_MziControl.Cluster).HeadersOption != null)
                {
                    GridCluster.HeadersOption = new HashSet<string> (((Cluster)m_MziControl.Cluster).HeadersOption);
                }
                GridCluster.Query = null;
            }

            // Runs even when no file was loaded, so the source is synced with GridCluster either
            // way.
            OnClusterChanged();
        }
    }
}
