/*
 * Shows every alert from the core client in a grid that reloads once a second while the control is
 * active, with a context menu to edit, delete, and pause or resume alert display. The constructor
 * styles the menu, builds the pause submenus from AlertIntervals.PauseDisplayList and registers
 * with the core client. OnConnected then loads the alerts into a binding list, moving the call
 * onto the application bar's thread when needed. Each timer tick refills that same list in place.
 * LoadingRow fills the computed cells of each record row (time gaps, interval text, creation time,
 * value distance) as the grid loads it. Edit, delete and pause actions are all passed to
 * AlertActionPerformer.Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Linq;
using System.Drawing;

using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// רשת שמציגה את מצב כל ההתראות ומאפשרת לערוך, למחוק ולהשהות אותן
    /// </summary>
    [MziControl("סטטוס התראות ", "מאפשר לראות מצב כל ההתראות , לערוך להוסיף ועוד", "__AlertCluster.png", MziControlUsage.Hidden)]
    [NeededTool("Solvelin.Ace.UI.ItemChooser")]
    [TypeConverter(typeof(MziControlTypeConverter))]
    public class AlertsGrid : AceControlBase, ICoreClientBase
    {
        /// <summary>
        /// Created once by SetAlertsBindingList and kept after that. The timer clears and refills
        /// it rather than replacing it, so the grid's DataSource stays the same object. While it is
        /// null, each tick retries the load.
        /// </summary>
        private BindingList<Alert> m_AlertBinding;
        private IContainer components;
        private Janus.Windows.GridEX.GridEX m_GridEX;
        private BindingSource alertToEditBindingSource;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem tsMenuItemDel;
        private ToolStripMenuItem tsMenuItemEdit;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem tsMenuItemDelayChecked;
        private ToolStripMenuItem tsMenuItemDelayAll;
        private ToolStripMenuItem tsMenuItemDelayRemove;
        /// <summary>
        /// Its Tick handler is attached only on the first activation, so activating again adds no
        /// duplicate handler. It is started on every activation and stopped on deactivation and in
        /// Dispose.
        /// </summary>
        private Timer m_Timer = new Timer();

        public AlertsGrid()
            : base()
        {
            InitializeComponent();
            contextMenuStrip1.Renderer = LanralinMenuManager.Instance.CreateMenuRenderer();
            var drw = LanralinMenuManager.Instance.DrawStyle;
            foreach (ToolStripItem item in contextMenuStrip1.Items)
            {
                item.BackColor = drw.BackColor; item.ForeColor = drw.ForeColor;
            }
            // The per-alert submenu gets no zero-minute entry because a null caption is passed.
            // The all-alerts submenu starts with a 0-minute entry, which reaches ResetPauseDisplay
            // like any other minute count.
            AddMenuItemsForIntrevals(tsMenuItemDelayChecked, drw, false);
            AddMenuItemsForIntrevals(tsMenuItemDelayAll, drw, true);

            CoreClient.Instance.RegisterCoreClientUser(this);
        }

        /// <summary>
        /// Each child item is named from the parent name and the minute count, e.g.
        /// tsMenuItemDelayAll_5. The count is boxed into Tag, and both click handlers cast Tag back
        /// to int, so Tag must hold an int.
        /// </summary>
        private void AddMenuItemsForIntrevals(ToolStripMenuItem parent, DrawStyle ds, bool all)
        {
            if (parent == null) return;
            var l = AlertIntervals.PauseDisplayList(all?"התראה מיידית (בטל השהייה)":null);
            foreach (var innterval in l)
            {
                var mi = new ToolStripMenuItem();
                mi.Name = string.Format("{0}_{1}", parent.Name, innterval.Minutes);
                mi.Text = innterval.Caption; mi.Tag = innterval.Minutes;
                if (all)
                    mi.Click += tsMenuItemPauseAll_Click;
                else
                    mi.Click += tsMenuItemPauseCurrent_Click;
                mi.BackColor = ds.BackColor; mi.ForeColor = ds.ForeColor;
                parent.DropDownItems.Add(mi);
            }
        }
        void tsMenuItemPauseAll_Click(object sender, EventArgs e)
        {
            var mi = sender as ToolStripMenuItem;
            if (mi == null) return;
            // Tag holds the interval's Minutes: 0 for the leading entry of the all-alerts submenu
            // and -1 for the last entry.
            var minutes = (int)mi.Tag;
            // A null alert list applies the pause to all alerts. tsMenuItemPauseCurrent_Click passes
            // a single-item array to pause only one alert.
            AlertActionPerformer.Instance.ResetPauseDisplay(minutes, null);
        }
        void tsMenuItemPauseCurrent_Click(object sender, EventArgs e)
        {
            var mi = sender as ToolStripMenuItem;
            if (mi == null ) return;
            var minutes = (int)mi.Tag;
            var alert = GetCurrentAlert();
            // With no current row, nothing is paused.
            if (alert == null) return;
            AlertActionPerformer.Instance.ResetPauseDisplay(minutes, new AlertBase[] { alert });
        }
        protected override void OnControlActivate(bool firstTime)
        {
            base.OnControlActivate(firstTime);
            if (firstTime)
            {
                // 1000 ms, so the alert list is reloaded once per second while the control is
                // active.
                m_Timer.Interval = 1000;
                m_Timer.Tick += new EventHandler(m_Timer_Tick);
            }
            m_Timer.Start();
        }

        #region ICoreClientBase Members
        public void OnConnected()
        {
            SetAlertsBindingList();
        }
        public void OnPermissions()
        {
        }

        #endregion
        private void SetAlertsBindingList()
        {
            try
            {
                // The load must run on the bar's UI thread. From another thread the call is posted
                // with BeginInvoke and this call returns, so the work runs later. Any exception
                // while reading the bar drops this attempt silently, and the timer retries because
                // m_AlertBinding stays null.
                var bar = MziGui.Application.AceBar;
                if (bar!=null && bar.InvokeRequired)
                {
                    Action d = () => SetAlertsBindingList();
                    bar.BeginInvoke(d);
                    return;
                }
            }
            catch { return; }
            // Only the first successful load creates the binding, and later calls return here. If
            // GetAlerts returns null, the binding stays null and the next tick tries again.
            if (m_AlertBinding != null) return;
            var alerts = CoreClient.Instance.GetAlerts(null, true);
            if (alerts != null)
            {
                m_AlertBinding = new BindingList<Alert>(alerts.ToList());
                m_GridEX.DataSource = m_AlertBinding;
            }
        }
        protected override void OnControlDeactivated()
        {
            base.OnControlDeactivated();
            m_Timer.Stop();
        }
        protected override void OnSkinChanged()
        {
            var drw = GetDrawStyle();
            ApplyDrawStyle(this, drw);
            ApplyDrawStyle(m_GridEX, drw);
            ApplyDrawStyle(m_GridEX.RowFormatStyle, drw);

            var sub = GetDrawStyle("ColumnHeader");
            ApplyDrawStyle(m_GridEX.HeaderFormatStyle, sub);
            ApplyDrawStyle(m_GridEX.GroupRowFormatStyle, sub);

            sub = GetDrawStyle("SelectedRow");
            // When the selected-row background equals the normal background, a selected row would
            // look like any other row. Instead the normal colours are swapped: rows drawn white on
            // black show selection as black on white.
            if (sub.BackColor.Equals( drw.BackColor))
            {
                m_GridEX.FocusCellFormatStyle.BackColor =
                    m_GridEX.SelectedFormatStyle.BackColor = drw.ForeColor;
                m_GridEX.FocusCellFormatStyle.ForeColor =
                    m_GridEX.SelectedFormatStyle.ForeColor = drw.BackColor;
                m_GridEX.SelectedFormatStyle.Font = drw.Font;
            }
            else
            {
                ApplyDrawStyle(m_GridEX.SelectedFormatStyle, sub);
                ApplyDrawStyle(m_GridEX.FocusCellFormatStyle, sub);
            }
        }
        private void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }
        private void ApplyDrawStyle(Janus.Windows.GridEX.GridEXFormatStyle s, DrawStyle ds)
        {

            s.BackColor = ds.BackColor;
            s.ForeColor = ds.ForeColor;
            s.Font = ds.Font;
        }

        private void m_GridEX_RowDoubleClick(object sender, Janus.Windows.GridEX.RowActionEventArgs e)
        {
            // Rows with a negative index carry no alert. OpenAlertEditor checks this again for the
            // menu path.
            if (e.Row.RowIndex < 0)
                return;
            OpenAlertEditor(e.Row);
        }
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            // Until the first load succeeds, a tick only retries the load.
            if (m_AlertBinding == null)
            { SetAlertsBindingList(); return; }
            // The grid stays locked for the whole rebuild, so other code that locks m_GridEX waits
            // until the refill ends.
            using (var tl = TimedLock.Lock(m_GridEX))
            {
                try
                {
                    // The current index is saved before the clear and restored after the refill.
                    // If the server order changed, the same index can point at a different alert.
                    // If GetAlerts returns null, the list stays empty and the cursor is not moved.
                    var rowIdx = -1;
                    if (m_GridEX.CurrentRow != null)
                        rowIdx = m_GridEX.CurrentRow.RowIndex;
                    var alerts = CoreClient.Instance.GetAlerts(null, true);
                    m_AlertBinding.Clear();
                    if (alerts != null)
                    {
                        foreach (var al in alerts)
                        {
                            m_AlertBinding.Add(al);
                        }
                        if (rowIdx >= 0)
                            m_GridEX.MoveToRowIndex(rowIdx);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed so that later ticks still run.
                    Logger.WriteVerboseException(ex, "On AlertGrid timer");
                }
            }
        }
        private void tsMenuItemEdit_Click(object sender, EventArgs e)
        {
            OpenAlertEditor(m_GridEX.CurrentRow);
        }
        private void OpenAlertEditor(Janus.Windows.GridEX.GridEXRow row)
        {
            if (row == null || row.RowIndex < 0) return;
            var alert = row.DataRow as Alert;
            if (alert == null) return;
            // An Id of 0 opens no editor. Otherwise the editor gets the alert's item id and alert
            // id.
            if (alert.Id == 0)
                return;
            else
                AlertActionPerformer.Instance.OpenEditor(alert.ItemId, alert.Id, null);

        }
        private void tsMenuItemDel_Click(object sender, EventArgs e)
        {
            var alert = GetCurrentAlert();
            AlertActionPerformer.Instance.DeleteAlert(this, alert);
        }

        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Janus.Windows.GridEX.GridEXRow row = null;
            var rows = m_GridEX.GetRows();
            // An empty grid cancels the opening, so the menu never shows with no rows.
            bool hasRows = rows != null && rows.Length > 0;
            if (!hasRows)
            {
                e.Cancel = true;
                return;
            }
            row = m_GridEX.CurrentRow;
            bool hasCurr = row != null && row.RowIndex >= 0;
            // The current row's display-gap cell is compared with a fixed caption. Only then is
            // the per-alert pause shown and the resume item hidden. Otherwise the pause item is
            // hidden and the resume item is shown.
            if (hasCurr && Convert.ToString(row.Cells["TimeToNextDisplay"].Value) == "מיידי")
            {
                tsMenuItemDelayChecked.Visible = true;
                tsMenuItemDelayRemove.Visible = false;
            }
            else
            {
                tsMenuItemDelayChecked.Visible = false;
                tsMenuItemDelayRemove.Visible = true;
            }

            // With rows present but no current row, the pause-all submenu is disabled. It is
            // enabled again once there is a current row.
            tsMenuItemDelayAll.Enabled = hasCurr;
        }

        private void m_GridEX_LoadingRow(object sender, Janus.Windows.GridEX.RowLoadEventArgs e)
        {
            // Only record rows get computed cells. Alerts with an Id of 0 or less keep only their
            // bound values.
            if (e.Row.RowType == Janus.Windows.GridEX.RowType.Record)
            {
                var alert = e.Row.DataRow as Alert;
                if (alert == null || alert.Id <= 0) return;
                e.Row.Cells["TemplateCaption"].Value = alert.TemplateInfo.Caption;

                // Taken once so that every gap in the row is measured from the same instant.
                var now = DateTime.Now;
                string s = null;
                if (alert.OccurTime != null)
                {
                    // The gap is now minus the occurrence time, so it is positive for a past
                    // occurrence. A suffix follows CondVal: null and true each add their own note,
                    // and false adds none.
                    s = AlertActionPerformer.FormatTimeGap(now - alert.OccurTime.Value, false);
                    if (alert.CondVal == null)
                        s += " -מכיל שגיאה";
                    else if (alert.CondVal == true)
                        s += " ועכשיו";
                    e.Row.Cells["TimeFromOccurrence"].Value = s;
                }
                s = null;
                // -1 gets a fixed caption and a positive value gets the minutes text, e.g. 15
                // becomes "15" plus the minutes word. Zero and other negatives leave the cell
                // null.
                if (alert.ChecksInterval == -1)
                    s = "עד מחר";
                else if (alert.ChecksInterval > 0)
                    s = alert.ChecksInterval + " דקות";

                e.Row.Cells["ChecksIntervalStr"].Value = s;

                // Without a next check time, text is written only for a CondVal of null or false.
                // A true CondVal leaves the cell unset.
                if (alert.NextCheckTime == null)
                {
                    if (alert.CondVal == null)
                        e.Row.Cells["TimeToNextCheck"].Value = "שגיאה";
                    else if (alert.CondVal == false)
                        e.Row.Cells["TimeToNextCheck"].Value = "בהתרחשות";
                }
                else if (alert.NextCheckTime.Value >= now)
                {
                    // The gap is now minus a future time, so it is negative or zero. A next check
                    // time already in the past leaves this cell unset.
                    s = AlertActionPerformer.FormatTimeGap(now - alert.NextCheckTime.Value, true);
                    if (alert.AlertImmediate && alert.CondVal != null)
                    {
                        if (alert.CondVal.Value == false)
                            s += " ובהתרחשות";
                    }
                    e.Row.Cells["TimeToNextCheck"].Value = s;
                }
                // An alert created today shows only its short time. Older ones use the general "g"
                // date-and-time pattern.
                if (alert.Created.Date == now.Date)
                    s = alert.Created.ToShortTimeString();
                else
                    s = alert.Created.ToString("g");
                e.Row.Cells["Created"].Value = s;
                // This cell's text is what contextMenuStrip1_Opening compares with its fixed
                // caption to choose between the pause and resume items.
                var td = AlertActionPerformer.Instance.GetTimeToDisplay(alert.Id);
                e.Row.Cells["TimeToNextDisplay"].Value = AlertActionPerformer.FormatTimeGap(td, true);

                var vd = alert.ValueDistance;
                // Shown only for templates not in change mode, and only for finite values. NaN or
                // infinity leaves the cell blank.
                if (!alert.TemplateInfo.ChangeMode && !double.IsNaN(vd) && !double.IsInfinity(vd))
                    e.Row.Cells["ValueDistance"].Value = vd;


            }
        }

        private void tsMenuItemResumeDisplayAlert_Click(object sender, EventArgs e)
        {
            var alert = GetCurrentAlert();
            if (alert == null) return;
            AlertActionPerformer.Instance.ClearPauseDisplay(new AlertBase[] { alert });
        }

        private void tsMenuItemResumeDisplayAll_Click(object sender, EventArgs e)
        {
            AlertActionPerformer.Instance.ClearPauseDisplay(null);
        }

        private void tsMenuItemDelayRemove_Click(object sender, EventArgs e)
        {
            // Clears the display pause of the current alert only. Without a current row, nothing
            // happens.
            var alert = GetCurrentAlert();
            if (alert == null) return;
            AlertActionPerformer.Instance.ClearPauseDisplay(new AlertBase[] { alert });
        }
        /// <summary>
        /// Returns null when there is no current row, when the row index is negative, or when the
        /// row's data is not an Alert.
        /// </summary>
        private Alert GetCurrentAlert()
        {
            var row = m_GridEX.CurrentRow;
            if (row == null || row.RowIndex < 0) return null;
            return row.DataRow as Alert;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_Timer != null)
                    m_Timer.Stop();
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// alertToEditBindingSource is typed to Alert and is the grid's data source only until
        /// SetAlertsBindingList assigns m_AlertBinding.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var gridLayout = new Janus.Windows.GridEX.GridEXLayout();
            var resources = new ComponentResourceManager(typeof(AlertsGrid));
            contextMenuStrip1 = new ContextMenuStrip(components);
            tsMenuItemEdit = new ToolStripMenuItem();
            tsMenuItemDel = new ToolStripMenuItem();
            tsMenuItemDelayChecked = new ToolStripMenuItem();
            tsMenuItemDelayRemove = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            tsMenuItemDelayAll = new ToolStripMenuItem();
            m_GridEX = new Janus.Windows.GridEX.GridEX();
            alertToEditBindingSource = new BindingSource(components);
            contextMenuStrip1.SuspendLayout();
            ((ISupportInitialize)m_GridEX).BeginInit();
            ((ISupportInitialize)alertToEditBindingSource).BeginInit();
            SuspendLayout();
            // contextMenuStrip1
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                tsMenuItemEdit,
                tsMenuItemDel,
                tsMenuItemDelayChecked,
                tsMenuItemDelayRemove,
                toolStripSeparator1,
                tsMenuItemDelayAll});
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.RightToLeft = RightToLeft.Yes;
            contextMenuStrip1.Size = new Size(230, 148);
            contextMenuStrip1.Opening += new CancelEventHandler(contextMenuStrip1_Opening);
            // tsMenuItemEdit
            tsMenuItemEdit.Name = "tsMenuItemEdit";
            tsMenuItemEdit.Size = new Size(229, 22);
            tsMenuItemEdit.Text = "ערוך התראה";
            tsMenuItemEdit.Click += new EventHandler(tsMenuItemEdit_Click);
            // tsMenuItemDel
            tsMenuItemDel.Name = "tsMenuItemDel";
            tsMenuItemDel.Size = new Size(229, 22);
            tsMenuItemDel.Text = "מחק התראה";
            tsMenuItemDel.Click += new EventHandler(tsMenuItemDel_Click);
            // tsMenuItemDelayChecked
            tsMenuItemDelayChecked.Name = "tsMenuItemDelayChecked";
            tsMenuItemDelayChecked.Size = new Size(229, 22);
            tsMenuItemDelayChecked.Text = "השהה תצוגה";
            // tsMenuItemDelayRemove
            tsMenuItemDelayRemove.Name = "tsMenuItemDelayRemove";
            tsMenuItemDelayRemove.Size = new Size(229, 22);
            tsMenuItemDelayRemove.Text = "בטל השהייה";
            tsMenuItemDelayRemove.Click += new EventHandler(tsMenuItemDelayRemove_Click);
            // toolStripSeparator1
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(226, 6);
            // tsMenuItemDelayAll
            tsMenuItemDelayAll.Name = "tsMenuItemDelayAll";
            tsMenuItemDelayAll.Size = new Size(229, 22);
            tsMenuItemDelayAll.Text = "השהה תצוגה לכל ההתראות";
            // m_GridEX
            m_GridEX.AllowColumnDrag = false;
            m_GridEX.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            m_GridEX.CardBorders = false;
            m_GridEX.CellToolTip = Janus.Windows.GridEX.CellToolTip.TruncatedText;
            m_GridEX.ColumnAutoSizeMode = Janus.Windows.GridEX.ColumnAutoSizeMode.DiaplayedCellsAndHeader;
            m_GridEX.ContextMenuStrip = contextMenuStrip1;
            m_GridEX.DataSource = alertToEditBindingSource;
            gridLayout.LayoutString = resources.GetString("m_GridEX_DesignTimeLayout.LayoutString");
            m_GridEX.DesignTimeLayout = gridLayout;
            m_GridEX.Dock = DockStyle.Fill;
            m_GridEX.ExpandableCards = false;
            m_GridEX.ExpandableGroups = Janus.Windows.GridEX.InheritableBoolean.False;
            m_GridEX.Font = new Font("Microsoft Sans Serif", 8.25F);
            m_GridEX.FrozenColumns = 1;
            m_GridEX.GroupByBoxVisible = false;
            m_GridEX.HeaderFormatStyle.Appearance = Janus.Windows.GridEX.Appearance.Raised;
            m_GridEX.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Far;
            m_GridEX.Location = new Point(0, 0);
            m_GridEX.Name = "m_GridEX";
            m_GridEX.RowFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Near;
            m_GridEX.Size = new Size(1157, 353);
            m_GridEX.TabIndex = 6;
            m_GridEX.ThemedAreas = Janus.Windows.GridEX.ThemedArea.None;
            m_GridEX.RowDoubleClick += new Janus.Windows.GridEX.RowActionEventHandler(m_GridEX_RowDoubleClick);
            m_GridEX.LoadingRow += new Janus.Windows.GridEX.RowLoadEventHandler(m_GridEX_LoadingRow);
            // alertToEditBindingSource
            alertToEditBindingSource.DataSource = typeof(Alert);
            // AlertsGrid
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_GridEX);
            Name = "AlertsGrid";
            RightToLeft = RightToLeft.Yes;
            Size = new Size(1157, 353);
            contextMenuStrip1.ResumeLayout(false);
            ((ISupportInitialize)m_GridEX).EndInit();
            ((ISupportInitialize)alertToEditBindingSource).EndInit();
            ResumeLayout(false);
        }

    }
    /// <summary>
    /// Pairs a menu caption with a minute count. In these lists -1 marks the last, fixed-caption
    /// entry and 0 the optional leading entry. Each list method builds new arrays on every call.
    /// </summary>
    public class AlertIntervals
    {
        public AlertIntervals(string cap, int min)
        {
            Caption = cap; Minutes = min;
        }
        
        public string Caption { get; private set; }
        public int Minutes { get; private set; }
        
        /// <summary>
        /// Eight entries: 1, 5, 10, 15, 20, 30 and 60 minutes, then -1. There is no zero entry.
        /// </summary>
        public static AlertIntervals[] PauseChecksList()
        {
            return new AlertIntervals[] {
                new AlertIntervals("1 דק",1),
                new AlertIntervals("5 דק",5),
                new AlertIntervals("10 דק",10),
                new AlertIntervals("15 דק",15),
                new AlertIntervals("20 דק",20),
                new AlertIntervals("30 דק",30),
                new AlertIntervals("60 דק",60),
                new AlertIntervals("עד מחר",-1)
            };
        }
        /// <summary>
        /// With a null or empty zeroCaption, the result has eight entries from 1 minute to -1. With
        /// a caption, it has nine, led by that caption at 0 minutes. AlertsGrid passes a caption
        /// only for the all-alerts submenu.
        /// </summary>
        public static AlertIntervals[] PauseDisplayList(string zeroCaption)
        {
            var l = new List<AlertIntervals>();
            if (!string.IsNullOrEmpty(zeroCaption))
                l.Add(new AlertIntervals(zeroCaption, 0));
            l.AddRange( new AlertIntervals[] {
                new AlertIntervals("אל תציק דקה",1),
                new AlertIntervals("אל תציק 2 דקות",2),
                new AlertIntervals("אל תציק 5 דקות",5),
                new AlertIntervals("אל תציק 10 דקות",10),
                new AlertIntervals("אל תציק 20 דקות",20),
                new AlertIntervals("אל תציק 30 דקות",30),
                new AlertIntervals("אל תציק 60 דקות",60),
                new AlertIntervals("אל תציק עד מחר ",-1)
            });
            return l.ToArray();
        }
    }
}
