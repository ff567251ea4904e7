using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Lanralin;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// The grid of the messages control. It shows the bound messages with their source's image
    /// and caption, subject, received and published times, newest first; unread messages in the
    /// skin's "UnreadMessage" style (bold), and, while HighlightNewMessages is on, messages that
    /// arrived after the first fill in the "NewMessage" style for RowHighlightInterval ms. It can
    /// group by source, and opens a double-clicked message as DoubleClickBehaviour says.
    /// Context menu commands: ExpandAll, CollapseAll, MarkRead, MarkUnread, OpenMessage.
    /// </summary>
    public class AceMessagesGrid : GridEX, ISupportInitialize
    {
        const string ImageKey = "Image";
        const string SourceKey = "Source";
        const string SubjectKey = "Subject";
        const string ReceivedKey = "Received";
        const string PublishedKey = "Published";
        const string DateFormat = "dd/MM/yyyy HH:mm";

        readonly AceMessagesControl m_Owner;
        /// <summary>
        /// Widths set before a column exists, or before the columns are replaced at EndInit, are
        /// kept here and applied when AddColumn runs.
        /// </summary>
        readonly Dictionary<string, int> m_Widths = new Dictionary<string, int>();
        /// <summary>
        /// Ids of every message loaded so far. The set only grows.
        /// </summary>
        readonly HashSet<int> m_KnownIds = new HashSet<int>();
        /// <summary>
        /// Message id to the time its highlight ends. Expired entries are removed on the timer
        /// tick.
        /// </summary>
        readonly Dictionary<int, DateTime> m_HighlightUntil = new Dictionary<int, DateTime>();
        readonly Timer m_HighlightTimer = new Timer();
        /// <summary>
        /// Id of the last message the current-cell handler took; -1 before any.
        /// </summary>
        int m_SelectedId = -1;
        /// <summary>
        /// MinValue means no row has been loaded yet.
        /// </summary>
        DateTime m_FirstFill = DateTime.MinValue;
        GridEXFormatStyle m_UnreadStyle;
        GridEXFormatStyle m_NewStyle;
        bool m_RightButton;

        public AceMessagesGrid(AceMessagesControl owner)
        {
            m_Owner = owner;
            MultiSelect = true;
            RowHighlightInterval = 3000;
            DoubleClickBehaviour = DoubleClickBehaviour.ExternBrowser;
            // Highlights are checked every 500 ms, so one can outlast its interval by up to about
            // half a second.
            m_HighlightTimer.Interval = 500;
            m_HighlightTimer.Tick += HandleHighlightTimerTick;
            EnsureColumns();
            // The sort key needs the Received column, so EnsureColumns must run first.
            RootTable.SortKeys.Add(new GridEXSortKey(RootTable.Columns[ReceivedKey], SortOrder.Descending));
        }

        public event EventHandler<RelatedItemsDoubleClickEventArgs> RelatedItemsDoubleClick;

        #region Properties

        public DoubleClickBehaviour DoubleClickBehaviour { get; set; }

        /// <summary>
        /// How long, in ms, a newly arrived message keeps the "NewMessage" style.
        /// </summary>
        public int RowHighlightInterval { get; set; }

        /// <summary>
        /// True from a right button press on the grid until its release.
        /// </summary>
        public bool RightMouseButtonClicked
        {
            get { return m_RightButton; }
        }

        public int ImageColumnWidth
        {
            get { return GetWidth(ImageKey); }
            set { SetWidth(ImageKey, value); }
        }

        public int SourceColumnWidth
        {
            get { return GetWidth(SourceKey); }
            set { SetWidth(SourceKey, value); }
        }

        public int SubjectColumnWidth
        {
            get { return GetWidth(SubjectKey); }
            set { SetWidth(SubjectKey, value); }
        }

        public int ReceivedColumnWidth
        {
            get { return GetWidth(ReceivedKey); }
            set { SetWidth(ReceivedKey, value); }
        }

        public int PublishedColumnWidth
        {
            get { return GetWidth(PublishedKey); }
            set { SetWidth(PublishedKey, value); }
        }

        int GetWidth(string key)
        {
            GridEXColumn c = RootTable.Columns[key];
            if (c != null)
                return c.Width;
            int w;
            // 0 when there is neither a column nor a stored width.
            return m_Widths.TryGetValue(key, out w) ? w : 0;
        }

        void SetWidth(string key, int width)
        {
            // Stored even when the column exists, so the width survives the columns being put
            // back.
            m_Widths[key] = width;
            GridEXColumn c = RootTable.Columns[key];
            if (c != null)
                c.Width = width;
        }

        #endregion

        #region Columns and layout

        void ISupportInitialize.EndInit()
        {
            // A design-time layout may replace the columns; the grid's own ones are put back.
            EndInit();
            EnsureColumns();
        }

        void EnsureColumns()
        {
            // Image and Source have no data member. OnLoadingRow fills their cells.
            AddColumn(ImageKey, null, "", 18);
            AddColumn(SourceKey, null, "מקור", 200);
            AddColumn(SubjectKey, "Subject", "נושא", 350);
            AddColumn(ReceivedKey, "Received", "התקבל", 80).FormatString = DateFormat;
            AddColumn(PublishedKey, "Published", "פורסם", 80).FormatString = DateFormat;
        }

        GridEXColumn AddColumn(string key, string dataMember, string caption, int width)
        {
            GridEXColumn c = RootTable.Columns[key];
            if (c == null)
            {
                c = new GridEXColumn(key, dataMember);
                c.Caption = caption;
                RootTable.Columns.Add(c);
            }
            int w;
            // Also runs for existing columns, which go back to the stored width or the default.
            c.Width = m_Widths.TryGetValue(key, out w) ? w : width;
            return c;
        }

        public void GroupBySource()
        {
            // Cleared first, so source is the only grouping.
            RootTable.Groups.Clear();
            RootTable.Groups.Add(new GridEXGroup(RootTable.Columns[SourceKey]));
        }

        public void ClearGroupping()
        {
            RootTable.Groups.Clear();
        }

        #endregion

        #region Rows

        public LanralinMessage GetCurrentMessage()
        {
            GridEXRow row = GetRow();
            return row == null ? null : row.DataRow as LanralinMessage;
        }

        /// <summary>
        /// The record row showing this message, or null.
        /// </summary>
        public GridEXRow GetMessageRow(LanralinMessage message)
        {
            if (message == null)
                return null;
            // Linear scan of the data rows, matched by the message's Equals.
            return GetDataRows().FirstOrDefault(r => message.Equals(r.DataRow));
        }

        public int GetSelectedCount()
        {
            // Selected group headers are not counted.
            return SelectedItems.Count(i => i.RowType == RowType.Record);
        }

        List<LanralinMessage> GetSelectedMessages()
        {
            // Selected group headers have no message and are dropped.
            return SelectedItems
                .Select(i => i.GetRow().DataRow as LanralinMessage)
                .Where(m => m != null)
                .ToList();
        }

        IEnumerable<GridEXRow> GroupRows()
        {
            return GetRows().Where(r => r.RowType == RowType.GroupHeader);
        }

        public bool IsAllExpanded()
        {
            return GroupRows().All(g => g.Expanded);
        }

        public bool IsAllCollapsed()
        {
            return GroupRows().All(g => !g.Expanded);
        }

        /// <summary>
        /// The values (source captions) of the collapsed groups.
        /// </summary>
        public HashSet<object> GetCollapsedGroups()
        {
            HashSet<object> set = new HashSet<object>();
            foreach (GridEXRow g in GroupRows())
                if (!g.Expanded && g.GroupValue != null)
                    set.Add(g.GroupValue.ToString());
            return set;
        }

        /// <summary>
        /// Collapses the groups whose value is in the set and expands the others.
        /// </summary>
        public void SetCollapsedGroups(HashSet<object> collapsed)
        {
            HashSet<string> names = new HashSet<string>();
            if (collapsed != null)
                foreach (object o in collapsed)
                    if (o != null)
                        names.Add(o.ToString());

            foreach (GridEXRow g in GroupRows().ToList())
            {
                // A group with a null value is always expanded.
                bool collapse = g.GroupValue != null && names.Contains(g.GroupValue.ToString());
                // Only groups whose state differs are touched.
                if (g.Expanded == collapse)
                    g.Expanded = !collapse;
            }
        }

        protected override void OnLoadingRow(RowLoadEventArgs e)
        {
            LanralinMessage m = e.Row.DataRow as LanralinMessage;
            if (m != null)
            {
                // A source that is not found gives no image and an empty caption.
                AceMessageSource source = AceMessagesManager.Instance.GetMessageSource(m.SourceId.ToString());
                e.Row.Cells[ImageKey].Value = source == null ? null : source.Image;
                e.Row.Cells[SourceKey].Value = source == null ? string.Empty : source.Caption;
                // Must come before ApplyRowStyle, so a message that has just arrived is
                // highlighted on its first load.
                NoteArrival(m);
                ApplyRowStyle(e.Row);
            }
            base.OnLoadingRow(e);
        }

        /// <summary>
        /// Messages first met after the first fill, and received since, are highlighted.
        /// </summary>
        void NoteArrival(LanralinMessage m)
        {
            // Each id is considered once, so reloading a row never renews its highlight.
            if (!m_KnownIds.Add(m.Id))
                return;

            // The first message ever loaded only sets the cut-off time. It is never highlighted.
            if (m_FirstFill == DateTime.MinValue)
            {
                m_FirstFill = DateTime.Now;
                return;
            }

            // A message received before the first fill is old even when first met later. A
            // switched-off highlight or an interval of 0 or less adds nothing.
            if (m.Received < m_FirstFill || !m_Owner.HighlightNewMessages || RowHighlightInterval <= 0)
                return;

            // With the default 3000, the message stays highlighted until 3 seconds from now.
            m_HighlightUntil[m.Id] = DateTime.Now.AddMilliseconds(RowHighlightInterval);
            m_HighlightTimer.Start();
        }

        void ApplyRowStyle(GridEXRow row)
        {
            LanralinMessage m = row.DataRow as LanralinMessage;
            if (m == null)
                return;

            DateTime until;
            // The new-message style wins over unread. Turning HighlightNewMessages off ends
            // highlights at the next restyle, and an expired entry the tick has not yet removed
            // falls back.
            if (m_HighlightUntil.TryGetValue(m.Id, out until) && until > DateTime.Now && m_Owner.HighlightNewMessages)
                row.RowStyle = NewStyle;
            else
                row.RowStyle = m.Read ? null : UnreadStyle;
        }

        void RestyleRows()
        {
            foreach (GridEXRow r in GetDataRows())
                ApplyRowStyle(r);
            Invalidate();
        }

        void HandleHighlightTimerTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            // The expired ids are copied first, because removing from the dictionary while
            // enumerating it throws.
            foreach (int id in m_HighlightUntil.Where(p => p.Value <= now).Select(p => p.Key).ToList())
                m_HighlightUntil.Remove(id);

            // NoteArrival starts the timer again when a new highlight is added.
            if (m_HighlightUntil.Count == 0)
                m_HighlightTimer.Stop();

            RestyleRows();
        }

        GridEXFormatStyle UnreadStyle
        {
            get
            {
                // Built on first use; Refresh clears it so the skin's current style is taken.
                if (m_UnreadStyle == null)
                {
                    DrawStyle ds = m_Owner.GetDrawStyle("UnreadMessage");
                    m_UnreadStyle = ToFormatStyle(ds);
                    // Overrides the font ToFormatStyle copied with a bold one.
                    m_UnreadStyle.Font = new Font(ds.Font, FontStyle.Bold);
                }
                return m_UnreadStyle;
            }
        }

        GridEXFormatStyle NewStyle
        {
            get
            {
                if (m_NewStyle == null)
                    m_NewStyle = ToFormatStyle(m_Owner.GetDrawStyle("NewMessage"));
                return m_NewStyle;
            }
        }

        static GridEXFormatStyle ToFormatStyle(DrawStyle ds)
        {
            GridEXFormatStyle s = new GridEXFormatStyle();
            s.BackColor = ds.BackColor;
            s.ForeColor = ds.ForeColor;
            s.Font = ds.Font;
            return s;
        }

        /// <summary>
        /// Also takes the skin's message styles again.
        /// </summary>
        public override void Refresh()
        {
            // Cleared before restyling, so the getters rebuild from the skin.
            m_UnreadStyle = null;
            m_NewStyle = null;
            RestyleRows();
            base.Refresh();
        }

        #endregion

        #region Mouse and commands

        /// <summary>
        /// A message the user moves to is shown in the preview, so it is marked read; a row the
        /// grid moves to by itself while rebuilding, or the same message restored, is not.
        /// </summary>
        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            // During a rebuild, or while the right button is down for the context menu, nothing is
            // marked read and m_SelectedId is kept.
            LanralinMessage m = BuildingRows || m_RightButton ? null : GetCurrentMessage();
            if (m == null || m.Id == m_SelectedId)
                return;
            // Recorded before the read and preview checks, so a read message still counts as the
            // current one.
            m_SelectedId = m.Id;
            // Without a preview pane, moving to a message does not mark it read.
            if (m.Read || m_Owner.MPLayout == MessagePreviewLocation.None)
                return;
            AceMessagesManager.Instance.MarkMessage(m, true);
            RestyleRows();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Set before base, so a current-cell change raised inside base already sees the right
            // button.
            m_RightButton = e.Button == MouseButtons.Right;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Cleared after base, so handlers run by base still see the right button.
            m_RightButton = false;
        }

        protected override void OnRowDoubleClick(RowActionEventArgs e)
        {
            base.OnRowDoubleClick(e);

            LanralinMessage m = e.Row.DataRow as LanralinMessage;
            if (m == null)
                return;

            EventHandler<RelatedItemsDoubleClickEventArgs> h = RelatedItemsDoubleClick;
            if (h != null)
                h(this, new RelatedItemsDoubleClickEventArgs(m, (ModifierKeys & Keys.Control) != 0));

            OpenMessage(m);
        }

        /// <summary>
        /// Handles the grid's own menu commands; others are left to the control.
        /// </summary>
        public void MenuClick(string component, string cmd, string parm)
        {
            // Unknown commands are ignored.
            switch (cmd)
            {
                case "ExpandAll":
                    ExpandGroups();
                    break;
                case "CollapseAll":
                    CollapseGroups();
                    break;
                case "MarkRead":
                    MarkSelected(true);
                    break;
                case "MarkUnread":
                    MarkSelected(false);
                    break;
                case "OpenMessage":
                    LanralinMessage m = GetCurrentMessage();
                    if (m != null)
                        OpenMessage(m);
                    break;
            }
        }

        void MarkSelected(bool read)
        {
            List<LanralinMessage> list = GetSelectedMessages();
            if (list.Count == 0)
                return;
            AceMessagesManager.Instance.MarkMessages(list, read);
            RestyleRows();
        }

        void OpenMessage(LanralinMessage m)
        {
            switch (DoubleClickBehaviour)
            {
                case DoubleClickBehaviour.NewTab:
                case DoubleClickBehaviour.SameTab:
                    // When there is no article, the message falls back to the pop-up browser.
                    if (!OpenInArticle(m, DoubleClickBehaviour == DoubleClickBehaviour.SameTab))
                        WebBrowserControl.Show(m);
                    break;

                case DoubleClickBehaviour.PopUp:
                    WebBrowserControl.Show(m);
                    break;

                case DoubleClickBehaviour.PreviewPanel:
                    m_Owner.PreviewCurrentMessage(true);
                    // Here, and in ExternBrowser only when the start succeeds, opening marks the
                    // message read.
                    AceMessagesManager.Instance.MarkMessage(m, true);
                    break;

                case DoubleClickBehaviour.ExternBrowser:
                    if (!OpenExternal(m))
                        WebBrowserControl.Show(m);
                    break;
            }
            // Restyles after every case, because a message may have become read.
            RestyleRows();
        }

        /// <summary>
        /// Shows the message in a browser tab of the article holding the grid: a new tab, or with
        /// sameTab the article's first browser tab when it has one. False when there is no article.
        /// </summary>
        bool OpenInArticle(LanralinMessage m, bool sameTab)
        {
            MziArticle article = MziArticle.GetArticle(m_Owner);
            if (article == null)
                return false;

            WebBrowserControl browser = null;
            if (sameTab)
            {
                // Takes the first browser view. With none, a new tab is added below.
                foreach (MziControlView view in article.ControlViewCollection)
                {
                    browser = view.MziControl as WebBrowserControl;
                    if (browser != null)
                        break;
                }
            }

            if (browser == null)
            {
                browser = new WebBrowserControl();
                article.InternalAddMziControl(browser, -1, false);
            }

            browser.NavigateTo(m);
            return true;
        }

        /// <summary>
        /// Opens the message's link in the system's browser. False when it has no absolute link or
        /// no browser could be started.
        /// </summary>
        static bool OpenExternal(LanralinMessage m)
        {
            // Without an absolute link, the caller falls back to the pop-up browser.
            if (m.Link == null || !m.Link.IsAbsoluteUri)
                return false;
            try
            {
                Process.Start(m.Link.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "Open message link " + m.Link);
                return false;
            }
            // Marked read only after the start succeeded.
            AceMessagesManager.Instance.MarkMessage(m, true);
            return true;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_HighlightTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}
