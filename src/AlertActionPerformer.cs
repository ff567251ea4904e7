/*
 * Polls the server on a timer for newly occurred alerts and presents them, either as one message
 * box per alert or by adding the batch to a single shared list dialog on the UI thread. A
 * per-alert pause table, guarded by m_AlertsLockObj, records until when an alert should not open
 * that dialog. ResetPauseDisplay fills the table, ClearPauseDisplay empties it, CheckIfToDisplay
 * consults and prunes it, and GetTimeToDisplay reports remaining pause time. Start must be called
 * before polling begins; SuspendActoins and Cleanup stop it, and each tick restarts the timer
 * under m_TimerLockObj only while not suspended and not disposed. The remaining methods open
 * existing floating controls or flash them, delete an alert after confirmation, and format time
 * gaps for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// This class support performing actions of the alerts;
    /// </summary>
    public class AlertActionPerformer
    {
        /// <summary>
        /// Created eagerly, and the constructor is private, so every caller shares one timer, one
        /// pause table and one list dialog.
        /// </summary>
        public static readonly AlertActionPerformer Instance = new AlertActionPerformer();

        /// <summary>
        /// Matches the signature of ShowDefaultDialog so that method can be marshalled to the UI
        /// thread through BeginInvoke.
        /// </summary>
        public delegate void VoidDelegateAlerts(List<AlertToShow> alerts, bool show);


        /// <summary>
        /// Created lazily the first time a tick needs to marshal to the UI thread, then reused.
        /// </summary>
        private VoidDelegateAlerts m_ShowAlert;

        /// <summary>
        /// Keyed by alert Id. Each value holds the alert as it was when paused, whose Created value
        /// CheckIfToDisplay compares later, and the time the pause ends. Read and written only
        /// under m_AlertsLockObj.
        /// </summary>
        private Dictionary <int, Tuple<AlertBase , DateTime>> m_AlertsNextDisplay = new Dictionary<int,Tuple<AlertBase, DateTime>>();
        private Set<int> m_AlertsId = new Set<int>();

        /// <summary>
        /// Starts at DateTime.MinValue. Each tick sends it to the server and then advances it to
        /// the newest occurrence time returned, so the next fetch asks only for later alerts.
        /// MinValue also marks the first fetch, for which the large-count warning is skipped.
        /// </summary>
        private DateTime m_LastFetchTime;

        /// <summary>
        /// Selects the list-dialog path (Screen) or the per-alert message box path; Start sets it
        /// to List.
        /// </summary>
        AlertDefaultDisplayControl m_DefaultControl;
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Created on first use on the UI thread and then reused, so later batches go into the same
        /// dialog.
        /// </summary>
        private AlertsOccuredDailog m_ListForm;

        private object m_AlertsLockObj = new object();

        /// <summary>
        /// Guards m_Timer restarts against suspend and cleanup from the UI thread.
        /// </summary>
        private readonly object m_TimerLockObj = new object();
        /// <summary>
        /// Set by SuspendActoins and cleared by Start; the tick's finally block reads it to decide
        /// whether to restart the timer.
        /// </summary>
        private bool m_Suspended;
        
        /// <summary>
        /// Singleton
        /// </summary>
        private AlertActionPerformer()
        {
            m_Timer = new System.Timers.Timer();
            m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(m_Timer_Elapsed);
            // AutoReset is on, but the tick handler stops and restarts the timer itself so ticks
            // never overlap.
            m_Timer.AutoReset = true;
            m_Timer.Interval = 500; // 500 msec;
        }

        public void Start(int timer)
        {
            m_DefaultControl= AlertDefaultDisplayControl.List;

            // Values below 500 ms are ignored and the previous interval is kept. For example,
            // Start(200) keeps 500 ms, while Start(2000) polls every two seconds.
            if (timer >= 500)
            {
                m_Timer.Interval = timer;
            }

            // Taken so that a tick's finally block cannot interleave with this restart.
            lock (m_TimerLockObj)
            {
                m_Suspended = false;
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Setter only. True stops polling and false restarts it, both under the timer lock, so a
        /// tick finishing at the same moment sees a matching m_Suspended value.
        /// </summary>
        internal bool SuspendActoins
        {
            set 
            {
                lock (m_TimerLockObj)
                {
                    m_Suspended = value;
                    if (value)
                    {
                        m_Timer.Stop();
                    }
                    else
                    {
                        m_Timer.Start();
                    }
                }
            }
                
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread.
        /// </summary>
        void m_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stopped for the whole tick so a slow server call cannot overlap the next tick.
                // The finally block restarts it on every path, including the early returns,
                // unless actions are suspended or the timer has been cleaned up.
                m_Timer.Stop();

                AlertsOccurred alerts = CoreClient.Instance.GetAlertsOccurred(m_LastFetchTime);

                // A null result changes nothing; m_LastFetchTime is kept, so the same range is
                // requested again on the next tick.
                if (alerts == null)
                {
                    return;
                }

                // All pauses are cleared only when the server also reports MaxOccurredTime as
                // MinValue. In either case m_LastFetchTime stays unchanged.
                if (alerts.Alerts == null || alerts.Alerts.Length ==0)
                {
                    if (alerts.MaxOccurredTime == DateTime.MinValue)
                    {
                        // if not response is because no new alerts occured;
                        ClearPauseDisplay(null); // clear reset timer of pause display and show alerts;
                    }
                    return;
                }

                List<AlertToShow> newAlerts = alerts.Alerts.ToList();

                // Only logs a warning; the batch is still processed.
                if (newAlerts.Count > 20 && m_LastFetchTime != DateTime.MinValue)
                {
                    Logger.WriteWarning("Alert Action Perforemr - suspicious number of new alerts ({0}) ???", newAlerts.Count);
                }

                // Advanced before the display code runs, so an exception while displaying does not
                // cause the same alerts to be fetched again.
                m_LastFetchTime = alerts.MaxOccurredTime;

                // The whole batch goes to the dialog. When every alert in it is still paused, show
                // is false and the alerts are handed over without opening the dialog.
                if (m_DefaultControl == AlertDefaultDisplayControl.Screen)
                {
                    bool show = CheckIfToDisplay(newAlerts);

                    ShowDefaultDialog(newAlerts, show);
                }
                else
                {
                    foreach (AlertToShow newAlert in newAlerts)
                    {
                        // An alert without actions gets one default message. Otherwise it gets one
                        // message per action of kind Default or Message, so an alert with both
                        // gets two; other kinds are ignored here.
                        if (newAlert.ActionsList == null || newAlert.ActionsList.Count == 0)
                        {
                            PreformDefault(newAlert);
                        }
                        else
                        {
                            foreach (AlertActionInfo actInfo in newAlert.ActionsList)
                            {
                                switch (actInfo.KindName)
                                {
                                    case "Default":
                                    case "Message":
                                        PreformDefault(newAlert);
                                        break;
                                }
                            }
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed so polling continues on the next tick.
                Logger.WriteException(ex, "Failed to perform alerts actions");
            }
            finally
            {
                lock (m_TimerLockObj)
                {
                    // The null check covers Cleanup having disposed the timer while this tick was
                    // running.
                    if (m_Timer != null && !m_Suspended)
                    {
                        m_Timer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the default dialog on the UI thread;
        /// </summary>
        /// <param name="alertsToDo"></param>
        private void ShowDefaultDialog(List<AlertToShow> alertsToDo, bool show)
        {
            // The AceBar window supplies the UI thread and owns the dialog.
            XMziBar win = AceBase.Application.AceBar;
            if (win.InvokeRequired)
            {
                if (m_ShowAlert == null)
                {
                    m_ShowAlert = new VoidDelegateAlerts(ShowDefaultDialog);
                }
                // Asynchronous, so the tick returns without waiting for the modal dialog below.
                win.BeginInvoke(m_ShowAlert, alertsToDo, show);
                return;
            }

            List<AlertToShow> toDo = null;

            // Copies the batch and empties the caller's list under the alerts lock; this is the
            // same list instance that was passed through BeginInvoke.
            using (var l = TimedLock.Lock(m_AlertsLockObj))
            {
                toDo = new List<AlertToShow>(alertsToDo);
                alertsToDo.Clear();
            }

            if (m_ListForm == null)
            {
                m_ListForm = new AlertsOccuredDailog();
            }

            // The batch is handed to the dialog whether or not it is about to be shown.
            m_ListForm.AddToList(toDo);

            // ShowDialog blocks here until the dialog closes. Batches marshalled while it is open
            // find it visible and are only added to it.
            if (!m_ListForm.Visible && show )
                m_ListForm.ShowDialog(win);
        }

        private void PreformDefault(AlertToShow al)
        {
            // In Screen mode the message box is suppressed, because the dialog path handles
            // display.
            if (m_DefaultControl == AlertDefaultDisplayControl.Screen)
            {
                return;
            }
          

            AceMessageBox.Show("התראה התרחשה", al.ToString());
        }

        /// <summary>
        /// Set an option to pause display  of alert (for X minutes);
        /// </summary>
        /// <param name="minutes"></param>
        public void ResetPauseDisplay(int minutes, AlertBase[] alertsToPause)
        {
            // A minutes value of 0 clears pauses for the given alerts, or for all alerts when the
            // array is null. A value of -1 pauses until a computed daily point, and any other
            // value pauses that many minutes from now.
            if (minutes == 0)
            {
                ClearPauseDisplay(alertsToPause);
                return;
            }

            DateTime now = DateTime.Now;

            DateTime toPause;
            if (minutes == -1)
            {
                string strTimeStamp = CoreClient.Instance.GetAlertsEnvProperty("DailyResetHour");
                TimeSpan tpResetAfter;

                // If the server value does not parse, the pause falls back to four hours.
                if (!TimeSpan.TryParse(strTimeStamp, out tpResetAfter))
                {
                    Logger.WriteError("GetAlertsEnvProperty(\"DailyResetHour\") return bad value {0}. use default of 4:00 ", strTimeStamp);

                    tpResetAfter = TimeSpan.FromHours(4);
                }
                
                // Example: a DailyResetHour of "04:00" gives TotalHours 4, so the pause ends at
                // today's midnight plus 29 hours, which is 05:00 tomorrow.
                toPause = DateTime.Now.Date.AddHours(25 + tpResetAfter.TotalHours);
            }
            else
            {
                toPause = now.AddMinutes(minutes);
            }

            AlertBase[] alerts = alertsToPause;

            // A null array means every alert from the server. The table is cleared first, so if
            // the fetch returns null the table ends up empty.
            bool selectAll = alertsToPause == null;
            if (selectAll)
            {
                // take all alerts
                Alert[] alResult = CoreClient.Instance.GetAlerts(null, false);
                if (alResult != null)
                {
                    alerts = new AlertBase[alResult.Length];
                    alResult.CopyTo(alerts, 0);
                }
            }

            using (var l = TimedLock.Lock(m_AlertsLockObj))
            {
                if (selectAll)
                    m_AlertsNextDisplay.Clear();


                // An existing entry for the same Id is overwritten with the new end time.
                foreach (var a in alerts ?? new AlertBase[0])
                {
                    m_AlertsNextDisplay[a.Id] = new Tuple<AlertBase, DateTime>(a, toPause);
                }
            }
        }

        /// <summary>
        /// A null array clears every pause; otherwise the listed Ids are removed, and Ids not in
        /// the table are ignored.
        /// </summary>
        public void ClearPauseDisplay(AlertBase [] alertsList)
        {
            using (var l = TimedLock.Lock(m_AlertsLockObj))
            {
                if (alertsList == null)
                {
                    m_AlertsNextDisplay.Clear();
                }
                else
                {
                    foreach (var a in alertsList)
                    {
                        m_AlertsNextDisplay.Remove(a.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the dialog should open. That happens when the table is empty, or when
        /// any alert is unpaused, re-created (Created differs from the paused copy) or past its
        /// pause end; the last two cases also drop the entry. Still-paused alerts are marked
        /// InPauseDisplay. Example: one paused alert plus one unknown alert returns true, with the
        /// first marked. An empty batch with a non-empty table returns false.
        /// </summary>
        internal bool CheckIfToDisplay(List<AlertToShow> newAlerts)
        {
            bool result;
            using (var l = TimedLock.Lock(m_AlertsLockObj))
            {
                if (m_AlertsNextDisplay.Count == 0)
                    return true;

                result = false;

                Tuple<AlertBase, DateTime> val;
                foreach (var a in newAlerts)
                {
                    if (m_AlertsNextDisplay.TryGetValue(a.Id, out val))
                    {
                        if (a.Created != val.Item1.Created)
                        {
                            m_AlertsNextDisplay.Remove(a.Id);
                            result = true;
                        }
                        else
                        {
                            if (DateTime.Now >= val.Item2)
                            {
                                m_AlertsNextDisplay.Remove(a.Id);
                                result = true;
                            }
                            else
                            {
                                // previously displayed , and until next display 
                                a.InPauseDisplay = true;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                
                }
            }

            return result;
        }

        /// <summary>
        /// get time to display
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetTimeToDisplay( int alertId)
        {
            using (var l = TimedLock.Lock(m_AlertsLockObj))
            {
                DateTime now = DateTime.Now;
                if (m_AlertsNextDisplay.Count >0)
                {
                    Tuple<AlertBase, DateTime> val;
                    // Id 0 is checked first. When it exists, its end time applies to every alert;
                    // if that time has passed, zero is returned without looking at the alert's own
                    // entry.
                    if (m_AlertsNextDisplay.TryGetValue(0, out val) ||  // "All" option 
                        m_AlertsNextDisplay.TryGetValue(alertId, out val) // id of certain alert 
                        )
                    {
                        // the Option first - applies on all alerts if defined
                        if (val.Item2 > now)
                        {
                            return val.Item2 - now;
                        }
                    }
                }
            }
            // Zero means there is no pause entry or the pause has ended.
            return TimeSpan.Zero;
        }

        public void DeleteAlert(IWin32Window win , AlertBase alert)
        {
            if (alert == null) return;

            AceMessageBoxResult result = AceMessageBox.Show(win, AceMessageBoxButtons.OKCancel, AceMessageBoxResult.OK, 
                "מחיקת התראה", "האם למחוק התראה {0}?" , alert.Message);

            if (result != AceMessageBoxResult.OK)
            {
                return;
            }

            // A non-empty result string is treated as a failure message and shown to the user.
            string deleteResult = CoreClient.Instance.DeleteAlert(alert.Id);

            if (!string.IsNullOrEmpty(deleteResult))
            {
                AceMessageBox.Show(win, "שמירת התראות", deleteResult + " : נכשל");
            }

        }

        public void OpenOccurredLogControl()
        {
            // Only the first visible log list is used; if one exists it is flashed instead of
            // opening another.
            var ctrls = MziControlHelper.GetVisibleControls(typeof(AlertsOccuredLogList).Name);
            var occLog = (ctrls.Count > 0)? (ctrls[0] as AlertsOccuredLogList) : null;
            

            if (occLog == null)
            {
                occLog = new AlertsOccuredLogList();
                MziControlHelper.OpenFloatingControl(occLog);
            }
            else
            {
                FlushExistControl(occLog);
            }
        }

        public void OpenStatusControl()
        {
            var ctrls = MziControlHelper.GetVisibleControls(typeof(AlertsGrid).Name);
            var statusGrid = (ctrls.Count > 0) ? (ctrls[0] as AlertsGrid) : null;

            if (statusGrid == null)
            {
                statusGrid = new AlertsGrid();
                MziControlHelper.OpenFloatingControl(statusGrid);
            }
            else
            {
                FlushExistControl(statusGrid);
            }

        }

        public void OpenEditor(AlertToShow alert)
        {
            if (alert == null)
            {
                return;
            }

            // Makes a server round trip so a deleted alert is reported to the user instead of
            // opening an editor.
            if (!IsAlertExist(alert))
            {
                AceMessageBox.Show("עריכת התראה", "ההתראה נמחקה מהמערכת!");
                return;
            }
            
            OpenEditor(alert.ItemId, alert.Id, null);
        }

        private bool IsAlertExist(AlertToShow alert)
        {
            Alert fetchedAlert = CoreClient.Instance.GetAlert(alert.Id.ToString());
            
            return fetchedAlert != null;
        }
        
        /// <summary>
        /// Keeps one editor per itemId. alertId and templateName are used only when a new editor is
        /// created.
        /// </summary>
        public void OpenEditor(string itemId, int alertId, string templateName)
        {
            // Is alert editor open in visible pages
            var ctrl = FindAlertEditorInVisiblePages(itemId);
            if (ctrl == null)
            {
                ctrl = new AlertEditor(itemId, alertId, templateName);
                MziControlHelper.OpenFloatingControl(ctrl);
            }
            else
            {
                FlushExistControl(ctrl);
            }
        }

        private AlertEditor FindAlertEditorInVisiblePages(string itemid)
        {
            var ctrls = MziControlHelper.GetVisibleControls(typeof(AlertEditor).Name);

            // Controls are found by type name and then matched on ItemId.
            foreach (IMziControl ctrl in ctrls)
            {
                AlertEditor ae = ctrl as AlertEditor;
                if (ae.ItemId == itemid) 
                {
                    return ae;
                }
            }

            return null;
        }

        private void FlushExistControl(Control control)
        {
            var flasher = new ControlFlasher(control);
            // Flashes the existing control five times so the user can find it.
            flasher.FlashCount = 5;
            flasher.Flash();
        }
    
        /// <summary>
        /// Examples: Zero gives the immediate text, and Days == 1 (such as 1.5 days) gives the
        /// over-a-day text. Larger gaps give a whole-day count, so 3 days 5 hours gives 3. With
        /// fmtHours, 2h30m gives 2 hours and gaps up to one hour give mm:ss; without it the format
        /// is hh:mm:ss.
        /// </summary>
        public static string FormatTimeGap(TimeSpan diff, bool fmtHours )
        {
            if (diff == TimeSpan.Zero)
            {
                return "מיידי";
            }

            if (diff.Days == 1)
            {
                return "מעל יום";
            }

            if (diff.TotalDays > 1)
            {
                return string.Format("מעל {0} ימים", diff.Days);
            }
            if (fmtHours)
            {
                if (diff.TotalHours > 1)
                {
                    return string.Format("מעל {0} שעות", diff.Hours);
                }

                return diff.ToString("mm\\:ss");
            }

            return diff.ToString("hh\\:mm\\:ss");
        }

        public void Cleanup()
        {
            // Disposes under the timer lock and nulls the field, so a tick that is finishing will
            // not restart the timer.
            lock (m_TimerLockObj)
            {
                if (m_Timer != null)
                {
                    m_Timer.Dispose();
                    m_Timer = null;
                }
            }
        }
    }
}
