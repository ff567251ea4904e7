/*
 * Shows every account in a list box and offers a search box whose matches drop down in a grid laid
 * over the list. Accounts are loaded lazily into m_AccountsList by PopulateAccounts, either on the
 * panel's first selection, on the first search or after ProcessResult reports a newer accounts
 * timestamp. The list box rows and m_AccountsList share indexes, and the grid rows share indexes
 * with m_SearchResults, so each handler turns a row index into an Account. A picked account goes
 * through SetAccount, and both views can also be dragged out as a Context carrying the account id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;
using log = Lanralin.Logger;

namespace Solvelin.Ace.UI
{
	[MziControl("חשבון", "בחירת חשבון", "AccountChooser.png", MziControlUsage.Panel)]
	[AceBridge(AceBridgeType.None)]
	[TypeConverter(typeof(MziControlTypeConverter))]
	[DrawnPanelOrder(-1)]
	[ObjectBrowserUsage(ObjectBrowserUsage.DocumentOnly)]
	public class AccountChooser : ChooserBase, ICoreInfoUser
	{
		/// <summary>
		/// Same order as the list box items, so list box index i is account i; null means not
		/// loaded yet, or dropped after a newer update so the next use reloads it.
		/// </summary>
		private List<Account> m_AccountsList;
		private DragSourceHelper m_ListDragSourceHelper;
		private DragSourceHelper m_SearchResultsGridDragSourceHelper;
		private LanguageManager m_LanguageManager;

		/// <summary>
		/// In design mode this returns early, so the designer never subscribes to application
		/// events or builds the language manager. The search box starts on he-IL, matching the
		/// Hebrew default of InputLanguage.
		/// </summary>
		public AccountChooser()
		{
			InitializeComponent();

			if (InDesignMode)
				return;

			// Removed again in Dispose.
			MziGui.Application.AceApplicationEvent += HandleAceApplicationEvent;

			m_AccountsListBox.DoubleClick += m_AccountsList_DoubleClick;
			m_ListDragSourceHelper = new DragSourceHelper(m_AccountsListBox);
			m_ListDragSourceHelper.BeforeStartDrag += m_ListDragSourceHelper_BeforeStartDrag;

			m_SearchBox.TextChanged += HandleSearchBoxTextChanged;
			m_SearchBox.GotFocus += m_SearchBox_GotFocus;
			m_SearchBox.LostFocus += m_SearchBox_LostFocus;

			m_SearchResultsGrid.Visible = false;
			m_SearchResultsGrid.AutoGenerateColumns = false;
			m_SearchResultsGrid.MultiSelect = false;
			m_SearchResultsGrid.CellDoubleClick += m_SearchResultsGrid_CellDoubleClick;
			m_SearchResultsGrid.CellMouseDown += m_SearchResultsGrid_CellMouseDown;
			m_SearchResultsGridDragSourceHelper = new DragSourceHelper(m_SearchResultsGrid);
			m_SearchResultsGridDragSourceHelper.BeforeStartDrag += m_SearchResultsGridDragSourceHelper_BeforeStartDrag;
			m_SearchResultsGrid.CellBorderStyle = DataGridViewCellBorderStyle.SingleVertical;

			m_LanguageManager = new LanguageManager();
			m_LanguageManager.SetLanguage(m_SearchBox, new LanguageSelection("he-IL"));

		}

		/// <summary>
		/// Built once and reused by every BeginInvoke.
		/// </summary>
		private VoidDelegateVoid m_PopulateAccountsDelegate;
		/// <summary>
		/// Runs PopulateAccounts on the AceBar's UI thread when called from another thread; with no
		/// bar, or on that thread already, it runs directly.
		/// </summary>
		private void HandleAccountsRefresh()
		{
			if (m_PopulateAccountsDelegate == null)
				m_PopulateAccountsDelegate = PopulateAccounts;

			var bar = MziGui.Application.AceBar;
			if ((bar != null) && bar.InvokeRequired)
				bar.BeginInvoke(m_PopulateAccountsDelegate);
			else
				PopulateAccounts();
		}

		/// <summary>
		/// Acts only when the Selected event names the drawn panel holding this control. It loads
		/// accounts if none are loaded, then focuses the search box with all text selected so
		/// typing replaces it.
		/// </summary>
		private void HandleAceApplicationEvent(object sender, AceApplicationEventArgs e)
		{
			if (e.EventType != AceApplicationEventType.Selected)
				return;

			DrawnPanel dp = e.EventData as DrawnPanel;
			if (DrawnPanel.GetDrawnPanel(this) != dp)
				return;

			if (m_AccountsList == null)
				PopulateAccounts();

			m_SearchBox.Focus();
			m_SearchBox.SelectAll();
		}

		/// <summary>
		/// Uses the list box selection as an index into m_AccountsList; with no valid selection the
		/// drag is cancelled.
		/// </summary>
		private void m_ListDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
		{
			Account acc = null;
			int i = m_AccountsListBox.SelectedIndex;
			if (i >= 0 && i < m_AccountsList.Count)
				acc = m_AccountsList[i];

			if (acc == null)
			{
				e.Cancel = true;
				return;
			}

			DataObject dobj = GetDragObject(acc);
			e.Data = dobj;
		}

		/// <summary>
		/// The drag data carries an empty ItemList and a Context of the account id; its text is the
		/// name, or the id when the name is empty.
		/// </summary>
		private static DataObject GetDragObject(Account acc)
		{
			var context = new Context(acc.Id);
			var dobj = CommonDragArgs.MakeData(new ItemList(), context);
			if (!String.IsNullOrEmpty(acc.Name))
				dobj.SetText(acc.Name);
			else
				dobj.SetText(acc.Id);

			return dobj;
		}

		/// <summary>
		/// Backs the grid rows; every grid handler indexes into it by row index.
		/// </summary>
		List<Account> m_SearchResults = new List<Account>();

		/// <summary>
		/// Filters the accounts against the typed text. One character hides the grid; from two
		/// characters on it searches. The grid shows only when there are 1 to 500 matches, so 0 or
		/// 501 both hide it.
		/// </summary>
		private void HandleSearchBoxTextChanged(object sender, EventArgs e)
		{
			string search = m_SearchBox.Text;

			// don't start searching until 2 chars
			if (search.Length < 2)
			{
				m_SearchResultsGrid.Visible = false;
				return;
			}

			// Escaping makes regex metacharacters such as '.' or '(' match literally.
			search = Regex.Escape(search);
			if (m_AccountsList == null)
				PopulateAccounts();
			var accounts = new List<Account>();
			foreach (Account acc in m_AccountsList)
			{
				// Keeps the account when its Name or Id compares equal to the escaped text through
				// rx.
				if ((acc.Name == (rx)search) || (acc.Id == (rx)search))
					accounts.Add(acc);
			}

			// check if too many results to be usefull
			if ((accounts.Count == 0) || (accounts.Count > 500))
			{
				m_SearchResultsGrid.Visible = false;
				return;
			}

			SetSearchResults(accounts);
			m_SearchResultsGrid.Visible = true;
		}

		/// <summary>
		/// Caps only the grid's height; the grid can still hold up to 500 rows and scrolls the
		/// rest.
		/// </summary>
		const int MaxSearchSuggestionsRows = 10;

		/// <summary>
		/// Clearing DataSource first makes the grid rebind to the new list. Rows exist only after
		/// binding, which the height loop needs. With 25 matches and 20-pixel rows the height is 10
		/// * 20 + 2 = 202. A grid reaching past this control's bottom is cut to the space left
		/// below its top.
		/// </summary>
		private void SetSearchResults(List<Account> accounts)
		{
			m_SearchResultsGrid.DataSource = null;
			m_SearchResults = accounts;
			SortSearchResults();
			m_SearchResultsGrid.DataSource = m_SearchResults;
			int rows = Math.Min(MaxSearchSuggestionsRows, m_SearchResults.Count);

			// change grid items positions
			m_SearchResultsGrid.Left = panel1.Left + m_SearchBox.Left;
			// Places the grid just under the search box, offset by the panel that holds the box.
			m_SearchResultsGrid.Top = panel1.Top + m_SearchBox.Bottom + 1;
			m_SearchResultsGrid.Width = m_SearchBox.Width;

			int height = 0;
			for (int num = 0; num < rows; num++)
				height += m_SearchResultsGrid.Rows[num].Height;
			height += 2;
			m_SearchResultsGrid.Height = height;

			// check if grid bottom is out of the window bounds
			if (m_SearchResultsGrid.Bottom > Bottom)
				m_SearchResultsGrid.Height = Height - m_SearchResultsGrid.Top;
		}

		private void SortSearchResults()
		{
		}

		/// <summary>
		/// On first activation it drops any earlier form hook and hooks the current parent form,
		/// which may differ from the one hooked before.
		/// </summary>
		protected override void OnControlActivate(bool firstTime)
		{
			base.OnControlActivate(firstTime);

			if (firstTime)
			{
				if (m_LanguageHookForm != null)
					m_LanguageHookForm.InputLanguageChanged -= HandleInputLanguageChanged;
				m_LanguageHookForm = null;
				SetInputLanguageEvent();
				m_SearchBox.Focus();
			}
		}

		/// <summary>
		/// Setting a mapped language switches both the search box's language selection and the
		/// system's current input language. A value with no culture still gets stored and raises
		/// the change.
		/// </summary>
		[Saveable]
		[GlobalizedCategory("Properties")]
		[DefaultValue(typeof(Language), "Hebrew")]
		[MziProperty(typeof(AceToolStripEnumDropDownButton))]
		[GlobalizedDisplayName("שפה")]
		public Language InputLanguage
		{
			get { return m_InputLanguage; }
			set
			{
				// Setting CurrentInputLanguage below raises the form's InputLanguageChanged, which
				// calls this setter again with the same value; this guard ends that round trip.
				if (m_InputLanguage == value)
					return;
				m_InputLanguage = value;

				string culture = null;
				switch (m_InputLanguage)
				{
					case Language.Hebrew:
						culture = "he-IL";
						break;
					case Language.English:
						culture = "en-US";
						break;
				}
				if (!String.IsNullOrEmpty(culture))
				{
					m_LanguageManager.SetLanguage(m_SearchBox, new LanguageSelection(culture));
					System.Windows.Forms.InputLanguage.CurrentInputLanguage = System.Windows.Forms.InputLanguage.FromCulture(new System.Globalization.CultureInfo(culture));
				}

				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Hooks the form here as well, because the control may have had no parent form when it was
		/// activated.
		/// </summary>
		private void m_SearchBox_GotFocus(object sender, EventArgs e)
		{
			SetInputLanguageEvent();
			m_SearchBox.SelectAll();
		}

		Language m_InputLanguage = Language.Hebrew;
		/// <summary>
		/// Form whose InputLanguageChanged is subscribed; null means not hooked yet.
		/// </summary>
		private Form m_LanguageHookForm;

		/// <summary>
		/// Hooks at most once. With no parent form it logs and returns, so a later focus or
		/// activation can retry.
		/// </summary>
		private void SetInputLanguageEvent()
		{
			if (m_LanguageHookForm != null)
				return;

			Form frm = FindForm();
			if (frm == null)
			{
				log.WriteInfo("AccountChooser: control has no parent form");
				return;
			}

			frm.InputLanguageChanged += HandleInputLanguageChanged;
			m_LanguageHookForm = frm;
		}

		/// <summary>
		/// Follows keyboard language switches only while the search box has focus. Only en-US and
		/// he-IL map to a Language; other cultures leave the property unchanged.
		/// </summary>
		private void HandleInputLanguageChanged(object sender, InputLanguageChangedEventArgs e)
		{
			if (!m_SearchBox.Focused)
				return;

			System.Globalization.CultureInfo c = e.Culture;
			switch (c.Name)
			{
				case "en-US":
					InputLanguage = Language.English;
					break;
				case "he-IL":
					InputLanguage = Language.Hebrew;
					break;
			}
			OnPropertyChanged();
		}

		/// <summary>
		/// Left empty so a double click is swallowed here.
		/// </summary>
		protected override void HandleDoubleClick(object sender, EventArgs e)
		{
			// do not pass this event to the parent editor
		}

		/// <summary>
		/// Applies the skin's style for this control to itself, the list and the search box; the
		/// grid takes the AutoComplete styles instead.
		/// </summary>
		protected override void OnSkinChanged()
		{
			DrawStyle ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);
			this.BackColor = ds.BackColor;
			this.ForeColor = ds.ForeColor;
			this.Font = ds.Font;

			m_AccountsListBox.BackColor = this.BackColor;
			m_AccountsListBox.ForeColor = this.ForeColor;
			m_AccountsListBox.Font = this.Font;

			m_SearchBox.BackColor = this.BackColor;
			m_SearchBox.ForeColor = this.ForeColor;
			m_SearchBox.Font = this.Font;

			SetSearchResultsColors();
		}

		/// <summary>
		/// "AutoComplete/" styles the grid's normal rows and "AutoComplete/Selected" styles the
		/// selected row.
		/// </summary>
		private void SetSearchResultsColors()
		{
			DrawStyle ds = GetDrawStyle("AutoComplete/");
			m_SearchResultsGrid.BackgroundColor = ds.BackColor;
			m_SearchResultsGrid.ForeColor = ds.ForeColor;
			m_SearchResultsGrid.Font = ds.Font;

			m_SearchResultsGrid.RowTemplate.DefaultCellStyle.BackColor = ds.BackColor;
			m_SearchResultsGrid.RowTemplate.DefaultCellStyle.ForeColor = ds.ForeColor;
			m_SearchResultsGrid.RowTemplate.DefaultCellStyle.Font = ds.Font;
			m_SearchResultsGrid.GridColor = ds.ForeColor;

			ds = GetDrawStyle("AutoComplete/Selected");
			m_SearchResultsGrid.RowTemplate.DefaultCellStyle.SelectionBackColor = ds.BackColor;
			m_SearchResultsGrid.RowTemplate.DefaultCellStyle.SelectionForeColor = ds.ForeColor;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
				MziGui.Application.AceApplicationEvent -= HandleAceApplicationEvent;
			base.Dispose(disposing);
		}

		private void PopulateAccounts()
		{
			m_AccountsListBox.Items.Clear();
			var accs = AceBase.GetAllAccounts();
			m_AccountsList = GetAccountsFromXml(accs);
			if (m_AccountsList == null)
				return;

			var arr = new string[m_AccountsList.Count];
			for (int i = 0; i < m_AccountsList.Count; i++)
			{
				var acc = m_AccountsList[i];
				string strAcc = acc.Id;
				// show the account name after the account id
				if (!string.IsNullOrEmpty(acc.Name))
				{
					if (!string.IsNullOrEmpty(strAcc))
						strAcc += string.Format(" - \u200F ");
					strAcc = strAcc + acc.Name;
				}
				arr[i] = strAcc;
			}

			m_AccountsListBox.Items.AddRange(arr);

			// Applies a selection requested before the list existed, then clears the request.
			Account = m_AccountToSelect;
			m_AccountToSelect = null;
		}

		/// <summary>
		/// Reads Id and Name attributes from each Account child. An entry with an empty Id is
		/// logged and skipped unless its Name equals the literal checked below.
		/// </summary>
		private List<Account> GetAccountsFromXml(XElement xel)
		{
			var accounts = new List<Account>();
			foreach (var acc in xel.Elements("Account"))
			{
				var account = new Account();
				account.Id = acc.Attribute("Id").Value;
				account.Name = acc.Attribute("Name").Value;
				if (string.IsNullOrEmpty(account.Id))
				{
					// only the special 'empty' account entry is kept
					if ((account.Id == null) || (account.Name != "ללא"))
					{
						log.WriteError("GetAccounts() - got an empty account");
						continue;
					}
				}
				accounts.Add(account);
			}
			return accounts;
		}

		/// <summary>
		/// The count check skips the action when the list box and m_AccountsList are out of step,
		/// so the index cannot point at the wrong account.
		/// </summary>
		private void m_AccountsList_DoubleClick(object sender, EventArgs e)
		{
			if ((m_AccountsListBox.SelectedIndex < 0) || (m_AccountsListBox.Items.Count != m_AccountsList.Count))
				return;

			var acc = m_AccountsList[m_AccountsListBox.SelectedIndex];
			SetAccount(acc);
		}

		/// <summary>
		/// With an originating control set, the account goes to the inherited
		/// HandleChooserDoubleClick; otherwise a holdings grid opens for it.
		/// </summary>
		private void SetAccount(Account account)
		{
			if (m_OriginatingControl != null)
				HandleChooserDoubleClick(account);
			else
				OpenHoldingsGrid(account);
		}

		/// <summary>
		/// Opens a floating FastGrid with a single "#" item and the default "portfolios" fields,
		/// then sets its context to the account id. It does nothing for a null account or an empty
		/// id.
		/// </summary>
		private void OpenHoldingsGrid(Account account)
		{
			if ((account == null) || string.IsNullOrEmpty(account.Id))
				return;

			var items = new ItemList();
			items.Add(new Item("#"));
			var fcl = AceBase.GetDefaultFields("portfolios");

			var xrtc = AceBase.OpenFloatingArticle(MziMesh.GetMesh(this), "Solvelin.Ace.UI.FastGrid", items, null, fcl) as AceRTControlBase;
			if (xrtc == null)
			{
				log.WriteError("Failed to open portfolio grid from account chooser");
				return;
			}

			xrtc.Context = new Context(account.Id);
		}

		public string LastValue
		{
			get;
			set;
		}

		/// <summary>
		/// Selection requested while m_AccountsList was null; PopulateAccounts applies it.
		/// </summary>
		Account m_AccountToSelect = null;

		/// <summary>
		/// The getter maps the list box selection to an account and returns null when nothing is
		/// selected. The setter defers the selection until accounts load, clears it on null, and
		/// leaves it unchanged when the account is not in the list.
		/// </summary>
		public Account Account
		{
			get
			{
				int i = m_AccountsListBox.SelectedIndex;
				if ((i < 0) || (i >= m_AccountsList.Count))
					return null;
				return m_AccountsList[i];
			}
			set
			{
				if (m_AccountsList == null)
				{
					m_AccountToSelect = value;
					return;
				}

				if (value == null)
				{
					m_AccountsListBox.SelectedIndex = -1;
					return;
				}

				int i = m_AccountsList.IndexOf(value);
				if ((i >= 0) && (i < m_AccountsListBox.Items.Count))
					m_AccountsListBox.SelectedIndex = i;
			}
		}

		private void m_SearchBox_MouseClick(object sender, MouseEventArgs e)
		{
			m_SearchResultsGrid.Visible = false;
		}

		private void m_SearchBox_DoubleClick(object sender, EventArgs e)
		{
			m_SearchResultsGrid.Visible = true;
		}

		/// <summary>
		/// Enter picks the selected grid row when the grid is shown, or else shows the grid. Escape
		/// hides it. While the grid is shown, arrows and page keys go to the grid. Only the arrows
		/// are suppressed, so the caret stays put.
		/// </summary>
		private void m_SearchBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				if (m_SearchResultsGrid.Visible
					&& (m_SearchResultsGrid.SelectedRows.Count == 1))
				{
					int i = m_SearchResultsGrid.SelectedRows[0].Index;
					if ((i < 0) || (i >= m_SearchResults.Count))
						return;
					var acc = m_SearchResults[i];
					SetAccount(acc);
					m_SearchResultsGrid.Visible = false;
					e.SuppressKeyPress = true;
					return;
				}
				m_SearchResultsGrid.Visible = true;
			}

			if (!m_SearchResultsGrid.Visible)
				return;

			if (e.KeyCode == Keys.Escape)
			{
				m_SearchResultsGrid.Visible = false;
				return;
			}

			if ((e.KeyCode != Keys.Down) && (e.KeyCode != Keys.Up)
				&& (e.KeyCode != Keys.Next) && (e.KeyCode != Keys.Prior))
				return;

			if ((e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Up))
				e.SuppressKeyPress = true;

			m_SearchResultsGrid.DispatchKeyPress(e);
		}

		/// <summary>
		/// Hiding is skipped while the mouse is over the grid, so a click on a result still lands
		/// before the grid disappears.
		/// </summary>
		private void m_SearchBox_LostFocus(object sender, EventArgs e)
		{
			// keep the search results visible if they took the focus or are being clicked
			if (m_SearchResultsGrid.Focused || m_SearchResultsGrid.RectangleToScreen(m_SearchResultsGrid.ClientRectangle).Contains(MousePosition))
				return;

			m_SearchResultsGrid.Hide();
		}

		private void m_SearchResultsGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			var acc = m_SearchResults[e.RowIndex];
			switch (m_SearchResultsGrid.Columns[e.ColumnIndex].Name)
			{
				case "m_AccountName":
					e.Value = acc.Name;
					break;

				case "m_AccountId":
					e.Value = acc.Id;
					break;

			}
		}

		private void m_SearchResultsGrid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if ((e.RowIndex < 0) || (e.RowIndex >= m_SearchResults.Count))
				return;
			var acc = m_SearchResults[e.RowIndex];
			SetAccount(acc);
			m_SearchResultsGrid.Visible = false;
		}

		/// <summary>
		/// A right click selects the row under it, so a drag starting there carries that row's
		/// account.
		/// </summary>
		private void m_SearchResultsGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				int i = e.RowIndex;
				if ((i < 0) || (i >= m_SearchResultsGrid.Rows.Count))
					return;

				m_SearchResultsGrid.Rows[i].Selected = true;
			}
		}

		/// <summary>
		/// A tooltip appears only when the cell's text is cut off: equal widths with and without
		/// the clipped overflow mean the whole cell shows.
		/// </summary>
		private void m_SearchResultsGrid_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
		{
			var acc = m_SearchResults[e.RowIndex];
			var gc = m_SearchResultsGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
			var rect = m_SearchResultsGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
			var rectTT = m_SearchResultsGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
			if (rectTT.Width == rect.Width)
			{
				gc.ToolTipText = null;
				return;
			}

			var column = m_SearchResultsGrid.Columns[e.ColumnIndex];
			switch (column.Name)
			{
				case "m_AccountName":
					gc.ToolTipText = acc.Name;
					break;
				case "m_AccountId":
					gc.ToolTipText = acc.Id;
					break;
				default:
					gc.ToolTipText = null;
					break;
			}
		}

		private void m_SearchResultsGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			var gc = m_SearchResultsGrid.Rows[e.RowIndex].Cells[e.ColumnIndex];
			gc.ToolTipText = null;
		}

		/// <summary>
		/// Drags the account of the first selected row, and marks this control as the drag source.
		/// </summary>
		private void m_SearchResultsGridDragSourceHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
		{
			if ((m_SearchResultsGrid == null) || (m_SearchResultsGrid.SelectedRows == null)
				|| (m_SearchResultsGrid.SelectedRows.Count == 0))
				return;

			var selRow = m_SearchResultsGrid.SelectedRows[0];
			if (selRow == null)
				return;
			int i = selRow.Index;
			if ((i < 0) || (i >= m_SearchResults.Count))
				return;
			var acc = m_SearchResults[i];

			DataObject dobj = GetDragObject(acc);
			e.Data = dobj;
			e.DragSource = this;
		}

		#region ICoreInfoUser Members
		/// <summary>
		/// Newest accounts update seen; it starts at DateTime.MinValue, so the first later
		/// timestamp parsed triggers a reload.
		/// </summary>
		private DateTime m_LastAccountsChanged;

		/// <summary>
		/// Reacts only to an element with an Account child that has an Update attribute holding a
		/// parsable, newer timestamp. Any exception is logged and not rethrown.
		/// </summary>
		public void ProcessResult(XElement elm)
		{
			if (elm == null)
				return;

			try
			{
				XElement xel = elm.Element("Account");
				if (xel == null)
					return;

				XAttribute atUpdate = xel.Attribute("Update");
				if (atUpdate == null)
					return;

				// if we have a newer timestamp, remove the existing accounts list
				// so a new one will be loaded
				DateTime update;
				if (DateTimeParser.TryParseExact(atUpdate.Value, out update) &&
					(update > m_LastAccountsChanged))
				{
					m_LastAccountsChanged = update;
					// An active panel reloads on the UI thread, where PopulateAccounts replaces the
					// list. An inactive one drops it: the Selected event repopulates when it finds
					// it null, so the panel reloads on its next selection.
					if (ActiveStatus)
						HandleAccountsRefresh();
					else
						m_AccountsList = null;
				}
			}
			catch (Exception ex)
			{
				log.WriteException(ex);
			}
		}

		#endregion

		#region Designer generated code

		/// <summary>
		/// The grid is added to Controls first so it sits in front of the list box it drops over.
		/// The panel, added last, docks first at the top, and the list fills the space left below
		/// it.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_SearchBox = new Solvelin.Ace.UI.MyRichTextBox();
			this.m_AccountsListBox = new System.Windows.Forms.ListBox();
			this.m_SearchResultsGrid = new Solvelin.Ace.UI.DataGridViewWithKeys();
			this.m_AccountName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_AccountId = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_SearchResultsGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// m_AccountsListBox
			// 
			this.m_AccountsListBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_AccountsListBox.FormattingEnabled = true;
			this.m_AccountsListBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.m_AccountsListBox.Location = new System.Drawing.Point(0, 26);
			this.m_AccountsListBox.Name = "m_AccountsList";
			this.m_AccountsListBox.Size = new System.Drawing.Size(276, 394);
			this.m_AccountsListBox.TabIndex = 0;
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.Add(this.m_SearchBox);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(276, 27);
			this.panel1.TabIndex = 0;
			this.panel1.TabStop = true;
			// 
			// m_SearchBox
			// 
			this.m_SearchBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_SearchBox.Location = new System.Drawing.Point(0, 0);
			this.m_SearchBox.Multiline = false;
			this.m_SearchBox.Name = "m_SearchBox";
			this.m_SearchBox.Size = new System.Drawing.Size(276, 25);
			this.m_SearchBox.TabIndex = 1;
			this.m_SearchBox.Text = "";
			this.m_SearchBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.m_SearchBox_MouseClick);
			this.m_SearchBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_SearchBox_KeyDown);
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
            this.m_AccountName,
            this.m_AccountId});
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
			this.m_SearchResultsGrid.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.m_SearchResultsGrid_CellFormatting);
			this.m_SearchResultsGrid.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_SearchResultsGrid_CellMouseEnter);
			this.m_SearchResultsGrid.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.m_SearchResultsGrid_CellMouseLeave);
			// 
			// m_AccountName
			// 
			this.m_AccountName.HeaderText = " ";
			this.m_AccountName.Name = "m_AccountName";
			this.m_AccountName.ReadOnly = true;
			this.m_AccountName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.m_AccountName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.m_AccountName.Width = 5;
			// 
			// m_AccountId
			// 
			this.m_AccountId.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.BottomRight;
			this.m_AccountId.HeaderText = " ";
			this.m_AccountId.Name = "m_AccountId";
			this.m_AccountId.ReadOnly = true;
			this.m_AccountId.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.m_AccountId.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			this.m_AccountId.Width = 5;
			// 
			// AccountChooser
			// 
			this.Controls.Add(this.m_SearchResultsGrid);
			this.Controls.Add(this.m_AccountsListBox);
			this.Controls.Add(this.panel1);
			this.Name = "AccountChooser";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Size = new System.Drawing.Size(276, 401);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private ListBox m_AccountsListBox;
		private Panel panel1;
		private MyRichTextBox m_SearchBox;
		private DataGridViewWithKeys m_SearchResultsGrid;
		/// <summary>
		/// Column names are matched as strings in CellFormatting and CellMouseEnter, so renaming a
		/// column means changing those cases too.
		/// </summary>
		private DataGridViewTextBoxColumn m_AccountName;
		private DataGridViewTextBoxColumn m_AccountId;
	}
}
