/*
 * Implements a chooser panel for finding items: a tree of chains loaded from the core client, a
 * search box whose matches drop down in a grid, and a cluster control docked at the bottom. Typing
 * runs HandleSearchBoxTextChanged, which calls CoreClient.SearchItemEx, then SetSearchResults
 * binds the grid, sizes it under the box and subscribes a RatesCluster that CellFormatting reads
 * for the rate columns. Double clicks and Enter/F2/F3 go through OperateCurrentMode, which,
 * depending on CurrentMode, opens a details window, opens a grid for the item's chain, or locates
 * the item in a grid already open. Init builds the tree only while connected and is guarded by the
 * m_OnInit and m_NeedInit flags. Right-clicks capture the item under the mouse first and show the
 * context menu on a short timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

using System.Threading.Tasks;

using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;

using Solvelin.Ace.UI;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
  [TypeConverter(typeof(MziControlTypeConverter))]
  [AceBridge(AceBridgeType.None)]
  [MziControl("נייר", "בחירת נייר", "ItemChooser.png", MziControlUsage.ChooserForm)]
  [ObjectBrowserUsage(Solvelin.Ace.ObjectBrowserUsage.NotAccessible)]
  [Solvelin.Ace.DrawnPanelOrder(-10)]
  public class ItemChooser : ChooserBase, ICoreInfoUser
  {
    /// <summary>
    /// Separator between several names typed into the search box; HandleSearchBoxTextChanged
    /// searches only the text after the last separator. It is also spliced into a regex character
    /// class there, so replacing it with a character that is special inside brackets would change
    /// the pattern.
    /// </summary>
    private static string m_Separator = ",";
    /// <summary>
    /// Rows currently bound to the results grid. Grid row indices are used directly as indexes into
    /// this list throughout, so it is replaced only through SetSearchResults, which rebinds the
    /// grid at the same moment.
    /// </summary>
    private ItemInfoList m_SearchResults = new ItemInfoList();
    /// <summary>
    /// Full type names offered as single-item controls in the context menu;
    /// GetSingleItemControlsType skips any name for which AceControlsManager returns no
    /// description.
    /// </summary>
    private static string[] singleItemControlTypes =
      new string[] { "Solvelin.Ace.UI.Chart",  "Solvelin.Ace.UI.TradesControl", "Solvelin.Ace.UI.WebBrowserControl"};
    /// <summary>
    /// Full type names offered as multi-item controls; each menu entry is captioned with the menu
    /// item's parent chain and is disabled when that chain cannot be found.
    /// </summary>
    private static string[] multiItemControlTypes = new string[] { "Solvelin.Ace.UI.FastGrid" };

    #region member private data

    /// <summary>
    /// Public method looked up by reflection on grid controls and invoked with a zero-based row
    /// index and the item. A control without it is skipped by GetSearchControl and cannot be
    /// scrolled to a found row.
    /// </summary>
    const string SelectFoundItemMethodName = "SelectFoundItem";
    /// <summary>
    /// Created on the first non-empty search by SetRatesCluster; holds the last and percent-change
    /// values that CellFormatting shows in the two rate columns.
    /// </summary>
    private RatesCluster m_RatesCluster;

    private DragSourceHelper m_TreeDragSourceHelper;
    private DragSourceHelper m_SearchResultsGridDragSourceHelper;
    /// <summary>
    /// Decides what Enter and a result double click do: DetailsMode opens a details window,
    /// GridChainMode opens a grid, FindMode looks for the item in open grids, and SelectMode stops
    /// after handing the item to the originating control.
    /// </summary>
    private ItemChooserMode m_CurrentMode = ItemChooserMode.DetailsMode;
    private LanguageManager m_LanguageManager;
    /// <summary>
    /// True only between a double-click mouse-down on the tree and the next BeforeExpand or
    /// BeforeCollapse, which clear it in their finally blocks, so only the expand or collapse
    /// caused by that double click is offered to the originating control.
    /// </summary>
    private bool m_DuringDblClick = false;
    /// <summary>
    /// Previous tree selection; AfterSelect repaints its subtree before recording the new node.
    /// </summary>
    TreeNode LastSelectedNode = null;
    /// <summary>
    /// Originating control's data resolved to an ItemInfo; OriginatingDataIsChain reads it to
    /// decide which tree nodes SetNodeColors draws with the inactive style.
    /// </summary>
    protected ItemInfo m_OriginatingControlItem = null;
    private bool m_DoNotHandleTextChanged = false;
    /// <summary>
    /// Volatile because InitDelegate may post Init to the application bar's thread while other
    /// members read this flag. It is true until a build starts, and is set again when a connect
    /// fails or a change arrives while the chooser is inactive, so OnControlActivate rebuilds
    /// later.
    /// </summary>
    private volatile bool m_NeedInit = true;
    /// <summary>
    /// Re-entrancy guard: while true, any further call to Init returns immediately instead of
    /// rebuilding the tree a second time.
    /// </summary>
    private volatile bool m_OnInit = false;
    /// <summary>
    /// Cached delegate to Init that InitDelegate posts with BeginInvoke when called off the bar's
    /// thread.
    /// </summary>
    private VoidDelegateVoid m_InitDelegate;
    /// <summary>
    /// Last hierarchy timestamp seen in core info. Starting at construction time means a timestamp
    /// older than the control never triggers a rebuild in ProcessResult.
    /// </summary>
    private DateTime m_LastBranchesChanged = DateTime.Now;
    private DateTime m_LastYahooChanged = DateTime.Now;
    /// <summary>
    /// Last dynamic count seen; any change from this value, up or down, triggers a rebuild in
    /// ProcessResult.
    /// </summary>
    private int m_LastYahooDynamics = 0;
    /// <summary>
    /// Backslash-separated symbols that Init follows downward from the root, expanding each matched
    /// node; static, so every instance opens at the same place.
    /// </summary>
    private static string m_OpenTreeAtPath = @"TaseTade\";
    private ItemInfoList m_SelectedItems = new ItemInfoList();
    /// <summary>
    /// Number of rows the results grid is sized to show before scrolling; the property setter keeps
    /// it between 3 and 50.
    /// </summary>
    private int m_MaxSearchSuggestionsRows = 10;
    private bool m_SearchFromStart = false;
    private bool m_SearchChains = true;
    private bool m_SearchSymbols = true;
    /// <summary>
    /// Draw style names passed to GetDrawStyle; tree nodes that do not fit the originating data use
    /// the inactive style.
    /// </summary>
    private static string InActiveStyleName = "Inactive";
    private static string ActiveStyleName = "Active";
    /// <summary>
    /// Context command bound to this control and the name of the public Clear method; enabled only
    /// while the search box has text.
    /// </summary>
    private AceSimpleCommand m_ClearCommand;
    private Language m_InputLanguage = Language.Hebrew;
    /// <summary>
    /// Form whose InputLanguageChanged event is hooked; a non-null value means the hook exists, so
    /// SetInputLanguageEvent subscribes only once.
    /// </summary>
    private Form m_LanguageHookForm;
    /// <summary>
    /// Item that ExpandItem shows in a tabbed details window; set by Enter or a result double click
    /// in DetailsMode, by the ExpandItem menu command, and by a right-click on a non-chain tree
    /// node.
    /// </summary>
    private Item m_MajorItem = null;
    /// <summary>
    /// Item under the mouse when the last right-click was released, captured by
    /// InitBeforeMenuClickValues before the menu timer fires; null selects the "Empty" menu.
    /// </summary>
    private ItemInfo m_MenuSelectedItem;

    #endregion

    #region constructor
    /// <summary>
    /// constructor
    /// </summary>
    public ItemChooser()
    {
      // Designer setup must run first because every handler attached below refers to controls it
      // creates.
      InitializeComponent();

      m_ItemsTreeView.BeforeExpand += new TreeViewCancelEventHandler(ItemTree_BeforeExpand);
      m_ItemsTreeView.BeforeCollapse += new TreeViewCancelEventHandler(ItemsTree_BeforeCollapse);
      m_ItemsTreeView.MouseDown += new MouseEventHandler(ItemsTreeView_MouseDown);
      m_ItemsTreeView.AfterSelect += new TreeViewEventHandler(ItemsTreeView_AfterSelect);

      m_InitDelegate = new VoidDelegateVoid(Init);

      // The search box stays disabled until Init finishes building the tree and enables it.
      m_SearchBox.Enabled = false;
      m_SearchBox.TextChanged += new EventHandler(HandleSearchBoxTextChanged);
      m_SearchBox.GotFocus += new EventHandler(m_SearchBox_GotFocus);
      m_SearchBox.LostFocus += new EventHandler(m_SearchBox_LostFocus);
      m_SearchResultsGrid.Visible = false;
      // Columns are not generated from ItemInfo properties; CellFormatting supplies every cell
      // value by column name.
      m_SearchResultsGrid.AutoGenerateColumns = false;
      m_SearchResultsGrid.MultiSelect = false;
      m_SearchResultsGrid.CellDoubleClick += new DataGridViewCellEventHandler(m_SearchResultsGrid_CellDoubleClick);
      m_SearchResultsGrid.CellMouseDown += new DataGridViewCellMouseEventHandler(m_SearchResultsGrid_CellMouseDown);
      m_SearchResultsGrid.CellMouseUp += new DataGridViewCellMouseEventHandler(m_SearchResultsGrid_CellMouseUp);
      m_SearchResultsGrid.KeyUp += new KeyEventHandler(m_SearchResultsGrid_KeyUp);
      m_SearchResultsGrid.LostFocus += new EventHandler(M_SearchResultsGrid_LostFocus);
      m_SearchResultsGrid.CellPainting += new DataGridViewCellPaintingEventHandler(SearchResultsGrid_CellPainting);

      // Dragging from the results grid carries the single selected row as a one-item list; the
      // tree has its own helper that can carry several selected nodes.
      m_SearchResultsGridDragSourceHelper = new DragSourceHelper(m_SearchResultsGrid);
      m_SearchResultsGridDragSourceHelper.BeforeStartDrag += new DragSourceHelperEventHandler(m_SearchResultsGridDragSourceHelper_BeforeStartDrag);

      m_ItemsTreeView.KeyDown += new KeyEventHandler(m_ItemsTreeView_KeyDown);

      m_SearchResultsGrid.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;
      m_SearchResultsGrid.BorderStyle = BorderStyle.FixedSingle;

      // This subscription is removed in Dispose so the application event no longer refers to this
      // control.
      MziGui.Application.AceApplicationEvent += new AceApplicationEventHandler(HandleAceApplicationEvent);

      m_TreeDragSourceHelper = new DragSourceHelper(m_ItemsTreeView);
      m_TreeDragSourceHelper.BeforeStartDrag += new DragSourceHelperEventHandler(m_TreeDragSourceHelper_BeforeStartDrag);

      this.VisibleChanged += new EventHandler(HandleVisibleChanged);

      m_ItemsTreeView.DragOver += new DragEventHandler(HandleItemsTreeViewDragOver);
      m_ItemsTreeView.DragDrop += new DragEventHandler(HandleItemsTreeViewDragDrop);
      m_ItemsTreeView.MouseUp += new MouseEventHandler(m_ItemsTreeView_MouseUp);

      m_LanguageManager = new LanguageManager();
      // Starts the search box in he-IL, matching the default Hebrew value of m_InputLanguage.
      m_LanguageManager.SetLanguage(m_SearchBox, new LanguageSelection("he-IL"));

      // The label passed to Locale.GetString is the key used for lookup, so it must stay exactly
      // as written.
      m_ClearCommand = new AceSimpleCommand(Locale.GetString("נקה טקסט חיפוש"), "Solvelin.Ace.UI.Resources.delete.png;Mzi", this, "Clear");
      m_ClearCommand.Enabled = false;

      // Tree icons are keyed by name, and each is loaded with the tree's RightToLeftLayout flag so
      // the icons suit the right-to-left tree.
      ImageList treeImages = new ImageList();
      treeImages.Images.Add("Chain", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.folder.png;AceBase", m_ItemsTreeView.RightToLeftLayout));
      treeImages.Images.Add("Stock", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.stock.png;AceBase", m_ItemsTreeView.RightToLeftLayout));
      treeImages.Images.Add("Bond", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.bond.png;AceBase", m_ItemsTreeView.RightToLeftLayout));
      treeImages.Images.Add("Option", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.option.png;AceBase", m_ItemsTreeView.RightToLeftLayout));
      treeImages.Images.Add("Other", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.file.png;AceBase", m_ItemsTreeView.RightToLeftLayout));
      treeImages.Images.Add("Currency", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.Currency.png;AceBase", m_ItemsTreeView.RightToLeftLayout));

      m_ItemsTreeView.ImageList = treeImages;

      // The cluster is initialized and node colours applied here, and again on every activation
      // and on every new originating control.
      m_ClusterControl.Initialize();
      SetTreeNodesColors();

      m_SearchBox.DoubleClick += new EventHandler(m_SearchBox_DoubleClick);
    }

   

    /// <summary>
    /// Owner-draws only columns 1 and 2, which by the designer's column order are m_ItemRate and
    /// m_ItemRateChange. It paints the background, then draws the formatted value right-aligned in
    /// the row's fore colour, or the selection fore colour when the row is selected. Setting
    /// Handled stops the grid's own painting of those cells; other columns paint normally.
    /// </summary>
    private void SearchResultsGrid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
      if (e.ColumnIndex != 1 && e.ColumnIndex != 2)
      {
        return;
      }
      e.PaintBackground(e.CellBounds, true);
      Color color = e.CellStyle.ForeColor;
      if (e.RowIndex >= 0 && e.RowIndex < m_SearchResultsGrid.RowCount && m_SearchResultsGrid.Rows[e.RowIndex].Selected)
      {
        color = e.CellStyle.SelectionForeColor;
      }
      TextRenderer.DrawText(e.Graphics, e.FormattedValue.ToString(), e.CellStyle.Font, e.CellBounds, color, TextFormatFlags.Right);
      e.Handled = true;
    }
    /// <summary>
    /// Clicks is 2 on the second press of a double click; the BeforeExpand or BeforeCollapse that
    /// the tree raises next reads this flag and clears it.
    /// </summary>
    private void ItemsTreeView_MouseDown(object sender, MouseEventArgs e)
    {
      m_DuringDblClick = e.Clicks == 2;
    }
    /// <summary>
    /// A right-button release opens the context menu through TimerShowMenu, which captures the item
    /// under the mouse first.
    /// </summary>
    private void m_ItemsTreeView_MouseUp(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        TimerShowMenu();
      }
    }

    /// <summary>
    /// Repaints the old selection's subtree with the current active and inactive styles;
    /// SetNodeColors returns at once for null, so the first selection is harmless.
    /// </summary>
    void ItemsTreeView_AfterSelect(object sender, TreeViewEventArgs e)
    {
      SetNodeColors(LastSelectedNode, GetDrawStyle(ActiveStyleName), GetDrawStyle(InActiveStyleName));
      LastSelectedNode = e.Node;
    }
    #endregion

    #region public members
    #region properties

    #region unsaveable

    public string LastValue { get; set; }

    /// <summary>
    /// Called when a control opens the chooser for its data. The data may be an Item or a symbol
    /// string; either way it is resolved to an ItemInfo so that tree colouring can compare chain
    /// status. Clearing SearchText resets the search and hides results, then the cluster and node
    /// colours are refreshed for the new originator.
    /// </summary>
    public override void OriginatingControl(IChoosableControl control, object data)
    {
      base.OriginatingControl(control, data);
      m_OriginatingControlItem = null;
      if (m_OriginatingControlData != null)
      {
        Item i = m_OriginatingControlData as Item;
        if (m_OriginatingControlData is string)
        {
          i = CoreClient.GetItem((string)m_OriginatingControlData);
        }
        m_OriginatingControlItem = CoreClient.GetItemInfo(i.Symbol, "");
      }
      SearchText = string.Empty;

      m_ClusterControl.Initialize();
      SetTreeNodesColors();
    }

    /// <summary>
    /// Clearing the item makes OriginatingDataIsChain false again once no control is attached.
    /// </summary>
    protected override void UnregisterControl()
    {
      m_OriginatingControlItem = null;
      base.UnregisterControl();
    }

    /// <summary>
    /// Toggles the grid and the rate cluster's Enabled flag together, so the cluster is enabled
    /// only while suggestions are visible.
    /// </summary>
    private void ShowHideSearchResults(bool show)
    {
      if (m_SearchResultsGrid != null)
      {
        m_SearchResultsGrid.Visible = show;
      }
      if (m_RatesCluster != null && m_RatesCluster.Cluster != null)
      {
        m_RatesCluster.Cluster.Enabled = show;
      }
    }

    /// <summary>
    /// Column visibility is read from the search options every time the grid is shown, so option
    /// changes apply at the next show.
    /// </summary>
    private void ShowSearchResults()
    {
      m_ItemType.Visible = AceBase.ApplicationOptions.SearchOptions.DisplayTypeColumn;
      m_ItemRate.Visible = AceBase.ApplicationOptions.SearchOptions.DisplayLastColumn;
      m_ItemRateChange.Visible = AceBase.ApplicationOptions.SearchOptions.DisplayPercentColumn;
      ShowHideSearchResults(true);
    }

    private void HideSearchResults()
    {
      ShowHideSearchResults(false);
    }

    /// <summary>
    /// Any change in this control's visibility closes the suggestion grid.
    /// </summary>
    void HandleVisibleChanged(object sender, EventArgs e)
    {
      HideSearchResults();
    }

    /// <summary>
    /// The tree refuses every drop by reporting no effect; the matching DragDrop handler does
    /// nothing.
    /// </summary>
    void HandleItemsTreeViewDragOver(object sender, DragEventArgs e)
    {
      e.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// Hands the chosen data to the originating control; the panel is closed only when
    /// SetChooserData returns true. With no originating control, nothing happens.
    /// </summary>
    protected override void HandleChooserDoubleClick(object data)
    {
      if (m_OriginatingControl == null)
      {
        return;
      }
      if (m_OriginatingControl.SetChooserData(this, m_OriginatingControlData, data))
      {
        CloseNonPinnedDrawnPanel();
      }
    }

    void HandleItemsTreeViewDragDrop(object sender, DragEventArgs e)
    {
    }

    /// <summary>
    /// Hides suggestions when the grid loses focus, unless focus went back to the search box, where
    /// typing keeps refining them.
    /// </summary>
    void M_SearchResultsGrid_LostFocus(object sender, EventArgs e)
    {
      if (m_SearchBox.Focused)
      {
        return;
      }
      HideSearchResults();
    }

    /// <summary>
    /// Keeps the grid open when focus moved into it or the mouse is over it, so clicking a
    /// suggestion, which takes focus from the box, does not hide the grid before the click lands.
    /// </summary>
    void m_SearchBox_LostFocus(object sender, EventArgs e)
    {
      if (m_SearchResultsGrid.Focused || m_SearchResultsGrid.RectangleToScreen(m_SearchResultsGrid.ClientRectangle).Contains(MousePosition))
      {
        return;
      }
      HideSearchResults();
    }

    /// <summary>
    /// Builds drag data from the first selected row only; rows outside m_SearchResults are ignored.
    /// DragSource is set to this chooser.
    /// </summary>
    void m_SearchResultsGridDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
    {
      if (m_SearchResultsGrid == null || m_SearchResultsGrid.SelectedRows == null || m_SearchResultsGrid.SelectedRows.Count == 0)
      {
        return;
      }
      DataGridViewRow row = m_SearchResultsGrid.SelectedRows[0];
      if (row == null)
      {
        return;
      }
      int rowsIndex = row.Index;
      if (rowsIndex < 0 || rowsIndex >= m_SearchResults.Count)
      {
        return;
      }
      ItemInfo i = m_SearchResults[rowsIndex];
      ItemList itemsToMove = new ItemList();
      itemsToMove.Add(i);
      DataObject data = CommonDragArgs.MakeData(itemsToMove, null);
      e.Data = data;
      e.DragSource = this;
    }

    /// <summary>
    /// When the view holding this chooser is activated, focuses the box, selects its text and
    /// re-shows any existing suggestions. Separately, for any activated view, a true boolean in
    /// EventData1 resets the mode to DetailsMode.
    /// </summary>
    void HandleAceApplicationEvent(object sender, AceApplicationEventArgs e)
    {
      if (e.EventType != Solvelin.Ace.AceApplicationEventType.ViewActivated)
      {
        return;
      }

      DrawnPanel view = e.EventData as DrawnPanel;

      if (DrawnPanel.GetDrawnPanel(this) == view)
      {
        m_SearchBox.Focus();
        m_SearchBox.SelectAll();
        if (m_SearchResultsGrid != null && m_SearchResultsGrid.RowCount > 0)
        {
          ShowSearchResults();
        }
      }
      if (e.EventData1 is bool && (bool)e.EventData1)
      {
        this.m_CurrentMode = ItemChooserMode.DetailsMode;
      }
    }

    /// <summary>
    /// Cancels the drag when the focused selected node carries no item; otherwise drags every
    /// selected ItemTreeNode, skipping other node types.
    /// </summary>
    void m_TreeDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
    {
      ItemTreeNode itemNode = null;
      if (m_ItemsTreeView.SelectedNode != null)
      {
        itemNode = (m_ItemsTreeView.SelectedNode) as ItemTreeNode;
      }

      if (itemNode == null || itemNode.Item == null)
      {
        e.Cancel = true;
        return;
      }

      ItemList itemsToMove = new ItemList();
      foreach (TreeNode node in m_ItemsTreeView.SelectedNodes)
      {
        ItemTreeNode itemTreeNode = node as ItemTreeNode;
        if (itemTreeNode != null)
        {
          itemsToMove.Add(itemTreeNode.Item);
        }
      }

      DataObject data = CommonDragArgs.MakeData(itemsToMove, null);
      e.Data = data;
    }

    void HandleSearchBoxTextChanged(object sender, EventArgs e)
    {
      if (m_DoNotHandleTextChanged)
      {
        // Used to set the text to the specific value without triggering this handler.
        return;
      }

      // Keeps the clear command in step with whether the box has text.
      m_ClearCommand.Enabled = m_SearchBox.Text.Length > 0;

      // send notification about text changed
      OnPropertyChanged();

      string text = m_SearchBox.Text;

      // With separator ",", the text "abc, de" matches ", de" and group 1 captures "de", because
      // \s* consumes the space; only that last segment is searched. Text without a separator is
      // searched whole.
      Match lastSegmentMatch = Regex.Match(text, m_Separator + @"\s*([^" + m_Separator +  "]*)$");
      if (lastSegmentMatch.Success)
      {
        text = lastSegmentMatch.Groups[1].Value;
      }
      // Names and internal names are always searched; chains and symbols are added from the
      // SearchChains and SearchSymbols properties.
      ItemSearchOptions options = ItemSearchOptions.InternalName | ItemSearchOptions.Name;

      if (SearchChains)
      {
        options = options | ItemSearchOptions.Chains;
      }
      if (SearchSymbols)
      {
        options = options | ItemSearchOptions.Symbols;
      }

      if (text.Length < 1)
      {
        // ignore empty texts, except for the XChange application
        if (!MziGui.Application.IsXChange)
        {
          HideSearchResults();
          return;
        }
      }
      // special case - make optimized search on Name if a letter is entered
      if (text.Length > 1)
      {
        if (text != (rx)"^[a-zA-Z0-9א-ת ]*$")
        {
          // Regex.Escape makes characters such as '.' or '(' literal. Escaping happens before the
          // '^' anchor is added, so the anchor keeps its meaning; a single character is passed
          // unescaped and unanchored.
          text = Regex.Escape(text);
        }
        if (m_SearchFromStart)
        {
          text = "^" + text;
        }
      }

      // Results come back as ItemSearchInfo entries and are collected into an ItemInfoList for
      // binding.
      ItemSearchInfo[] rawResults = CoreClient.SearchItemEx(text, options);

      ItemInfoList results = new ItemInfoList();
      results.AddRange(rawResults);

      // With no matches the grid is hidden, and m_SearchResults and the grid keep their previous
      // rows.
      if (results.Count == 0)
      {
        HideSearchResults();
        return;
      }

      SetSearchResults(results);
      ShowSearchResults();
    }

    /// <summary>
    /// Binds the list first, because the row heights read below exist only after binding. The grid
    /// is placed one pixel under the search box, offset by panel1, with the box's width. Its height
    /// is the sum of the first min(MaxSearchSuggestionsRows, count) rows plus 3; for example 25
    /// results, a limit of 10 and 20-pixel rows give 203. When that would pass this control's
    /// bottom, the height is cut to the space left.
    /// </summary>
    private void SetSearchResults(ItemInfoList itemInfoList)
    {
      m_SearchResults = itemInfoList;

      m_SearchResultsGrid.DataSource = m_SearchResults;
      int num = Math.Min(MaxSearchSuggestionsRows, m_SearchResults.Count);

      m_SearchResultsGrid.Left = panel1.Left + m_SearchBox.Left;
      m_SearchResultsGrid.Top = panel1.Top + m_SearchBox.Bottom + 1;
      m_SearchResultsGrid.Width = m_SearchBox.Width;

      int height = 0;
      for (int i = 0; i < num; i++)
      {
        height += m_SearchResultsGrid.Rows[i].Height;
      }
      height += 3;
      m_SearchResultsGrid.Height = height;

      if (m_SearchResultsGrid.Bottom > this.Bottom)
      {
        m_SearchResultsGrid.Height = this.Height - m_SearchResultsGrid.Top;
      }
      SetRatesCluster(itemInfoList);
    }

    /// <summary>
    /// Creates the cluster on first use, then passes a separately constructed ItemInfoList and the
    /// rate fields enabled in the options; with both columns off the options stay None.
    /// </summary>
    private void SetRatesCluster(ItemInfoList itemInfoList)
    {
      if (m_RatesCluster == null) // not yet initialized
      {
        m_RatesCluster = new RatesCluster(CoreClient, this, RatesCluster.RatesType.All);
      }
      ItemInfoList itemInfoListCopy = new ItemInfoList(itemInfoList);
      RatesCluster.RatesType options = RatesCluster.RatesType.None;
      if (AceBase.ApplicationOptions.SearchOptions.DisplayLastColumn)
      {
        options |= RatesCluster.RatesType.Last;
      }
      if (AceBase.ApplicationOptions.SearchOptions.DisplayPercentColumn)
      {
        options |= RatesCluster.RatesType.PercentChange;
      }
      m_RatesCluster.Set(itemInfoListCopy, options);
    }

    /// <summary>
    /// Searches by symbol from the first root node; returns null for a null item or an empty tree.
    /// </summary>
    private ItemTreeNode FindItemInTreeView(Item item)
    {
      if (item == null)
      {
        return null;
      }

      if (m_ItemsTreeView.Nodes.Count == 0)
      {
        return null;
      }
      ItemTreeNode root = m_ItemsTreeView.Nodes[0] as ItemTreeNode;
      ItemTreeNode itemNode = root.FindItem(item.Symbol);

      if (itemNode == null)
      {
        return null;
      }
      return itemNode;
    }

    /// <summary>
    /// A count of -1 takes SearchItemFlashCount from the options, and zero or less flashes nothing;
    /// FindItemInOpenGrid passes 12 for a grid hidden behind a floating window.
    /// </summary>
    private void FlashControl(Control c, int count = -1)
    {
      if (count == -1)
      {
        count = AceBase.ApplicationOptions.SearchItemFlashCount;
      }
      if (count <= 0)
      {
        return;
      }
      ControlFlasher flasher = new ControlFlasher(c) { FlashCount = count };
      flasher.Flash();
    }

    /// <summary>
    /// During a double click the originating control is asked first, and the expand is cancelled
    /// when ExamineSetChooserData returns true. Children are queried only once per node and the
    /// newly loaded subtree is coloured. The finally block clears the double-click flag on every
    /// path, including the early returns.
    /// </summary>
    private void ItemTree_BeforeExpand(Object sender, TreeViewCancelEventArgs e)
    {
      try
      {
        ItemTreeNode node = e.Node as ItemTreeNode;
        if (node == null)
        {
          return;
        }
        if (m_DuringDblClick && m_OriginatingControl != null)
        {
          e.Cancel = m_OriginatingControl.ExamineSetChooserData(this, m_OriginatingControlData, node.Item);
        }
        if (node.ChildrenQueried == true)
        {
          return;
        }
        node.QueryChildren();
        DrawStyle inactiveStyle = GetDrawStyle(InActiveStyleName);
        DrawStyle activeStyle = GetDrawStyle(ActiveStyleName);
        SetNodeColors(node, activeStyle, inactiveStyle);
      }
      finally
      {
        m_DuringDblClick = false;
      }
    }

    /// <summary>
    /// Same double-click check as BeforeExpand, applied to collapsing; the flag is cleared in
    /// finally so a later single-click collapse is never blocked.
    /// </summary>
    private void ItemsTree_BeforeCollapse(Object sender, TreeViewCancelEventArgs e)
    {
      try
      {
        ItemTreeNode node = e.Node as ItemTreeNode;
        if (node == null)
        {
          return;
        }
        if (m_DuringDblClick && m_OriginatingControl != null)
        {
          e.Cancel = m_OriginatingControl.ExamineSetChooserData(this, m_OriginatingControlData, node.Item);
        }
      }
      finally
      {
        m_DuringDblClick = false;
      }
    }

    /// <summary>
    /// Escape hides the suggestions and reselects the text, or hides the whole panel when none are
    /// shown; the key then still reaches the base class. F2 and F3 return false so they arrive as
    /// ordinary key events for OperateCurrentMode, and in SelectMode every key is returned
    /// unprocessed.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      if (keyData == Keys.Escape)
      {
        if (m_SearchResultsGrid.Visible)
        {
          HideSearchResults();
          m_SearchBox.SelectAll();
        }
        else
        {
          DrawnPanel view = DrawnPanel.GetDrawnPanel(this);
          if (view != null)
          {
            view.Hide();
          }
        }
      }
      if (keyData == Keys.F2 || keyData == Keys.F3)
      {
        return false;
      }
      if (CurrentMode == ItemChooserMode.SelectMode)
      {
        return false;
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// initializes the tree using options
    /// </summary>
    private void Init()
    {
      // Does nothing unless connected; m_NeedInit is left untouched, so a later activation can
      // still build the tree.
      if (CoreClient.GetConnectionStatus() != Lanralin.CoreClient.ConnectionStatus.Connected)
      {
        return;
      }
      if (m_OnInit)
      {
        return;
      }
      // m_NeedInit is cleared before building, so a change recorded during the build flags another
      // one.
      m_OnInit = true;
      m_NeedInit = false;

      // An empty symbol asks for the top item; if it is not a chain, the existing tree and the
      // search box's state are left as they are.
      ItemInfo topItem = CoreClient.GetItemInfo("", "");
      if (topItem.IsChain == false)
      {
        m_OnInit = false;
        return;
      }
      ItemTreeNode root = new ItemTreeNode(topItem, CoreClient);
      m_ItemsTreeView.Nodes.Clear();
      m_ItemsTreeView.Nodes.Add(root);

      ItemTreeNode node = root;
      // For "TaseTade\": i is 0, IndexOf gives 8, the label is "TaseTade" and i becomes 9, ending
      // the loop. When no backslash follows, IndexOf gives -1, so the rest of the path is the last
      // label. A label matching no child leaves node unchanged, and later labels are looked for
      // under that same node.
      for (int i = 0; i < OpenTreeAtPath.Length; )
      {
        node.Expand();
        if (node.ChildrenQueried == false)
        {
          node.QueryChildren();
        }
        int j = OpenTreeAtPath.IndexOf('\\', i);
        if (j <= i)
        {
          j = OpenTreeAtPath.Length;
        }
        string label = OpenTreeAtPath.Substring(i, j - i);
        foreach (TreeNode n in node.Nodes)
        {
          ItemTreeNode itemNode = n as ItemTreeNode;
          if (itemNode != null && string.Compare(itemNode.Item.Symbol, label, true) == 0)
          {
            node = itemNode;
            break;
          }
        }
        i = j + 1;
      }

      // The node reached at the end is expanded, and the search box is enabled only after a tree
      // has been built.
      node.Expand();
      if (node.ChildrenQueried == false)
      {
        node.QueryChildren();
      }
      m_SearchBox.Enabled = true;
      m_SearchBox.Focus();

      m_OnInit = false;
    }

    /// <summary>
    /// CollapseAll folds everything; TopNode, which is then the root, is reopened so its first
    /// level stays visible.
    /// </summary>
    private void collapseItem()
    {
      m_ItemsTreeView.CollapseAll();
      m_ItemsTreeView.TopNode.Expand();
    }

    /// <summary>
    /// Takes the item from the selected suggestion when the grid is visible, otherwise from the
    /// tree selection. A suggestion is used only if FindItemInTreeView also finds it in the tree.
    /// </summary>
    private void FindInGrid()
    {
      ItemTreeNode itemNode;
      if (m_SearchResultsGrid.Visible)
      {
        if (m_SearchResultsGrid.SelectedRows == null)
        {
          return;
        }
        DataGridViewRow row = m_SearchResultsGrid.SelectedRows[0];
        if (row == null)
        {
          return;
        }
        int rowsIndex = row.Index;
        if (rowsIndex < 0 || rowsIndex >= m_SearchResults.Count)
        {
          return;
        }
        itemNode = FindItemInTreeView(m_SearchResults[rowsIndex]);
      }
      else
      {
        itemNode = m_ItemsTreeView.SelectedNode as ItemTreeNode;
      }
      if (itemNode == null)
      {
        return;
      }

      ItemInfo item = itemNode.Item;

      FindItemInRTGrid(item);
    }

    /// <summary>
    /// Opens a floating article of the described type holding the one selected item, then closes an
    /// auto-hide panel; nothing happens without a description or a selected item.
    /// </summary>
    private void OpenSingleControl(string fullTypeName)
    {
      MziControlDescription description = AceControlsManager.Instance.GetMziControlDescription(fullTypeName);
      if (description == null)
      {
        return;
      }
      ItemInfo item = GetSelectedItem();
      if (item == null)
      {
        return;
      }

      ItemList itemList = new ItemList();
      itemList.Add(item);

      AceBase.OpenFloatingArticle(MziMesh.GetMesh(this), description.Type.FullName, itemList, item, null);
      this.CloseNonPinnedDrawnPanel();
    }

    /// <summary>
    /// Same selection rule as FindInGrid: a visible suggestion must also be present in the tree,
    /// otherwise the tree's selected node is used.
    /// </summary>
    private ItemInfo GetSelectedItem()
    {
      ItemTreeNode itemNode;
      if (m_SearchResultsGrid.Visible)
      {
        if (m_SearchResultsGrid.SelectedRows == null)
        {
          return null;
        }
        DataGridViewRow row = m_SearchResultsGrid.SelectedRows[0];
        if (row == null)
        {
          return null;
        }
        int rowsIndex = row.Index;
        if (rowsIndex < 0 || rowsIndex >= m_SearchResults.Count)
        {
          return null;
        }
        itemNode = FindItemInTreeView(m_SearchResults[rowsIndex]);
      }
      else
      {
        itemNode = m_ItemsTreeView.SelectedNode as ItemTreeNode;
      }
      if (itemNode == null)
      {
        return null;
      }

      return itemNode.Item;
    }

    /// <summary>
    /// fullTypeName is used only to check that a description exists; the article itself is opened
    /// by OpenRTGridFArticle for the selected item.
    /// </summary>
    private void OpenMultiControl(string fullTypeName)
    {
      MziControlDescription description = AceControlsManager.Instance.GetMziControlDescription(fullTypeName);
      if (description == null)
      {
        return;
      }
      ItemTreeNode itemNode;
      if (m_SearchResultsGrid.Visible)
      {
        if (m_SearchResultsGrid.SelectedRows == null)
        {
          return;
        }
        DataGridViewRow row = m_SearchResultsGrid.SelectedRows[0];
        if (row == null)
        {
          return;
        }
        int rowsIndex = row.Index;
        if (rowsIndex < 0 || rowsIndex >= m_SearchResults.Count)
        {
          return;
        }
        itemNode = FindItemInTreeView(m_SearchResults[rowsIndex]);
      }
      else
      {
        itemNode = m_ItemsTreeView.SelectedNode as ItemTreeNode;
      }
      if (itemNode == null)
      {
        return;
      }

      OpenRTGridFArticle(itemNode.Item);
    }

    /// <summary>
    /// Only an auto-hide panel is hidden; a pinned panel stays open after an item is used.
    /// </summary>
    private void CloseNonPinnedDrawnPanel()
    {
      DrawnPanel view = DrawnPanel.GetDrawnPanel(this);
      if (view != null && view.AutoHide)
      {
        view.Hide();
      }
    }

    /// <summary>
    /// Returns false without building when the application bar is missing or being disposed. Off
    /// the bar's thread Init is posted with BeginInvoke and true is returned before the tree
    /// exists; on that thread Init runs at once.
    /// </summary>
    private bool InitDelegate()
    {
      XMziBar bar = AceBase.Application.AceBar;
      if (bar == null || bar.Disposing || bar.IsDisposed)
      {
        return false;
      }

      if (bar.InvokeRequired)
      {
        bar.BeginInvoke(this.m_InitDelegate);
      }
      else
      {
        this.Init();
      }

      return true;
    }
    #endregion

    /// <summary>
    /// overriden connect to core method
    /// </summary>
    /// <returns></returns>
    protected override bool OnConnectToCore()
    {
      // A failed connect marks the tree for rebuilding at the next activation.
      if (base.OnConnectToCore() == false)
      {
        m_NeedInit = true;
        return false;
      }
      // init the tree
      return InitDelegate();
    }

    /// <summary>
    /// handles core info updates and reinitializes the tree when the hierarchy has changed
    /// </summary>
    public void ProcessResult(XElement elm)
    {
      // All three checks run even after one reports a change, so every stored value stays current.
      // A missing or unparsable timestamp reads as DateTime.MinValue and never counts as newer. A
      // missing count reads as 0: if 5 was stored, the change to 0 triggers a rebuild. Exceptions
      // are logged and not rethrown.
      if (elm == null)
      {
        return;
      }
      try
      {
        bool changed = false;
        DateTime lastUpdate = GetLastUpdate(elm, "hier", "HierarchyChanged");
        if (lastUpdate > m_LastBranchesChanged)
        {
          m_LastBranchesChanged = lastUpdate;
          changed = true;
        }
        lastUpdate = GetLastUpdate(elm, "yahoo", "LastItemsChanged");
        if (lastUpdate > m_LastYahooChanged)
        {
          m_LastYahooChanged = lastUpdate;
          changed = true;
        }
        int dynamics = GetLastCount(elm, "yahoo", "Dynamic");
        if (dynamics != m_LastYahooDynamics)
        {
          m_LastYahooDynamics = dynamics;
          changed = true;
        }
        if (changed)
        {
          // Rebuilds at once only when active and connected; otherwise the rebuild waits for
          // OnControlActivate through m_NeedInit.
          if (ActiveStatus && CoreClient.GetConnectionStatus() == Lanralin.CoreClient.ConnectionStatus.Connected)
          {
            InitDelegate();
          }
          else
          {
            m_NeedInit = true;
          }
        }
      }
      catch (Exception ex)
      {
        Lanralin.Logger.WriteException(ex);
      }
    }

    /// <summary>
    /// Returns DateTime.MinValue when the element, the attribute or the parse is missing or fails,
    /// so the caller's "newer than" test is false.
    /// </summary>
    private DateTime GetLastUpdate(XElement elm, string node, string att)
    {
      XElement element = elm.Element(node);
      if (element == null)
      {
        return DateTime.MinValue;
      }
      XAttribute attribute = element.Attribute(att);
      if (attribute == null)
      {
        return DateTime.MinValue;
      }
      DateTime result;
      if (!Lanralin.DateTimeParser.TryParseExact(attribute.Value, out result))
      {
        return DateTime.MinValue;
      }
      return result;
    }

    /// <summary>
    /// Returns 0 for a missing element, a missing attribute or a non-integer value.
    /// </summary>
    private int GetLastCount(XElement elm, string node, string att)
    {
      XElement element = elm.Element(node);
      if (element == null)
      {
        return 0;
      }
      XAttribute attribute = element.Attribute(att);
      if (attribute == null)
      {
        return 0;
      }
      int result;
      if (!int.TryParse(attribute.Value, out result))
      {
        return 0;
      }
      return result;
    }

    /// <summary>
    /// gets or sets text to search string
    /// </summary>
    /// <returns></returns>
    [SaveableAttribute]
    public string SearchText
    {
      get
      {
        return m_SearchBox.Text;
      }
      // Runs the search for the new text and then hides the grid, so restoring saved text fills
      // m_SearchResults without opening the suggestions.
      set
      {
        // set search box text to the specified one
        m_SearchBox.Text = value;

        // select all section in search box
        m_SearchBox.SelectAll();

        // send a signal of text changed
        HandleSearchBoxTextChanged(this, EventArgs.Empty);

        // hide search results
        HideSearchResults();
      }
    }

    [GlobalizedDisplayName("מספר הצעות חיפוש")]
    [Saveable]
    [GlobalizedCategoryAttribute("Properties")]
    [DefaultValue(10)]
    public int MaxSearchSuggestionsRows
    {
      get
      {
        return m_MaxSearchSuggestionsRows;
      }
      // Values outside 3 to 50 are ignored, so setting 60 keeps the current value; a new value
      // takes effect at the next SetSearchResults.
      set
      {
        if (m_MaxSearchSuggestionsRows == value)
        {
          return;
        }
        if (value < 3 || value > 50)
        {
          return;
        }
        m_MaxSearchSuggestionsRows = value;
        OnPropertyChanged();
      }
    }

    [MziProperty(typeof(AceToolStripCheckBox), null, "folderOpen.png", "FalseImage=folderClose.png")]
    [GlobalizedCategoryAttribute("Properties")]
    [Saveable]
    [GlobalizedDisplayName("חפש גם ענפים")]
    [DefaultValue(true)]
    public bool SearchChains
    {
      get
      {
        return m_SearchChains;
      }
      // Re-runs the search so the visible suggestions follow the new flag at once, then reports
      // the change.
      set
      {
        if (m_SearchChains == value)
        {
          return;
        }
        m_SearchChains = value;
        HandleSearchBoxTextChanged(this, EventArgs.Empty);
        OnPropertyChanged();
      }
    }

    [MziProperty(typeof(AceToolStripCheckBox), null, "symbol.png", "FalseImage=symbolOff.png")]
    [GlobalizedCategoryAttribute("Properties")]
    [Saveable]
    [GlobalizedDisplayName("חפש גם לפי סמל")]
    [DefaultValue(true)]
    public bool SearchSymbols
    {
      get
      {
        return m_SearchSymbols;
      }
      // Re-runs the search at once with or without symbol matching.
      set
      {
        if (m_SearchSymbols == value)
        {
          return;
        }
        m_SearchSymbols = value;
        HandleSearchBoxTextChanged(this, EventArgs.Empty);
        OnPropertyChanged();
      }
    }

    [MziProperty(typeof(AceToolStripCheckBox), null, "start.png", "FalseImage=middle.png")]
    [GlobalizedCategoryAttribute("Properties")]
    [Saveable]
    [GlobalizedDisplayName("חפש מתחילת המחרוזת")]
    [DefaultValue(false)]
    public bool SearchFromStart
    {
      get
      {
        return m_SearchFromStart;
      }
      // Re-runs the search; with the flag on, texts longer than one character get a '^' anchor.
      set
      {
        if (m_SearchFromStart == value)
        {
          return;
        }
        m_SearchFromStart = value;
        HandleSearchBoxTextChanged(this, EventArgs.Empty);
        OnPropertyChanged();
      }
    }

    [MziProperty(typeof(AceToolStripEnumDropDownButton))]
    [GlobalizedCategoryAttribute("Properties")]
    [GlobalizedDisplayName("שפה")]
    [Saveable]
    [DefaultValue(typeof(Language), "Hebrew")]
    public Language InputLanguage
    {
      get
      {
        return m_InputLanguage;
      }
      // Hebrew and English map to he-IL and en-US, which set the search box's language and switch
      // the current input language; other values are only stored. HandleInputLanguageChanged sets
      // this property in turn, and the equality check at the top ends that cycle.
      set
      {
        if (m_InputLanguage == value)
        {
          return;
        }
        m_InputLanguage = value;

        string culture = null;
        switch (m_InputLanguage)
        {
          case Language.Hebrew: culture = "he-IL"; break;
          case Language.English: culture = "en-US"; break;
        }
        if (!string.IsNullOrEmpty(culture))
        {
          m_LanguageManager.SetLanguage(m_SearchBox, new LanguageSelection(culture));
          System.Windows.Forms.InputLanguage.CurrentInputLanguage = System.Windows.Forms.InputLanguage.FromCulture(new CultureInfo(culture));
        }
        OnPropertyChanged();
      }
    }

    private static string OpenTreeAtPath
    {
      get
      {
        return m_OpenTreeAtPath;
      }
      set
      {
        m_OpenTreeAtPath = value;
      }
    }

    #endregion

    /// <summary>
    /// Clearing raises TextChanged, which disables the clear command and, for empty text, hides the
    /// suggestions.
    /// </summary>
    public void Clear()
    {
      m_SearchBox.Clear();
    }

    #region overrides from Client  objects
    public override void NotifyEvent(AceApplicationEventArgs args)
    {
      // forward notification to active article
      if (m_ClusterControl != null)
      {
        m_ClusterControl.NotifyEvent(args);
      }
      base.NotifyEvent(args);
    }

    /// <summary>
    /// On first activation applies the skin, builds the tree and drops any earlier language hook so
    /// SetInputLanguageEvent subscribes to the form the control is in now. Later activations
    /// rebuild only when m_NeedInit is set. The cluster and node colours are refreshed every time.
    /// </summary>
    protected override void OnControlActivate(bool firstTime)
    {
      base.OnControlActivate(firstTime);
      if (firstTime)
      {
        OnSkinChanged();
        Init();
        if (m_LanguageHookForm != null)
        {
          m_LanguageHookForm.InputLanguageChanged -= new InputLanguageChangedEventHandler(HandleInputLanguageChanged);
        }
        m_LanguageHookForm = null;
        SetInputLanguageEvent();
        m_SearchBox.Focus();
      }
      else
      {
        if (m_NeedInit)
        {
          Init();
        }
      }
      m_ClusterControl.ActiveStatus = true;
      m_ClusterControl.Initialize();
      SetTreeNodesColors();
    }

    protected override void OnSkinChanged()
    {
      base.OnSkinChanged();

      SetTreeNodesColors();
      SetSearchResultsColors();
    }

    /// <summary>
    /// Styles come from the "AutoComplete/" and "AutoComplete/Selected/" draw styles; RowTemplate
    /// values apply to rows the grid creates afterwards, such as at the next binding.
    /// </summary>
    private void SetSearchResultsColors()
    {
      DrawStyle style = GetDrawStyle("AutoComplete/");
      m_SearchResultsGrid.BackgroundColor = style.BackColor;
      m_SearchResultsGrid.ForeColor = style.ForeColor;
      m_SearchResultsGrid.Font = style.Font;
      m_SearchResultsGrid.RowTemplate.DefaultCellStyle.BackColor = style.BackColor;
      m_SearchResultsGrid.RowTemplate.DefaultCellStyle.ForeColor = style.ForeColor;
      m_SearchResultsGrid.RowTemplate.DefaultCellStyle.Font = style.Font;
      m_SearchResultsGrid.GridColor = style.ForeColor;
      style = GetDrawStyle("AutoComplete/Selected/");
      m_SearchResultsGrid.RowTemplate.DefaultCellStyle.SelectionBackColor = style.BackColor;
      m_SearchResultsGrid.RowTemplate.DefaultCellStyle.SelectionForeColor = style.ForeColor;
    }

    /// <summary>
    /// Applies the active style to the control, then recolours every root node and, through
    /// recursion, its descendants.
    /// </summary>
    private void SetTreeNodesColors()
    {
      DrawStyle style = GetDrawStyle(ActiveStyleName);
      AceSkinManager.SimpleApplyDrawStyle(this, style);
      DrawStyle inactiveStyle = GetDrawStyle(InActiveStyleName);
      foreach (TreeNode node in m_ItemsTreeView.Nodes)
      {
        SetNodeColors(node, style, inactiveStyle);
      }
    }

    public bool OriginatingDataIsChain
    {
      get
      {
        if (m_OriginatingControlItem == null)
        {
          return false;
        }
        return m_OriginatingControlItem.IsChain;
      }
    }
    /// <summary>
    /// A node is drawn inactive only while an originating control exists and the node's chain
    /// status differs from the originating item's; for example, when the originator holds a chain,
    /// nodes that are not chains are inactive. A node that is not an ItemTreeNode stops the
    /// recursion, so its children are not visited.
    /// </summary>
    private void SetNodeColors(TreeNode tnode, DrawStyle activeStyle, DrawStyle inactiveStyle)
    {
      ItemTreeNode node = tnode as ItemTreeNode;

      if (node == null)
      { return; }
      if (m_OriginatingControl != null && node.Item.IsChain != OriginatingDataIsChain)
      {
        node.ForeColor = inactiveStyle.ForeColor;
        node.BackColor = inactiveStyle.BackColor;
      }
      else
      {
        node.ForeColor = activeStyle.ForeColor;
        node.BackColor = activeStyle.BackColor;
      }
      foreach (TreeNode child in tnode.Nodes)
      { SetNodeColors(child, activeStyle, inactiveStyle); }
    }
    #endregion

    #endregion

    #region private methods

    /// <summary>
    /// Overridden with an empty body, so the base class double-click handling does not run for this
    /// chooser.
    /// </summary>
    protected override void HandleDoubleClick(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Focusing the box also makes sure the language hook exists and selects the text for
    /// replacement.
    /// </summary>
    void m_SearchBox_GotFocus(object sender, EventArgs e)
    {
      SetInputLanguageEvent();
      m_SearchBox.SelectAll();

    }

    /// <summary>
    /// Subscribes once to the parent form's InputLanguageChanged event; with no parent form it logs
    /// and tries again at the next focus.
    /// </summary>
    private void SetInputLanguageEvent()
    {
      if (m_LanguageHookForm != null)
      {
        return;
      }
      Form mainForm = FindForm();
      if (mainForm == null)
      {
        Lanralin.Logger.WriteInfo("ItemChooser: control has no parent form");
        return;
      }
      mainForm.InputLanguageChanged += new InputLanguageChangedEventHandler(HandleInputLanguageChanged);
      m_LanguageHookForm = mainForm;
    }

    /// <summary>
    /// Reacts only while the search box has focus, mapping en-US and he-IL onto InputLanguage;
    /// other cultures leave it unchanged, though a change notification is still sent.
    /// </summary>
    void HandleInputLanguageChanged(object sender, InputLanguageChangedEventArgs e)
    {
      if (!m_SearchBox.Focused)
      {
        return;
      }
      CultureInfo culture = e.Culture;
      switch (culture.Name)
      {
        case "en-US": InputLanguage = Language.English; break;
        case "he-IL": InputLanguage = Language.Hebrew; break;
        default:
          break;
      }
      OnPropertyChanged();
    }

    /// <summary>
    /// Unsubscribes from the application event on dispose; the remaining cleanup is left to the
    /// base class.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        MziGui.Application.AceApplicationEvent -= new AceApplicationEventHandler(HandleAceApplicationEvent);
      }
      base.Dispose(disposing);
    }


    #endregion

    public override List<ICommand> GetCurrentCommands(Object caller)
    {
      return null;
    }

    private void CopyStringToClipboard(string s)
    {
      Clipboard.SetText(s, TextDataFormat.Text);
    }

    /// <summary>
    /// Clicking the box re-shows suggestions whenever the grid still holds rows from an earlier
    /// search.
    /// </summary>
    private void m_SearchBox_MouseClick(object sender, MouseEventArgs e)
    {
      if (m_SearchResultsGrid.RowCount > 0)
      {
        ShowSearchResults();
      }
    }

    private void m_SearchBox_DoubleClick(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Supplies every cell by column name. Chains always get the folder icon; index and fund share
    /// the bond icon, and unlisted types get the file icon. Rate columns stay blank for chains,
    /// empty symbols, a missing cluster, a missing cell or a core error; otherwise the value is
    /// shown with fore, back and selection colours from the "AutoComplete/" styles for its field
    /// and stance.
    /// </summary>
    private void m_SearchResultsGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      if (e.RowIndex < 0 || e.RowIndex >= m_SearchResults.Count)
      {
        return;
      }
      ItemInfo info = m_SearchResults[e.RowIndex];
      string colName = this.m_SearchResultsGrid.Columns[e.ColumnIndex].Name;
      switch (colName)
      {
        case "m_ItemType":
          string str = null;
          if (info.IsChain)
          {
            str = "folder.png";
          }
          else
          {
            switch (info.ItemType)
            {
              case ItemType.Stock:
                str = "stock.png";
                break;
              case ItemType.Bond:
              case ItemType.Index:
                str = "bond.png";
                break;
              case ItemType.Fund:
                str = "bond.png";
                break;
              case ItemType.Derivative:
                str = "option.png";
                break;
              case ItemType.Generic:
              case ItemType.OutOfMainManager:
              default:
                str = "file.png";
                break;
            }
          }
          if (str == null)
          {
            return;
          }
          e.Value = ImageLoader.Load("Solvelin.Ace.UI.Choosers." + str + ";AceBase");
          break;
        case "m_ItemName":
          {
            e.Value = info.Name;
            break;
          }
        case "m_ItemSymbol":
          {
            e.Value = info.Symbol;
            break;
          }
        case "m_ItemRate":
        case "m_ItemRateChange":
          {
            if (info.IsChain || string.IsNullOrEmpty(info.Symbol) || m_RatesCluster == null)
            {
              e.Value = "";
              return;
            }
            string field;
            if (colName == "m_ItemRate")
            {
              field = "last_known";
            }
            else
            {
              field = "percentchange";
            }
            ClusterCellUpdate update = m_RatesCluster.GetCell(info.Symbol, field);
            if (update == null || CoreResult.IsCoreError(update.Value))
            {
              e.Value = "";
              return;
            }

            e.Value = update.Value;

            StanceValue stance = update.Stance;
            string stanceStr = stance.StyleString();

            DrawStyle style = GetDrawStyle("AutoComplete/", new Field(field), stanceStr);
            e.CellStyle.ForeColor = style.ForeColor;
            e.CellStyle.BackColor = style.BackColor;
            e.CellStyle.Font = style.Font;
            style = GetDrawStyle("AutoComplete/Selected/", new Field(field), stanceStr);
            e.CellStyle.SelectionForeColor = style.ForeColor;
            e.CellStyle.SelectionBackColor = style.BackColor;
            break;
          }
      }
    }

    /// <summary>
    /// Repaints only the two rate cells of one row, at columns 1 and 2; while the grid is hidden
    /// nothing is invalidated.
    /// </summary>
    internal void OnItemRateChanged(int rowIndex)
    {
      if (!m_SearchResultsGrid.Visible)
      {
        return;
      }
      m_SearchResultsGrid.InvalidateCell(1, rowIndex);
      m_SearchResultsGrid.InvalidateCell(2, rowIndex);
    }

    /// <summary>
    /// A double click on the type icon of a chain replaces the suggestions with that chain's
    /// contents, and an empty or missing chain changes nothing; on a non-chain icon it does
    /// nothing. Elsewhere it hands the item to the originating control, puts the caret at the end,
    /// hides the grid and then acts by CurrentMode.
    /// </summary>
    private void m_SearchResultsGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex < 0 || e.RowIndex >= m_SearchResults.Count)
      {
        return;
      }
      ItemInfo info = m_SearchResults[e.RowIndex];

      if (m_SearchResultsGrid.Columns[e.ColumnIndex].Name == "m_ItemType")
      {
        if (info.IsChain)
        {
          ItemInfoList itemInfoList = GetChainItems(info);
          if (itemInfoList != null)
          {
            ReplaceSearchResults(itemInfoList);
          }        
        }        
        return;
      }

      AppendToSearch(info);
      m_SearchBox.Focus();
      m_SearchBox.Select(m_SearchBox.Text.Length, 0);

      HideSearchResults();
      if (CurrentMode == ItemChooserMode.DetailsMode)
      {
        m_MajorItem = info;
        if (m_MajorItem != null)
        {
          ExpandItem();
        }
      }
      else if (CurrentMode == ItemChooserMode.GridChainMode)
      {
        OpenRTGridFArticle(info);
      }
      else if (CurrentMode == ItemChooserMode.FindMode)
      {
        FindItemInRTGrid(info);
      }
    }
    /// <summary>
    /// Selects the row under a right press, because InitBeforeMenuClickValues takes the context
    /// menu's item from the selected row.
    /// </summary>
    private void m_SearchResultsGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        int rowsIndex = e.RowIndex;
        if (rowsIndex < 0 || rowsIndex >= m_SearchResultsGrid.Rows.Count)
        {
          return;
        }
        this.m_SearchResultsGrid.Rows[rowsIndex].Selected = true;
      }
    }
    private void m_SearchResultsGrid_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        TimerShowMenu();
      }
    }
    /// <summary>
    /// Key releases on the grid act on the selected suggestion through OperateCurrentMode.
    /// </summary>
    private void m_SearchResultsGrid_KeyUp(object sender, KeyEventArgs e)
    {
      if (m_SearchResultsGrid.SelectedRows == null)
      {
        return;
      }
      DataGridViewRow row = m_SearchResultsGrid.SelectedRows[0];
      if (row == null)
      {
        return;
      }
      int rowsIndex = row.Index;
      if (rowsIndex < 0 || rowsIndex >= m_SearchResults.Count)
      {
        return;
      }
      ItemInfo item = m_SearchResults[rowsIndex];
      OperateCurrentMode(item, e.KeyCode);
    }
    /// <summary>
    /// F2, F3 and Enter first hand the item to the originating control and move the caret to the
    /// end; SelectMode stops there. F2 opens details and F3 locates the item in a grid. Enter acts
    /// by mode: details in DetailsMode, a new grid in GridChainMode, locating in FindMode. Other
    /// keys do nothing.
    /// </summary>
    private void OperateCurrentMode(ItemInfo item, Keys key)
    {
      if (item == null)
      {
        return;
      }
      if (key == Keys.F2 || key == Keys.F3 || key == Keys.Enter)
      {
        AppendToSearch(item);
        m_SearchBox.Select(m_SearchBox.Text.Length, 0);
        m_ItemsTreeView.Focus();
        m_SearchBox.Focus();
      }
      if (CurrentMode == ItemChooserMode.SelectMode)
      {
        return;
      }
      if (key == Keys.F2)
      {
        OpenRTDetails(item);
      }
      else if (key == Keys.F3)
      {
        FindItemInRTGrid(item);
      }
      else if (key == Keys.Enter)
      {
        if (CurrentMode == ItemChooserMode.DetailsMode)
        {
          m_MajorItem = item;
          if (m_MajorItem != null)
          {
            ExpandItem();
          }
        }
        else if (CurrentMode == ItemChooserMode.GridChainMode)
        {
          OpenRTGridFArticle(item);
        }
        else if (CurrentMode == ItemChooserMode.FindMode)
        {
          FindItemInRTGrid(item);
        }
      }
    }

    /// <summary>
    /// An empty list is ignored, so the current suggestions stay.
    /// </summary>
    private void ReplaceSearchResults(ItemInfoList items)
    {
      if (items.Count == 0)
      {
        return;
      }
      SetSearchResults(items);
    }

    /// <summary>
    /// Makes the item the only selected one and passes an Item built from its FullSymbol to the
    /// originating control. Only with replaceText is the box set to "Name, ", whose trailing
    /// separator makes the next typed segment a separate search.
    /// </summary>
    private void AppendToSearch(ItemInfo item, bool replaceText = false)
    {
      if (item == null)
      {
        return;
      }
      m_SelectedItems.Clear();
      m_SelectedItems.Add(item);
      string text = item.Name;
      HandleChooserDoubleClick(new Item(item.FullSymbol));
      if (replaceText)
      {
        m_SearchBox.Text = text + m_Separator + " ";
      }
    }

    /// <summary>
    /// The hand cursor appears only over the type icon of a chain, where a double click opens it;
    /// other icons show the no-entry cursor and other columns the default.
    /// </summary>
    private void m_SearchResultsGrid_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
    {
      if (e.RowIndex < 0 || e.RowIndex >= m_SearchResults.Count)
      {
        return;
      }
      string colName = this.m_SearchResultsGrid.Columns[e.ColumnIndex].Name;
      if (colName != "m_ItemType")
      {
        this.m_SearchResultsGrid.Cursor = Cursors.Default;
        return;
      }
      ItemInfo info = m_SearchResults[e.RowIndex];
      if (info.IsChain)
      {
        this.m_SearchResultsGrid.Cursor = Cursors.Hand;
      }
      else
      {
        this.m_SearchResultsGrid.Cursor = Cursors.No;
      }
    }

    /// <summary>
    /// Compares the cell's visible rectangle with its full one; equal widths mean the cell is not
    /// clipped and no tooltip is needed. A clipped name or symbol cell shows its full text as a
    /// tooltip.
    /// </summary>
    private void m_SearchResultsGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
    {
      ItemInfo item = m_SearchResults[e.RowIndex];
      DataGridViewCell cell = m_SearchResultsGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
      DataGridViewColumn column = m_SearchResultsGrid.Columns[e.ColumnIndex];

      Rectangle columnRect = m_SearchResultsGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
      Rectangle rect = m_SearchResultsGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
      if (rect.Width == columnRect.Width)
      {
        cell.ToolTipText = null;
        return;
      }
      switch (column.Name)
      {
        case "m_ItemName":
          cell.ToolTipText = item.Name;
          break;
        case "m_ItemSymbol":
          cell.ToolTipText = item.Symbol;
          break;
        default:
          cell.ToolTipText = null;
          break;
      }
    }

    /// <summary>
    /// Clears the tooltip text set on entry.
    /// </summary>
    private void m_SearchResultsGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
    {
      DataGridViewCell cell = m_SearchResultsGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
      cell.ToolTipText = null;
    }

    /// <summary>
    /// When suggestions are visible with a selected row, the key first goes to OperateCurrentMode
    /// for that row, and Enter also shows the suggestions. Then, only while the grid is visible,
    /// Escape hides it; Up and Down are forwarded to the grid with the key press suppressed so the
    /// caret stays put, while PageDown and PageUp are forwarded unsuppressed.
    /// </summary>
    private void m_SearchBox_KeyDown(object sender, KeyEventArgs e)
    {
      ItemInfo info = null;
      if (m_SearchResultsGrid.Visible)
      {
        if (m_SearchResultsGrid.SelectedRows == null || m_SearchResultsGrid.SelectedRows.Count == 0)
        {
          return;
        }
        DataGridViewRow row = m_SearchResultsGrid.SelectedRows[0];
        if (row == null)
        {
          return;
        }
        int rowsIndex = row.Index;
        if (rowsIndex < 0 || rowsIndex >= m_SearchResults.Count)
        {
          return;
        }
        info = m_SearchResults[rowsIndex];
        OperateCurrentMode(info, e.KeyCode);
      }
      if (e.KeyCode == Keys.Enter)
      {
        ShowSearchResults();
      }

      if (!m_SearchResultsGrid.Visible)
      {
        return;
      }

      if (e.KeyCode == Keys.Escape)
      {
        HideSearchResults();
        return;
      }

      if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up ||
          e.KeyCode == Keys.Next || e.KeyCode == Keys.Prior)
      {
        if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
        {
          e.SuppressKeyPress = true;
        }
        m_SearchResultsGrid.DispatchKeyPress(e);
      }
    }

    /// <summary>
    /// Uses the selected node's item; holding Shift keeps the search text, otherwise the box is
    /// cleared first. With no originating control, a non-chain item also opens in a details window.
    /// </summary>
    private void m_ItemsTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      ItemTreeNode itemNode = m_ItemsTreeView.SelectedNode as ItemTreeNode;

      if (itemNode == null)
      {
        return;
      }
      ItemInfo info = itemNode.Item;
      bool keepOldTemplate = (ModifierKeys & Keys.Shift) != 0;
      if (!keepOldTemplate)
      {
        m_SearchBox.Clear();
      }

      bool isSingle = (this.m_OriginatingControl == null);

      AppendToSearch(info);
      m_SearchBox.Focus();
      m_SearchBox.Select(m_SearchBox.Text.Length, 0);
      if (isSingle && !info.IsChain)
      {
        DetailsWindow.Instance.Show(this, info, false);
      }
    }

    /// <summary>
    /// The tooltip is reset on every hover and set only for chains, showing the chain's name.
    /// </summary>
    private void m_ItemsTreeView_NodeMouseHover(object sender, TreeNodeMouseHoverEventArgs e)
    {
      e.Node.ToolTipText = null;

      ItemTreeNode itemNode = e.Node as ItemTreeNode;

      if (itemNode == null)
      {
        return;
      }

      ItemInfo item = itemNode.Item;

      if (item == null)
      {
        return;
      }

      if (item.IsChain)
      {
        e.Node.ToolTipText = item.Name;
      }
    }

    /// <summary>
    /// Related items open in a tabbed details window, after which an auto-hide panel closes.
    /// </summary>
    protected override void ShowRelatedItem(Item item)
    {
      DetailsWindow.Instance.Show(this, item, DetailsWindowType.Tabbed);
      CloseNonPinnedDrawnPanel();
    }
    protected override void ShowRelatedItemsRTGrid(ItemInfo[] items, Item item)
    {
      ShowRelatedItemsGrid(null, items, item);
      CloseNonPinnedDrawnPanel();
    }

    /// <summary>
    /// Does nothing when no major item has been set.
    /// </summary>
    private void ExpandItem()
    {
      if (m_MajorItem != null)
      {
        DetailsWindow.Instance.Show(this, m_MajorItem, DetailsWindowType.Tabbed);
        CloseNonPinnedDrawnPanel();
      }
    }

    /// <summary>
    /// Opens a grid for the item's parent chain, trying a saved template first and otherwise a
    /// FastGrid with default fields; nothing opens when the item or its chain is not in the tree. A
    /// background task forces cluster updates, waits up to 100 polls of 20 ms, two seconds, for a
    /// real cluster id, then looks for the item. RowIndex is treated as one-based: 0 or less means
    /// not found, and 1 becomes row 0. Selection is marshalled back to the UI thread, and the panel
    /// closes without waiting.
    /// </summary>
    private void OpenRTGridFArticle(ItemInfo item)
    {
      if (item == null)
      {
        return;
      }
      ItemTreeNode treeNode = FindItemInTreeView(item);

      IMziControl newRTGrid = null;

      Lanralin.CoreClient.ItemList itemList = GetChainItemList(treeNode);
      if (itemList == null)
      {
        return;
      }
      newRTGrid = AceBase.OpenFloatingTemplate(MziMesh.GetMesh(this), item, itemList);
      if (newRTGrid == null)
      {
        FieldChainList fieldChainList = AceBase.GetDefaultFields(item);
        newRTGrid = AceBase.OpenFloatingArticle(MziMesh.GetMesh(this), "Solvelin.Ace.UI.FastGrid", itemList, item, fieldChainList);
      }

      AceRTControlBase rtcontrol = newRTGrid as AceRTControlBase;

      if (rtcontrol != null)
      {
        Task.Factory.StartNew(() =>
        {
          CoreClient.ForceClustersUpdatesNow(true);
          for (int i = 0; i < 100 && rtcontrol.Cluster.ClusterId.StartsWith("nocluster"); i++)
            System.Threading.Thread.Sleep(20);
          List<string> clusterIds = new List<string>();
          clusterIds.Add(rtcontrol.Cluster.ClusterId);
          ClusterSearchResponse searchResult = CoreClient.FindItemInClusters(clusterIds, item.Symbol);
          if (searchResult.RowIndex <= 0)
          {
            return;
          }

          this.BeginInvoke((MethodInvoker)delegate
          {
            MethodInfo mi = rtcontrol.GetType().GetMethod(SelectFoundItemMethodName);
            if (mi == null)
            {
              return;
            }
            object[] ps = new object[2];
            ps[0] = searchResult.RowIndex - 1;
            ps[1] = item;
            mi.Invoke(rtcontrol, ps);
          });
        });
      }
      CloseNonPinnedDrawnPanel();
    }

    /// <summary>
    /// Collects searchable clusters, asks the core which one holds the item and maps that cluster
    /// id back to its grid. The found row is selected by reflection; a grid that is not the hot
    /// article or is hidden flashes, 12 times when hidden, and becomes hot. Its frame window is
    /// brought forward, or the grid is focused. Returns false at each failed step.
    /// </summary>
    private bool FindItemInOpenGrid(Item item)
    {
      Dictionary<string, AceRTControlBase> cluster2grid = new Dictionary<string, AceRTControlBase>();
      List<string> clusterIds = GetClustersToSearch(out cluster2grid);

      if (clusterIds.Count == 0)
      {
        return false;
      }

      ClusterSearchResponse searchResult = CoreClient.FindItemInClusters(clusterIds, item.Symbol);

      if (searchResult.RowIndex <= 0)
      {
        return false;
      }

      AceRTControlBase rtcontrol;
      if (!cluster2grid.TryGetValue(searchResult.ClusterId, out rtcontrol))
      {
        return false;
      }
      MethodInfo mi = rtcontrol.GetType().GetMethod(SelectFoundItemMethodName);
      if (mi == null)
      {
        return false;
      }
      object[] ps = new object[2];
      ps[0] = searchResult.RowIndex - 1;
      ps[1] = item;
      mi.Invoke(rtcontrol, ps);

      MziMesh mesh = MziMesh.GetMesh(this);
      MziArticle article = MziArticle.GetArticle(rtcontrol);
      bool isHidden = IsGridHidden(rtcontrol);
      if (article != mesh.HotArticle || isHidden)
      {
        FlashControl(rtcontrol, isHidden ? 12 : -1);
        mesh.HotArticle = article;
      }
      MziFrameWin win = MziFrameWin.GetAceFrameWin(rtcontrol);
      if (win != null)
      {
        win.BringToFrontGently();
      }
      else if (rtcontrol != null)
      {
        rtcontrol.Focus();
      }
      return true;
    }

    /// <summary>
    /// A grid inside its own frame window counts as visible; otherwise it is hidden when its
    /// splitter panel's rectangle intersects any frame window of the mesh.
    /// </summary>
    private bool IsGridHidden(AceRTControlBase grid)
    {
      if (MziFrameWin.GetAceFrameWin(grid) != null)
      {
        return false;
      }
      MziSplitterPanel splitterPanel = MziSplitterPanel.GetMziSplitterPanel(grid);
      Rectangle splitterPanelRectangle = new Rectangle(splitterPanel.Location, splitterPanel.Size);
      MziMesh mziMesh = MziMesh.GetMesh(grid);
      MziFrameWinCollection collection = mziMesh.AceFrameWinCollection;
      foreach (MziFrameWin win in collection)
      {
        Rectangle frameWinRectangle = new Rectangle(win.Location, win.Size);
        if (splitterPanelRectangle.IntersectsWith(frameWinRectangle))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Searches the current page first, then the selected page of the first notebook on every other
    /// screen, then the selected pages of other notebooks on this screen. Screens are numbered by
    /// their position in Screen.AllScreens.
    /// </summary>
    private List<string> GetClustersToSearch(out Dictionary<string, AceRTControlBase> cluster2grid)
    {
      List<string> clusters = new List<string>();
      cluster2grid = new Dictionary<string, AceRTControlBase>();
      
      MziPage page = MziPage.GetPage(this);
      GetClustersToSearchInPage(cluster2grid, clusters, page);

      // add additional pages from other screens
      int screenId = Window.GetScreenId(this.Location);
      int screenIndex = 0;
      MziZone zone = MziGui.Application.ZoneCollection.SelectedZone;
      foreach (Screen s in Screen.AllScreens)
      {
        if (screenIndex != screenId )
        {
          MziNotebookCollection collection = MziNotebookCollection.GetWindows(screenIndex, zone);
          if (collection.Count > 0)
          {
            MziPage otherPage = collection[0].PageViewCollection.SelectedPageView.MziPage;
            GetClustersToSearchInPage(cluster2grid, clusters, otherPage);
          }         
        }
        screenIndex++;
      }
      // add additional pages from other edges and levels of the same screen
      foreach (MziNotebook notebook in MziNotebookCollection.GetWindows(screenId, zone))
      {
        if (notebook != MziNotebook.GetWindow(this))
        {
          MziPage otherPage = notebook.PageViewCollection.SelectedPageView.MziPage;
          GetClustersToSearchInPage(cluster2grid, clusters, otherPage);          
        }
      }

      return clusters;
  }

    /// <summary>
    /// Adds the active panel's control first, then controls of floating panels only, skipping
    /// cluster ids already in the map.
    /// </summary>
    private void GetClustersToSearchInPage(Dictionary<string, AceRTControlBase> cluster2grid, List<string> clusters, MziPage page)
    {
      // add active panel
      MziSplitterPanel activePanel = page.MziMesh.ActivePanel;
      if (activePanel != null)
      {
        AceRTControlBase control = GetSearchControl(activePanel) as AceRTControlBase;
        if (control != null)
        {
          clusters.Add(control.Cluster.ClusterId);
          cluster2grid[control.Cluster.ClusterId] = control;
        }
      }
      // go over article list       
      IEnumerator it = page.MziMesh.GetEnumerator();
      while (it.MoveNext())
      {
        MziSplitterPanel splitterPanel = it.Current as MziSplitterPanel;
        // only floating panels are searched
        if (splitterPanel.Status != MziSplitterPanel.PanelStatus.Floating)
        {
          continue;
        }
        AceRTControlBase control = GetSearchControl(splitterPanel) as AceRTControlBase;
        if (control == null)
        {
          continue;
        }
        if (cluster2grid.ContainsKey(control.Cluster.ClusterId))
        {
          continue;
        }
        clusters.Add(control.Cluster.ClusterId);
        cluster2grid[control.Cluster.ClusterId] = control;
      }
    }

    /// <summary>
    /// Only the selected view of an article is considered, and only if its control exposes the
    /// selection method used after a search.
    /// </summary>
    private IMziControl GetSearchControl(MziSplitterPanel splitterPanel)
    {
      IMziObject obj = splitterPanel.Control;
      MziArticle article = obj as MziArticle;
      if (article == null)
      {
        return null;
      }
      // for more than one ocntrol in article, verify that we only user the current one
      IMziControl control = article.ControlViewCollection.SelectedView.MziControl;
      if (control == null)
      {
        return null;
      }
      MethodInfo mi = control.GetType().GetMethod(SelectFoundItemMethodName);
      if (mi == null)
      {
        return null;
      }
      return control;
    }

    /// <summary>
    /// A grid already open is preferred; only when none holds the item is a new grid opened.
    /// </summary>
    private void FindItemInRTGrid(ItemInfo item)
    {
      if (item == null)
      {
        return;
      }
      bool onGrid = FindItemInOpenGrid(item);
      if (onGrid)
      {
        CloseNonPinnedDrawnPanel();
        return;
      }

      OpenRTGridFArticle(item);
    }

    /// <summary>
    /// Chains have no details window, so they are ignored.
    /// </summary>
    private void OpenRTDetails(ItemInfo item)
    {
      if (item == null || item.IsChain)
      {
        return;
      }
      CloseNonPinnedDrawnPanel();
      DetailsWindow.Instance.Show(this, item, false);
    }

    /// <summary>
    /// Tree keys act on the selected node's item; a null item makes OperateCurrentMode return.
    /// </summary>
    private void m_ItemsTreeView_KeyDown(object sender, KeyEventArgs e)
    {
      ItemInfo item = GetTreeSelectedItem();
      OperateCurrentMode(item, e.KeyCode);
    }

    private ItemInfo GetTreeSelectedItem()
    {
      ItemTreeNode itemNode = m_ItemsTreeView.SelectedNode as ItemTreeNode;
      if (itemNode == null)
      {
        return null;
      }
      return itemNode.Item;
    }

    /// <summary>
    /// Returns a one-item list holding the node's parent chain, or null when there is no node or
    /// the parent is not a chain.
    /// </summary>
    private ItemList GetChainItemList(ItemTreeNode node)
    {
      if (node == null)
      {
        return null;
      }
      ItemTreeNode parentNode = node.Parent as ItemTreeNode;
      if (!parentNode.Item.IsChain)
      {
        return null;
      }
      ItemList itemList = new ItemList();
      itemList.Add(parentNode.Item);
      return itemList;
    }

    /// <summary>
    /// Returns the parent chain's name, or an empty string when the item or its parent is not in
    /// the tree; an empty caption disables the multi-item menu entry.
    /// </summary>
    private string GetChainCaption(ItemInfo item)
    {
      ItemTreeNode node = FindItemInTreeView(item);
      if (node == null)
      {
        return "";
      }
      ItemTreeNode parentNode = node.Parent as ItemTreeNode;
      if (parentNode == null)
      {
        return string.Empty;
      }
      return parentNode.Item.Name;
    }

    /// <summary>
    /// Asks the core for the chain's contents; returns null for a non-chain, a missing chain or a
    /// chain without content.
    /// </summary>
    private ItemInfoList GetChainItems(ItemInfo itemi)
    {
      if ((itemi == null) || !itemi.IsChain)
      {
        return null;
      }
      else
      {
        ItemInfoList retItems = new ItemInfoList();
        ChainNode chain = CoreClient.GetChain(itemi.Symbol);
        if ((chain == null) || (chain.Content == null))
        {
          return null;
        }
        else
        {
          retItems.AddRange(chain.Content);
          return retItems;
        }
      }
    }
    #region Other Properties & Methods

    public ItemChooserMode CurrentMode
    {
      get { return m_CurrentMode; }
      // Switching to FindMode or DetailsMode re-shows the current suggestions when the box holds
      // at least two characters.
      set
      {
        m_CurrentMode = value;
        if (value == ItemChooserMode.FindMode || value == ItemChooserMode.DetailsMode)
        {
          if (m_SearchBox.Text.Length >= 2)
          {
            ShowSearchResults();
          }
        }
      }
    }
    public void SetFocus()
    {
      m_SearchBox.Focus();
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
    }

    /// <summary>
    /// Captures the item under the mouse now, then shows the menu from a 10 ms WinForms timer that
    /// fires on the UI thread after the current mouse event has returned.
    /// </summary>
    private void TimerShowMenu()
    {
      InitBeforeMenuClickValues();
      System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer();
      tm.Tick += new EventHandler(Timer_Tick);
      tm.Interval = 10;
      tm.Start();
    }

    /// <summary>
    /// Stops and disposes the timer so it fires once. Over the cluster control its "Main" menu
    /// opens; elsewhere the menu is "Empty", "Chain" or "Item" according to the captured item.
    /// </summary>
    protected override void Timer_Tick(object sender, System.EventArgs e)
    {
      Timer tm = sender as Timer;
      if (tm != null)
      {
        tm.Stop();
        tm.Dispose();
      }

      Point pt = MousePosition;
      pt = PointToClient(pt);
      Control control = GetChildAtPoint(pt);
      if (control == m_ClusterControl)
      {
        pt = m_ClusterControl.PointToClient(ItemChooser.MousePosition);
        m_ClusterControl.ShowMenu("Main", pt);
        return;
      }

      string menuName = "Empty";
      if (m_MenuSelectedItem != null)
      {
        if (m_MenuSelectedItem.IsChain)
        {
          menuName = "Chain";
        }
        else menuName = "Item";
      }
      ShowMenu(menuName, pt);
    }

    private bool AnySingleItemControl
    {
      get
      {
        return singleItemControlTypes != null && singleItemControlTypes.Length > 0;
      }
    }

    private bool AnyMultiItemControl
    {
      get
      {
        return multiItemControlTypes != null && multiItemControlTypes.Length > 0;
      }
    }

    /// <summary>
    /// Answers for the item captured at the last right-click.
    /// </summary>
    public override bool AnyRelatedItem
    {
      get
      {
        return HasRelatedItems(m_MenuSelectedItem);
      }
    }

    private bool AnyTextToSearch
    {
      get
      {
        return m_SearchBox.Text.Length > 0;
      }
    }

    private bool IsYahooChain
    {
      get
      {
        return (m_MenuSelectedItem != null && m_MenuSelectedItem.Symbol == (rx)(rx_i)@"^#?yahoo");
      }
    }

    /// <summary>
    /// Returns the right-clicked item, which may be null.
    /// </summary>
    public override Item GetActiveItem()
    {
      return m_MenuSelectedItem;
    }

    /// <summary>
    /// When the suggestions are visible and the mouse is inside them, the selected row supplies the
    /// item, which CellMouseDown selected on the right press. Otherwise the tree node under the
    /// mouse is used, and a non-chain item also becomes the major item so the ExpandItem command
    /// opens it.
    /// </summary>
    private void InitBeforeMenuClickValues()
    {
      m_MenuSelectedItem = null;
      if (m_ItemsTreeView == null)
      {
        return;
      }
      Point pt = MousePosition;
      if (m_SearchResultsGrid.Visible == true)
      {
        pt = m_SearchResultsGrid.PointToClient(pt);
        if (m_SearchResultsGrid.ClientRectangle.Contains(pt))
        {
          m_MenuSelectedItem = m_SearchResults[m_SearchResultsGrid.SelectedRows[0].Index];
          return;
        }
      }
      pt = m_ItemsTreeView.PointToClient(MousePosition);
      TreeViewHitTestInfo hit = m_ItemsTreeView.HitTest(pt);
      ItemTreeNode itemNode = hit.Node as ItemTreeNode;
      if (itemNode == null)
      {
        return;
      }
      m_MenuSelectedItem = itemNode.Item;
      if (m_MenuSelectedItem.IsChain)
      {
        return;
      }
      m_MajorItem = m_MenuSelectedItem;
    }

    /// <summary>
    /// Builds one attribute set per described type, with a name, a command of the form
    /// "OpenSingleControl(type)", the description's text and its image.
    /// </summary>
    private LanralinAttribsList GetSingleItemControlsType()
    {
      LanralinAttribsList retVal = new LanralinAttribsList();
      int index = 0;
      foreach (string typeName in singleItemControlTypes)
      {
        MziControlDescription description = AceControlsManager.Instance.GetMziControlDescription(typeName);
        if (description == null)
        {
          continue;
        }
        var attribs = new Dictionary<string, object>();
        string name = string.Format("OpenSingleControl{0}", typeName);
        string command = string.Format("OpenSingleControl({0})", typeName);
        attribs.Add("name", name);
        attribs.Add("command", command);
        attribs.Add("text", description.Name);
        attribs.Add("image", description.Image);
        retVal.Add(attribs);
        index++;
      }
      return retVal;
    }

    /// <summary>
    /// Returns an empty list without a menu item. Each entry's text is the description name, a dash
    /// and the parent chain's name, and it is enabled only when that name is not empty.
    /// </summary>
    private LanralinAttribsList GetMultiItemControlsType()
    {
      LanralinAttribsList retVal = new LanralinAttribsList();
      ItemInfo item = m_MenuSelectedItem;
      if (item == null)
      {
        return retVal;
      }
      int index = 0;
      foreach (string typeName in multiItemControlTypes)
      {
        MziControlDescription description = AceControlsManager.Instance.GetMziControlDescription(typeName);
        if (description == null)
        {
          continue;
        }
        var attribs = new Dictionary<string, object>();
        string name = string.Format("OpenMultiControl{0}", typeName);
        string command = string.Format("OpenMultiControl({0})", typeName);
        string chainName = GetChainCaption(item);
        attribs.Add("name", name);
        attribs.Add("command", command);
        attribs.Add("text", description.Name + "-" + chainName);
        attribs.Add("image", description.Image);
        attribs.Add("enabled", chainName != "");
        retVal.Add(attribs);
        index++;
      }
      return retVal;
    }

    public LanralinAttribsList GetRelatedItems()
    {
      return GetRelatedItemsForItem(m_MenuSelectedItem);
    }

    /// <summary>
    /// Dispatches menu commands; for OpenSingleControl and OpenMultiControl, parm is used as the
    /// full type name. ExpandItem prefers the right-clicked item, keeps the last major item
    /// otherwise, and falls back to the base class when neither exists. Unknown commands go to the
    /// base class.
    /// </summary>
    public override void MenuClick(string component, string cmd, string parm)
    {
      switch (cmd)
      {
        case "CopyStringToClipboard":
          if (m_MenuSelectedItem != null)
          {
            CopyStringToClipboard(m_MenuSelectedItem.Symbol);
          }
          return;
        case "Clear":
          Clear();
          return;
        case "collapseItem":
          collapseItem();
          return;
        case "ExpandItem":
          {
            if (m_MenuSelectedItem != null)
            {
              m_MajorItem = m_MenuSelectedItem;
            }
            if (m_MajorItem != null)
            {
              ExpandItem();
              return;
            }
          }
          base.MenuClick(component, cmd, parm);
          return;
        case "OpenSingleControl":
          OpenSingleControl(parm);
          return;
        case "OpenMultiControl":
          OpenMultiControl(parm);
          return;
        case "FindInGrid":
          FindInGrid();
          return;
        case "ShowRelatedItemsRTGrid":
        case "ShowRelatedItem":
          ItemMenuClick(m_MenuSelectedItem, component, cmd, parm);
          return;
        case "AddYahooItem":
          AddYahooItem();
          return;
        default:
          base.MenuClick(component, cmd, parm);
          break;
      }

    }

    /// <summary>
    /// Opens a dialog by type name over this control's notebook window; the DialogResult is not
    /// acted on.
    /// </summary>
    private void AddYahooItem()
    {
      //YahooItemForm - coreObjects doesnt know mzi this is bad
      DialogResult dr = MziDialogLoader.Open(MziNotebook.GetWindow(this), "Solvelin.Ace.UI.YahooItemForm");
    }

    #region Component Designer generated code

    private System.ComponentModel.IContainer components;
    private TreeViewMultiSelect m_ItemsTreeView;
    private System.Windows.Forms.Panel panel1;
    private MyRichTextBox m_SearchBox;
    private MyRichTextBox m_HiddenSearchBox;
    private DataGridViewWithKeys m_SearchResultsGrid;
    private System.Windows.Forms.DataGridViewImageColumn m_ItemType;
    private System.Windows.Forms.DataGridViewTextBoxColumn m_ItemRate;
    private System.Windows.Forms.DataGridViewTextBoxColumn m_ItemRateChange;
    private System.Windows.Forms.DataGridViewTextBoxColumn m_ItemName;
    private System.Windows.Forms.DataGridViewTextBoxColumn m_ItemSymbol;
    private ClusterControl m_ClusterControl;
    private System.Windows.Forms.Splitter m_Splitter;

    /// <summary>
    /// Column order Type, Rate, RateChange, Name, Symbol makes the rate columns indices 1 and 2,
    /// which the custom painting and OnItemRateChanged rely on. The results grid is added first, so
    /// it is frontmost in z-order and, being undocked, overlays the tree where SetSearchResults
    /// places it.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemChooser));
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      this.m_ItemsTreeView = new TreeViewMultiSelect();
      this.panel1 = new System.Windows.Forms.Panel();
      this.m_SearchBox = new MyRichTextBox();
      this.m_HiddenSearchBox = new MyRichTextBox();
      this.m_SearchResultsGrid = new DataGridViewWithKeys();
      this.m_ItemType = new System.Windows.Forms.DataGridViewImageColumn();
      this.m_ItemName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.m_ItemRate = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.m_ItemRateChange = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.m_ItemSymbol = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.m_Splitter = new System.Windows.Forms.Splitter();
      this.m_ClusterControl = new ClusterControl();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_SearchResultsGrid)).BeginInit();
      this.SuspendLayout();
      // 
      // m_ItemsTreeView
      // 
      this.m_ItemsTreeView.AllowDrop = true;
      this.m_ItemsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_ItemsTreeView.HideSelectionOnLeave = false;
      this.m_ItemsTreeView.Indent = 15;
      this.m_ItemsTreeView.Location = new System.Drawing.Point(0, 27);
      this.m_ItemsTreeView.Name = "m_ItemsTreeView";
      this.m_ItemsTreeView.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.m_ItemsTreeView.RightToLeftLayout = true;
      this.m_ItemsTreeView.ShowNodeToolTips = true;
      this.m_ItemsTreeView.ShowRootLines = false;
      this.m_ItemsTreeView.Size = new System.Drawing.Size(218, 190);
      this.m_ItemsTreeView.TabIndex = 1;
      this.m_ItemsTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.m_ItemsTreeView_NodeMouseDoubleClick);
      this.m_ItemsTreeView.NodeMouseHover += new System.Windows.Forms.TreeNodeMouseHoverEventHandler(this.m_ItemsTreeView_NodeMouseHover);
      // 
      // panel1
      // 
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.m_SearchBox);
      this.panel1.Controls.Add(this.m_HiddenSearchBox);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(218, 27);
      this.panel1.TabIndex = 0;
      this.panel1.TabStop = true;
      // 
      // m_SearchBox
      // 
      this.m_SearchBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_SearchBox.Location = new System.Drawing.Point(0, 0);
      this.m_SearchBox.Multiline = false;
      this.m_SearchBox.Name = "m_SearchBox";
      this.m_SearchBox.Size = new System.Drawing.Size(191, 25);
      this.m_SearchBox.TabIndex = 1;
      this.m_SearchBox.Text = "";
      this.m_SearchBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_SearchBox_KeyDown);
      this.m_SearchBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.m_SearchBox_MouseClick);
      // 
      // m_HiddenSearchBox
      // 
      this.m_HiddenSearchBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_HiddenSearchBox.Location = new System.Drawing.Point(0, 2);
      this.m_HiddenSearchBox.Name = "m_HiddenSearchBox";
      this.m_HiddenSearchBox.Size = new System.Drawing.Size(191, 20);
      this.m_HiddenSearchBox.TabIndex = 3;
      this.m_HiddenSearchBox.TabStop = false;
      this.m_HiddenSearchBox.Text = "";
      this.m_HiddenSearchBox.Visible = false;
      // 
      // m_SearchResultsGrid
      // 
      this.m_SearchResultsGrid.AllowUserToAddRows = false;
      this.m_SearchResultsGrid.AllowUserToDeleteRows = false;
      this.m_SearchResultsGrid.AllowUserToResizeRows = false;
      this.m_SearchResultsGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.m_SearchResultsGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
      this.m_SearchResultsGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
      this.m_SearchResultsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
      this.m_SearchResultsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
      this.m_SearchResultsGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
      this.m_SearchResultsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.m_SearchResultsGrid.ColumnHeadersVisible = false;
      this.m_SearchResultsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_ItemType,
            this.m_ItemRate,
            this.m_ItemRateChange,
            this.m_ItemName,
            this.m_ItemSymbol});
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.MenuHighlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.m_SearchResultsGrid.DefaultCellStyle = dataGridViewCellStyle1;
      this.m_SearchResultsGrid.Location = new System.Drawing.Point(0, 39);
      this.m_SearchResultsGrid.Name = "m_SearchResultsGrid";
      this.m_SearchResultsGrid.ReadOnly = true;
      this.m_SearchResultsGrid.RowHeadersVisible = false;
      this.m_SearchResultsGrid.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.m_SearchResultsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.m_SearchResultsGrid.Size = new System.Drawing.Size(215, 311);
      this.m_SearchResultsGrid.TabIndex = 0;
      this.m_SearchResultsGrid.TabStop = false;
      this.m_SearchResultsGrid.Visible = false;
      this.m_SearchResultsGrid.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_SearchResultsGrid_CellMouseLeave);
      this.m_SearchResultsGrid.CellMouseMove += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.m_SearchResultsGrid_CellMouseMove);
      this.m_SearchResultsGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.m_SearchResultsGrid_CellFormatting);
      this.m_SearchResultsGrid.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_SearchResultsGrid_CellMouseEnter);
      // 
      // m_ItemType
      // 
      this.m_ItemType.HeaderText = " ";
      this.m_ItemType.Name = "m_ItemType";
      this.m_ItemType.ReadOnly = true;
      this.m_ItemType.Width = 5;
      // 
      // m_ItemRate
      // 
      this.m_ItemRate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
      this.m_ItemRate.HeaderText = " ";
      this.m_ItemRate.Name = "m_ItemRate";
      this.m_ItemRate.ReadOnly = true;
      this.m_ItemRate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.m_ItemRate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      this.m_ItemRate.Width = 60;
      // 
      // m_ItemRateChange
      // 
      this.m_ItemRateChange.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
      this.m_ItemRateChange.HeaderText = " ";
      this.m_ItemRateChange.Name = "m_ItemRateChange";
      this.m_ItemRateChange.ReadOnly = true;
      this.m_ItemRateChange.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.m_ItemRateChange.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      this.m_ItemRateChange.Width = 64;
      // 
      // m_ItemName
      // 
      this.m_ItemName.HeaderText = " ";
      this.m_ItemName.Name = "m_ItemName";
      this.m_ItemName.ReadOnly = true;
      this.m_ItemName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.m_ItemName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      this.m_ItemName.Width = 5;
      // 
      // m_ItemSymbol
      // 
      this.m_ItemSymbol.HeaderText = " ";
      this.m_ItemSymbol.Name = "m_ItemSymbol";
      this.m_ItemSymbol.ReadOnly = true;
      this.m_ItemSymbol.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.m_ItemSymbol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      this.m_ItemSymbol.Width = 5;
      // 
      // m_Splitter
      // 
      this.m_Splitter.Dock = System.Windows.Forms.DockStyle.Bottom;
      // 
      // m_ClusterControl
      // 
      this.m_ClusterControl.AllowDrop = true;
      this.m_ClusterControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.m_ClusterControl.BackColor = System.Drawing.Color.Wheat;
      this.m_ClusterControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.m_ClusterControl.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.m_ClusterControl.Location = new System.Drawing.Point(0, 217);
      this.m_ClusterControl.Name = "m_ClusterControl";
      this.m_ClusterControl.Size = new System.Drawing.Size(218, 150);
      this.m_ClusterControl.TabIndex = 2;
      // 
      // ItemChooser
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_SearchResultsGrid);
      this.Controls.Add(this.m_ItemsTreeView);
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.m_Splitter);
      this.Controls.Add(this.m_ClusterControl);
      this.Name = "ItemChooser";
      this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.Size = new System.Drawing.Size(218, 367);
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_SearchResultsGrid)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion

  }
}
#endregion
