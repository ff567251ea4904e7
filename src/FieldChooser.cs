/*
 * Lets the user find fields from the core service, either by browsing a tree or by typing into a
 * search box whose matches appear in a drop-down grid placed under the box. Fields chosen in the
 * tree, the grid or the typed comma-separated text are packed into drag data or appended to the
 * search text. Loading waits until the core is online: OnConnectToCore, OnControlActivate and
 * ProcessResult lead to Init, which builds the root node and calls RefreshTree; later refresh
 * requests only set a flag that the GUI timer acts on. A right click stores the field under the
 * mouse in m_MenuField, and MenuClick then uses it for storage and user formula actions, which go
 * through core metadata calls and dialogs. Nested classes wrap a field's metadata for a property
 * grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Lanralin;
using Lanralin.AltoLang;
using Lanralin.AltoLang.Evaluators;
using Lanralin.CoreClient;
using Lanralin.Core;
using Solvelin.Ace.UI.Component.Ace;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
  [ObjectBrowserUsage(ObjectBrowserUsage.DoNotShow)]
  [DrawnPanelOrder(-8)]
  [AceBridge(AceBridgeType.Control)]
  [MziControl("שדה", "בחירת שדה", "FieldChooser.png", MziControlUsage.Visual | MziControlUsage.AceBarChooser)]
  [TypeConverter(typeof(MziControlTypeConverter))]
  public partial class FieldChooser : ChooserBase, IFieldChooserListener
  {
    #region Members
    /// <summary>
    /// Control description that HandleUserDefineField looks up to open a floating editor for user
    /// formula fields.
    /// </summary>
    private const string SpreadControlName = "Solvelin.Ace.UI.FRSpread";
    /// <summary>
    /// There are three drag sources: the tree, the picture box beside the search box and the
    /// results grid. Each one builds its data in its own BeforeStartDrag handler.
    /// </summary>
    private DragSourceHelper m_TreeDragSourceHelper;
    private DragSourceHelper m_PicDragSourceHelper;
    private DragSourceHelper m_SearchResultsGridDragSourceHelper;
    private LanguageManager m_LanguageManager;
    private TreeNode m_RootNode;
    /// <summary>
    /// MarkText sets this while it rewrites the search box RTF, so that the TextChanged this raises
    /// does not start a new search.
    /// </summary>
    private bool m_DoNotHandleTextChanged = false;
    /// <summary>
    /// Guards Init against reentry while it builds the tree.
    /// </summary>
    private volatile bool m_OnInit = false;
    /// <summary>
    /// Guards RefreshTree against reentry; the tree is cleared and rebuilt inside the guarded
    /// section.
    /// </summary>
    private volatile bool m_InRefreshTree = false;
    /// <summary>
    /// Built once in the constructor so that InitDelegate can hand Init to BeginInvoke.
    /// </summary>
    private VoidDelegateVoid m_InitDelegate;
    private bool m_SearchFromStart = false;
    /// <summary>
    /// Number of rows the results grid is sized to show; the property setter accepts only 3 to 50.
    /// </summary>
    private int m_MaxSearchSuggestionsRows = 10;
    private bool m_SearchSymbols = true;
    private AceSimpleCommand m_ClearCommand;
    private System.Drawing.Image m_FieldImage;
    /// <summary>
    /// List bound to the results grid. Grid row i is always element i, and dragging, double-click,
    /// Return, tooltips and cell formatting all index this list by row.
    /// </summary>
    private FieldInfoList m_SearchResults = new FieldInfoList();
    /// <summary>
    /// Field under the mouse at the last right click, set by InitBeforRightMenu and read by
    /// MenuClick and the AnySelected properties.
    /// </summary>
    private FieldInfo m_MenuField;
    private Language m_InputLanguage = Language.Hebrew;
    /// <summary>
    /// True until Init runs. It is set again when connecting fails, or when a field update arrives
    /// while the control is inactive or offline. OnControlActivate checks it.
    /// </summary>
    private volatile bool m_NeedInit = true;
    /// <summary>
    /// Set by Refresh, read by HandleGuiTimer and cleared by RefreshTree.
    /// </summary>
    private volatile bool m_NeedRefresh = false;
    /// <summary>
    /// Newest UpdateTime accepted by ProcessResult; times that are equal or older are ignored.
    /// </summary>
    private DateTime m_LastFieldsChanged = DateTime.MinValue;
    private Dictionary<string, string> m_Ns2HebDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Item separator, used to split typed names, to find item boundaries in MarkText and inside
    /// the character class of AppendToSearch's regex. Split uses each character of it, so a longer
    /// value would split on each of its characters.
    /// </summary>
    private static string m_Separator = @",";
    private static string m_OpenTreeAtPath = @"\/all\/INDICES_COMPOSITIONS\/ISRAELI_INDEXES";
    #endregion

    public FieldChooser()
    {
      InitializeComponent();

      // Cached so InitDelegate can marshal Init to the bar's thread without allocating a delegate
      // each time.
      m_InitDelegate = new VoidDelegateVoid(Init);

      // Stays disabled until Init has built the tree against an online core.
      m_SearchBox.Enabled = false;
      m_SearchBox.TextChanged += HandleSearchBoxTextChanged;

      m_SearchResultsGrid.Visible = false;

      // Init SearchResultsGrid
      m_SearchResultsGrid.AutoGenerateColumns = false;
      m_SearchResultsGrid.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;
      m_SearchResultsGrid.BorderStyle = BorderStyle.FixedSingle;
      m_SearchResultsGrid.CellDoubleClick += m_SearchResultsGrid_CellDoubleClick;
      m_SearchResultsGrid.CellMouseDown += M_SearchResultsGrid_CellMouseDown;

      // Used to refocus the search box when this control's panel becomes current; Dispose
      // unsubscribes.
      MziGui.Application.AceApplicationEvent += HandleAceApplicationEvent;

      m_TreeDragSourceHelper = new DragSourceHelper(m_FieldsTreeView);
      m_TreeDragSourceHelper.BeforeStartDrag += m_TreeDragSourceHelper_BeforeStartDrag;

      m_PicDragSourceHelper = new DragSourceHelper(m_DragablePictureBox);
      m_PicDragSourceHelper.BeforeStartDrag += m_PicDragSourceHelper_BeforeStartDrag;

      m_LanguageManager = new LanguageManager();
      // Matches the Hebrew default of m_InputLanguage. The InputLanguage setter returns early on
      // an equal value, so this call is what applies the default.
      m_LanguageManager.SetLanguage(m_SearchBox, new LanguageSelection("he-IL")); // Hebrew is default
      // Runs "Clear" on this control; HandleSearchBoxTextChanged enables it only while the search
      // box has text.
      m_ClearCommand = new AceSimpleCommand(Locale.GetString("נקה טקסט חיפוש"),
            "Solvelin.Ace.UI.Resources.delete.png;Mzi", this, "Clear");
      m_ClearCommand.Enabled = false;

      // An empty list is attached so that Init can later add the keyed images "Field",
      // "FieldGroup", "Calculated" and "User", which nodes refer to by key.
      ImageList stubImageList = new ImageList();
      m_FieldsTreeView.ImageList = stubImageList;
      m_FieldsTreeView.ShowNodeToolTips = true;
      // Loads children on demand for nodes whose children were not loaded when the tree was built.
      m_FieldsTreeView.BeforeExpand += m_FieldsTreeView_BeforeExpand;

      m_SearchResultsGridDragSourceHelper = new DragSourceHelper(m_SearchResultsGrid);
      m_SearchResultsGridDragSourceHelper.BeforeStartDrag += m_SearchResultsGridDragSourceHelper_BeforeStartDrag;

      // Any change in this control's visibility closes the suggestion grid.
      VisibleChanged += HandleVisibleChanged;
      // Registers with the shared helper so that its listener refreshes reach this control's
      // Refresh; Dispose unregisters.
      FieldChooserHelper.Instance.RegisterUser(this);
    }

    private void M_SearchResultsGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
    {
      // Only a right click on a data row selects that row. Row index -1 is the header area and is
      // ignored.
      if (e.Button != MouseButtons.Right)
        return;
      if (e.RowIndex < 0)
        return;
      m_SearchResultsGrid.Rows[e.RowIndex].Selected = true;
    }

    private void HandleVisibleChanged(object sender, EventArgs e)
    {
      // The designer-created grid may be null if this fires before InitializeComponent has run.
      if (m_SearchResultsGrid == null)
        return;
      m_SearchResultsGrid.Visible = false;
    }

    private void m_SearchResultsGridDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
    {
      // Drags only the current row's field, as a one-item list with no chain list. The index is
      // checked against m_SearchResults because grid rows mirror that list.
      DataGridViewRow dgvr = m_SearchResultsGrid.CurrentRow;
      if (dgvr == null)
        return;

      int index = dgvr.Index;
      if (index < 0 || index >= m_SearchResults.Count)
        return;
      
      FieldInfo field = m_SearchResults[index];
      FieldInfoList fields = new FieldInfoList();
      fields.Add(field);
      DataObject dataObject = GetDragData(fields, null);
      e.Data = dataObject;
      e.DragSource = this;
    }

    private void HandleAceApplicationEvent(object sender, AceApplicationEventArgs e)
    {
      // Reacts only when the event's panel is the one hosting this control: it focuses the search
      // box, selects its text and shows the grid again if it still holds results.
      if (e.EventType != AceApplicationEventType.SetCurrentTabHasAceSkinChanged)
        return;
      DrawnPanel drawnPanel = e.EventData as DrawnPanel;
      if (DrawnPanel.GetDrawnPanel(this) == drawnPanel)
      {
        m_SearchBox.Focus();
        m_SearchBox.SelectAll();
        if (m_SearchResultsGrid != null && m_SearchResultsGrid.RowCount > 0)
          m_SearchResultsGrid.Visible = true;
      }
    }

    #region Drag&Drop
    // Called when drag from tree started
    private void m_TreeDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
    {
      // The drag is cancelled unless the selected node is a FieldTreeNode, so the root node
      // created in Init cannot be dragged.
      FieldTreeNode mainNode = null;
      if (m_FieldsTreeView.SelectedNode != null)
        mainNode = m_FieldsTreeView.SelectedNode as FieldTreeNode;
      if (mainNode == null)
      {
        e.Cancel = true;
        return;
      }

      // Gives an empty list for a non-chain field, and GetDragData then leaves the chain format
      // out.
      FieldChainList groups = GetFieldChainList(mainNode);

      FieldInfoList fields = new FieldInfoList();
      // For a group node, every leaf field beneath it is dragged. Otherwise each FieldTreeNode in
      // the multi-selection adds its own field.
      if (mainNode.IsFieldGroup)
        fields = GetDescendants(mainNode, true);
      else
      {
        foreach (TreeNode node in m_FieldsTreeView.SelectedNodes)
        {
          FieldTreeNode fieldNode = node as FieldTreeNode;
          if (fieldNode != null)
            fields.Add(fieldNode.Field);
        }
      }

      DataObject dataObject = GetDragData(fields, groups);
      e.Data = dataObject;
    }

    // Called when drag from Drag&Drop Picture started
    private void m_PicDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
    {
      // Resolves the typed comma-separated names and cancels the drag if none resolves to exactly
      // one field.
      FieldInfoList fields = GetFieldList(m_SearchBox.Text);
      if (fields.Count == 0)
      {
        e.Cancel = true;
        return;
      }

      DataObject dataObject = GetDragData(fields, null);
      e.Data = dataObject;
    }

    /// <summary>
    /// Always stores the field list. It adds the chain list only when it is non-empty, and adds the
    /// first field as a single FieldInfo and as text with its full symbol for consumers that read
    /// one field. With fields A and B, the text format holds only A's full symbol; an empty list
    /// gets just the list entry.
    /// </summary>
    private static DataObject GetDragData(FieldInfoList fields, FieldChainList groupList)
    {
      DataObject dataObject = new DataObject();
      dataObject.SetData(typeof(FieldInfoList), fields);
      if (groupList != null && groupList.Count > 0)
      {
        dataObject.SetData(typeof(FieldChainList), groupList);
      }

      if (fields.Count == 0)
        return dataObject;
      // Old interface
      FieldInfo field = fields[0];
      dataObject.SetData(typeof(FieldInfo), field);
      dataObject.SetData(DataFormats.Text, field.FullSymbol);
      return dataObject;
    }

    private FieldInfoList GetFieldList(string s)
    {
      FieldInfoList result = new FieldInfoList();
      // Each item is trimmed, escaped and anchored for an exact name or symbol match: "abc, x.y"
      // searches "^abc$" and "^x\.y$". Items with no match or with several matches are dropped
      // without notice.
      string[] ss = s.Split(m_Separator.ToCharArray());
      foreach (string s1 in ss)
      {
        string s2 = s1.Trim();
        s2 = Regex.Escape(s2);
        s2 = @"^" + s2 + @"$";
        FieldInfoList fl = FieldSearchInternal(s2, FieldSearchOptions.Name | FieldSearchOptions.Symbol);
        if (fl.Count == 1) // Only if I found exactly one field
          result.Add(fl[0]);
      }
      return result;
    }

    private FieldInfoList FieldSearchInternal(string text, FieldSearchOptions opt)
    {
      FieldInfoList fl = new FieldInfoList();
      // Results keep the order the core returns them in; fields marked internal are removed.
      FieldInfo[] fi = CoreClient.SearchField(text, opt);
      fl.AddRange(fi);

      FieldInfoList fl2 = new FieldInfoList();

      if (fl == null)
        return fl2;

      foreach (FieldInfo f in fl)
      {
        if (!f.IsInternal)
          fl2.Add(f);
      }
      return fl2;
    }
    #endregion Drag&Drop

    private void HandleSearchBoxTextChanged(object sender, EventArgs e)
    {
      if (m_DoNotHandleTextChanged)
        return;

      // Cores reporting a version above 4.23, or zero, get the text as typed. Others get an
      // escaped literal that may be anchored.
      bool newSearchAvailable =
        Lanralin.CoreClient.CoreClient.Instance.CoreVersion > 4.23 ||
        Lanralin.CoreClient.CoreClient.Instance.CoreVersion == 0;

      // Raised before the empty-text check, so clearing the box also disables the clear command
      // and reports the property change.
      m_ClearCommand.Enabled = m_SearchBox.Text.Length > 0;
      OnPropertyChanged();
      string text = m_SearchBox.Text;
      if (text.Length < 1)
      {
        m_SearchResultsGrid.Visible = false;
        return;
      }

      FieldSearchOptions opt = FieldSearchOptions.Name;
      if (SearchSymbols)
        opt |= FieldSearchOptions.Symbol;

      // Only this older-core path uses SearchFromStart: with it on, "a.b" becomes "^a\.b", and
      // with it off it stays "a\.b". Newer cores receive "a.b" unchanged.
      if (!newSearchAvailable)
      {
        text = Regex.Escape(text);
        if (m_SearchFromStart)
          text = @"^" + text;
      }

      FieldInfoList resultsFilteredByCategory = FieldSearchInternal(text, opt);

      // With no matches the grid is hidden, and the previous results stay bound until the next
      // successful search.
      if (resultsFilteredByCategory.Count == 0)
      {
        m_SearchResultsGrid.Visible = false;
        return;
      }

      SetSearchResults(resultsFilteredByCategory);
      m_SearchResultsGrid.Visible = true;
    }

    private void SetSearchResults(FieldInfoList fieldList)
    {
      if (fieldList == null)
        return;
      // Setting the source to null first forces the grid to rebind, even if the same list instance
      // is passed again.
      m_SearchResultsGrid.DataSource = null;
      m_SearchResults = fieldList;
      m_SearchResultsGrid.DataSource = m_SearchResults;

      // The grid sits just under the search box, in this control's coordinates, and is sized to
      // the first rows it shows. With 25 results, the default of 10 and 22-pixel rows, the height
      // is 10 × 22 + 3 = 223. If that would pass this control's bottom edge, it is cut to the
      // remaining height.
      int rows = Math.Min(MaxSearchSuggestionsRows, m_SearchResults.Count);
      m_SearchResultsGrid.Left = panel1.Left + m_SearchBox.Left;
      m_SearchResultsGrid.Top = panel1.Top + m_SearchBox.Bottom + 1;
      m_SearchResultsGrid.Width = m_SearchBox.Width;
      int height = 0;
      for (int i = 0; i < rows; i++)
      {
        height += m_SearchResultsGrid.Rows[i].Height;
      }
      height += 3;
      m_SearchResultsGrid.Height = height;
      if (m_SearchResultsGrid.Bottom > this.Bottom)
      {
        m_SearchResultsGrid.Height = this.Height - m_SearchResultsGrid.Top;
      }
    }

    /// <summary>
    /// toggle font type and color of sub string
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="endPos"></param>
    private bool MarkItem(int startPos, int endPos)
    {
      // Works on the hidden box, selecting the range from startPos up to endPos. The trimmed text
      // is searched exactly: one match gets the underlined "SearchBoxSelectdText" style and
      // returns true, while zero or several matches get the "SearchBoxErrorText" style and return
      // false.
      m_HiddenSearchBox.Select(startPos, endPos - startPos);
      string targetString = m_HiddenSearchBox.SelectedText.Trim();
      targetString = Regex.Escape(targetString);
      targetString = @"^" + targetString + @"$";
      FieldInfoList fl = FieldSearchInternal(targetString, FieldSearchOptions.Name | FieldSearchOptions.Symbol);
      if (fl.Count == 1) // Only if I found exactly one field
      {
        DrawStyle d = GetDrawStyle("SearchBoxSelectdText");
        FontStyle fs = FontStyle.Underline;
        Font f = d.Font;
        m_HiddenSearchBox.SelectionFont = new Font(f, fs);
        m_HiddenSearchBox.SelectionColor = d.ForeColor;
        return true;
      }
      else if (fl.Count == 0)
      {
        DrawStyle d = GetDrawStyle("SearchBoxErrorText");
        m_HiddenSearchBox.SelectionColor = d.ForeColor;
        m_HiddenSearchBox.SelectionFont = d.Font;
        return false;
      }
      else if (fl.Count > 1)
      {
        DrawStyle d = GetDrawStyle("SearchBoxErrorText");
        m_HiddenSearchBox.SelectionColor = d.ForeColor;
        m_HiddenSearchBox.SelectionFont = d.Font;
        return false;
      }
      return false;
    }

    private int MarkText()
    {
      int errorCount = 0;

      m_DoNotHandleTextChanged = true;

      // The caret and selection are saved here and put back once the formatted RTF is copied back.
      int origCaretPosition = m_SearchBox.SelectionStart;
      int origSelectionLength = m_SearchBox.SelectedText.Length;

      // Just copy m_SearchBox to the invisable RichTextBox and do all coloring and formatting over there.
      // There is a flicking bug when RichTextBox is shown at the size of only 1(!!!) character.
      m_HiddenSearchBox.Rtf = m_SearchBox.Rtf;
      int iPos = 0;
      while (true)
      {
        // Find returns -1 when no separator is left, and comparing against iPos detects that. For
        // "a, b", the separator at 1 gives item [0,1) "a", then iPos becomes 2.
        int iOcurr = m_HiddenSearchBox.Find(m_Separator, iPos, RichTextBoxFinds.NoHighlight);
        if (iOcurr < iPos) // = -1
          break;
        // The returned count is the number of items for which MarkItem returned true.
        if (MarkItem(iPos, iOcurr))
          errorCount++;
        // Each separator itself is drawn bold in the selected-text style.
        m_HiddenSearchBox.Select(iOcurr, 1);
        AceSkin skin = AceSkinManager.Instance.CurrentSkin;
        DrawStyle d = skin.GetDrawStyle(this, "SearchBoxSelectdText");
        m_HiddenSearchBox.SelectionColor = d.ForeColor;
        Font f = d.Font;
        m_HiddenSearchBox.SelectionFont = new Font(f, FontStyle.Bold);
        iPos = iOcurr + 1;
      }
      // Marks the part after the last separator, " b" in the example, which MarkItem trims. Text
      // ending in a separator leaves nothing to mark here.
      if (iPos < m_HiddenSearchBox.Text.Length)
      {
        if (MarkItem(iPos, m_HiddenSearchBox.Text.Length))
          errorCount++;
      }

      // Copy mark to original Searchbox
      m_SearchBox.Rtf = m_HiddenSearchBox.Rtf;

      m_SearchBox.Select(origCaretPosition, origSelectionLength);
      m_DoNotHandleTextChanged = false;
      return errorCount;
    }

    private string GetDisplayName(FieldCategory category)
    {
      // Looks up the enum member by name and returns its Description attribute, falling back to
      // the member name.
      System.Reflection.FieldInfo fi = typeof(FieldCategory).GetField(category.ToString());

      DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
      if (attributes.Length == 0)
      {
        return category.ToString();
      }
      else
      {
        return attributes[0].Description;
      }
    }

    private void AssignImagesToChildren(TreeNode tn)
    {
      if (tn == null || tn.Nodes == null)
        return;
      foreach (TreeNode node in tn.Nodes)
      {
        AssignImages(node as FieldTreeNode);
      }
    }

    /// <summary>
    /// Sorts children recursively with FieldsTreeNodeComparer. Each collection is cleared and
    /// refilled, and each child's own children are sorted before it is put back.
    /// </summary>
    void Sort(TreeNode node)
    {
      if (node == null || node.Nodes == null || node.Nodes.Count == 0)
        return;
      List<TreeNode> list = new List<TreeNode>();
      foreach (TreeNode n in node.Nodes)
      {
        list.Add(n);
      }
      list.Sort(new FieldsTreeNodeComparer());
      node.Nodes.Clear();
      foreach (TreeNode n in list)
      {
        Sort(n);
        node.Nodes.Add(n);
      }
    }

    #region GUI event handling

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      // The first Escape closes the suggestion grid and reselects the text; with the grid already
      // hidden, Escape hides the whole panel. The key still goes on to the base class.
      if (keyData == (Keys.Escape))
      {
        if (m_SearchResultsGrid.Visible)
        {
          m_SearchResultsGrid.Hide();
          m_SearchBox.SelectAll();
        }
        else
        {
          DrawnPanel p = DrawnPanel.GetDrawnPanel(this);
          if (p != null)
            p.Hide();
        }
      }

      return base.ProcessCmdKey(ref msg, keyData);
    }
    #endregion

    /// <summary>
    /// Gives the tree and the search box the control's own draw style, then restyles the grid.
    /// </summary>
    protected override void OnSkinChanged()
    {
      DrawStyle d = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);

      BackColor = d.BackColor;
      ForeColor = d.ForeColor;
      Font = d.Font;

      m_FieldsTreeView.BackColor = BackColor;
      m_FieldsTreeView.ForeColor = ForeColor;
      m_FieldsTreeView.Font = Font;

      m_SearchBox.BackColor = BackColor;
      m_SearchBox.ForeColor = ForeColor;
      m_SearchBox.Font = Font;

      m_DragablePictureBox.Image = ImageLoader.Load("__Directions.png");

      SetSearchResultsColors();
    }

    private void SetSearchResultsColors()
    {
      // Rows use the "AutoComplete/" style and selected rows the "AutoComplete/Selected" style.
      // They are set on RowTemplate so that rows made on the next rebind take them.
      DrawStyle d = GetDrawStyle("AutoComplete/");
      m_SearchResultsGrid.BackgroundColor = d.BackColor;
      m_SearchResultsGrid.ForeColor = d.ForeColor;
      m_SearchResultsGrid.Font = d.Font;

      {
        m_SearchResultsGrid.RowTemplate.DefaultCellStyle.BackColor = d.BackColor;
        m_SearchResultsGrid.RowTemplate.DefaultCellStyle.ForeColor = d.ForeColor;
        m_SearchResultsGrid.RowTemplate.DefaultCellStyle.Font = d.Font;
        m_SearchResultsGrid.GridColor = d.ForeColor;
      }

      d = GetDrawStyle("AutoComplete/Selected");
      m_SearchResultsGrid.RowTemplate.DefaultCellStyle.SelectionBackColor = d.BackColor;
      m_SearchResultsGrid.RowTemplate.DefaultCellStyle.SelectionForeColor = d.ForeColor;
    }

    private void Init()
    {
      // Does nothing while offline, so m_NeedInit stays set and a later activation or connection
      // tries again.
      if (CoreClient.GetConnectionStatus() != ConnectionStatus.Online)
        return;
      if (m_OnInit)
        return;
      // m_NeedInit is cleared at the start, so an update that comes in while the tree is being
      // built sets it again.
      m_OnInit = true;
      m_NeedInit = false;
      m_RootNode = new TreeNode(Locale.GetString("כל השדות"));
      m_RootNode.ImageKey = "FieldGroup";
      m_RootNode.SelectedImageKey = "FieldGroup";
      // Each image is rotated to match the tree's right-to-left layout.
      m_FieldsTreeView.ImageList.Images.Add("Field", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Resources.field.png;Mzi", m_FieldsTreeView.RightToLeftLayout));
      m_FieldsTreeView.ImageList.Images.Add("FieldGroup", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.folder.png;AceBase", m_FieldsTreeView.RightToLeftLayout));
      m_FieldsTreeView.ImageList.Images.Add("Calculated", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Choosers.calculated.png;Mzi", m_FieldsTreeView.RightToLeftLayout));
      m_FieldsTreeView.ImageList.Images.Add("User", ImageLoader.LoadAndRotate("Solvelin.Ace.UI.Resources.userFolder.png;Mzi", m_FieldsTreeView.RightToLeftLayout));

      // The root is filled before it is attached to the tree view.
      RefreshTree();
      m_FieldsTreeView.Nodes.Clear();
      m_FieldsTreeView.Nodes.Add(m_RootNode);

      m_RootNode.Expand();

      m_SearchBox.Enabled = true;
      m_SearchBox.Focus();

      m_OnInit = false;
    }

    private void InitFirst()
    {
      OnSkinChanged();
    }

    /// <param name="field">Expand Tree till this field node</param>
    public void RefreshTree(string field = null)
    {
      if (m_InRefreshTree)
        return;
      if (m_RootNode == null)
        return;

      m_InRefreshTree = true;
      m_NeedRefresh = false;
      // Rebuilds the whole tree from the core and moves the top chain's children under the local
      // root.
      m_RootNode.Nodes.Clear();
      FieldTreeNode baseNode = InitializeFieldChains();
      if (baseNode != null)
      {
        foreach (TreeNode n in baseNode.Nodes)
        {
          m_RootNode.Nodes.Add(n);
        }
      }
      // Optionally opens the path down to the given field, matched by full or short symbol.
      if (!string.IsNullOrEmpty(field))
      {
        ExpandFieldParentNodes(field);
      }
      m_InRefreshTree = false;
    }

    /// <summary>
    /// Expand node with Field
    /// </summary>
    /// <param name="field">full Symbol</param>
    /// <param name="parentN"></param>
    public bool ExpandFieldParentNodes(string field, TreeNode parentN = null)
    {
      if (parentN == null)
      {
        parentN = m_RootNode;
      }
      foreach (TreeNode n in parentN.Nodes)
      {
        if (n.Nodes.Count > 0)
        {
          bool b = ExpandFieldParentNodes(field, n);
          if (b)
            return true;
          continue;
        }
        FieldTreeNode tn = n as FieldTreeNode;
        if (tn != null)
        {
          if (tn.Field.FullSymbol == field || tn.Field.Symbol == field)
          {
            ExpandParents(tn);
            return true;
          }
        }
      }
      return false;
    }

    private void ExpandParents(TreeNode node)
    {
      if (node == null)
        return;
      // Expands from the root downwards. The matched leaf has no children, so only its ancestors
      // open.
      if (node.Parent != null)
        ExpandParents(node.Parent);
      if (node.Nodes.Count > 0)
        node.Expand();
    }

    /// <summary>
    /// Update TreeView with fields
    /// </summary>
    private FieldTreeNode InitializeFieldChains()
    {
      // Returns null once disposed, and RefreshTree then leaves the root empty.
      if (IsDisposed)
      {
        return null;
      }

      // An empty symbol asks the core for the top-level chain.
      FieldChain fieldChain = CoreClient.GetFieldChain("");

      FieldTreeNode tn = new FieldTreeNode(fieldChain);
      CreateFieldChainNode(tn, fieldChain.Content);
      AssignImages(tn);
      return tn;
    }

    /// <summary>
    /// Create TreeNode tree from field array
    /// </summary>
    /// <param name="me"></param>
    /// <param name="childrens"></param>
    private void CreateFieldChainNode(FieldTreeNode me, FieldInfo[] childrens)
    {
      // With no children given, any existing child nodes are left as they are.
      if (childrens == null || childrens.Length == 0)
        return;
      me.Nodes.Clear();

      for (int i = 0; i < childrens.Length; i++)
      {
        FieldInfo field = childrens[i];
        FieldTreeNode n = new FieldTreeNode(field);

        // Unless the core is the internet one, ExpandNode recurses here and the whole tree is
        // loaded up front. With the internet core only this level is created, and deeper levels
        // load in BeforeExpand.
        if (!AceBase.ApplicationOptions.IsInternetCore)
          ExpandNode(n);

        me.Nodes.Add((TreeNode)n);
      }
    }

    private void ExpandNode(FieldTreeNode node)
    {
      // Non-chain fields stay leaves; a chain is fetched from the core by its short symbol, and a
      // null reply leaves it empty.
      node.Nodes.Clear();
      if (!node.Field.IsChain)
        return;

      FieldChain fieldChain = CoreClient.GetFieldChain(node.Field.Symbol);

      if (fieldChain == null)
        return;

      CreateFieldChainNode(node, fieldChain.Content);
    }

    private void m_FieldsTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
    {
      FieldTreeNode mnode = e.Node as FieldTreeNode;
      if (mnode == null)
        return;

      // Nodes whose children were already queried are not fetched again.
      if (mnode.ChildrenQueried)
        return;

      ExpandNode(mnode);
    }

    private void AssignImages(FieldTreeNode ftn)
    {
      // Chain nodes are only recursed into and keep their image keys; each non-chain node gets the
      // "Field" image.
      if (ftn.Field.IsChain)
      {
        foreach (TreeNode n in ftn.Nodes)
        {
          FieldTreeNode tn = n as FieldTreeNode;
          if (tn != null)
            AssignImages(tn);
        }
        return;
      }
      AssignFieldImage(ftn);
    }

    private static void AssignFieldImage(FieldTreeNode ftn)
    {
      ftn.ImageKey = "Field";
      ftn.SelectedImageKey = "Field";
    }

    private bool InitDelegate()
    {
      // Returns false when the bar is missing or being disposed; OnConnectToCore passes that
      // result on.
      XMziBar xb = AceBase.Application.AceBar;
      if (xb == null || xb.Disposing || xb.IsDisposed)
        return false;
      // Called off the bar's thread, Init is queued with BeginInvoke and runs later; on that
      // thread it runs at once.
      if (xb.InvokeRequired)
      {
        xb.BeginInvoke(m_InitDelegate);
      }
      else
      {
        Init();
      }
      return true;
    }

    #region Improve Object Browser
    [Saveable]
    public string SearchText
    {
      get
      {
        return m_SearchBox.Text;
      }
      set
      {
        // Puts the caret at the end and runs the search directly, as well as through TextChanged.
        m_SearchBox.Text = value;
        m_SearchBox.Select(m_SearchBox.Text.Length, 0);
        HandleSearchBoxTextChanged(this, new EventArgs());
      }
    }

    [GlobalizedCategory("Properties")]
    [DefaultValue(10)]
    [GlobalizedDisplayName("מספר הצעות חיפוש")]
    [Saveable]
    public int MaxSearchSuggestionsRows
    {
      get
      {
        return m_MaxSearchSuggestionsRows;
      }
      set
      {
        if (m_MaxSearchSuggestionsRows == value)
          return;
        // Values outside 3 to 50, and the current value, are ignored without raising a change.
        if (value < 3 || value > 50)
          return;
        m_MaxSearchSuggestionsRows = value;
        OnPropertyChanged();
      }
    }
    [MziProperty(typeof(AceToolStripCheckBox), null, "Solvelin.Ace.UI.Choosers.symbol.png;AceBase")]
    /// <summary>
    /// Search in symbol
    /// </summary>
    [GlobalizedCategory("Properties")]
    [GlobalizedDisplayName("חפש גם לפי סמל")]
    [DefaultValue(true)]
    [Saveable]
    public bool SearchSymbols
    {
      get
      {
        return m_SearchSymbols;
      }
      set
      {
        // A change runs the current search again with the new options.
        if (m_SearchSymbols == value)
          return;
        m_SearchSymbols = value;
        HandleSearchBoxTextChanged(this, new EventArgs());
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Search for fields that starts with searched string 
    /// </summary>
    [GlobalizedCategory("Properties")]
    [GlobalizedDisplayName("חפש מתחילת המחרוזת")]
    [DefaultValue(false)]
    [Saveable]
    [MziProperty(typeof(AceToolStripCheckBox), null, "start.png", "FalseImage=middle.png")]
    public bool SearchFromStart
    {
      get
      {
        return m_SearchFromStart;
      }
      set
      {
        if (m_SearchFromStart == value)
          return;
        // Has an effect only on the older-core search path in HandleSearchBoxTextChanged.
        m_SearchFromStart = value;
        HandleSearchBoxTextChanged(this, new EventArgs());
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Input language
    /// </summary>
    [GlobalizedCategory("Properties")]
    [GlobalizedDisplayName("שפה")]
    [DefaultValue(Language.Hebrew)]
    [Saveable]
    [MziProperty(typeof(AceToolStripEnumDropDownButton))]
    public Language InputLanguage
    {
      get
      {
        return m_InputLanguage;
      }
      set
      {
        if (m_InputLanguage == value)
          return;
        m_InputLanguage = value;
        string sLanguage = null;
        // Only Hebrew and English map to a culture. Any other value is stored and reported as
        // changed, but the keyboard is left as it is.
        switch (m_InputLanguage)
        {
          case Language.Hebrew:
            sLanguage = "he-IL";
            break;
          case Language.English:
            sLanguage = "en-US";
            break;
          default:
            break;
        }
        if (!string.IsNullOrEmpty(sLanguage))
        {
          m_LanguageManager.SetLanguage(m_SearchBox, new LanguageSelection(sLanguage));
          // Changes the current input language as well as the search box setting.
          System.Windows.Forms.InputLanguage.CurrentInputLanguage = System.Windows.Forms.InputLanguage.FromCulture(new CultureInfo(sLanguage));
        }
        OnPropertyChanged();
      }
    }

    public static string OpenTreeAtPath
    {
      // Static, so one value is shared by all instances.
      get { return m_OpenTreeAtPath; }
      set { m_OpenTreeAtPath = value; }
    }

    #endregion Improve Object Browser

    public void Clear()
    {
      // Clearing raises TextChanged, which hides the grid and disables the clear command.
      m_SearchBox.Clear();
    }

    #region overrides

    protected override void OnControlActivate(bool firstTime)
    {
      base.OnControlActivate(firstTime);
      // On first activation the skin is applied before Init; later activations run Init only when
      // m_NeedInit asks for it.
      if (firstTime)
      {
        InitFirst();
        Init();
        return;
      }
      if (m_NeedInit)
      {
        Init();
      }
    }

    protected override bool OnConnectToCore()
    {
      // A failed connection marks the tree for rebuilding on the next activation.
      if (!base.OnConnectToCore())
      {
        m_NeedInit = true;
        return false;
      }
      return InitDelegate();
    }

    #endregion overrides

    #region print
    public override void Print()
    {
      Logger.WriteInfo("dunno how to print {0}.{1}. base.Print()", GetType().FullName, Id);
      base.Print();
    }
    #endregion print

    #region Commands
    public override List<ICommand> GetCurrentCommands(object caller)
    {
      return null;
    }
    #endregion Commands

    private void CopyStringToClipboard(string s)
    {
      Clipboard.SetText(s, TextDataFormat.Text);
    }
    private void m_SearchBox_MouseClick(object sender, MouseEventArgs e)
    {
      if (m_SearchResultsGrid != null && m_SearchResultsGrid.RowCount > 0)
        m_SearchResultsGrid.Visible = true;
    }

    // Need this event for providing Image source that will rotate correctly
    private void m_SearchResultsGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      // The row index maps directly to m_SearchResults. The image column's picture is loaded once
      // and reused.
      FieldInfo fi = m_SearchResults[e.RowIndex];
      switch (m_SearchResultsGrid.Columns[e.ColumnIndex].Name)
      {
        case "m_FieldType":
          if (m_FieldImage == null)
            m_FieldImage = ImageLoader.Load("Solvelin.Ace.UI.Resources.field.png;Mzi");
          e.Value = m_FieldImage;
          break;
        case "m_FieldName":
          e.Value = fi.Name;
          break;
        case "m_FieldSymbol":
          e.Value = fi.FullSymbol;
          break;
      }
    }

    private void m_SearchResultsGrid_CellDoubleClick(object sender,
        DataGridViewCellEventArgs e)
    {
      // Works only when the base class has an originating control. It appends the field, puts the
      // caret at the end and closes the grid.
      if (m_OriginatingControl == null)
        return;

      if (e.RowIndex < 0 || e.RowIndex >= m_SearchResults.Count)
        return;
      var f = m_SearchResults[e.RowIndex];
      FieldInfoList fl = new FieldInfoList();
      fl.Add(f);
      AppendToSearch(f, false);
      m_SearchBox.Focus();
      m_SearchBox.Select(m_SearchBox.Text.Length, 0);
      m_SearchResultsGrid.Visible = false;
    }

    private void AppendToSearch(FieldInfo field, bool replaceCurrent)
    {
      // Notifies the base class first, then edits the text.
      HandleChooserDoubleClick(field);
      string sField = field.Name;
      string searchText = replaceCurrent ? string.Empty : m_SearchBox.Text;

      // String the last string after comma.
      searchText = Regex.Replace(searchText, @"(" + m_Separator + @"\s*)?[^" + m_Separator + @"]+$", @"$1");

      // Append formatted field
      searchText = searchText + sField + m_Separator + @" ";

      // Setting the text raises TextChanged, which runs a new search on the full text.
      m_SearchBox.Text = searchText;
    }

    private void HideSearchResultsGrid(object sender, MouseEventArgs e)
    {
      m_SearchResultsGrid.Visible = false;
    }

    // Show tooltip on cells with truncated text
    private void m_SearchResultsGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
    {
      FieldInfo f = m_SearchResults[e.RowIndex];

      DataGridViewCell cell = m_SearchResultsGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];

      // The two rectangles differ only when the cell is cut off. A fully shown cell gets no
      // tooltip, and a cut-off name or symbol cell shows its full value.
      Rectangle r1 = m_SearchResultsGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
      Rectangle r2 = m_SearchResultsGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);

      if (r2.Width == r1.Width)
      {
        cell.ToolTipText = null;
        return;
      }

      DataGridViewColumn dgvc = m_SearchResultsGrid.Columns[e.ColumnIndex];
      switch (dgvc.Name)
      {
        case "m_FieldName":
          cell.ToolTipText = f.Name;
          break;
        case "m_FieldSymbol":
          cell.ToolTipText = f.FullSymbol;
          break;
        default:
          cell.ToolTipText = null;
          break;
      }
    }
    private void m_SearchResultsGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
    {
      DataGridViewCell cell = m_SearchResultsGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
      cell.ToolTipText = null;
    }
    private void m_SearchBox_KeyUp(object sender, KeyEventArgs e)
    {
      // Acts only while the grid is open. Escape closes it. Return appends the current row's field
      // and leaves the grid open.
      if (!m_SearchResultsGrid.Visible)
        return;
      if (e.KeyCode == Keys.Escape)
      {
        m_SearchResultsGrid.Visible = false;
        return;
      }
      if (e.KeyCode == Keys.Return)
      {
        if (m_OriginatingControl == null)
          return;

        DataGridViewRow dgvr = m_SearchResultsGrid.CurrentRow;
        if (dgvr == null)
          return;

        int index = dgvr.Index;
        if (index < 0 || index >= m_SearchResults.Count)
          return;

        FieldInfo field = m_SearchResults[index];
        AppendToSearch(field, false);
        m_SearchBox.Select(m_SearchBox.Text.Length, 0);
        return;
      }
    }

    private void m_SearchBox_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
      {
        // Up and Down are sent to the grid so the selection moves while focus stays in the text
        // box.
        m_SearchResultsGrid.DispatchKeyPress(e);
      }
    }

    private void m_ItemsTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      var node = e.Node as FieldTreeNode;
      if (node == null)
        return;

      bool replaceCurrentText = false;
      // A plain double-click replaces the text; only Control alone appends. Double-clicking a
      // group changes nothing but still focuses the search box.
      if (ModifierKeys != Keys.Control)
        replaceCurrentText = true;

      if (!node.IsFieldGroup)
        AppendToSearch(node.Field, replaceCurrentText);

      m_SearchBox.Focus();
      m_SearchBox.Select(m_SearchBox.Text.Length, 0);
    }

    private void FieldChooser_Resize(object sender, EventArgs e)
    {
      // Running the search again repositions and resizes the open grid to the new size.
      if (m_SearchResultsGrid.Visible)
      {
        HandleSearchBoxTextChanged(this, new EventArgs());
      }
    }

    private FieldInfoList GetDescendants(TreeNode mainNode, bool recursive)
    {
      FieldInfoList result = new FieldInfoList();
      foreach (TreeNode node in mainNode.Nodes)
      {
        var fNode = node as FieldTreeNode;
        // Groups and non-field nodes are descended into only when recursive is set. Leaves are
        // added in depth-first order.
        if ((fNode == null) || fNode.IsFieldGroup)
        {
          if (recursive)
            result.AddRange(GetDescendants(node, recursive));
        }
        else
          result.Add(fNode.Field);
      }
      return result;
    }

    private FieldChain GetFieldChain(FieldTreeNode node)
    {
      FieldInfo fi = node.Field;
      // The chain's contents are every leaf field beneath the node, taken from the loaded tree and
      // not from the core.
      FieldChain result = new FieldChain(fi.FullSymbol, fi.Name);
      FieldInfoList list = GetDescendants(node, true);
      result.Content = list.ToArray();
      return result;
    }

    private FieldChainList GetFieldChainList(FieldTreeNode mainNode)
    {
      FieldChainList result = new FieldChainList();

      FieldInfo fi = mainNode.Field;
      // A non-chain node gives an empty list.
      if (!fi.IsChain) // Must have
        return result;

      // Check if direct children of "חטיבה" that represents as FieldChain (not group)
      bool anyChildIsNotChain = false;
      foreach (TreeNode node in mainNode.Nodes)
      {
        var fNode = node as FieldTreeNode;
        if (fNode == null || fNode.Field == null || !fNode.Field.IsChain)
        {
          anyChildIsNotChain = true;
          break;
        }
      }

      // If any direct child is not a chain, the node becomes one chain. For example, children A
      // (chain) and x (field) give one chain over all leaves, while children A and B (both chains)
      // give two chains.
      if (anyChildIsNotChain)
      {
        result.Add(GetFieldChain(mainNode));
        return result;
      }

      // Look for all children chains (excluding sub dir, include sub dir sub chain)
      foreach (TreeNode node in mainNode.Nodes)
      {
        var fNode = node as FieldTreeNode;
        if ((fNode != null) && (fNode.Field != null) && fNode.Field.IsChain)
          result.Add(GetFieldChain(fNode));
      }
      return result;
    }

    #region MANAGE USER FIELDS

    public void ExpandUserDefinedFormulas()
    {

    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
      base.OnMouseClick(e);
      if (e.Button != MouseButtons.Right)
        return;
      // Stores the field under the mouse before the 10 ms timer starts, so anything done on its
      // tick sees it.
      InitBeforRightMenu();
      System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
      timer.Tick += Timer_Tick;
      timer.Interval = 10;
      timer.Start();
    }

    bool AnyTextToSearch
    {
      get { return m_SearchBox.Text.Length > 0; }
    }

    bool AnySelectedField
    {
      get { return m_MenuField != null; }
    }

    bool AnySelectedUDField
    {
      get
      {
        var fi = m_MenuField;
        // Source is compared case-insensitively. "storage" fields are further split into editable
        // and non-editable by IsEditable.
        return fi != null && !fi.IsChain && !string.IsNullOrEmpty(fi.Source) && fi.Source.ToLower() == "userformula";
      }
    }

    bool AnySelectedStorageField
    {
      get
      {
        var fi = m_MenuField;
        return fi != null && !fi.IsChain && !string.IsNullOrEmpty(fi.Source) && fi.Source.ToLower() == "storage";
      }
    }

    bool AnySelectedEditableField
    {
      get
      {
        var fi = m_MenuField;
        return fi != null && !fi.IsChain && fi.IsEditable && !string.IsNullOrEmpty(fi.Source) && fi.Source.ToLower() == "storage";
      }
    }

    bool AnySelectedExcelField
    {
      get
      {
        var fi = m_MenuField;
        return fi != null && !fi.IsChain && !fi.IsEditable && !string.IsNullOrEmpty(fi.Source) && fi.Source.ToLower() == "storage";
      }
    }

    private void InitBeforRightMenu()
    {
      // Cleared first, so a click on empty space leaves no field.
      ResetRightMenuValues();

      if (m_FieldsTreeView == null)
        return;

      Point absolute = System.Windows.Forms.Control.MousePosition;
      // The mouse position is turned into each control's client coordinates. The grid is tested
      // first because it lies over the tree.
      Point relativeDgv = m_SearchResultsGrid.PointToClient(absolute);
      Point relativeTv = m_FieldsTreeView.PointToClient(absolute);

      DataGridView.HitTestInfo hit1 = m_SearchResultsGrid.HitTest(relativeDgv.X, relativeDgv.Y);
      if (m_SearchResultsGrid.Visible && hit1.Type == DataGridViewHitTestType.Cell &&
        hit1.RowIndex >= 0 && hit1.RowIndex <= m_SearchResults.Count)
      {
        m_MenuField = m_SearchResults[hit1.RowIndex];
        return;
      }
      TreeViewHitTestInfo hit2 = m_FieldsTreeView.HitTest(relativeTv);
      FieldTreeNode node = hit2.Node as FieldTreeNode;
      if (node == null)
        return;
      m_MenuField = node.Field;
    }

    private void ResetRightMenuValues()
    {
      m_MenuField = null;
    }

    public override void MenuClick(string component, string cmd, string parm)
    {
      var fi = m_MenuField;
      // After the command runs, the base MenuClick is called, except when the properties case
      // meets an unknown source and returns early.
      switch (cmd)
      {
        case "Clear":
          Clear();
          break;

        case "CreateStorage":
        // Both names pass "Xls", which opens the spreadsheet dialog; "CreateXmlStorage" takes the
        // type from the returned metadata, with "Xml" as the default.
        case "CreateXlsStorage":
          HandleStorageField(UserActionType.Create, fi, "Xls");
          break;
        case "CreateXmlStorage":
          HandleStorageField(UserActionType.Create, fi);
          break;
        case "AddFieldToStorage":
          HandleStorageField(UserActionType.AddField, fi);
          break;
        case "EditStorageField":
          HandleStorageField(UserActionType.EditField, fi);
          break;
        case "EditStorage":
          HandleStorageField(UserActionType.Edit, fi);
          break;
        case "RemoveStorageField":
          HandleStorageField(UserActionType.RemoveField, fi);
          break;
        case "DeleteStorage":
          HandleStorageField(UserActionType.Delete, fi);
          break;

        case "CreateUDFields":
          HandleUserDefineField(UserActionType.Create, fi);
          break;
        case "EditUDFields":
          HandleUserDefineField(UserActionType.Edit, fi);
          break;

        case "RemoveUDFields":
          HandleUserDefineField(UserActionType.Delete, fi);
          break;
        case "CopyStringToClipboard":
          if (m_MenuField == null)
            break;
          CopyStringToClipboard(m_MenuField.FullSymbol);
          break;
        case "UserFieldProperties":
          FieldInfo f = m_MenuField;
          // Chain fields and fields without a source are skipped. The metadata is fetched with
          // Get, and the lowercased source chooses the wrapper shown in the property grid.
          if ((f.IsChain) || f.Source == null)
            break;
          string source = f.Source.ToLower();
          XElement xe = CoreClient.GetUserMetadata(source, f.FullSymbol, UserActionType.Get);
          if (xe == null)
            break;
          UserFieldProperties ud;
          switch (source)
          {
            case "storage":
              ud = new StorageFieldProperties(xe, m_MenuField, CoreClient);
              break;
            case "userformula":
              ud = new UDFieldProperties(xe, m_MenuField, CoreClient);
              break;
            default:
              return;
          }
          MziGui.Application.ShowPropertiesForObject(ud);
          break;
      }
      base.MenuClick(component, cmd, parm);
    }
    #region Storage

    public void HandleStorageField(UserActionType action, FieldInfo field, string data = null)
    {
      string fieldName = null;
      // Every action except Create needs a non-chain field with a full symbol; Create sends a null
      // name.
      if (action != UserActionType.Create)
      {
        if (field == null || field.FullSymbol == null || field.IsChain)
          return;
        fieldName = field.FullSymbol;
      }

      if (action == UserActionType.Delete || action == UserActionType.RemoveField)
      {
        if (action == UserActionType.Delete)
        {
          string s = "בחרת למחוק קובץ איחסון\n" +
              "פעולה זו תגרום למחיקת כל השדות והערכים באיחסון\n" +
              "האם את/ה רוצה להמשיך?";
          // A delete goes ahead only on Yes. SetUserMetadata returns an error text or null.
          AceMessageBoxResult result = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, "מחיקת איחסון", s);
          if (result != AceMessageBoxResult.Yes)
            return;
        }
        else
        {
          string s = "בחרת למחוק שדה ניתן לעריכה\n" +
              "פעולה זו תגרום למחיקה ערכי השדה באיחסון\n" +
              "האם את/ה רוצה להמשיך?";
          AceMessageBoxResult result = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, "מחיקת שדה ניתן לעריכה", s);
          if (result != AceMessageBoxResult.Yes)
            return;
        }

        string error = CoreClient.SetUserMetadata("storage", action, fieldName);

        if (error != null)
        {
          AceMessageBox.Show("לא ניתן למחוק", error);
          return;
        }

        AceMessageBox.Show("נמחק בהצלחה", action.ToString() ?? "");
      }
      else
      {
        XElement xe = CoreClient.GetUserMetadata("storage", fieldName, action);
        // A null reply or an "Error" element stops the action with a message, using the element's
        // text when there is one.
        if (xe == null || xe.Name == "Error")
        {
          string sString = "Core בעיה ב";
          if (xe != null)
            sString = xe.Value;
          AceMessageBox.Show("לא ניתן לערוך איחסון זה", sString);
          return;
        }
        string storageType = "Xml";
        // The storage type comes from the DataFileKind attribute of a Metadata element and
        // defaults to "Xml"; a Create with "Xls" forces "Xls". The type chooses which dialog form
        // opens.
        var f = xe.Descendants("Metadata").Attributes("DataFileKind").FirstOrDefault();
        if (f != null)
          storageType = f.Value;
        if (action == UserActionType.Create && data == "Xls")
          storageType = "Xls";
        string dialog = "Solvelin.Ace.UI.StorageForm";
        if (storageType == "Xls")
          dialog = "Solvelin.Ace.UI.XlsStorageForm";
        var dialogResult = MziDialogLoader.Open(dialog, action, xe, fieldName);
        // Only an OK result goes on to the refresh below.
        if (dialogResult != System.Windows.Forms.DialogResult.OK)
          return;
      }
      // Asks the helper this control registered with to refresh its listeners; this class's own
      // Refresh only sets m_NeedRefresh.
      FieldChooserHelper.Instance.RefreshListeners(false);
    }
    #endregion Storage

    #region UserDefine

    public void HandleUserDefineField(UserActionType action, FieldInfo field)
    {
      string udfName = null;

      if (action == UserActionType.Create)
      {
        string s = "לחץ על כפתור דוגמא כדי להבין כיצד להגדיר נוסחא";
        AceMessageBoxResult result = AceMessageBox.ShowAnnoying(AceMessageBoxButtons.OKCancel, default(AceMessageBoxResult), "פעולות ליצירת מחשבון", s);
        // On OK the editor is seeded with the "file:Example" template; on Cancel no metadata is
        // fetched and the editor opens empty.
        if (result == AceMessageBoxResult.OK)
          udfName = "file:Example";
      }
      else
      {
        if (field == null || field.Symbol == null || field.IsChain)
          return;
        udfName = field.FullSymbol;
      }

      if (action == UserActionType.RemoveField)
        throw new AceException("Action not supported");
      if (action == UserActionType.Delete)
      {
        string s = "בחרת למחוק קובץ שדות נוסחא\n" +
            "פעולה זו תגרום למחיקת כל השדות\n" +
            "האם את/ה רוצה להמשיך?";
        AceMessageBoxResult result = AceMessageBox.Show(AceMessageBoxButtons.YesNo, AceMessageBoxResult.Yes, "מחיקת שדות נוסחא", s);
        if (result != AceMessageBoxResult.Yes)
          return;

        string error = CoreClient.SetUserMetadata("userformula", action, udfName);

        if (error != null)
        {
          AceMessageBox.Show("לא ניתן למחוק", error);
          return;
        }

        AceMessageBox.Show("נמחק בהצלחה", action.ToString() ?? "");
        FieldChooserHelper.Instance.RefreshListeners(false);
        return;
      }

      XElement xe = null;
      if (!string.IsNullOrEmpty(udfName))
      {
        xe = CoreClient.GetUserMetadata("userformula", udfName, action);
        // On Create a failed fetch falls back to an empty editor; any other action shows the error
        // and stops.
        if (xe == null || xe.Name == "Error")
        {
          string sString = "Core בעיה ב";
          if (xe != null)
            sString = xe.Value;

          Logger.WriteError("Cannot edit storage " + sString);

          if (action == UserActionType.Create)
            xe = null;
          else
          {
            AceMessageBox.Show("לא ניתן לערוך שדות נוסחא", sString);
            return;
          }
        }
      }

      MziControlDescription d = AceBase.Application.AceControlsManager.GetMziControlDescription(SpreadControlName);
      if (d == null)
        return;

      object[] objs = null;
      if (xe != null)
      {
        // The metadata is passed to the spreadsheet control as an XmlDocument root, its only
        // constructor argument.
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(xe.ToString());
        objs = new object[] { xd.DocumentElement };
      }

      IMziControl c = d.CreateControl(objs);
      if (c == null)
        return;

      if (d.ToolStripVisible)
        MziControlHelper.SetToolStripVisible(c);

      MziControlHelper.OpenFloatingControl(c, new Size(600, 450), false);
    }

    /// <summary>
    /// Read-only wrapper showing a user field in a property grid; ToString gives the full symbol,
    /// which serves as its title.
    /// </summary>
    public class UserFieldProperties
    {
      FieldInfo m_Field;
      ICoreClient m_Core;

      public UserFieldProperties(FieldInfo fi, ICoreClient core)
      {
        m_Field = fi;
        m_Core = core;
      }

      [GlobalizedDisplayName("סמל השדה")]
      [GlobalizedCategory("Properties")]
      public string Symbol
      {
        get { return m_Field.FullSymbol; }
      }

      [GlobalizedCategory("Properties")]
      [GlobalizedDisplayName("שם השדה")]
      public string Name
      {
        get { return m_Field.Name; }
      }

      [GlobalizedDisplayName("סוג חיבור לשרת")]
      [GlobalizedCategory("Properties")]
      public string CoreType
      {
        // CoreType
        get
        {
          AceApplicationOptions appOptions = AceBase.ApplicationOptions;
          // Checked in order: internet core, then remote-only, then local.
          if (appOptions.IsInternetCore)
            return "אינטרנט";
          if (appOptions.RemoteCoreOnly)
            return "מרוחק - רשת";
          return "מקומי";
        }
      }

      [GlobalizedCategory("Properties"),
      GlobalizedDisplayName("כתובת השרת")]
      public string CoreUrl
      {
        get
        {
          AceApplicationOptions appOptions = AceBase.ApplicationOptions;
          if (appOptions.IsInternetCore)
            return appOptions.IISUrl;
          if (appOptions.RemoteCoreOnly)
            return m_Core.GetCorePath("");
          return "מקומי";
        }
      }

      public override string ToString()
      {
        if (m_Field == null || m_Field.FullSymbol == null)
          return base.ToString();
        return m_Field.FullSymbol;
      }
    }

    public class StorageFieldProperties : UserFieldProperties
    {
      public StorageFieldProperties(XElement xe, FieldInfo fi, ICoreClient core)
        : base(fi, core)
      {
        CreateFrom(xe);
      }

      private void CreateFrom(XElement xe)
      {
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(xe.ToString());
        XmlElement root = xd.DocumentElement;

        // True only when the IsLocal attribute is exactly "False". A missing attribute reads as an
        // empty string, which gives false.
        IsShared = root.GetAttribute("IsLocal") == "False";

        var metaXml = root.SelectSingleNode("Metadata") as XmlElement;
        // Without a Metadata element, the remaining properties keep their defaults.
        if (metaXml == null)
          return;

        FileName = metaXml.GetAttribute("FileName");
        IsAccount = metaXml.GetAttribute("IsAccount") == "True";
        var xn = metaXml.SelectSingleNode("ExternalDataFile") as XmlElement;
        if (xn != null)
          ExternalFileName = xn.InnerText;
        UserFileType xs;
        string sXs = metaXml.GetAttribute("DataFileKind");
        // Enum.TryParse is case-sensitive here; an unknown kind leaves FileType at its default.
        if (Enum.TryParse(sXs, out xs))
          FileType = xs;
        NameSpace = metaXml.GetAttribute("NameSpace");
      }

      [GlobalizedDisplayName("שם הקובץ בשרת")]
      [GlobalizedCategory("Properties")]
      public string FileName { get; private set; }

      [GlobalizedCategory("Properties")]
      public string NameSpace { get; private set; }

      [GlobalizedCategory("Properties")]
      [GlobalizedDisplayName("שדה משותף")]
      public bool IsShared { get; private set; }

      [GlobalizedDisplayName("תלוי חשבון")]
      [GlobalizedCategory("Properties")]
      public bool IsAccount { get; private set; }

      [GlobalizedCategory("Properties")]
      [GlobalizedDisplayName("סוג קובץ הנתונים")]
      public UserFileType FileType { get; private set; }

      [GlobalizedCategory("Properties")]
      [GlobalizedDisplayName("שם קובץ הנתונים")]
      public string ExternalFileName { get; private set; }
    }

    public class UDFieldProperties : UserFieldProperties
    {
      public UDFieldProperties(XElement xe, FieldInfo fi, ICoreClient core)
        : base(fi, core)
      {
        CreateFrom(xe);
      }

      private void CreateFrom(XElement xe)
      {
        XmlDocument xd = new XmlDocument();
        xd.LoadXml(xe.ToString());
        XmlElement root = xd.DocumentElement;

        FileName = root.GetAttribute("FileName");
      }

      [GlobalizedCategory("Properties")]
      [GlobalizedDisplayName("שם הקובץ בשרת")]
      public string FileName { get; private set; }
    }
    #endregion UserDefine

    #region FieldChooserListener Members
    public void Refresh(bool totalRefresh)
    {
      // Defers the rebuild to the GUI timer, so several requests between ticks lead to one
      // RefreshTree.
      m_NeedRefresh = true;
    }

    protected override void HandleGuiTimer(object sender, EventArgs e)
    {
      base.HandleGuiTimer(sender, e);
      if (!m_NeedRefresh)
        return;
      if (this.IsDisposed)
        return;
      RefreshTree();
    }
    #endregion

    public string LastValue
    {
      get;
      set;
    }
    #endregion MANAGE USER FIELDS

    #region Result reciver

    public void ProcessResult(XElement elm)
    {
      if (elm == null)
        return;
      try
      {

        // Needs a FieldChains element with a parsable UpdateTime newer than the last one accepted.
        // Otherwise nothing happens.
        XElement xe = elm.Element("FieldChains");
        if (xe == null)
          return;

        var xa = xe.Attribute("UpdateTime");
        if (xa == null)
          return;

        DateTime tryTime;
        if (Lanralin.DateTimeParser.TryParseExact(xa.Value, out tryTime))
        if (tryTime > m_LastFieldsChanged)
        {
          m_LastFieldsChanged = tryTime;
          // When active and online, the tree is rebuilt through InitDelegate; otherwise m_NeedInit
          // makes the next activation do it.
          if (ActiveStatus && CoreClient.GetConnectionStatus() == ConnectionStatus.Online)
          {
            InitDelegate();
          }
          else
          {
            m_NeedInit = true;
          }
        }
      }
      catch (Exception x)
      {
        Logger.WriteException(x);
      }
    }
    #endregion Result reciver

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Unsubscribing and unregistering stop the application and the helper from holding
        // references to this disposed control.
        MziGui.Application.AceApplicationEvent -= HandleAceApplicationEvent;
        FieldChooserHelper.Instance.UnRegisterUser(this);

        if (components != null)
          components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private System.ComponentModel.IContainer components = null;
    private TreeViewMultiSelect m_FieldsTreeView;
    private System.Windows.Forms.Panel panel1;
    private MyRichTextBox m_SearchBox;
    /// <summary>
    /// Invisible copy of the search box that MarkText formats before copying the result back.
    /// </summary>
    private MyRichTextBox m_HiddenSearchBox;
    /// <summary>
    /// Grid type with DispatchKeyPress, which lets the search box pass arrow keys on to it.
    /// </summary>
    private DataGridViewWithKeys m_SearchResultsGrid;
    private System.Windows.Forms.DataGridViewImageColumn m_FieldType;
    private System.Windows.Forms.DataGridViewTextBoxColumn m_FieldName;
    private System.Windows.Forms.DataGridViewTextBoxColumn m_FieldSymbol;
    private System.Windows.Forms.PictureBox m_DragablePictureBox;

    /// <summary>
    /// The grid is added first, so it sits in front of the tree. The panel, added last, is docked
    /// first and takes the top strip, and the tree fills the rest.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FieldChooser));
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      this.panel1 = new System.Windows.Forms.Panel();
      this.m_SearchBox = new MyRichTextBox();
      this.m_DragablePictureBox = new System.Windows.Forms.PictureBox();
      this.m_HiddenSearchBox = new MyRichTextBox();
      this.m_SearchResultsGrid = new DataGridViewWithKeys();
      this.m_FieldType = new System.Windows.Forms.DataGridViewImageColumn();
      this.m_FieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.m_FieldSymbol = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.m_FieldsTreeView = new TreeViewMultiSelect();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_DragablePictureBox)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_SearchResultsGrid)).BeginInit();
      this.SuspendLayout();
      // 
      // panel1
      // 
      this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel1.Controls.Add(this.m_SearchBox);
      this.panel1.Controls.Add(this.m_DragablePictureBox);
      this.panel1.Controls.Add(this.m_HiddenSearchBox);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
      this.panel1.Location = new System.Drawing.Point(0, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(218, 27);
      this.panel1.TabIndex = 2;
      this.panel1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.HideSearchResultsGrid);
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
      this.m_SearchBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.m_SearchBox_MouseClick);
      this.m_SearchBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_SearchBox_KeyDown);
      this.m_SearchBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.m_SearchBox_KeyUp);
      // 
      // m_DragablePictureBox
      // 
      this.m_DragablePictureBox.BackColor = System.Drawing.Color.Transparent;
      this.m_DragablePictureBox.Dock = System.Windows.Forms.DockStyle.Right;
      this.m_DragablePictureBox.Image = ((System.Drawing.Image)(resources.GetObject("m_DragablePictureBox.Image")));
      this.m_DragablePictureBox.Location = new System.Drawing.Point(191, 0);
      this.m_DragablePictureBox.Name = "m_DragablePictureBox";
      this.m_DragablePictureBox.Size = new System.Drawing.Size(25, 25);
      this.m_DragablePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this.m_DragablePictureBox.TabIndex = 8;
      this.m_DragablePictureBox.TabStop = false;
      this.m_DragablePictureBox.Visible = false;
      this.m_DragablePictureBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.HideSearchResultsGrid);
      // 
      // m_HiddenSearchBox
      // 
      this.m_HiddenSearchBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
      this.m_HiddenSearchBox.Location = new System.Drawing.Point(0, 2);
      this.m_HiddenSearchBox.Name = "m_HiddenSearchBox";
      this.m_HiddenSearchBox.Size = new System.Drawing.Size(191, 20);
      this.m_HiddenSearchBox.TabIndex = 9;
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
      this.m_SearchResultsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
      this.m_SearchResultsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
      this.m_SearchResultsGrid.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
      this.m_SearchResultsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.m_SearchResultsGrid.ColumnHeadersVisible = false;
      this.m_SearchResultsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.m_FieldType,
            this.m_FieldName,
            this.m_FieldSymbol});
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
      this.m_SearchResultsGrid.TabIndex = 3;
      this.m_SearchResultsGrid.TabStop = false;
      this.m_SearchResultsGrid.Visible = false;
      this.m_SearchResultsGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.m_SearchResultsGrid_CellFormatting);
      this.m_SearchResultsGrid.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_SearchResultsGrid_CellMouseEnter);
      this.m_SearchResultsGrid.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_SearchResultsGrid_CellMouseLeave);
      // 
      // m_FieldType
      // 
      this.m_FieldType.HeaderText = " ";
      this.m_FieldType.Name = "m_FieldType";
      this.m_FieldType.ReadOnly = true;
      this.m_FieldType.Width = 5;
      // 
      // m_FieldName
      // 
      this.m_FieldName.HeaderText = " ";
      this.m_FieldName.Name = "m_FieldName";
      this.m_FieldName.ReadOnly = true;
      this.m_FieldName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.m_FieldName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      this.m_FieldName.Width = 5;
      // 
      // m_FieldSymbol
      // 
      this.m_FieldSymbol.HeaderText = " ";
      this.m_FieldSymbol.Name = "m_FieldSymbol";
      this.m_FieldSymbol.ReadOnly = true;
      this.m_FieldSymbol.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.m_FieldSymbol.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      this.m_FieldSymbol.Width = 5;
      // 
      // m_FieldsTreeView
      // 
      this.m_FieldsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.m_FieldsTreeView.HideSelectionOnLeave = false;
      this.m_FieldsTreeView.Indent = 15;
      this.m_FieldsTreeView.Location = new System.Drawing.Point(0, 27);
      this.m_FieldsTreeView.Name = "m_FieldsTreeView";
      this.m_FieldsTreeView.RightToLeftLayout = true;
      this.m_FieldsTreeView.ShowRootLines = false;
      this.m_FieldsTreeView.Size = new System.Drawing.Size(218, 340);
      this.m_FieldsTreeView.TabIndex = 2;
      this.m_FieldsTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.m_ItemsTreeView_NodeMouseDoubleClick);
      this.m_FieldsTreeView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.HideSearchResultsGrid);
      // 
      // FieldChooser
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_SearchResultsGrid);
      this.Controls.Add(this.m_FieldsTreeView);
      this.Controls.Add(this.panel1);
      this.Name = "FieldChooser";
      this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
      this.Size = new System.Drawing.Size(218, 367);
      this.Resize += new System.EventHandler(this.FieldChooser_Resize);
      this.panel1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_DragablePictureBox)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_SearchResultsGrid)).EndInit();
      this.ResumeLayout(false);
    }

    #endregion
  }
}
