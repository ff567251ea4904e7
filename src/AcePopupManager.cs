/*
 * Polls the core client in the background for message groups, finds items that appear between
 * polls, and queues them so the UI can show them one at a time as popup dialogs. Initialize reads
 * the sources, registers with CoreClient and starts the polling thread. DoGetUpdates passes each
 * fetched group to OnGettingMsgGroup, which compares it with the stored MsgGroupCache for that id
 * and hands any new items to the queue. PopupMessage dequeues and shows one dialog, and
 * OnPopupDialogResult must run when that dialog closes before the next can appear. OnConnected
 * resets the caches and the queue and wakes the poller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanralin.Message;
using Lanralin.Core;
using Lanralin.CoreClient;
using Lanralin.Resources;
using Solvelin.Ace.Logic;
using Mzi.Application;

namespace Solvelin.Ace.UI
{
    public class AcePopupManager: ICoreClientBase
    {
        private static AcePopupManager m_Instance;

        /// <summary>
        /// Milliseconds between poll passes; Initialize raises it to 3000 when the options report
        /// an internet core.
        /// </summary>
        private int UpdateInterval = 1000;

        private AceApplicationOptions m_Options;
        private Thread m_UpdThread;

        /// <summary>
        /// OnConnected signals this to wake DoGetUpdates, both from its unbounded wait while
        /// disconnected and from the pause between passes. Because it is auto-reset, a Set made
        /// while nothing is waiting is kept until the next WaitOne.
        /// </summary>
        private AutoResetEvent m_DoGetUpdatesWait = new AutoResetEvent(false);

        /// <summary>
        /// Last fetched snapshot of each group, keyed by group Id. The polling thread and
        /// OnConnected both use it, so every access is locked.
        /// </summary>
        private Dictionary<string, MsgGroupCache> m_MsgGroupsDictionary = new Dictionary<string, MsgGroupCache>();

        private List<PopupMessageSource> m_ResourcesList;
        private Queue<MsgGroupItem> m_PopupQueue = new Queue<MsgGroupItem>();

        /// <summary>
        /// True while a dialog from PopupMessage is open; OnPopupDialogResult clears it, so at most
        /// one popup is shown at a time.
        /// </summary>
        private bool m_PopupDisplayed = false;
        private bool m_Suspend = false;

        public AcePopupManager()
        {
            this.Initialized = false;
        }

        public static AcePopupManager Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new AcePopupManager();
                return m_Instance;
            }
        }

        public bool Initialized { get; private set; }

        public void Initialize()
        {
            // Options of any other type leave m_Options null, which makes AllowPopup read false
            // and PopupMessage return without showing anything.
            m_Options = AceBase.Application.Options as AceApplicationOptions;
            if (m_Options != null && m_Options.IsInternetCore)
            {
                UpdateInterval = 3000;
            }

            // The source list must exist before the thread starts, since DoGetUpdates iterates it
            // without checks.
            ReadResources();
            CoreClient.Instance.RegisterCoreClientUser(this);

            m_UpdThread = new Thread(new ThreadStart(DoGetUpdates));
            // A background thread, so the endless loop does not keep the process alive.
            m_UpdThread.IsBackground = true;
            m_UpdThread.Name = "AcePopupManagerThread";
            m_UpdThread.Start();

            this.Initialized = true;
        }


        private void ReadResources()
        {
            this.m_ResourcesList = new List<PopupMessageSource>();

            m_ResourcesList.Add(PopupMessageSource.DefaultSource);
        }

        public bool AllowPopup
        {
            get
            {
                if (m_Options == null)
                    return false;
                return m_Options.ShowPopupMessages;
            }
            set
            {
                if (m_Options == null)
                    return;
                m_Options.ShowPopupMessages = value;
            }
        }

        public int MegsInQueue
        {
            get
            {
                lock (m_PopupQueue)
                    return m_PopupQueue.Count;
            }
        }

        private void DoGetUpdates()
        {
            // The loop has no exit condition; it ends only when the thread is aborted or the
            // process exits.
            while (true)
            {
                if (CoreClient.Instance.GetConnectionStatus() != ConnectionStatus.OK)
                {
                    // While not connected, blocks with no timeout until OnConnected signals, then
                    // checks the status again.
                    m_DoGetUpdatesWait.WaitOne();
                    continue;
                }

                for (int i = 0; i < m_ResourcesList.Count; i++)
                {
                    MsgGroup popup = CoreClient.Instance.GetMsgGroup(m_ResourcesList[i].CoreBranch);

                    OnGettingMsgGroup(popup);
                }

                // Pauses for UpdateInterval, 1000 or 3000 ms, or less if OnConnected signals in
                // the meantime.
                m_DoGetUpdatesWait.WaitOne(UpdateInterval);
            }
        }

        private void OnGettingMsgGroup(MsgGroup page)
        {
            if (page == null)
                return;

            List<MsgGroupItem> newItems = null;

            // The first group seen for an Id only becomes the baseline, so items already present
            // then are never popped up. Later polls queue only the items missing from the previous
            // snapshot, and the snapshot is then replaced.
            lock (m_MsgGroupsDictionary)
            {
                MsgGroupCache oldPageCache;
                if (!m_MsgGroupsDictionary.TryGetValue(page.Id, out oldPageCache))
                {
                    m_MsgGroupsDictionary[page.Id] = new MsgGroupCache(page);
                    return;
                }
                else
                {
                    newItems = GetDiffMessages(oldPageCache, page);
                    m_MsgGroupsDictionary[page.Id] = new MsgGroupCache(page);
                }
            }

            // Items are queued after the dictionary lock is released, so this path never holds
            // both locks at once.
            AddToPopupQueue(newItems);
        }

        private List<MsgGroupItem> GetDiffMessages(MsgGroupCache oldPageCache, MsgGroup newPage)
        {
            List<MsgGroupItem> newMsgs = new List<MsgGroupItem>();
            //add the new msgs which are in the newPage and not in the oldPage
            bool isPageReloaded = false;
            for (int i = 0; i < newPage.Msgs.Count; i++)
            {
                MsgGroupItem item = newPage.Msgs[i];
                if (item.IsEmptyMsg) continue;

                // isPageReloaded becomes true once any non-empty item has a nonzero time of day.
                // If every item falls exactly at midnight, for example two new items both stamped
                // 00:00:00.000, the method returns an empty list and nothing is queued.
                isPageReloaded = isPageReloaded || item.Time.TimeOfDay.TotalMilliseconds != 0;
                // Membership depends on MsgGroupItem's own equality, because the cache is a
                // HashSet of items.
                if (!oldPageCache.MsgExists(item))
                {
                    newMsgs.Add(item);
                }
            }

            return isPageReloaded ? newMsgs : new List<MsgGroupItem>();
        }

        private void AddToPopupQueue(List<MsgGroupItem> newItems)
        {
            if (newItems == null || newItems.Count == 0)
            {
                return;
            }
            lock (m_PopupQueue)
            {
                for (int i = 0; i < newItems.Count; i++)
                {
                    m_PopupQueue.Enqueue(newItems[i]);
                }
            }
        }

        public void AbortUpdate()
        {
            if (m_UpdThread != null)
            {
                m_UpdThread.Abort();
            }
        }

        public void SuspendUpdates()
        {
            this.m_Suspend = true;
        }

        public void ResumeUpdates()
        {
            this.m_Suspend = false;
        }

        #region ICoreClientBase Members

        /// <summary>
        /// After each connect the snapshots are dropped, so the next fetch of each group becomes a
        /// fresh baseline. Stale queued items are discarded and the poller is woken at once.
        /// </summary>
        public void OnConnected()
        {
            lock (m_MsgGroupsDictionary)
                m_MsgGroupsDictionary.Clear();

            lock (m_PopupQueue)
                m_PopupQueue.Clear();

            m_DoGetUpdatesWait.Set();
        }

        public void OnPermissions()
        {
        }

        #endregion ICoreClientBase Members

        public void PopupMessage()
        {
            // Shows nothing until Initialize has run, while popups are disabled or suspended, or
            // while another popup is still open.
            if (!Initialized || !AllowPopup || m_PopupDisplayed || m_Suspend)
                return;

            MsgGroupItem item;
            lock (m_PopupQueue)
            {
                if (m_PopupQueue.Count == 0)
                    return;

                item = m_PopupQueue.Dequeue();
            }

            if (item == null)
                return;

       
            AceMsgPopupDialog dialog = new AceMsgPopupDialog();
            dialog.MsgItem = item;
            // Set before showing and stays true until OnPopupDialogResult runs for this dialog;
            // until then no further popup appears.
            m_PopupDisplayed = true;
            dialog.Show(MziGui.Application.AceBar);
        }

        public void OnPopupDialogResult(AceMsgPopupDialog popup)
        {
            System.Windows.Forms.DialogResult result = popup.DialogResult;

            // OK or Abort drops every pending message, and Ignore or Abort also turns off
            // ShowPopupMessages in the options. Any other result only closes this popup and leaves
            // the rest of the queue intact.
            if (result == System.Windows.Forms.DialogResult.OK
                || result == System.Windows.Forms.DialogResult.Abort)
            {
                lock (m_PopupQueue)
                    m_PopupQueue.Clear();
            }

            if (result == System.Windows.Forms.DialogResult.Ignore
                || result == System.Windows.Forms.DialogResult.Abort)
            {
                AllowPopup = false;
            }

            m_PopupDisplayed = false;

            popup.Dispose();
        }
    }

    /// <summary>
    /// Snapshot of one MsgGroup, with its items collected into a set for the lookups
    /// GetDiffMessages makes. Items that compare equal collapse into one entry.
    /// </summary>
    public class MsgGroupCache
    {
        public MsgGroupCache(MsgGroup group)
        {
            this.MsgGroup = group;
            this.MsgKeys = new HashSet<MsgGroupItem>();
            ProcessValues();
        }

        public HashSet<MsgGroupItem> MsgKeys { get; private set; }

        public MsgGroup MsgGroup { get; private set; }

        private void ProcessValues()
        {
            for (int i = 0; i < this.MsgGroup.Msgs.Count; i++)
            {
                MsgKeys.Add(MsgGroup.Msgs[i]);
            }
        }

        public bool MsgExists(MsgGroupItem msgItem)
        {
            return this.MsgKeys.Contains(msgItem);
        }
    }
}
