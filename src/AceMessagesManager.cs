/*
 * Keeps a client-side mirror of a remote WCF message service. It holds a tree of message sources,
 * which are feeds arranged in nested groups, along with id and name lookups over them and a set of
 * listeners that each poll one message query. The singleton built by the static constructor starts
 * a background worker, either at once or when application options are set. The worker connects
 * over net.tcp, loads the user's sources tree, and then loops: it refreshes source captions and
 * urls and pulls message updates for each registered listener. Read and unread marks are buffered
 * in a shared cache and sent with the next update call. Callers on other threads add, edit and
 * delete sources and save the tree through the same client, and shared maps are guarded with
 * TimedLock or lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using Lanralin;
using Lanralin.Message;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Threading;
using System.Security.Principal;
using Lanralin.CoreClient;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Signature of SourceRemoved, which is raised after DeleteSource has removed a source on the
    /// server and locally.
    /// </summary>
    public delegate void LanralinMessageSourceRemovedHandler(object sender, AceMessageSourceRemovedEventArgs e);

    public class AceMessagesManager : ICoreClientBase
    {
        /// <summary>
        /// Raised by SetState only when the state really changes, on whichever thread called
        /// SetState, most often the worker thread.
        /// </summary>
        public event EventHandler StateChanged;

        public event EventHandler MessagesPerItemCountChanged;

        public event LanralinMessageSourceRemovedHandler SourceRemoved;

        /// <summary>
        /// Assigned once by the static constructor; readonly keeps it from being replaced later.
        /// </summary>
        public static readonly AceMessagesManager Instance = null;

        /// <summary>
        /// Relative folder names; on Windows TempFolderRelName combines to "MessagesCenter\Temp".
        /// </summary>
        public static string MesgFolderRelName = "MessagesCenter";
        public static string TempFolderRelName = Path.Combine(MesgFolderRelName, "Temp");

        /// <summary>
        /// Assigned by InitWcfService before Open is attempted, so after a failed Open it is
        /// non-null but not Opened; OnConnected aborts it when the RSS url changes.
        /// </summary>
        private MessageServiceClient m_ServiceClient;
        /// <summary>
        /// Rebuilt in place by SetSourcesFromXml and replaced outright by UpdateFeedsTree.
        /// </summary>
        private AceMessagesSourcesGroup m_SourcesRootGroup;
        /// <summary>
        /// Server id to local source object; also the lock target for id and name lookups.
        /// </summary>
        private Dictionary<int, AceMessageSource> m_SourcesById;
        private AceApplicationOptions m_Options;

        /// <summary>
        /// Notified from GetSourcesInfo, on the worker thread, when a known source's caption or url
        /// changes.
        /// </summary>
        private List<IAceMessageSourceListener> m_SourceListeners = new List<IAceMessageSourceListener>();
        /// <summary>
        /// Each listener with the query it wants; the worker copies this map every pass and
        /// re-checks it before delivering results.
        /// </summary>
        private Dictionary<IAceMessagesListener, LanralinMessageRequest> m_MessagesListeners = new Dictionary<IAceMessagesListener, LanralinMessageRequest>();
        /// <summary>
        /// -1 means not resolved yet; LoadSourcesTree calls SetUserId only while it is -1.
        /// </summary>
        private int m_UserId = -1;

        private Thread m_UpdThread = null;
        /// <summary>
        /// Maps "MessageType:Caption" to source id; rebuilt in full by BuildSourceName2Id.
        /// </summary>
        private Dictionary<String, int> m_SrcName2Id = new Dictionary<String, int>();

        /// <summary>
        /// Pending read marks by message id, true for read and false for unread; a later mark for
        /// the same id overwrites the earlier one.
        /// </summary>
        private Dictionary<int, bool> m_MessagesReadCache = new Dictionary<int, bool>();
        /// <summary>
        /// Auto-reset event the worker sleeps on between passes; Set wakes one wait early and then
        /// resets itself.
        /// </summary>
        private AutoResetEvent m_DoGetUpdatesWait = new AutoResetEvent(false);
        /// <summary>
        /// Milliseconds between polling passes: 1000 by default, 5000 when the options report an
        /// internet core.
        /// </summary>
        private int UpdateInterval = 1000;
        /// <summary>
        /// Last RSS base url read from CoreClient; OnConnected compares against it to detect a
        /// change.
        /// </summary>
        private String m_RssUrl = string.Empty;
        /// <summary>
        /// User-facing text shown through DisplayErrorMessage whenever a server operation fails.
        /// </summary>
        public static String CommonError = "הפעולה בשרת ההודעות נכשלה";

        /// <summary>
        /// Time of the last server call in GetSourcesInfo, used to allow at most one such call per
        /// second.
        /// </summary>
        DateTime lastCheck = DateTime.MinValue;

        /// <summary>
        /// Runs once, on first use of the type, so the first touch of AceMessagesManager creates
        /// the instance and may start the worker.
        /// </summary>
        static AceMessagesManager()
        {
            Instance = new AceMessagesManager();
        }

        /// <summary>
        /// Private, so Instance is the only object. It starts Disconnected with an empty root
        /// group, then initializes now if options already exist, or waits for the OptionsSet event.
        /// </summary>
        private AceMessagesManager()
        {
            State = AceMessagesManagerState.Disconnected;

            m_SourcesById = new Dictionary<int, AceMessageSource>();
            m_SourcesRootGroup = new AceMessagesSourcesGroup("Messages",  LanralinMessageType.Root);

            var app = MziGui.Application;
            if (app.Options != null)
            {
                Initialize();
            }
            else
            {
                app.AceApplicationEvent += Application_AceApplicationEvent;
            }
        }

        public AceMessagesSourcesGroup SourcesRootGroup
        {
            get { return m_SourcesRootGroup; }
        }



        public AceMessagesManagerState State { get; private set; }

        /// <summary>
        /// Unsubscribes before calling Initialize, so a second OptionsSet event cannot start a
        /// second worker thread.
        /// </summary>
        void Application_AceApplicationEvent(object sender, AceApplicationEventArgs e)
        {
            if (e.EventType == AceApplicationEventType.OptionsSet)
            {
                MziGui.Application.AceApplicationEvent -= Application_AceApplicationEvent;
                Initialize();
            }
        }

        /// <summary>
        /// Each call registers this instance with CoreClient and starts a new worker thread running
        /// DoGetUpdates.
        /// </summary>
        public void Initialize()
        {
            m_Options = AceBase.Application.Options as AceApplicationOptions;
            if ((m_Options != null) && m_Options.IsInternetCore)
            {
                UpdateInterval = 5000;
            }

            CoreClient.Instance.RegisterCoreClientUser(this);

            // A background thread, so it does not keep the process alive at exit.
            m_UpdThread = new Thread(DoGetUpdates);
            m_UpdThread.IsBackground = true;
            m_UpdThread.Name = "AceMessagesManagerThread";
            m_UpdThread.Start();
        }

        /// <summary>
        /// Ends the worker with Thread.Abort; does nothing if Initialize has not created a thread
        /// yet.
        /// </summary>
        public void StopUpdate()
        {
            if (m_UpdThread != null)
            {
                m_UpdThread.Abort();
            }
        }

        /// <summary>
        /// Returns early if the RSS url is unchanged. Otherwise it stores the new url, aborts the
        /// current client and reports Disconnected, so the worker's next pass sees a non-Opened
        /// client and reconnects. Set wakes the worker now instead of after UpdateInterval.
        /// </summary>
        public void OnConnected()
        {
            Logger.WriteVerbose("AceMessagesManager: Core connected");
            string rssUrl = CoreClient.Instance.GetRssUrl();
            if (rssUrl == m_RssUrl)
            {
                return;
            }

            Logger.WriteVerbose("AceMessagesManager: Core new RSS url: {0} [was {1}]", rssUrl, m_RssUrl);

            m_RssUrl = rssUrl;
            if (m_ServiceClient != null)
            {
                m_ServiceClient.Abort();
                SetState(AceMessagesManagerState.Disconnected);
            }

            m_DoGetUpdatesWait.Set();
        }

        /// <summary>
        /// Intentionally empty: permission changes need no action here.
        /// </summary>
        public void OnPermissions()
        {
        }
        private bool InitWcfService()
        {
            m_RssUrl = CoreClient.Instance.GetRssUrl();
            if (string.IsNullOrEmpty(m_RssUrl))
            {
                return false;
            }

            // True only when no client existed before this call. Errors are logged and shown to
            // the user only in that case, so repeated reconnect failures stay silent.
            bool InitErr = (m_ServiceClient == null);

            string url = m_RssUrl + "/Lanralin/Rss/Mesg";
            if (m_RssUrl.ToLower().IndexOf("net.tcp") < 0)
            {
                url = "net.tcp://" + url;
            }
            try
            {
                EndpointAddress ea = new EndpointAddress(url);
                // TCP binding with no security and no reliable session; buffer, message and string
                // quotas are raised to Int32.MaxValue so large message lists are not rejected.
                NetTcpBinding b = new NetTcpBinding(SecurityMode.None, false);
                b.MaxBufferSize = Int32.MaxValue;
                b.MaxReceivedMessageSize = Int32.MaxValue;
                b.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;

                Logger.WriteInfo("Try open channel to LanralinRssServer: {0} ", ea.Uri.AbsoluteUri);

                m_ServiceClient = new MessageServiceClient(b, ea);

                // Raises the serializer's object-graph limit on every contract operation. This has
                // to happen before Open, while the endpoint description can still be changed.
                OperationDescriptionCollection dealROpColl = m_ServiceClient.Endpoint.Contract.Operations;
                foreach (OperationDescription op in dealROpColl)
                {
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>().MaxItemsInObjectGraph = Int32.MaxValue;
                }

                m_ServiceClient.Open();

                Logger.WriteInfo("Connected successfully");
                return true;
            }
            catch (Exception ex)
            {
                if (InitErr)
                {
                    Logger.WriteException(ex, "Init Rss: Failed to load Rss Service");
                    ShowErrorMessage("החיבור להודעות ה RSS נכשל" + Environment.NewLine + "אנא פנה לתמיכה 03-5550100");
                }
            }

            return false;
        }

        /// <summary>
        /// Called from the worker thread, so when AceBar exists and needs invoking, the call
        /// re-enters itself on the UI thread through BeginInvoke. Otherwise the box is shown on the
        /// current thread.
        /// </summary>
        private void ShowErrorMessage(string err)
        {
            if (MziGui.Application.AceBar != null && !MziGui.Application.AceBar.IsDisposed &&
                MziGui.Application.AceBar.InvokeRequired)
            {
                Action act = () => ShowErrorMessage(err);
                MziGui.Application.AceBar.BeginInvoke(act);
            }
            else
            {
                AceMessageBox.Show("חיבור RSS", err);
            }
        }

        /// <summary>
        /// Worker loop. Each pass reconnects if needed, refreshes source info, polls every
        /// listener, and then waits. It returns only when the tree cannot be loaded after
        /// connecting.
        /// </summary>
        private void DoGetUpdates()
        {
            while (true)
            {
                // A missing client or one in any state other than Opened, such as Faulted or
                // Closed, triggers a full reconnect.
                if (m_ServiceClient == null || m_ServiceClient.State != CommunicationState.Opened)
                {
                    SetState(AceMessagesManagerState.Disconnected);
                    if (m_ServiceClient != null)
                    {
                        // Aborts the old channel before InitWcfService replaces the field,
                        // releasing it even when faulted.
                        m_ServiceClient.Abort();
                    }
                    if (InitWcfService())
                    {
                        // The tree is reloaded after every successful reconnect; if loading fails,
                        // the thread ends for good with state NonFuctional.
                        if (LoadSourcesTree(false))
                        {
                            Logger.WriteInfo("AceMessagesManager: RSS service initialize ok");
                            SetState(AceMessagesManagerState.Active);
                        }
                        else
                        {
                            SetState(AceMessagesManagerState.NonFuctional);
                            return;
                        }

                    }
                    else
                    {
                        // Retry delay in seconds: 10 when a url is known but connecting failed, 60
                        // when CoreClient has no url yet. OnConnected or a new listener can end
                        // the wait early.
                        int interval = 10;
                        if (string.IsNullOrEmpty(m_RssUrl))
                        {
                            interval = 60;
                        }
                        Logger.WriteError("AceMessagesManager: fail to initialize RSS service");
                        m_DoGetUpdatesWait.WaitOne(interval * 1000);
                        continue;
                    }
                }

                try
                {
                    //updating data from server
                    
                    GetSourcesInfo();

                    // Works on a copy, so the slow server calls below run without holding the lock
                    // while UI threads register or unregister listeners.
                    Dictionary<IAceMessagesListener, LanralinMessageRequest> listeners = null;
                    using (TimedLock l = TimedLock.Lock(m_MessagesListeners))
                    {
                        listeners = new Dictionary<IAceMessagesListener, LanralinMessageRequest>(m_MessagesListeners);
                    }

                    foreach (var kvp in listeners)
                    {
                        IAceMessagesListener listener = kvp.Key;
                        LanralinMessageRequest request = kvp.Value;

                        // A listener without a server-side request id gets one first; if that
                        // fails, it is skipped and retried on the next pass.
                        if (listener.MessagesRequestId == null)
                        {

                            listener.MessagesRequestId = GetMessagesRequestId(request);
                            if (listener.MessagesRequestId == null)
                            {
                                continue;
                            }
                        }
                        String rid = listener.MessagesRequestId;
                        // rid is passed by ref; GetMessagesUpdates sets it to null when the server
                        // no longer knows the id, which clears the listener's id so the next pass
                        // requests a new one.
                        List<LanralinMessage> updates = GetMessagesUpdates(ref rid);
                        if (rid == null)
                        {
                            listener.MessagesRequestId = null;
                        }
                        else if (listener.TotalRefreshRequest || (updates != null && updates.Count != 0))
                        {
                            using (TimedLock l = TimedLock.Lock(m_MessagesListeners))
                            {
                                // A Control being disposed gets nothing; continue still leaves the
                                // using block and releases the lock.
                                if ((listener is Control) && ((Control)listener).Disposing)
                                {
                                    continue;
                                }

                                LanralinMessageRequest thisRequest;
                                // While the server call ran, the listener may have been
                                // unregistered or re-registered with another query. The id then
                                // belongs to an old query, so it is cleared and the result
                                // dropped. Requests are compared by their ToString text.
                                if (!m_MessagesListeners.TryGetValue(listener, out thisRequest) || thisRequest == null || !EqualsRequest(thisRequest, request))
                                {
                                    listener.MessagesRequestId = null;
                                    continue;
                                }

                            }
                            // Called on the worker thread, after the lock is released.
                            listener.OnMessagesRefresh(updates);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in a pass is logged and the loop goes on to wait; the
                    // client-state check at the top of the next pass decides whether to reconnect.
                    Logger.WriteException(ex, "Failed to get data from LanralinRssServer");
                }
                m_DoGetUpdatesWait.WaitOne(UpdateInterval);
            }
        }

        /// <summary>
        /// Two requests count as equal when their string forms match exactly.
        /// </summary>
        private bool EqualsRequest(LanralinMessageRequest req1, LanralinMessageRequest req2)
        {
            return req1.ToString().Equals(req2.ToString());
        }

        /// <summary>
        /// Source ids are joined with commas, so [3, 7] becomes "3,7". A null reply, a reply
        /// starting with "!error!", or an exception all yield null.
        /// </summary>
        private String GetMessagesRequestId(LanralinMessageRequest request)
        {
            try
            {
                String sourcesString = string.Join(",", request.SourcesIds);
                String mesgSesionId = m_ServiceClient.GetMessagesRequestId(m_UserId, 
                    sourcesString,
                    request.DaysBack, request.TopN, request.ReadFilter, 
                    request.SecSymbols, request.FilterByString, request.BodyLength, request.LastMessageId, 
                    0);
                if (mesgSesionId == null || mesgSesionId.StartsWith("!error!"))
                {
                    Logger.WriteError("Failed to get message for request {0} - {1}", request, mesgSesionId ?? "");
                    return null;
                }
                return mesgSesionId;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, String.Format("Failed to get message for request {0}", request));
                return null;
            }
        }

        /// <summary>
        /// Sends the pending read marks with the update call. The cache is drained under lock and
        /// split into two lists: {5:true, 8:false, 9:true} gives readN "5,9" and unreadN "8". Both
        /// stay null when nothing is pending.
        /// </summary>
        private List<LanralinMessage> GetMessagesUpdates(ref String requestId)
        {
            try
            {
                Dictionary<int, bool> mrcCopy = null;
                lock (m_MessagesReadCache)
                {
                    if (m_MessagesReadCache.Count > 0)
                    {
                        mrcCopy = new Dictionary<int,bool>(m_MessagesReadCache);
                        m_MessagesReadCache.Clear();
                    }
                }

                String readN = null, unreadN = null;
                if (mrcCopy != null)
                {
                    readN = string.Join(",", mrcCopy.Where(x => x.Value == true)
                                            .Select(y => y.Key));
                    unreadN = string.Join(",", mrcCopy.Where(x => x.Value == false)
                                            .Select(y => y.Key));
                }

                LanralinMessagesResult res = m_ServiceClient.GetMessagesRequestUpdates(requestId, readN, unreadN);

                // On a server error the drained marks are put back, except for ids marked again in
                // the meantime, whose newer value wins.
                if (!string.IsNullOrEmpty(res.Error))
                {
                    if (mrcCopy != null)
                    {
                        lock (m_MessagesReadCache)
                        {
                            foreach (KeyValuePair<int, bool> kvp in mrcCopy)
                            {
                                if (!m_MessagesReadCache.ContainsKey(kvp.Key))
                                {
                                    m_MessagesReadCache.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }

                    }
                   // This error prefix means the request id is no longer valid; nulling it tells
                   // the caller to request a fresh id.
                   if (res.Error.StartsWith( "!error!RssReqId"))
                   {
                       requestId = null;
                   }
                   Logger.WriteError("Failed to get message for requestId {0} - {1}", requestId == null ? "no id" : requestId, res.Error);
                   return null;
                }
                // Returns null on a server error or an exception, and the server's list otherwise.
                return res.Messages;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, String.Format("Failed to get message for request {0}", requestId));
                return null;
            }
        }

        /// <summary>
        /// Raises no event when the state is unchanged; returns the resulting state.
        /// </summary>
        private AceMessagesManagerState SetState(AceMessagesManagerState state)
        {
            if (state == State)
            {
                return State;
            }

            State = state;

            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }

            return State;
        }

        /// <summary>
        /// Compares each server source with the local one of the same id, ignoring ids not in
        /// m_SourcesById. A caption or url change updates the local object, notifies source
        /// listeners and rebuilds the name map. Returns true if any source changed, and false when
        /// throttled, when there is no list, or when nothing changed.
        /// </summary>
        private bool GetSourcesInfo()
        {
            DateTime now = DateTime.Now;
            if (now - lastCheck < TimeSpan.FromSeconds(1))
            {
                return false;
            }
            lastCheck = now;

            List<LanralinMessageSource> srcs = m_ServiceClient.GetSources(null);
            if (srcs == null)
            {
                return false;
            }
            bool hasCaptionUpdate = false;
            foreach (LanralinMessageSource src in srcs)
            {
                AceMessageSource aceSrc;
                if (m_SourcesById.TryGetValue(src.Id, out aceSrc))
                {
                    bool thisSrcCaptionUpdate = false;
                    if (String.Compare(aceSrc.Caption, src.Caption) != 0)
                    {
                        aceSrc.Caption = src.Caption;
                        thisSrcCaptionUpdate = true;
                    }

                    if (String.Compare(aceSrc.Url, src.Url) != 0)
                    {
                        aceSrc.Url = src.Url;
                        thisSrcCaptionUpdate = true;
                    }
                    if (thisSrcCaptionUpdate)
                    {
                        using (TimedLock l = TimedLock.Lock(m_SourceListeners))
                        {
                            foreach (IAceMessageSourceListener mgr in m_SourceListeners)
                            {
                                mgr.OnSourceInfoChanged(aceSrc);
                            }
                        }
                        hasCaptionUpdate = thisSrcCaptionUpdate;
                        // The name map is keyed by caption, so it must be rebuilt after a caption
                        // changes.
                        BuildSourceName2Id();
                    }
                }
            }
            return hasCaptionUpdate;
        }

        /// <summary>
        /// Reports through SystemMessage instead of a modal box.
        /// </summary>
        public static void DisplayErrorMessage(String err)
        {
            SystemMessage.PublishError("שרת הודעות", err);
        }

        /// <summary>
        /// Resolves the user id on first use and can first ask the server to reset the user's tree
        /// to defaults. It then fetches the tree XML and rebuilds the local tree under the
        /// root-group lock. Returns false on empty XML, a parse error or any exception, which is
        /// published through SystemMessage.
        /// </summary>
        private bool LoadSourcesTree(bool setToDefaults)
        {
            try
            {
                if (m_UserId == -1)
                {
                    SetUserId();
                }

                XmlReader reader = null;

                string xmlSource = null;
                if (setToDefaults)
                {
                    xmlSource = m_ServiceClient.SetUserDefaultFeedsTree(m_UserId);
                }
                xmlSource = m_ServiceClient.GetUserSourcesTree(m_UserId);
                if (String.IsNullOrEmpty(xmlSource))
                {
                    Logger.WriteError("Failed to load feed tree xml from db - no data?");
                    return false;
                }

                reader = XmlReader.Create(new StringReader(xmlSource));
                using (TimedLock l = TimedLock.Lock(m_SourcesRootGroup))
                {
                    string parsingError = SetSourcesFromXml(reader);
                    if (!String.IsNullOrEmpty(parsingError) || m_SourcesRootGroup == null)
                    {
                        Logger.WriteError("Failed to load feed tree xml from db -" + parsingError);
                        return false;
                    }
                }
                return true;//true only if loaded sources from db  (even if user doesnt have sources)
            }
            catch (Exception ex)
            {
                SystemMessage.PublishException("Init Rss", ex, "Failed to Init");
                return false;
            }
        }

        private void SetUserId()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            String userName = principal.Identity.Name;
            m_UserId = m_ServiceClient.GetUserId(userName);

            if (m_UserId <= 0)
            {
                m_UserId = m_ServiceClient.AddUser(userName);
                if (m_UserId <= 0)
                {
                    throw new Exception("Unable to add new user to LanralinRssServer: " + userName);
                }
                else
                {
                    Logger.WriteInfo("Add new rss user- {0}", userName);
                }
            }

        }

        /// <summary>
        /// Clears the id map and the root's children, then rebuilds the tree by streaming the XML.
        /// The root group takes the Value of the first node read as its Name. Returns null on
        /// success and an error text otherwise.
        /// </summary>
        private string SetSourcesFromXml(XmlReader reader)
        {
            m_SourcesById.Clear();
            m_SourcesRootGroup.Sources.Clear();
            m_SourcesRootGroup.SubGroups.Clear();
            if (!reader.Read())
            {
                return " Bad or empty xml";
            }
            m_SourcesRootGroup.Name = reader.Value;
            // Holds the enclosing groups. A non-empty Group element pushes the current group and
            // descends into it, and its end tag pops back out. Example: <Rss><Group
            // Name="A"><RssFeed Id="4"/></Group><RssFeed Id="9"/></Rss> puts source 4 in group A
            // and source 9 directly under the root.
            Stack<AceMessagesSourcesGroup> lastGroups = new Stack<AceMessagesSourcesGroup>();
            AceMessagesSourcesGroup sourceGroup = m_SourcesRootGroup;
            while (reader.Read())
            {
                String nodeName = reader.LocalName;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (String.Compare(nodeName, "Group", true) == 0)
                    {
                        // The type defaults to Feed; only the exact attribute value "InfoPage"
                        // changes it.
                        LanralinMessageType feedType = LanralinMessageType.Feed;
                        String typeAttr = reader.GetAttribute("Type");
                        if (!String.IsNullOrEmpty(typeAttr))
                        {
                            if (typeAttr == "InfoPage")
                            {
                                feedType = LanralinMessageType.InfoPage;
                            }
                        }
                        nodeName = reader.GetAttribute("Name");
                        AceMessagesSourcesGroup group = new AceMessagesSourcesGroup(nodeName, feedType);
                        sourceGroup.SubGroups.Add(group);

                        // An empty <Group/> has no end tag, so it is added but never entered.
                        if (!reader.IsEmptyElement)
                        {
                            lastGroups.Push(sourceGroup);
                            sourceGroup = group;
                        }
                    }
                    else if (String.Compare(nodeName, "RssFeed", true) == 0)
                    {
                        if (!reader.MoveToAttribute("Id"))
                        {
                            return "Missing critical attribute - Id ";
                        }

                        // A non-numeric Id throws here; LoadSourcesTree catches the exception.
                        int id = Convert.ToInt32(reader.Value);

                        // One server call per feed element; ids the server does not return are
                        // left out of the tree.
                        LanralinMessageSource source = m_ServiceClient.GetSource(id);
                        if (source != null)
                        {
                            using (TimedLock tl = TimedLock.Lock(m_SourcesById))
                            {
                                // A source listed in several groups shares one AceMessageSource
                                // object.
                                if (!m_SourcesById.ContainsKey(source.Id))
                                {
                                    m_SourcesById.Add(source.Id, new AceMessageSource(source));
                                }
                                sourceGroup.Sources.Add(m_SourcesById[source.Id]);
                            }
                        }
                    }
                }

                // The Count check keeps the root as the current group if end tags outnumber start
                // tags.
                if (reader.NodeType == XmlNodeType.EndElement &&
                    String.Compare(nodeName, "Group", true) == 0 && lastGroups.Count > 0)
                {
                    sourceGroup = lastGroups.Pop();
                }
            }
            using (TimedLock tl = TimedLock.Lock(m_SourcesById))
            {
                BuildSourceName2Id();
            }
            return null;
        }

        /// <summary>
        /// Resets the user's tree to the server defaults and reloads it; the boolean result is not
        /// passed to the caller.
        /// </summary>
        public void ReloadDefaults()
        {
            LoadSourcesTree(true);
        }

        /// <summary>
        /// Accepts either a "MessageType:Caption" key or a numeric id string; the name map is
        /// checked first. Example: "42" matches no name key, parses to 42 and is looked up by id.
        /// Returns null when neither route finds a source.
        /// </summary>
        public AceMessageSource GetMessageSource(String idOrSymbol)
        {
            if (m_SourcesById == null || String.IsNullOrEmpty(idOrSymbol))
            {
                return null;
            }
            int id;
            using (TimedLock tl = TimedLock.Lock(m_SourcesById))
            {
                if (!m_SrcName2Id.TryGetValue(idOrSymbol, out id))
                {
                    if (!int.TryParse(idOrSymbol, out id))
                    {
                        return null;
                    }
                }

                AceMessageSource source;
                if (!m_SourcesById.TryGetValue(id, out source))
                {
                    return null;
                }
                return source;
            }
        }

        /// <summary>
        /// Rebuilds the map from scratch; two sources with the same type and caption share one key,
        /// and the one enumerated last wins.
        /// </summary>
        private void BuildSourceName2Id()
        {
            m_SrcName2Id.Clear();
            foreach (LanralinMessageSource src in m_SourcesById.Values)
            {
                m_SrcName2Id[string.Format("{0}:{1}", src.MessageType, src.Caption)] = src.Id;
            }
        }

        /// <summary>
        /// Creates a Feed source on the server. A null reply, or one typed Root, counts as failure,
        /// and in that case its Caption is logged as the error text. The new source is not placed
        /// in any group; the tree is saved separately through UpdateFeedsTree.
        /// </summary>
        public AceMessageSource AddSource(String caption, String url)
        {
            LanralinMessageSource src = m_ServiceClient.AddSource(m_UserId, LanralinMessageType.Feed, caption, url);

            if (src == null || src.MessageType == LanralinMessageType.Root)
            {
                DisplayErrorMessage(CommonError);
                if (src != null)
                {
                    Logger.WriteError("Rss: error: {0}", src.Caption);
                }
                return null;
            }

            AceMessageSource aceSource;
            using (TimedLock tl = TimedLock.Lock(m_SourcesById))
            {
                if (!m_SourcesById.ContainsKey(src.Id))
                {
                    m_SourcesById.Add(src.Id, new AceMessageSource(src));
                }
                BuildSourceName2Id();
                aceSource = m_SourcesById[src.Id];
            }

            return aceSource;
        }

        /// <summary>
        /// Ignores unknown sources. The local entry is removed only after the server reports
        /// success, and SourceRemoved is raised after the lock is released. Group membership is not
        /// changed here.
        /// </summary>
        public void DeleteSource(AceMessageSource source)
        {
            using (TimedLock tl = TimedLock.Lock(m_SourcesById))
            {
                if (!m_SourcesById.ContainsKey(source.Id))
                {
                    return;
                }

                string err = m_ServiceClient.DeleteSource(m_UserId, source.Id);
                if (!string.IsNullOrEmpty(err))
                {
                    Logger.WriteError("Failed to delete source in rss service: " + err);
                    DisplayErrorMessage(CommonError);
                    return;
                }
                m_SourcesById.Remove(source.Id);

                BuildSourceName2Id();
            }
            OnSourceRemoved(source);
        }

        public void EditSource(AceMessageSource source, String caption, String url)
        {
            using (TimedLock tl = TimedLock.Lock(m_SourcesById))
            {
                if (!m_SourcesById.ContainsKey(source.Id))
                {
                    return;
                }
            }
            // The server call runs outside the lock; on success only the caption is copied to the
            // local object.
            string err = m_ServiceClient.EditSource(m_UserId, source.Id, caption, url);

            if (!string.IsNullOrEmpty(err))
            {
                Logger.WriteError("Cannot modify source in rss service: " + err);
                DisplayErrorMessage(CommonError);
                return;
            }
            using (TimedLock tl = TimedLock.Lock(m_SourcesById))
            {
                m_SourcesById[source.Id].Caption = caption;
                BuildSourceName2Id();
            }
        }

        /// <summary>
        /// Replaces the local root with the given tree, serializes it and saves it for the user.
        /// The local root stays replaced even when the save fails.
        /// </summary>
        public void UpdateFeedsTree(AceMessagesSourcesGroup rootGroup)
        {
            if (rootGroup == null)
            {
                return;
            }

            m_SourcesRootGroup = rootGroup;

            // The root group's children go straight under an "Rss" element with no Name attribute.
            // That is the same shape SetSourcesFromXml reads, for example <Rss><Group
            // Name="A"><RssFeed Id="4" /></Group></Rss>.
            XElement rootEl = new XElement("Rss");
            XElement sourcesXml = GetGroupAsXmlElement(m_SourcesRootGroup, rootEl);
            if (sourcesXml == null || sourcesXml.Value == null)
            {
                Logger.WriteError("Failed to save user rss tree");
                DisplayErrorMessage(CommonError);
                return;
            }

            bool succeed = m_ServiceClient.SaveUserFeedsTree(m_UserId, sourcesXml.ToString());
            if (!succeed)
            {
                Logger.WriteError("RSS Manager: fail to update feeds tree");
                DisplayErrorMessage(CommonError);
            }
        }

        /// <summary>
        /// Recursive, writing subgroups before sources at each level. A group's feed type is not
        /// written, so it is not saved.
        /// </summary>
        private XElement GetGroupAsXmlElement(AceMessagesSourcesGroup group, XElement rootEl = null)
        {
            XElement el = rootEl;
            if (el == null)
            {
                el = new XElement("Group", new XAttribute("Name", group.Name));
            }
            foreach (AceMessagesSourcesGroup g in group.SubGroups)
            {
                el.Add(GetGroupAsXmlElement(g));
            }
            foreach (var src in group.Sources)
            {
                el.Add(new XElement("RssFeed", (new XAttribute("Id", src.Id))));
            }
            return el;
        }

        /// <summary>
        /// Listeners added here get OnSourceInfoChanged calls from the worker thread.
        /// </summary>
        internal void RegisterSourceUser(IAceMessageSourceListener sourcesListener)
        {
            using (TimedLock tl = TimedLock.Lock(m_SourceListeners))
            {
                m_SourceListeners.Add(sourcesListener);
            }
        }

        internal void UnregisterSourceUser(IAceMessageSourceListener sourcesListener)
        {
             using (TimedLock tl = TimedLock.Lock(m_SourceListeners))
            {
                m_SourceListeners.Remove(sourcesListener);
            }
        }

        /// <summary>
        /// Null is ignored. Registering an existing listener again replaces its request and clears
        /// its id, so a new server query is made. A Control listener unregisters itself when
        /// disposed. Set wakes the worker for an immediate first fetch.
        /// </summary>
        public void RegisterMessagesListener(IAceMessagesListener listener, LanralinMessageRequest request)
        {
            if (listener == null)
            {
                return;
            }
            using (TimedLock tl = TimedLock.Lock(m_MessagesListeners))
            {
                Control ctrlListener = listener as Control;
                if (ctrlListener != null)
                {
                    ctrlListener.Disposed += HandleListenerDisposed;
                }
                listener.MessagesRequestId = null;
                m_MessagesListeners[listener] = request;
            }
            m_DoGetUpdatesWait.Set();
        }


        /// <summary>
        /// Closes the server-side request first, only logging a failure, then removes the listener
        /// and its Disposed handler. MessagesRequestId is left as it was.
        /// </summary>
        public virtual void UnRegisterMessagesListener(IAceMessagesListener listener)
        {
            if (listener.MessagesRequestId != null)
            {
                try
                {
                    m_ServiceClient.CloseMessagesRequest(listener.MessagesRequestId);
                }
                catch (Exception ex)
                {
                    Logger.WriteException(ex, String.Format("Failed to close messages request {0}", listener.MessagesRequestId));
                }
            }
            using (TimedLock tl = TimedLock.Lock(m_MessagesListeners))
            {
                Control ctrlListener = listener as Control;
                if (ctrlListener != null)
                {
                    ctrlListener.Disposed -= HandleListenerDisposed;
                }
                m_MessagesListeners.Remove(listener);
            }
        }

        /// <summary>
        /// One-shot query with no request id, taking the same request fields as
        /// GetMessagesRequestId. Returns null on a server error or an exception.
        /// </summary>
        private List<LanralinMessage> GetMessages(LanralinMessageRequest request)
        {
            try
            {
                String sourcesString = string.Join(",", request.SourcesIds);
                LanralinMessagesResult res = m_ServiceClient.GetMessages(m_UserId, sourcesString,
                    request.DaysBack, request.TopN, request.ReadFilter, 
                    request.SecSymbols, request.FilterByString, request.BodyLength, request.LastMessageId);
                if (!string.IsNullOrEmpty(res.Error))
                {
                    Logger.WriteError("Failed to get message for request {0} - {1}", request, res.Error);
                    return null;
                }
                return res.Messages;
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, String.Format("Failed to get message for request {0}", request));
                return null;
            }
        }

        /// <summary>
        /// Calls the listener back synchronously, on the calling thread, with the message body as
        /// HTML; it is virtual, so a subclass can override it.
        /// </summary>
        public virtual void BeginGettingMessageHtml(IAceMessagesListener listener, LanralinMessage message)
        {
            listener.OnMessageHtmlTextReceived(message, message.GetBodyAsHtml());
        }

        /// <summary>
        /// Sets the flag on each message at once and queues it in the cache. The server receives
        /// the marks with the next GetMessagesUpdates call for any listener. A null or empty list
        /// is ignored.
        /// </summary>
        public void MarkMessages(List<LanralinMessage> messagesToMark, bool read)
        {
            if (messagesToMark == null || messagesToMark.Count == 0)
            {
                return;
            }
            using (TimedLock l = TimedLock.Lock(m_MessagesReadCache))
            {
                foreach (LanralinMessage message in messagesToMark)
                {
                    message.Read = read;
                    m_MessagesReadCache[message.Id] = read;
                }
            }
        }
        /// <summary>
        /// Wraps a single message in a list for MarkMessages.
        /// </summary>
        internal void MarkMessage(LanralinMessage messageToMark, bool read)
        {
            List<LanralinMessage> list = new List<LanralinMessage>();
            list.Add(messageToMark);
            MarkMessages(list, read);
        }

        /// <summary>
        /// Detaches from the disposed Control, then unregisters it, closing its server request.
        /// </summary>
        private void HandleListenerDisposed(object sender, EventArgs e)
        {
            Control ctrlListener = sender as Control;
            if (ctrlListener != null)
            {
                ctrlListener.Disposed -= HandleListenerDisposed;
            }
            IAceMessagesListener listener = sender as IAceMessagesListener;
            if (listener != null)
            {
                UnRegisterMessagesListener(listener);
            }
        }

        protected void OnMessagesPerItemCountChanged()
        {
            if (MessagesPerItemCountChanged != null)
            {
                MessagesPerItemCountChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe on another thread between the
        /// check and the call cannot leave it null. A null source is not reported.
        /// </summary>
        protected void OnSourceRemoved(AceMessageSource removedSource)
        {
            LanralinMessageSourceRemovedHandler handler = SourceRemoved;
            if (handler != null && removedSource != null)
            {
                handler(this, new AceMessageSourceRemovedEventArgs(removedSource));
            }
        }

        /// <summary>
        /// Returns every source the server offers, each wrapped in a new AceMessageSource rather
        /// than the shared objects in m_SourcesById. Unlike GetSourcesInfo, this call is not
        /// throttled.
        /// </summary>
        public List<AceMessageSource> GetAvailableSources()
        {
            List<AceMessageSource> feeds = new List<AceMessageSource>();
            List<LanralinMessageSource> availableFeeds = m_ServiceClient.GetSources(null);
            foreach (LanralinMessageSource af in availableFeeds)
            {
                feeds.Add(new AceMessageSource(af));
            }
            return feeds;
        }
    }
}
