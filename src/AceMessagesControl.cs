/*
 * Shows the messages gathered for the chosen sources in a grid, with an optional web-browser
 * preview in the second panel of a split container. A change to a filter property, the selected
 * sources or the cluster items calls BeginGettingMessages, which replaces the listener's request
 * with AceMessagesManager. The manager answers through OnMessagesRefresh, which merges the
 * messages into the m_Messages dictionary keyed by id; RefillGrid then rebinds the grid from a
 * snapshot of it. Calls that arrive off the UI thread are re-posted through the application bar.
 * Layout, filter and desktop-alert settings are saveable properties, and Clone copies them.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using Lanralin;
using Lanralin.Core;
using Lanralin.Message;
using Lanralin.CoreClient;
using Lanralin.Common;
using Lanralin.Misc;
using Solvelin.Ace.Util;
using Janus.Windows.GridEX;
using MziGui;
using MziBarHelperTypes;
using DoubleClickBehaviour = Solvelin.Ace.UI.DoubleClickBehaviour;


namespace Solvelin.Ace.UI
{
	/// <summary>
	/// הטבלה המכילה את כל ההודעות שאספו העריינות
	/// </summary>
	[AceBridge(AceBridgeType.MessagesBridge)]
	[TypeConverter(typeof(MziControlTypeConverter))]
    [MziControlAttribute("טבלת הודעות", "טבלת הודעות", "__MessagesCenter.png", MziControlUsage.All, "כלים", true)] 
	[NeededTool("Solvelin.Ace.UI.MessagesSourceChooser")]
	[NeededTool("Solvelin.Ace.UI.ItemChooser")]
	[ToolBarLayout("פילטרים", true, Edge.Top)]
	[ToolBarLayout("כתובת אינטרנט", false, Edge.Bottom)]
    
    public class AceMessagesControl :
        AceRTControlBase,
        IAceMessagesListener,
        ILanralinMessageSourcesConfigurable
    {
        #region Fields
        /// <summary>
        /// Default share of the split container given to the preview panel, in percent. The same
        /// number is also reused elsewhere as a plain value.
        /// </summary>
        private const int m_DefaultPanel2Percent = 20;

		/// <summary>
		/// Cluster items as of the last OnClusterItemsChanged. The next call compares the new list
		/// with it element by element to skip a new request when nothing changed.
		/// </summary>
		private ItemList m_CurrentItems;

		private AceMessagesControlProperties m_Properties;

		/// <summary>
		/// Held by RefillGrid while it rebinds the grid. The message dictionary is locked
		/// separately, through whatever instance m_Messages holds at the time.
		/// </summary>
		private object m_MessagesSynchObj;
		/// <summary>
		/// Data source of the grid. RefillGrid replaces it with a new list on each refill rather
		/// than editing it in place, and its Count tells whether the grid currently shows any rows.
		/// </summary>
		BindingList<LanralinMessage> m_MessagesBL;
		/// <summary>
		/// Messages by id, merged from every response since the last request. OnMessagesRefresh can
		/// replace the instance on a total refresh.
		/// </summary>
		Dictionary<int, LanralinMessage> m_Messages;

		/// <summary>
		/// Filter values that BeginGettingMessages copies into each LanralinMessageRequest and that
		/// Caption describes.
		/// </summary>
		TopMessages m_FilterTopN;
		LastDays m_FilterLastDays;
		ReadFilter m_ReadFilter;
		string m_FilterByString;

		/// <summary>
		/// Last applied or measured preview percent, kept so that a resize can reapply the same
		/// share.
		/// </summary>
		int m_Panel2Percent;

		/// <summary>
		/// Cached delegate that OnMessageHtmlTextReceived passes to BeginInvoke to re-post itself
		/// onto the UI thread.
		/// </summary>
		private OnMessageHtmlTextReceivedDelegate m_OnMessageHtmlTextReceivedDelegate;

		/// <summary>
		/// Docked over the whole control and brought in front when the grid is empty. Its text
		/// depends on whether any source is selected.
		/// </summary>
		Label m_NoMessagesLbl;
		/// <summary>
		/// Set by every BeginGettingMessages call and cleared by the first non-empty response.
		/// While it is set, a response replaces m_Messages instead of being merged into it.
		/// </summary>
		bool m_TotalRefresh = true;

		DesktopAlertManager m_DAManager = null;

		bool m_ShowDesktopAlerts;

        bool m_HighlightNewMessages = true;

        /// <summary>
        /// Desktop-alert style, cycled from 1 to m_MaxDAStyleIndex by NextDAStyle and reset to 1
        /// when the alert dialog is declined.
        /// </summary>
        int m_DAStyleIndex = 1;

        int m_MaxDAStyleIndex = 5;

		MessagePreviewLocation m_MPLayout = MessagePreviewLocation.None;

        /// <summary>
        /// Collapsed groups restored from settings while the grid had no rows. RefillGrid applies
        /// them on the first fill that has rows and then clears the field.
        /// </summary>
        HashSet<object> m_LoadedCollapsedGroups;

        bool m_GroupBySource;

		IContainer components;
		SplitContainer m_SplitContainer;
		WebBrowser m_MessagePreviewWB;
		AceMessagesGrid m_MessagesGrid;

		/// <summary>
		/// Shared by all instances and looked up once by AddFixedClusterFields. Its last value for
		/// each item is added to the item string of each request.
		/// </summary>
		private static FieldInfo m_IssuerIdField;

		/// <summary>
		/// Navigated compares the browser's Url with this value to tell when an empty page was
		/// loaded, so the skin can be reapplied to the new document.
		/// </summary>
		private static readonly Uri m_BlankUri = new Uri("about:blank");

		/// <summary>
		/// Lets OpenFloating run itself again on the UI thread through Invoke.
		/// </summary>
		private static OpenFloatingDelegate m_OpenFloatingDelegate = new OpenFloatingDelegate(OpenFloating);
        #endregion // Fields

        /// <summary>
        /// Constructor
        /// </summary>
        public AceMessagesControl()
            : base()
        {
            m_MessagesSynchObj = new object();

			m_MessagesBL = new BindingList<LanralinMessage>();
			m_Messages = new Dictionary<int, LanralinMessage>();

			m_FilterTopN = TopMessages.AllMessages;
			m_FilterLastDays = LastDays.Today;
			m_FilterByString = string.Empty;

			m_Panel2Percent = m_DefaultPanel2Percent;

			m_NoMessagesLbl = new Label();

			// Creates m_SplitContainer and m_MessagesGrid, so every later step in the constructor
			// depends on running after it.
			InitializeComponent();

			IsSingleItem = false;

            // Goes through the property rather than the field so the split distance is applied to
            // the container just created.
            Panel2Percent = m_DefaultPanel2Percent;

            m_SplitContainer.SplitterMoved += HandleSplitterMoved;

			m_NoMessagesLbl.Dock = DockStyle.Fill;
            m_NoMessagesLbl.Text = "אין הודעות";
			m_NoMessagesLbl.TextAlign = ContentAlignment.MiddleCenter;
			m_NoMessagesLbl.VisibleChanged += HandleNoMessagesLblVisibleChanged;
			m_NoMessagesLbl.Click += HandleNoMessagesLblClick;
			// Added directly to this control next to the split container, so that BringToFront and
			// SendToBack in RefillGrid decide whether it hides the grid.
			Controls.Add(m_NoMessagesLbl);
			m_NoMessagesLbl.BringToFront();
			m_NoMessagesLbl.Visible = true;

            m_OnMessageHtmlTextReceivedDelegate = OnMessageHtmlTextReceived;

			m_MessagesGrid.CurrentCellChanged += HandleMessagesGridCurrentCellChanged;

			m_Properties = new AceMessagesControlProperties();
			m_Properties.SourcesToShowChanged += HandleSourcesToShowChanged;

			// These manager subscriptions last for the life of the control and are removed in
			// Dispose. OnControlActivate detaches and reattaches SourceRemoved so that it stays
			// subscribed once.
			AceMessagesManager.Instance.StateChanged += ManagerStateChanged;
			AceMessagesManager.Instance.SourceRemoved += HandleSourceRemoved;

			SizeChanged += HandleSizeChanged;

			// Replaces the NewTab value that the designer code gave the grid.
			DoubleClickBehaviour = DoubleClickBehaviour.ExternBrowser;

			m_DAManager = new DesktopAlertManager(this);
			m_MessagesGrid.RelatedItemsDoubleClick += HandleMessagesGridRelatedItemsClick;

			// Makes sure the cluster has the issuer column before any request is built from it.
			AddFixedClusterFields();
        }

		#region Event Handlers

		/// <summary>
		/// Reloads the settings only when the manager becomes Active, which is the state
		/// InternalLoadFromElement requires. When raised off the UI thread it calls itself through
		/// the bar's synchronous Invoke, so DoLoadFromElement runs on the UI thread. The checks
		/// keep Invoke away from a bar that is being disposed.
		/// </summary>
		void ManagerStateChanged(object sender, EventArgs e)
		{
			if (AceMessagesManager.Instance.State != AceMessagesManagerState.Active)
				return;

			XMziBar bar = AceBase.Application.AceBar;

			if (bar != null && bar.InvokeRequired && !bar.IsDisposed && !bar.Disposing)
			{
				Action act = () => ManagerStateChanged(sender, e);
				bar.Invoke(act);
				return;
			}

			DoLoadFromElement();
		}

		void HandleMessagesGridRelatedItemsClick(object sender, RelatedItemsDoubleClickEventArgs e)
		{
		}

		/// <summary>
		/// Creates the preview browser lazily, at most once. It is called from MPLayout while the
		/// control is active, or on the first activation when a preview location is set. Pop-up
		/// windows are cancelled, and each navigation may reapply the skin.
		/// </summary>
		void InitializeMessagePreviewWB()
		{
			if (m_MessagePreviewWB == null)
			{
				m_MessagePreviewWB = new WebBrowser();
				m_MessagePreviewWB.Dock = DockStyle.Fill;
				m_MessagePreviewWB.Location = new Point(0, 0);
				m_MessagePreviewWB.MinimumSize = new Size(m_DefaultPanel2Percent, m_DefaultPanel2Percent);
				m_MessagePreviewWB.Name = "m_MessagePreviewWB";
				m_MessagePreviewWB.Size = new Size(150, 46);
				m_MessagePreviewWB.TabIndex = 1;
				m_MessagePreviewWB.ScriptErrorsSuppressed = true;
				m_MessagePreviewWB.NewWindow += HandleMessagePreviewWBNewWindow;
				m_MessagePreviewWB.Navigated += HandleMessagePreviewWBNavigated;
				m_SplitContainer.Panel2.Controls.Add(m_MessagePreviewWB);
			}
		}

		/// <summary>
		/// Clicking the empty-grid label opens the source chooser only when no source is selected
		/// yet.
		/// </summary>
		void HandleNoMessagesLblClick(object sender, EventArgs e)
		{
			if (Props.SourcesToShow.Count == 0)
				ShowMessagesSourceChooser();
		}

		void HandleNoMessagesLblVisibleChanged(object sender, EventArgs e)
		{
			SetNoMessagesText();
		}

		void SetNoMessagesText()
		{
			m_NoMessagesLbl.Text = (Props.SourcesToShow.Count == 0) ? "בחר מקור הודעות" : "אין הודעות";
		}

		/// <summary>
		/// Reapplies the stored percent so the preview panel keeps its share of the new size.
		/// </summary>
		void HandleSizeChanged(object sender, EventArgs e)
		{
			Panel2Percent = m_Panel2Percent;
		}

        /// <summary>
        /// A drag by the user stores the percent measured from the new splitter distance without
        /// going through the setter, so the container is not laid out again.
        /// </summary>
        void HandleSplitterMoved(object sender, SplitterEventArgs e)
        {
            CalcPanel2CurrentPercent();
            OnPropertyChanged();
        }

		/// <summary>
		/// Removing the source from this control's selection raises SourcesToShowChanged. That
		/// handler then drops the source's messages and sends a new request.
		/// </summary>
		void HandleSourceRemoved(object sender, AceMessageSourceRemovedEventArgs e)
		{
			if (e.RemovedSource == null)
				return;

			Props.SourcesToShow.Remove(e.RemovedSource);
		}

		/// <summary>
		/// Setting DocumentText loads an empty page first, so the skin colours and fonts are
		/// applied again once that page is in place.
		/// </summary>
		void HandleMessagePreviewWBNavigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			if (m_MessagePreviewWB.Url == m_BlankUri)
				ReflectSkinChangeOnMessagesPreviewWB();

			OnPropertyChanged();
		}

		/// <summary>
		/// Rebuilds the grid from a snapshot of m_Messages on the UI thread. It keeps the current
		/// message, the first visible row and the collapsed groups across the rebind. Calls from
		/// other threads are queued with BeginInvoke and return at once. Nothing happens while the
		/// control is disposed or inactive.
		/// </summary>
		void RefillGrid()
		{
            if (this.Disposing || this.IsDisposed || !ActiveStatus)
                return;

            if (MziGui.Application.AceBar.InvokeRequired)
            {
                Action act = () => RefillGrid();
                MziGui.Application.AceBar.BeginInvoke(act);   // do not use invoke
                return;
            }

            try
            {
                SetBusyIndicator(true);

                // The values are copied under the dictionary lock, so the grid binds to a list
                // that later responses cannot change.
                var messagesList = new List<LanralinMessage>();

                using (TimedLock.Lock(m_Messages))
                    messagesList.AddRange(m_Messages.Values);

    			using (TimedLock.Lock(m_MessagesSynchObj))
    			{
                    // Grid state is read before DataSource is reset, because rebinding discards
                    // it.
                    HashSet<object> collapsedGroups = m_MessagesGrid.GetCollapsedGroups();

    				int firstRow = m_MessagesGrid.FirstRow;

    				LanralinMessage currMsg = m_MessagesGrid.GetCurrentMessage();

                    // Detached while rebinding, so that resetting the data source and the row does
                    // not start a preview request for each change.
                    m_MessagesGrid.CurrentCellChanged -= HandleMessagesGridCurrentCellChanged;

    				m_MessagesGrid.DataSource = null;

    				m_MessagesBL = new BindingList<LanralinMessage>(messagesList);
    				m_MessagesGrid.DataSource = m_MessagesBL;

    				if (currMsg == null)
    					m_MessagesGrid.Row = -3;

    				// Force handle creation
    				var h1 = this.Handle;
    				var h3 = m_MessagesGrid.Handle;

    				// Groups are expanded only once the grid's window exists.
    				if (m_MessagesGrid.Created)
    					m_MessagesGrid.ExpandGroups();

    				// Reselects the previously current message by its row position if it is still
    				// in the new list. Nothing is selected when there was no current message or
    				// its row is gone.
    				var row = m_MessagesGrid.GetMessageRow(currMsg);

    				if (currMsg != null && row != null)
    					m_MessagesGrid.Row = row.Position;

    				m_MessagesGrid.CurrentCellChanged += HandleMessagesGridCurrentCellChanged;

    				// With no rows the label covers the grid; otherwise it is hidden behind it.
    				if (m_MessagesBL.Count == 0)
    				{
    					m_NoMessagesLbl.BringToFront();
    					m_NoMessagesLbl.Visible = true;
    				}
    				else
    				{
    					m_NoMessagesLbl.SendToBack();
    					m_NoMessagesLbl.Visible = false;
    				}

                    // Saved groups are applied only on the first fill with rows, when the grid had
                    // no collapsed groups of its own. For example, settings loaded three collapsed
                    // groups while the grid was empty, and the first response brings ten messages:
                    // those three are applied and the pending set is cleared. Any other refill
                    // reapplies the groups captured before the rebind.
                    if ((m_MessagesBL.Count != 0) && (m_LoadedCollapsedGroups != null) && (collapsedGroups.Count == 0))
                    {
                        m_MessagesGrid.SetCollapsedGroups(m_LoadedCollapsedGroups);
                        m_LoadedCollapsedGroups = null;
                    }
                    else
                    {
                        m_MessagesGrid.SetCollapsedGroups(collapsedGroups);
                    }

    				// Scrolls back to the row that was first visible before the rebind.
    				m_MessagesGrid.EnsureVisible(firstRow);
    			}
            }
            catch (ObjectDisposedException)
            {
                // can happen if "this" is disposed between the "if" and TimedLock.Lock
            }
            finally
            {
                // Runs after any exception too, so the busy flag set at the start of the try is
                // cleared.
                SetBusyIndicator(false);
            }

		}

        /// <summary>
        /// The busy flag belongs to the hosting article. A control without an article does nothing.
        /// </summary>
        void SetBusyIndicator(bool busy)
        {
            MziArticle article = MziArticle.GetArticle(this);

            if (article == null)
                return;

            article.BusyIndicator = busy;
        }

        /// <summary>
        /// Ignored while settings load. For each removed source, its messages are deleted from
        /// m_Messages by SourceId and the grid is refilled. Then a new request is sent for the
        /// remaining sources and the caption is updated.
        /// </summary>
        void HandleSourcesToShowChanged(object sender, SourcesCollectionChangedEventArgs e)
		{
			if (IsLoading)
				return;

			if (m_NoMessagesLbl.Visible)
				SetNoMessagesText();

			if (e.RemovedSources != null)
			{
				foreach (var s in e.RemovedSources)
				{
					using (TimedLock.Lock(m_Messages))
					{
						// ToArray collects the keys first, because the dictionary cannot be
						// modified while it is being enumerated.
						var removedMessagesInd = m_Messages.Where(m => m.Value.SourceId == s.Id).Select(x => x.Key).ToArray();

						foreach (var ind in removedMessagesInd)
							m_Messages.Remove(ind);
					}
				}

				RefillGrid();
			}

			BeginGettingMessages();

			OnCaptionChanged();
		}

		#endregion //Event Handlers

		/// <summary>
		/// Unregisters the previous request before doing anything else, so the listener has only
		/// one request at a time, and marks the next response as a total refresh. With no sources
		/// it clears the messages and empties the grid without sending a request.
		/// </summary>
		void BeginGettingMessages()
		{
			AceMessagesManager.Instance.UnRegisterMessagesListener(this);

			m_TotalRefresh = true;

			if (Props.SourcesToShow.Count == 0)
			{
				using (TimedLock.Lock(m_Messages))
					m_Messages.Clear();

				RefillGrid();

				return;
			}

            string items = null;
            // The item string lists, for each non-header item, its symbol followed by its issuer
            // value when one exists. Commas are stripped from the value, so commas only separate
            // entries. For example, item A with issuer value "1,234" and item B with none give
            // "A,1234,B" once the trailing comma is removed.
            ItemList itemList = Cluster.GetItems();

            if (itemList.Count > 0)
            {
                StringBuilder itemsSb = new StringBuilder();

                foreach (Item item in itemList)
                {
                    if (item is ItemHeader)
                        continue;

                    itemsSb.Append(item.Symbol);
                    itemsSb.Append(',');

                    string issuerNum = Cluster.GetLastUpdatedValue(new Item(item.Symbol), m_IssuerIdField);

                    if (string.IsNullOrEmpty(issuerNum))
                        continue;

                    // Values that contain "error" are left out of the request.
                    if (issuerNum.Contains("error"))
                        continue;

                    issuerNum = issuerNum.Replace(",", "");

                    itemsSb.Append(issuerNum);
                    itemsSb.Append(',');
                }

                if (itemsSb.Length > 0)
                {
                    itemsSb.Remove(itemsSb.Length - 1, 1);
                    items = itemsSb.ToString();
                }

            }

            // Source ids are sent as strings.
            var sources = (from x in Props.SourcesToShow select x.Id.ToString()).ToArray();
			var topMessages = (int)FilterTopN;
			var lastDays = (int)FilterLastDays;
			// ReadFilter is turned into LanralinReadState by its numeric value, so the two enums must
			// keep matching values.
			var readState = (LanralinReadState)Enum.ToObject(typeof(LanralinReadState), ReadFilter);

			var request = new LanralinMessageRequest(0, sources, lastDays, topMessages, 
				readState, items, FilterByString);

			AceMessagesManager.Instance.RegisterMessagesListener(this, request);
		}

		/// <summary>
		/// A right-click also moves the current cell, so the preview is skipped in that case and
		/// opening a context menu does not reload it.
		/// </summary>
		void HandleMessagesGridCurrentCellChanged(object sender, EventArgs e)
		{
			if (m_MessagesGrid.RightMouseButtonClicked)
				return;

			PreviewCurrentMessage();
		}

		void PreviewCurrentMessage()
		{
			PreviewCurrentMessage(false);
		}

		/// <summary>
		/// Does nothing without a browser or when the preview is turned off. When there is no
		/// current row, or the row holds no message (such as a group row), it empties the browser.
		/// Otherwise it expands the row's group and then either navigates straight to the message
		/// link or asks the manager for the message HTML. That HTML arrives later in
		/// OnMessageHtmlTextReceived.
		/// </summary>
		public void PreviewCurrentMessage(bool navigateToLink)
		{
			if (m_MessagePreviewWB == null)
				return;

			if (MPLayout == MessagePreviewLocation.None)
				return;

			var row = m_MessagesGrid.GetRow();

			if (row == null)
			{
				if (!m_MessagePreviewWB.IsDisposed)
					m_MessagePreviewWB.DocumentText = string.Empty;

				return;
			}

			var message = row.DataRow as LanralinMessage;

			if (message == null)
			{
				if (!m_MessagePreviewWB.IsDisposed)
					m_MessagePreviewWB.DocumentText = string.Empty;

				return;
			}

			if (!row.Expanded && row.Group != null)
				row.Group.Expand();

			if (navigateToLink && message.Link != null)
			{
				if (!m_MessagePreviewWB.IsDisposed)
					m_MessagePreviewWB.Navigate(message.Link);

                // Don't get HTML document, Browser will do it for us 
				return;
			}

			AceMessagesManager.Instance.BeginGettingMessageHtml(this, message);
		}

		/// <summary>
		/// Toggles the preview panel between its minimum size and the default share. Zero percent
		/// is clamped by the Panel2Percent setter to the panel's minimum size. Height is compared
		/// in horizontal layout and width in vertical layout.
		/// </summary>
		void HandleSplitContainerMouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (IsHorizontalLayout)
			{
                if (m_SplitContainer.Panel2.Height == m_SplitContainer.Panel2MinSize)
    				Panel2Percent = m_DefaultPanel2Percent;
    			else
    				Panel2Percent = 0;
            }
            else
            {
                if (m_SplitContainer.Panel2.Width == m_SplitContainer.Panel2MinSize)
    				Panel2Percent = m_DefaultPanel2Percent;
    			else
    				Panel2Percent = 0;
            }
		}

		// Called from toolbar, cannot be AceCommand since all such commands don't
		// create a new Control but use the current control
		public static AceMessagesControl OpenFloating()
		{
			// Invoke returns the control that was created on the UI thread.
			if (AceBase.Application.AceBar.InvokeRequired)
				return AceBase.Application.AceBar.Invoke(m_OpenFloatingDelegate) as AceMessagesControl;

			return MziControlHelper.OpenFloating(typeof(AceMessagesControl), 0.5, 0.5) as AceMessagesControl;
		}

		/// <summary>
		/// Activates the splitter panel that holds this control on its page. It then opens the
		/// chooser tool and makes this control the target of its selection. Without a page it
		/// returns quietly.
		/// </summary>
		void ShowMessagesSourceChooser()
		{
			var page = MziPage.GetPage(this);

			if (page == null)
				return;

			if (page.MziMesh != null)
				page.MziMesh.ActivePanel = MziSplitterPanel.GetMziSplitterPanel(this);

            MessagesSourceChooser msc = MziControlHelper.OpenTool(this, AceBase.Application.AceControlsManager.GetMziControlDescription(typeof(MessagesSourceChooser))) as MessagesSourceChooser;

			if (msc != null)
				msc.SelectedSourcesConfigurable = this;
		}

        /// <summary>
        /// Cancels every new window, so links in the preview do not open pop-ups.
        /// </summary>
        void HandleMessagePreviewWBNewWindow(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

		#region Desktop Alerts

		/// <summary>
		/// Alerts are raised only for unread messages. Each alert carries the image of the
		/// message's source.
		/// </summary>
		void AddDesktopAlert(LanralinMessage message)
		{
			if (message == null || message.Read)
				return;

            LanralinMessageSource s = AceMessagesManager.Instance.GetMessageSource(message.SourceId.ToString());

			var info = new DesktopAlertInfo(message, s.Image);

            m_DAManager.AddAlert(info);
		}

        /// <summary>
        /// Cycles the style upward and wraps from the last style back to the first, for example 5
        /// to 1.
        /// </summary>
        public void NextDAStyle()
        {
            if (DAStyleIndex >= m_MaxDAStyleIndex)
            {
                DAStyleIndex = 1;
            }
            else
            {
                DAStyleIndex++;
            }
        }

		#endregion // Desktop Alerts

		#region Properties

		[AceCommand("רענן", "Solvelin.Ace.UI.Resources.refreshweb.png;Mzi")]
		public void Filter()
		{
			BeginGettingMessages();
		}

		[Saveable]
		[DefaultValue(20)]
		[GlobalizedDisplayName("גודל פאנל הודעה")]
		[GlobalizedCategory("Properties")]
        public int Panel2Percent
		{
			get { return m_Panel2Percent; }
			// Values outside 0 to 100 are ignored. The percent is converted to a panel-1 splitter
			// distance of (100 - percent) * size / 100; for example, 20 percent of a height of 562
			// gives 449. The distance is clamped so both panels keep their minimum sizes, and
			// restorePanel is set only when no clamping happened. When the value was clamped and
			// the distance is already current, the stored percent is replaced with the measured
			// one. The distance is applied only while the container has a non-zero size.
			set
			{
				if (value < 0 || value > 100)
					return;

				m_Panel2Percent = value;

				int d;
                bool restorePanel = false;

				if (IsHorizontalLayout)
				{
					d = (int)((100 - m_Panel2Percent) * m_SplitContainer.Height / 100.00);

					if (d < m_SplitContainer.Panel1MinSize)
						d = m_SplitContainer.Panel1MinSize;
					else if (d > m_SplitContainer.Height - m_SplitContainer.Panel2MinSize)
						d = m_SplitContainer.Height - m_SplitContainer.Panel2MinSize;
					else
						restorePanel = true;
				}
				else
				{
					d = (int)((100 - m_Panel2Percent) * m_SplitContainer.Width / 100.00);

					if (d < m_SplitContainer.Panel1MinSize)
						d = m_SplitContainer.Panel1MinSize;
					else if (d > m_SplitContainer.Width - m_SplitContainer.Panel2MinSize)
						d = m_SplitContainer.Width - m_SplitContainer.Panel2MinSize;
					else
						restorePanel = true;
				}

                // Both panels will reach their min size when setting a big percent of panel2,
                // hence "restorePanel" prevents m_SplitContainer distorting user's configuration

                if (!restorePanel && m_SplitContainer.SplitterDistance == d)
                    CalcPanel2CurrentPercent();
                try
                {
                    if ((m_SplitContainer.Height > 0) && (m_SplitContainer.Width > 0))
                    {
                        m_SplitContainer.SplitterDistance = d;
                    }
                }
                catch (Exception)
                {
                }

				OnPropertyChanged();
			}
		}

        /// <summary>
        /// Inverse of the setter: percent = 100 - round(100 * distance / size). For example, a
        /// distance of 449 on a height of 562 gives 100 - 80 = 20.
        /// </summary>
        void CalcPanel2CurrentPercent()
        {
            if (IsHorizontalLayout)
    			m_Panel2Percent = 100 - (int)Math.Round(100.00 * m_SplitContainer.SplitterDistance / m_SplitContainer.Height, 0);
            else
                m_Panel2Percent = 100 - (int)Math.Round(100.00 * m_SplitContainer.SplitterDistance / m_SplitContainer.Width, 0);
        }

		[Saveable]
		[GlobalizedDisplayName("מאפייני טבלת הודעות")]
		public AceMessagesControlProperties Props
		{
			get { return m_Properties; }
			// Equal or null values are ignored. The SourcesToShowChanged subscription moves from
			// the old object to the new one before messages are requested again for the new
			// sources.
			set
			{
				if (m_Properties.Equals(value) || value == null)
					return;

				if (m_Properties != null)
					m_Properties.SourcesToShowChanged -= HandleSourcesToShowChanged;

				m_Properties = value;

				m_Properties.SourcesToShowChanged += HandleSourcesToShowChanged;
				BeginGettingMessages();
				OnCaptionChanged();
			}
		}

		[Saveable]
		[DefaultValue(TopMessages.AllMessages)]
		[MziProperty(typeof(AceToolStripEnumDropDownButton))]
		[GlobalizedDisplayName("מספר הודעות אחרונות")]
		[GlobalizedCategory("Properties")]
		public TopMessages FilterTopN
		{
			get { return m_FilterTopN; }
			// While settings load, only the value is stored, because InternalLoadFromElement sends
			// one request after loading. Otherwise the request is sent again. The same pattern
			// applies to the other filter properties below.
			set
			{
				if (value == m_FilterTopN)
					return;

				m_FilterTopN = value;

				if (!IsLoading)
					BeginGettingMessages();

				OnPropertyChanged();
				OnCaptionChanged();
			}
		}

		[Saveable]
		[DefaultValue(Solvelin.Ace.UI.LastDays.Today)]
		[MziProperty(typeof(AceToolStripEnumDropDownButton))]
		[GlobalizedDisplayName("הצג ידיעות מהימים האחרונים")]
		[GlobalizedCategory("Properties")]
		public LastDays FilterLastDays
		{
			get { return m_FilterLastDays; }
			set
			{
				// A value of Today also drops the day filter from the caption text.
				if (value == m_FilterLastDays)
					return;

				m_FilterLastDays = value;

				if (!IsLoading)
					BeginGettingMessages();

				OnPropertyChanged();
				OnCaptionChanged();
			}
		}

		[Saveable]
		[DefaultValue(Solvelin.Ace.UI.ReadFilter.All)]
		[MziProperty(typeof(AceToolStripEnumDropDownButton))]
		[GlobalizedDisplayName("מראה הודעות לפי סטטוס קריאה")]
		[GlobalizedCategory("Properties")]
		public ReadFilter ReadFilter
		{
			get { return m_ReadFilter; }
			set
			{
				// Sent as a LanralinReadState with the same numeric value.
				if (m_ReadFilter == value)
					return;

				m_ReadFilter = value;

				if (!IsLoading)
					BeginGettingMessages();

				OnPropertyChanged();
				OnCaptionChanged();
			}
		}

		[Saveable]
		[DefaultValue("")]
		[MziProperty(typeof(AceToolStripSearchItem), "פילטרים")]
		[GlobalizedDisplayName("מסנן לפי מחרוזת")]
		[GlobalizedCategory("Properties")]
		public string FilterByString
		{
			get { return m_FilterByString; }
			set
			{
				// Sent as the request's text filter and shown last in the caption.
				if (value == m_FilterByString)
					return;

				m_FilterByString = value;

				if (!IsLoading)
					BeginGettingMessages();

				OnPropertyChanged();
				OnCaptionChanged();
			}
		}

		[GlobalizedDisplayName("כתובת אינטרנט")]
		[GlobalizedCategory("Properties")]
		public string WebAddress
		{
			// Empty when there is no browser or it has not loaded a page yet.
			get { return m_MessagePreviewWB == null || m_MessagePreviewWB.Url == null ? string.Empty : m_MessagePreviewWB.Url.ToString(); }
			// do not remove setter (needs to be served to AceMesh)
			set { }
		}

		[DefaultValue(true)]
		[Saveable]
		[GlobalizedDisplayName("תצוגה אופקית")]
		[GlobalizedCategory("Properties")]
		public bool IsHorizontalLayout
		{
			get { return m_SplitContainer.Orientation == System.Windows.Forms.Orientation.Horizontal; }
			set
			{
				if ((value && m_SplitContainer.Orientation == System.Windows.Forms.Orientation.Horizontal) ||
					(!value && m_SplitContainer.Orientation == System.Windows.Forms.Orientation.Vertical))
					return;

				var per = Panel2Percent;

				m_SplitContainer.Orientation = value ? System.Windows.Forms.Orientation.Horizontal : System.Windows.Forms.Orientation.Vertical;
				Panel2Percent = per;
			}
		}

		[Saveable]
		[GlobalizedCategory("Properties")]
		[DefaultValue(MessagePreviewLocation.None)]
		[GlobalizedDisplayName("תצוגה מקדימה")]
		[MziProperty(typeof(AceToolStripEnumDropDownButton))]
		public MessagePreviewLocation MPLayout
		{
			get { return m_MPLayout; }
			// The browser is created here only while the control is active; otherwise it is
			// created on the first activation. Down and Left open the collapsed second panel and
			// preview the current message before setting the orientation, and None collapses the
			// panel. Leaving no preview switches the PreviewPanel double-click to ExternBrowser;
			// the DoubleClickBehaviour setter does the reverse.
			set
			{
				if (m_MPLayout == value)
					return;

				m_MPLayout = value;

				if (ActiveStatus && value != MessagePreviewLocation.None)
					InitializeMessagePreviewWB();

				switch (m_MPLayout)
				{
				case MessagePreviewLocation.Down:
					if (m_SplitContainer.Panel2Collapsed)
					{
						m_SplitContainer.Panel2Collapsed = false;

						PreviewCurrentMessage();
					}
					IsHorizontalLayout = true;

					break;

				case MessagePreviewLocation.Left:
					if (m_SplitContainer.Panel2Collapsed)
					{
						m_SplitContainer.Panel2Collapsed = false;

						PreviewCurrentMessage();
					}
					IsHorizontalLayout = false;

					break;

				case MessagePreviewLocation.None:
					m_SplitContainer.Panel2Collapsed = true;
					break;

				default:
					throw new NotImplementedException(
						string.Format("You must update {0} to work with {1}'s new value '{2}'.",
							typeof(AceMessagesControl).Name, typeof(MessagePreviewLocation).Name, m_MPLayout));
				}

				if (m_MPLayout == MessagePreviewLocation.None && DoubleClickBehaviour == DoubleClickBehaviour.PreviewPanel)
					DoubleClickBehaviour = DoubleClickBehaviour.ExternBrowser;

				OnPropertyChanged();
			}
		}

        [Saveable]
        [DefaultValue((string)null)]
        [DependsOn("Props")]
        public CollapsedGroupsCollection CollapsedGroups
        {
            // While the grid is empty and a saved set is pending, the getter returns that set so a
            // save made before the first data keeps it. It returns null instead of an empty
            // collection.
            get
            {
                HashSet<object> collapsedGroups;
                
                if ((m_MessagesBL.Count == 0) && (m_LoadedCollapsedGroups != null))
                    collapsedGroups = m_LoadedCollapsedGroups;
                else
                    collapsedGroups = m_MessagesGrid.GetCollapsedGroups();

                var collColGroups = new CollapsedGroupsCollection();

                foreach (var grp in collapsedGroups)
                    collColGroups.Add(grp.ToString());

                if (collColGroups.Count == 0)
                    return null;

                return collColGroups;
            }
            set
            {
                var collapsedGroups = new HashSet<object>();
                
                if (value != null)
                    foreach (var item in value)
                        collapsedGroups.Add(item);

                if (m_MessagesBL.Count == 0)
                {
                    m_LoadedCollapsedGroups = collapsedGroups;
                    return;
                }

                m_MessagesGrid.SetCollapsedGroups(collapsedGroups);
                
                OnPropertyChanged();
            }
        }

        [Saveable]
        [DependsOn("Props")]
        public int ImageColumnWidth
        {
            // Column widths pass straight through to the grid.
            get { return m_MessagesGrid.ImageColumnWidth; }
            set { m_MessagesGrid.ImageColumnWidth = value; }
        }

        [Saveable]
        [DependsOn("Props")]
        public int SourceColumnWidth
        {
            get { return m_MessagesGrid.SourceColumnWidth; }
            set { m_MessagesGrid.SourceColumnWidth = value; }
        }

        [Saveable]
        [DependsOn("Props")]
        public int SubjectColumnWidth
        {
            get { return m_MessagesGrid.SubjectColumnWidth; }
            set { m_MessagesGrid.SubjectColumnWidth = value; }
        }

        [Saveable]
        [DependsOn("Props")]
        public int ReceivedColumnWidth
        {
            get { return m_MessagesGrid.ReceivedColumnWidth; }
            set { m_MessagesGrid.ReceivedColumnWidth = value; }
        }

        [Saveable]
        [DependsOn("Props")]
        public int PublishedColumnWidth
        {
            get { return m_MessagesGrid.PublishedColumnWidth; }
            set { m_MessagesGrid.PublishedColumnWidth = value;  }
        }

		[Saveable]
        [MziProperty(typeof(AceToolStripCheckBox), null, "branch.png", "FalseImage=BranchDisabled.png")]
        [DefaultValue(false)]
		[GlobalizedDisplayName("מקבץ לפי מקור")]
		[DependsOn("Props")]
		[GlobalizedCategory("Properties")]
		public bool GroupBySource
		{
			get
			{
				return m_GroupBySource;
			}
			set
			{
				if (m_GroupBySource == value)
					return;

				m_GroupBySource = value;

                if (m_GroupBySource)
                    m_MessagesGrid.GroupBySource();
                else
                    m_MessagesGrid.ClearGroupping();

                OnPropertyChanged();
			}
		}

		[GlobalizedCategory("Properties")]
		[DefaultValue(Solvelin.Ace.UI.DoubleClickBehaviour.ExternBrowser)]
		[MziProperty(typeof(AceToolStripEnumDropDownButton))]
		[Saveable]
		[GlobalizedDisplayName("הצגת הודעה מלאה")]
		public DoubleClickBehaviour DoubleClickBehaviour
		{
			get { return m_MessagesGrid.DoubleClickBehaviour; }
			set
			{
				if (m_MessagesGrid.DoubleClickBehaviour == value)
					return;

				m_MessagesGrid.DoubleClickBehaviour = value;

				if (value == DoubleClickBehaviour.PreviewPanel && MPLayout == MessagePreviewLocation.None)
					MPLayout = MessagePreviewLocation.Down;

				OnPropertyChanged();
			}
		}

        [Saveable]
        [GlobalizedCategory("Properties")]
        [MziProperty(typeof(AceToolStripCheckBox), null, "highlight.png", "FalseImage=HighlightDisabled.png")]
        [DefaultValue(true)]
        [GlobalizedDisplayName("מסמן הודעות חדשות")]
        public bool HighlightNewMessages
        {
            get { return m_HighlightNewMessages; }
            set
            {
                if (m_HighlightNewMessages == value)
                    return;

                m_HighlightNewMessages = value;

                OnPropertyChanged();
            }
        }

		/// <summary>
		/// Used to represent the state of Desktop Alert setting in the menu bar 
		/// </summary>
        [MziProperty(typeof(AceToolStripCheckBox), null, "DesktopAlert.png", "FalseImage=DesktopAlertDisabled.png")]
        [DefaultValue(false)]
		[Saveable]
		[GlobalizedDisplayName("מציג הודעות חדשות בבלון")]
		[GlobalizedCategory("Properties")]
		public bool ShowDesktopAlerts
		{
			get { return m_ShowDesktopAlerts; }
			set
			{
				if (m_ShowDesktopAlerts == value)
					return;

				if (IsLoading)
				{
					m_ShowDesktopAlerts = value;
				}
				else
				{
					m_DAManager.OldLocation = Cursor.Position;

					DialogResult result = m_DAManager.Edit();

					switch (result)
					{
					case DialogResult.Yes:
						m_ShowDesktopAlerts = true;
						break;

					case DialogResult.No:
						m_ShowDesktopAlerts = false;
						m_DAStyleIndex = 1;
						m_DAManager.Delete();
						break;

					default:
						m_DAStyleIndex = 1;
						break;
					}
				}

                AlwaysActive = m_ShowDesktopAlerts;

				OnPropertyChanged();
			}
		}

		[Saveable]
		public Point LastDALocation
		{
			// Position kept by the alert manager. The private setter is used by Clone.
			get { return m_DAManager.OldLocation; }
			private set
			{
				if (m_DAManager.OldLocation == value)
					return;

				m_DAManager.OldLocation = value;

				OnPropertyChanged();
			}
		}

        [Saveable]
        [DefaultValue(1)]
		public int DAStyleIndex
		{
            get { return m_DAStyleIndex; }
            private set
            {
                m_DAStyleIndex = value;
            }
		}

		[Saveable]
        public DesktopAlertBehaviour DABehaviour
		{
            get { return m_DAManager.Behaviour; }
            private set { m_DAManager.Behaviour = value; }
		}
		#endregion //Properties

        /// <summary>
        /// Check if the cluster columns have the custom columns.
        /// If not - set it as a column in the cluster.
        /// </summary>
        public bool AddFixedClusterFields()
        {
            // Looks up the issuer field once for all instances and adds it to the cluster columns
            // when no column has its symbol. It returns true only when the column was added, which
            // DropCluster uses to ask for a new cluster id.
            if (m_IssuerIdField == null)
                m_IssuerIdField = this.CoreClient.GetFieldInfo("issuer_num", "");

			bool requestColAdded = true;

			for (int i = 0; i < Cluster.Columns.Count; i++)
			{
				if(Cluster.Columns[i].Symbol == m_IssuerIdField.Symbol)
				{
					requestColAdded = false;
					break;
				}
			}

			if (requestColAdded)
				Cluster.Columns.Add(m_IssuerIdField);

            return requestColAdded;
        }

		protected override void OnInsertFields(int index, FieldInfoList fieldInfoList)
		{
			// Adds the issuer column again after the base class inserts fields.
			base.OnInsertFields(index, fieldInfoList);

				AddFixedClusterFields();
		}
		/// <summary>
		/// Find the search toolbar and focus it.
		/// 
		/// Call when the page that this control is in was activated.
		/// </summary>
		public bool SelectSearchToolbar()
		{
			var article = MziArticle.GetArticle(this);

			if (article == null)
				return false;

            MziControlView cv = article.CurrentControlView;

			if (cv == null || cv.MziControl != this)
				return false;

			cv.ToolsVisible = true;

			foreach (var toolBar in cv.ToolBarCollection)
			{
				if (toolBar.Name != "פילטרים")
					continue;

				foreach (var item in toolBar.Items)
				{
					if (item is AceToolStripSearchItem)
					{
						var searchItem = item as AceToolStripSearchItem;

						searchItem.TextBox.Focus();

						return true;
					}
				}
			}

			return false;
		}

        protected override void SetFieldChooserData(Field previousField, Field newField)
        {
            // Adds the issuer column again after the field chooser changes the columns.
            base.SetFieldChooserData(previousField, newField);

			//set the columns
				AddFixedClusterFields();
        }

        protected override void DropCluster(string cluster)
        {
            // Exceptions from dropping a cluster are logged and not passed on.
            try
            {
                base.DropCluster(cluster);

				if (AddFixedClusterFields())
					Cluster.GetNewClusterId(true);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "Bad cluster dropped: " + cluster);
            }
        }

		public override void OnClusterItemsChanged()
		{
			// When the new item list matches the stored one in count and in every element, it
			// returns without sending a request. Any difference asks for a total refresh and sends
			// a new request before the new list is stored.
			base.OnClusterItemsChanged();

			ItemList newList = Cluster.GetItems();

			if (m_CurrentItems != null && m_CurrentItems.Count == newList.Count)
			{
				int i;

				for (i = 0; i < newList.Count; i++)
				{
					if (!m_CurrentItems[i].Equals(newList[i]))
						break;
				}

				if (i == newList.Count)
					return;
			}

			TotalRefreshRequest = true;
			BeginGettingMessages();

			m_CurrentItems = newList;
		}

		#region Skin

        protected override void OnSkinChanged()
        {
			// Skips the restyling when the control, the grid or the browser is disposed.
			if (IsDisposed || m_MessagesGrid.IsDisposed || (m_MessagePreviewWB != null && m_MessagePreviewWB.IsDisposed))
				return;

			base.OnSkinChanged();

			var ds = GetDrawStyle();

			BackColor = ds.BackColor;
			ForeColor = ds.ForeColor;
			Font = ds.Font;

			var spDs = GetDrawStyle("Splitter");

			m_SplitContainer.BackColor = spDs.BackColor;

			// Themed drawing is turned off for the grid before the skin colours below are set on
			// it.
			m_MessagesGrid.ThemedAreas = ThemedArea.None;
			m_MessagesGrid.BackColor = ds.BackColor;
			m_MessagesGrid.Font = ds.Font;

			// Header

			var hdr = GetDrawStyle("Header");

			m_MessagesGrid.HeaderFormatStyle.BackColor = hdr.BackColor;
			m_MessagesGrid.HeaderFormatStyle.ForeColor = hdr.ForeColor;
			m_MessagesGrid.HeaderFormatStyle.Font = hdr.Font;

			// Group Header

			var gHdr = GetDrawStyle("GroupHeader");

			m_MessagesGrid.GroupRowFormatStyle.BackColor = gHdr.BackColor;
			m_MessagesGrid.GroupRowFormatStyle.ForeColor = gHdr.ForeColor;
			m_MessagesGrid.GroupRowFormatStyle.Font = gHdr.Font;

			//// Selected Row

			var sr = GetDrawStyle("SelectedRow");

			m_MessagesGrid.SelectedFormatStyle.BackColor = sr.BackColor;
			m_MessagesGrid.SelectedFormatStyle.ForeColor = sr.ForeColor;
			m_MessagesGrid.SelectedFormatStyle.Font = sr.Font;

			//// Read Row

			var readMsg = GetDrawStyle("ReadMessage");

			// The draw style named ReadMessage is used for ordinary grid rows.
			m_MessagesGrid.RowFormatStyle.BackColor = readMsg.BackColor;
			m_MessagesGrid.RowFormatStyle.ForeColor = readMsg.ForeColor;
			m_MessagesGrid.RowFormatStyle.Font = readMsg.Font;

			m_MessagesGrid.Refresh();

			if (m_MessagePreviewWB == null)
				return;

			// With no document yet, empty text is loaded instead. Navigated then reapplies the
			// skin once that empty page arrives.
			if (m_MessagePreviewWB.Document == null)
			{
				m_MessagePreviewWB.DocumentText = string.Empty;
				return;
			}

			ReflectSkinChangeOnMessagesPreviewWB();
        }

		/// <summary>
		/// Applies the MessagePreview colours and font, and the link colours, to the loaded
		/// document. The body style is written as "font-family:Name;font-size:9pt;" from the font's
		/// name and point size, and only when both a font and a body exist.
		/// </summary>
		void ReflectSkinChangeOnMessagesPreviewWB()
		{
			if (m_MessagePreviewWB == null)
				return;

			DrawStyle ds = GetDrawStyle("MessagePreview");

			m_MessagePreviewWB.Document.BackColor = ds.BackColor;
			m_MessagePreviewWB.Document.ForeColor = ds.ForeColor;

			if (ds.Font != null && m_MessagePreviewWB.Document.Body != null)
				m_MessagePreviewWB.Document.Body.Style =
					string.Format("font-family:{0};font-size:{1}pt;", ds.Font.Name, ds.Font.SizeInPoints);

			DrawStyle linkDs = GetDrawStyle("Link");
			m_MessagePreviewWB.Document.LinkColor = linkDs.ForeColor;

			DrawStyle visitedLinkDs = GetDrawStyle("VisitedLink");
			m_MessagePreviewWB.Document.VisitedLinkColor = visitedLinkDs.ForeColor;
		}

		#endregion //Skin

		public override string Caption
		{
            // Joins the source captions with ", " and then removes the last two characters, so
            // sources A and B give "(A, B)". Without sources the prompt text is used. The list is
            // wrapped in a btn element with id Message, which NotifyEvent recognises for clicks
            // and drags. The filter descriptions follow, and the day filter is left out when it is
            // Today.
            get
            {
                StringBuilder sourcesSb = new StringBuilder();

                foreach (LanralinMessageSource source in Props.SourcesToShow)
                    sourcesSb.AppendFormat("{0}, ", source.Caption);

                if (sourcesSb.Length > 0)
                    sourcesSb.Remove(sourcesSb.Length - 2, 2);
                else
                    sourcesSb.Append("בחר מקור הודעות");

                DrawStyle ds = MziGui.Application.GetDrawStyle("ArticleTitleLink");

                string sources = string.Format("<btn id=Message style=Underline color={1}>({0})</btn>",
                    /*0*/sourcesSb,
                    /*1*/MziControlHelper.Color2LinkString(ds.ForeColor));

                string mode;

                if (FilterLastDays == LastDays.Today)
                {
                    mode = string.Format("{0} - ({1}, {2}, {3})",
                        /*0*/sources,
                        /*1*/Reflection.GetEnumValueDescription(FilterTopN),
                        /*2*/Reflection.GetEnumValueDescription(ReadFilter),
                        /*3*/FilterByString
                        );
                }
                else
                {
                    mode = string.Format("{0} - ({1}, {2}, {3}, {4})",
                        /*0*/sources,
                        /*1*/Reflection.GetEnumValueDescription(FilterTopN),
                        /*2*/Reflection.GetEnumValueDescription(FilterLastDays),
                        /*3*/Reflection.GetEnumValueDescription(ReadFilter),
                        /*4*/FilterByString
                        );
                }

                return string.Format("{0} {1}", base.Caption, mode);
            }
		}

		public override void NotifyEvent(AceApplicationEventArgs args)
		{
			// When clicked on the linked word("Sources"), open messages source chooser
			TitleBarCaptionEventArgs data = args.EventData as TitleBarCaptionEventArgs;

			// A click on the Message part of the caption opens the source chooser. Dragging that
			// part offers a copy of Props, stored under its type. Both cases return without
			// calling the base class; any other event goes to it.
			switch (args.EventType)
			{
			case AceApplicationEventType.TitleBarCaptionClicked:

				if (data != null && data.Id == "Message")
				{
					ShowMessagesSourceChooser();
					return;
				}

				break;

			case AceApplicationEventType.TitleBarQueryDragDrop:

				if (data != null && data.Id == "Message")
				{
					data.DragEventArgs.AllowedEffects = DragDropEffects.Copy;

					DataObject dobj = new DataObject();
					dobj.SetData(typeof(AceMessagesControlProperties), Props);

					data.DragEventArgs.Data = dobj;
					return;
				}

				break;
			}

			base.NotifyEvent(args);
		}

		protected override void OnControlActivate(bool firstTime)
		{
			// The first activation creates the browser if a preview location is set. SourceRemoved
			// is detached and attached again so repeated activations keep a single subscription.
			// The cluster is then enabled and messages are requested.
			base.OnControlActivate(firstTime);

			if (firstTime && MPLayout != MessagePreviewLocation.None)
				InitializeMessagePreviewWB();

			AceMessagesManager.Instance.SourceRemoved -= HandleSourceRemoved;
			AceMessagesManager.Instance.SourceRemoved += HandleSourceRemoved;

			Cluster.Enabled = true;
            
            BeginGettingMessages();
		}

		protected override void OnControlDeactivated()
		{
			// Mirrors activation: the cluster is disabled and the request is withdrawn, so
			// OnMessagesRefresh stops receiving answers.
			Cluster.Enabled = false;

			AceMessagesManager.Instance.UnRegisterMessagesListener(this);
			base.OnControlDeactivated();
		}

		public bool IsAllExpanded { get { return m_MessagesGrid.IsAllExpanded(); } }
		public bool IsAllCollapsed { get { return m_MessagesGrid.IsAllCollapsed(); } }
		public bool HasSelected
		{
			get
			{
				int selected = m_MessagesGrid.GetSelectedCount();
				return selected > 0 && selected < m_DefaultPanel2Percent;
			}
		}

		/// <summary>
		/// Any area that is not a cell, the total row or the filter row is treated as a group.
		/// </summary>
		protected override string GetMenuComponent(Point at)
		{
			// Get the row the the right click was made on
			var ga = m_MessagesGrid.HitTest(at.X, at.Y);

			if (ga == GridArea.Cell)
				return "Cell";
			else if (ga == GridArea.TotalRow || ga == GridArea.FilterRow)
				return "Main";

			return "Group";
		}

		public override void MenuClick(string component, string cmd, string parm)
		{
			// The grid handles the command before the base class does.
			m_MessagesGrid.MenuClick(component, cmd, parm);
			base.MenuClick(component, cmd, parm);
		}

		protected override bool InternalLoadFromElement()
		{
			// Returns false while the manager is not Active; ManagerStateChanged runs the load
			// again once it becomes Active. After a successful base load it adds the issuer
			// column, asks for a new cluster id and sends the request.
			if (AceMessagesManager.Instance.State != AceMessagesManagerState.Active)
				return false;

			if (!base.InternalLoadFromElement())
				return false;

			AddFixedClusterFields();

			Cluster.GetNewClusterId(true);
			BeginGettingMessages();

			return true;
		}

		#region Clone
		public override object Clone()
		{
			// Most values go through the setters on the clone. The desktop-alert flag is written
			// to the field directly, which skips the setter's dialog.
			var c = base.Clone() as AceMessagesControl;

			c.Panel2Percent = Panel2Percent;
			c.Props = Props;
			c.FilterTopN = FilterTopN;
			c.ReadFilter = ReadFilter;
			c.DAStyleIndex = DAStyleIndex;
			c.GroupBySource = GroupBySource;
			c.FilterLastDays = FilterLastDays;
			c.FilterByString = FilterByString;
			c.LastDALocation = LastDALocation;
            c.CollapsedGroups = CollapsedGroups;
            c.ImageColumnWidth = ImageColumnWidth;
            c.SourceColumnWidth = SourceColumnWidth;
            c.m_ShowDesktopAlerts = ShowDesktopAlerts;
            c.SubjectColumnWidth = SubjectColumnWidth;
            c.ReceivedColumnWidth = ReceivedColumnWidth;
            c.PublishedColumnWidth = PublishedColumnWidth;
			c.DoubleClickBehaviour = DoubleClickBehaviour;
            c.HighlightNewMessages = HighlightNewMessages;

			return c;
		}
		#endregion // Clone

		#region Overriden stuff from AceControlBase

		protected override void HandleDoubleClick(object sender, EventArgs e)
		{
			//Used to be a default handler, the user doubleclicks a clusterelement
			// but we don't want that so we override it here and do not call base
		}

		public override bool ReplaceActiveItem(Item item)
		{
			// Returns false with no change when the cluster already holds exactly this one item.
			// Otherwise it replaces the elements with the item, adds the issuer column again and
			// raises the cluster change.
			var cElements = Cluster.Elements;

			if (cElements != null && cElements.Count == 1 && cElements[0].Symbol == item.Symbol)
			{
				return false;
			}

			Cluster.Elements.Clear();
			Cluster.Add(item);

			AddFixedClusterFields();

			OnClusterChanged(); //issues a dirty state

			return true;
		}

		#endregion
		#region IAceMessagesListener methods

		public string MessagesRequestId { get; set; }

        public bool TotalRefreshRequest { get; set; }

		/// <summary>
		/// Ignored while the control is inactive or the bar is gone, and re-posted with BeginInvoke
		/// when called off the UI thread. An empty response clears the messages only while a total
		/// refresh is pending and some are held; otherwise it returns without refilling. The first
		/// non-empty response after a request replaces the dictionary. ToDictionary throws on
		/// duplicate ids.
		/// </summary>
		public void OnMessagesRefresh(List<Lanralin.Message.LanralinMessage> arrivedMesgs)
		{
            Trace.Assert(arrivedMesgs != null);

            if (!ActiveStatus)
                return;

			XMziBar bar = AceBase.Application.AceBar;

			if (bar == null || bar.IsDisposed)
				return;

			if (bar.InvokeRequired)
			{
				Action act =
					() => OnMessagesRefresh(arrivedMesgs);

				bar.BeginInvoke(act);

				return;
			}

			TotalRefreshRequest = false;

            var newMessages = new List<LanralinMessage>();

			using (TimedLock.Lock(m_Messages))
			{

				if (arrivedMesgs.Count == 0)
				{
					if (!m_TotalRefresh || m_Messages.Count == 0)
						return;

					m_Messages.Clear();
				}
				else if (m_TotalRefresh)
				{
					m_Messages = arrivedMesgs.ToDictionary(x => x.Id, x => x);
					m_TotalRefresh = false;
				}
				else
				{
					// Later responses are merged by id. Remove entries delete the message,
					// existing ids take the new object but keep the Read flag of the copy already
					// held, and unknown ids are added and collected for alerts. For example,
					// holding {1, 2} and receiving [remove 1, update 2, new 3] leaves {2, 3} and
					// raises an alert for 3 only.
					foreach (var m in arrivedMesgs)
					{
						if (m.MessageType == LanralinMessageType.Remove)
							m_Messages.Remove(m.Id);
						else
						{
							LanralinMessage temp;

							if (m_Messages.TryGetValue(m.Id, out temp))
							{
								bool hasRead = temp.Read;
								temp = m;
								temp.Read = hasRead;
								m_Messages[m.Id] = temp;
							}
							else
							{
                                newMessages.Add(m);
								m_Messages.Add(m.Id, m);
							}
						}
					}
				}
			}

			// The grid, the preview and the caption are updated after the dictionary lock is
			// released.
			RefillGrid();
			PreviewCurrentMessage();

			OnCaptionChanged();

			if (newMessages != null && ShowDesktopAlerts)
				foreach (var msg in newMessages)
					AddDesktopAlert(msg);
		}

		public void OnMessageHtmlTextReceived(LanralinMessage message, string text)
		{
			// The HTML is applied only if the grid's current message is still the one that was
			// requested, compared with !=. A response that comes back after the selection moved is
			// dropped.
			XMziBar bar = AceBase.Application.AceBar;

			if (bar == null)
				return;

			if (bar.InvokeRequired)
			{
				bar.BeginInvoke(m_OnMessageHtmlTextReceivedDelegate, message, text);
				return;
			}

			var row = m_MessagesGrid.GetRow();

			if (row == null)
				return;

			var m = row.DataRow as LanralinMessage;

			if (m == null || m != message)
				return;

			if (!row.Expanded && row.Group != null)
				row.Group.Expand();

			m_MessagePreviewWB.DocumentText = AddSubject(text, m.Subject);
		}

        /// <summary>
        /// The subject is HTML-encoded and put before the text. A subject containing Hebrew is
        /// wrapped in a right-aligned, right-to-left div. For example, the subject "a&lt;b" gives
        /// "a&amp;lt;b&lt;br&gt;" followed by the text.
        /// </summary>
        private static string AddSubject(string text, string subject)
        {
            string encodedSubject = System.Net.WebUtility.HtmlEncode(subject);
            if (Misc.ContainsHebrew(subject))
                return string.Format("<div dir=\"rtl\" align=\"right\">{0}</div><br>", encodedSubject) + text;
            return encodedSubject + "<br>" + text;
        }

		public void OnConnectToRssServer()
		{
			throw new NotImplementedException();
		}
		#endregion

		/// <summary>
		/// Signatures used to marshal the callbacks and OpenFloating onto the UI thread.
		/// </summary>
		delegate void OnMessageHtmlTextReceivedDelegate(LanralinMessage message, string text);

		delegate AceMessagesControl OpenFloatingDelegate();

        protected override void Dispose(bool disposing)
        {
			// Removes the handlers from the singleton manager, whose events would otherwise keep
			// referencing this control and calling it after disposal.
			if (disposing)
			{
				AceMessagesManager.Instance.UnRegisterMessagesListener(this);
				m_Properties.SourcesToShowChanged -= HandleSourcesToShowChanged;
				AceMessagesManager.Instance.SourceRemoved -= HandleSourceRemoved;
				AceMessagesManager.Instance.StateChanged -= ManagerStateChanged;

				if (components != null)
					components.Dispose();

				if (m_MessagesBL != null)
					m_MessagesBL.Clear();

				if (m_MessagesGrid != null)
					try
					{
						m_MessagesGrid.Dispose();
					}
					catch
					{
					}
				m_DAManager.Dispose();
			}

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Janus.Windows.GridEX.GridEXLayout m_MessagesGrid_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AceMessagesControl));
            Janus.Windows.GridEX.GridEXFormatStyle m_MessagesGrid_SelectedFormatStyle = new Janus.Windows.GridEX.GridEXFormatStyle();
            this.m_SplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_MessagesGrid = new Solvelin.Ace.UI.AceMessagesGrid(this);
            ((System.ComponentModel.ISupportInitialize)(this.m_SplitContainer)).BeginInit();
            this.m_SplitContainer.Panel1.SuspendLayout();
            this.m_SplitContainer.Panel2.SuspendLayout();
            this.m_SplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_MessagesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // m_SplitContainer
            // 
            this.m_SplitContainer.BackColor = System.Drawing.Color.LightSteelBlue;
            this.m_SplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_SplitContainer.Location = new System.Drawing.Point(0, 0);
            this.m_SplitContainer.Name = "m_SplitContainer";
            this.m_SplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_SplitContainer.Panel1
            // 
            this.m_SplitContainer.Panel1.Controls.Add(this.m_MessagesGrid);
            this.m_SplitContainer.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            // 
            // m_SplitContainer.Panel2
            // 
            this.m_SplitContainer.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_SplitContainer.Panel2Collapsed = true;
            this.m_SplitContainer.Size = new System.Drawing.Size(857, 562);
            this.m_SplitContainer.SplitterDistance = 254;
            this.m_SplitContainer.SplitterWidth = 6;
            this.m_SplitContainer.TabIndex = 0;
            this.m_SplitContainer.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.HandleSplitContainerMouseDoubleClick);
            // 
            // m_MessagesGrid
            // 
            this.m_MessagesGrid.BuiltInTextsData = "<LocalizableData ID=\"LocalizableStrings\" Collection=\"true\"><GroupByBoxInfo>גרור לכאן כות" +
                "רת של עמודה על מנת לקבץ לפיה.</GroupByBoxInfo></LocalizableData>";
            m_MessagesGrid_DesignTimeLayout.LayoutString = resources.GetString("m_MessagesGrid_DesignTimeLayout.LayoutString");
            this.m_MessagesGrid.DesignTimeLayout = m_MessagesGrid_DesignTimeLayout;
            this.m_MessagesGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_MessagesGrid.DoubleClickBehaviour = Solvelin.Ace.UI.DoubleClickBehaviour.NewTab;
            this.m_MessagesGrid.GroupByBoxVisible = false;
            this.m_MessagesGrid.GroupMode = Janus.Windows.GridEX.GroupMode.FullFeature;
            this.m_MessagesGrid.HideSelection = Janus.Windows.GridEX.HideSelection.WithoutFocus;
            this.m_MessagesGrid.ImageColumnWidth = 18;
            this.m_MessagesGrid.Location = new System.Drawing.Point(0, 0);
            this.m_MessagesGrid.Name = "m_MessagesGrid";
            this.m_MessagesGrid.PublishedColumnWidth = 80;
            this.m_MessagesGrid.ReceivedColumnWidth = 80;
            this.m_MessagesGrid.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_MessagesGrid.RowHighlightInterval = 3000;
            this.m_MessagesGrid.Size = new System.Drawing.Size(857, 562);
            this.m_MessagesGrid.SourceColumnWidth = 200;
            this.m_MessagesGrid.SubjectColumnWidth = 350;
            this.m_MessagesGrid.TabIndex = 0;
            this.m_MessagesGrid.UseCompatibleTextRendering = true;
            // 
            // AceMessagesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_SplitContainer);
            this.Name = "AceMessagesControl";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Size = new System.Drawing.Size(857, 562);
            this.m_SplitContainer.Panel1.ResumeLayout(false);
            this.m_SplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_SplitContainer)).EndInit();
            this.m_SplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_MessagesGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
