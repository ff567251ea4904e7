/*
 * Base class for real-time data controls that each own one ClientCluster registered with the
 * shared CoreClient. On top of that cluster it adds drag-and-drop, right-click drop menus, title
 * captions, account contexts, item syncing and bridges between controls. The constructor takes the
 * CoreClient singleton, creates and registers the cluster, and hooks DragOver and DragDrop on the
 * control tree; Dispose clears every sync link and unregisters both. A drop goes HandleDragOver,
 * then HandleDragDrop, then DropItems, DropFields or the Context setter, which change the cluster
 * and usually request a new cluster id and raise OnClusterChanged. Values spread through
 * SyncManager under the article, bridge and account sync names. Layout state is saved in
 * GetXmlElement and read back in LoadFromElement and InternalLoadFromElement, with the active item
 * and bridge ids held as pending until the control is active and connected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Linq;
using Solvelin.Ace;
using Lanralin;
using Lanralin.CoreClient;
using Lanralin.Core;
using Lanralin.Misc;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
    public class AceRTControlBase : AceControlBase, IClusterUser, ICoreClientBase, ILanralinSyncable, IChoosableControl
    {
        /// <summary>
        /// Set from the CoreClient singleton in the constructor; it stays null in design mode, so
        /// almost every other member assumes a running application.
        /// </summary>
        private ICoreClient m_CoreClient;
        /// <summary>
        /// The cluster this control owns. The Cluster setter requires its Owner to be this control
        /// and keeps it registered with the core client; Dispose unregisters it and sets the field
        /// to null.
        /// </summary>
        private ClientCluster m_Cluster;
        private ItemType m_ItemType = ItemType.All;
        /// <summary>
        /// When false, GetTitleCaption returns an empty string, so the caption carries no item
        /// links.
        /// </summary>
        protected bool m_SupportItems = true;
        /// <summary>
        /// Gates account support: SupportAccount exposes it, LinkAccount reports NoLink while it is
        /// false, and the account drop menu, title link and account sync all check it.
        /// </summary>
        protected bool m_SupportAccount = false;
        /// <summary>
        /// Null means "not set by the user": the getter then falls back to the application option,
        /// and GetXmlElement removes the saved attribute so the fallback survives a save and
        /// reload.
        /// </summary>
        private double? m_HighlightTime = null;
        private AceRTControlBase m_ControlToStyle;
        /// <summary>
        /// Set during DragOver when the right mouse button is held, and read by HandleDragDrop to
        /// open the drop menu instead of dropping directly. It is reset on every DragOver, so it
        /// reflects the last hover.
        /// </summary>
        private bool m_RightMouseDrop;
        /// <summary>
        /// Effect reported for an accepted drag when no modifier-key combination in HandleDragOver
        /// overrides it.
        /// </summary>
        private DragDropEffects m_DefaultDragDropEffect = DragDropEffects.Copy;
        private string m_ClusterFileName;
        /// <summary>
        /// Ids of bridge destinations read from a saved layout. SetBridgesfromLayout turns the ids
        /// it can resolve into bridge syncs and removes them; ids whose control does not exist yet
        /// stay pending for the next activation.
        /// </summary>
        private HashSet<string> m_PendingBridges = new HashSet<string>();

        public AceRTControlBase()
        {
            // In the designer nothing is created or registered and no drag handlers are attached,
            // so m_CoreClient and m_Cluster stay null.
            if (InDesignMode)
                return;

            m_CoreClient = Lanralin.CoreClient.CoreClient.Instance;
            // The empty query gives an empty cluster owned by this control, which satisfies the
            // owner rule the Cluster setter enforces.
            m_Cluster = m_CoreClient.CreateCluster(string.Empty, this);
            CoreClient.RegisterCoreClientUser(this);

            if (m_Cluster != null)
                m_CoreClient.RegisterCluster(m_Cluster, false);

            // Handlers are attached to this control and, recursively, to every child present at
            // this moment; children added later do not receive them.
            SetDragOverEvent(this, true);
            SetDragDropEvent(this, true);
        }
                
        protected ICoreClient CoreClient { get { return m_CoreClient; } }

        /// <summary>
        /// Replacing the cluster unregisters the old one and registers the new one while holding
        /// the core client's SyncObject, so the core never sees both or neither half-way.
        /// </summary>
        public virtual ClientCluster Cluster
        {
            get { return m_Cluster;}
            set
            {
                if (m_Cluster == value)
                    return;

                lock (m_CoreClient.SyncObject)
                {
                    if (m_Cluster != null)
                        m_CoreClient.UnRegisterCluster(m_Cluster);

                    m_Cluster = value;

                    if (m_Cluster != null)
                    {
                        // A cluster created for another control is rejected here; clusters meant
                        // for this control must be created with this control as owner, as Clone
                        // and LoadClusterFromElement do.
                        if (m_Cluster.Owner != this)
                        {
                            string msg = "AceRTControlBase Cluster: invalid owner";
                            Logger.WriteError(msg);
                            throw new AceException(msg);
                        }
                        m_CoreClient.RegisterCluster(m_Cluster, false);
                    }
                }
                // Raised outside the lock, so handlers that reach back into the core client do not
                // run while the SyncObject is held.
                OnClusterChanged();
            }
        }

        public virtual Context Context
        {
            get
            {
                if (m_Cluster == null)
                    return null;
                return m_Cluster.Context;
            }
            // Contexts are compared by Symbol only: setting a new Context whose Symbol equals the
            // current one is ignored, as is null over null. With no cluster the value is dropped
            // silently.
            set
            {
                if (Cluster == null)
                    return;
                Context ncx = value;
                if (ncx == null && Cluster.Context == null ||
                    ncx != null && Cluster.Context != null && Cluster.Context.Symbol == ncx.Symbol)
                    return;

                m_Cluster.Context = ncx;

                // A non-empty context on an empty multi-item cluster seeds the '#' element, the
                // one RemoveAccountFromCluster treats as a special account item, so the cluster is
                // not left empty. Single-item controls are never seeded.
                if (!IsEmptyContext(ncx) && m_Cluster.Elements.Count == 0 && !IsSingleItem)
                {
                    m_Cluster.Add(new Item("#"));
                }

                // OnContextChanged runs first so the '#' elements carry the new account before a
                // new cluster id is requested. Then the caption and property listeners refresh,
                // and the account is pushed to the linked page or zone unless the link mode is
                // NoLink.
                OnContextChanged(ncx);
                Cluster.GetNewClusterId(true);
                OnClusterChanged();
                OnPropertyChanged();

                if (LinkAccount != LinkAccountsOptions.NoLink)
                    Sync(AceBase.AccountSyncName);
            }
        }

        /// <summary>
        /// A context counts as empty when it is null or its Symbol is null or empty, e.g. new
        /// Context(string.Empty).
        /// </summary>
        protected static bool IsEmptyContext(Context ctx) { return ctx == null || string.IsNullOrEmpty(ctx.Symbol); }

        /// <summary>
        /// Rebuilds the account part of the cluster for the chosen mode after removing any existing
        /// one. For example, [A + B] with HoldingsInCluster becomes [A + B &amp; #]. With
        /// PortfolioOnly, [A] becomes [A &amp; internal_nochain + #] and an empty cluster becomes
        /// just [#]. ClusterOnly only removes. Every path ends by requesting a new cluster id.
        /// </summary>
        protected void FixClusterFromContextType(ContextClusterType ctype)
        {
            switch (ctype)
            {
                // remove all special "account" items
                case ContextClusterType.ClusterOnly:
                    RemoveAccountFromCluster();
                    break;

                case ContextClusterType.HoldingsInCluster:
                    RemoveAccountFromCluster();
                    if (m_Cluster.Elements.Count > 0)
                    {
                        m_Cluster.Elements.Add(new ClusterElement("&", ClusterElementKind.Operator, null));
                        m_Cluster.Elements.Add(new ClusterElement("#", ClusterElementKind.Chain, null));
                    }
                    break;

                case ContextClusterType.PortfolioOnly:
                    RemoveAccountFromCluster();
                    if (m_Cluster.Elements.Count > 0)
                    {
                        m_Cluster.Elements.Add(new ClusterElement("&", ClusterElementKind.Operator, null));
                        m_Cluster.Elements.Add(new ClusterElement(NoChain, ClusterElementKind.Chain, null));
                        m_Cluster.Elements.Add(new ClusterElement("+", ClusterElementKind.Operator, null));
                    }
                    m_Cluster.Elements.Add(new ClusterElement("#", ClusterElementKind.Chain, null));
                    break;
            }
            m_Cluster.GetNewClusterId(true);
        }

        /// <summary>
        /// Marker chain symbol placed by the PortfolioOnly layout; RemoveAccountFromCluster
        /// recognises it and removes it together with the '&amp;' in front of it.
        /// </summary>
        const string NoChain = "internal_nochain";

        /// <summary>
        /// Removes every '#' element with the operator just before it, and every NoChain marker
        /// with its preceding '&amp;'. The index is moved back after each removal so nothing is
        /// skipped. Trace [A &amp; internal_nochain + #]: the marker at 2 removes the pair at 1..2,
        /// giving [A + #]; the '#' at 2 is removed, then the '+' now at 1, leaving [A].
        /// </summary>
        private void RemoveAccountFromCluster()
        {
            for( int idx = 0; idx < m_Cluster.Elements.Count; idx++ )
            {
                ClusterElement elem = m_Cluster.Elements[idx];
                if (elem.Symbol == "#")
                {
                    m_Cluster.Elements.RemoveAt(idx--);
                    // After the decrement, idx points at the element that was before the removed
                    // '#'. The idx > 0 test means an operator at position 0 is kept.
                    if (idx > 0 && m_Cluster.Elements[idx].Kind == ClusterElementKind.Operator)
                        m_Cluster.Elements.RemoveAt(idx--);
                }
                else if (elem.Symbol == NoChain && idx > 0 && m_Cluster.Elements[idx-1].Kind == ClusterElementKind.Operator && m_Cluster.Elements[idx-1].Symbol == "&")
                {
                    m_Cluster.Elements.RemoveRange(idx-1, 2);
                    idx -= 2;
                }
            }
        }

        /// <summary>
        /// Empty hooks here; derived controls that show account columns override them.
        /// </summary>
        protected virtual void RemoveAccountFields() { }

        protected virtual void AddAccountFields() { }

        /// <summary>
        /// A non-empty context string is normalised by the pattern, given a closing brace, and
        /// parsed by Cluster.ParseContext into a fresh Context. If parsing fails the field keeps
        /// its previous context and no new cluster id is requested; an empty string clears the
        /// field's context.
        /// </summary>
        public virtual void SetContext(FieldInfo fi, string context)
        {
            Context ctx = null;
            if( !string.IsNullOrEmpty(context) )
            {
                context -= (rx)@"^\s*\{(.*)\s*\}$" / "$1";
                context = context + "}";
                FCLexer lexer = new FCLexer(context);
                ctx = new Context(string.Empty);
                if (!Lanralin.Core.Cluster.ParseContext(ctx, lexer))
                    return;
            }
            fi.Context = ctx;
            Cluster.GetNewClusterId(true);
        }

        /// <summary>
        /// Single-item mode changes many paths: drops and related-item requests replace the one
        /// item, chooser changes must keep the same chain/item kind, and only this mode lets
        /// SetActiveItem rewrite the cluster.
        /// </summary>
        public bool IsSingleItem { get; set; }
        
        [DefaultValue(ItemType.All), Saveable]
        public ItemType ItemType 
        { 
            get { return m_ItemType; }
            protected set { m_ItemType = value; }
        }

        /// <summary>
        /// Exposes the m_SupportAccount flag that derived classes set.
        /// </summary>
        public bool SupportAccount { get { return m_SupportAccount; } }

        /// <summary>
        /// Resolves the Default option from the trading mode: any mode other than NoTrading opens
        /// the small order feed, and NoTrading opens the details control. Explicit options pass
        /// through unchanged.
        /// </summary>
        protected static FastOrderOptions.DoubleClickBehavior DoubleClickBehavior
        {
            get
            {
                var dcb = AceBase.ApplicationOptions.FastOrderOptions.doubleClickBehavior;
                if (dcb == FastOrderOptions.DoubleClickBehavior.Default)
                {
                    if (AceBase.ApplicationOptions.TradingMode != TradingModeOptions.NoTrading)
                        dcb = FastOrderOptions.DoubleClickBehavior.OpenOrderFeedSmallControl;
                    else
                        dcb = FastOrderOptions.DoubleClickBehavior.OpenDetailsControl;
                }
                return dcb;
            }
        }

        /// <summary>
        /// False whenever the trade helper is disconnected, whatever the option says; otherwise
        /// true for every behavior except OpenDetailsControl.
        /// </summary>
        protected static bool IsDoubleClickFastOrder 
        {
            get
            {
                if (!AceBase.TradeHelper.Connected)
                    return false;
                return DoubleClickBehavior != FastOrderOptions.DoubleClickBehavior.OpenDetailsControl;
            }
        }

        /// IClusterUser 

        public virtual void OnClusterId(string clusterId) { }

        /// <summary>
        /// Each change to the cluster's items is pushed to the sync partners through Sync().
        /// </summary>
        public virtual void OnClusterItemsChanged() { Sync(); }

        /// <summary>
        /// Article sync happens only while SyncToArticle is on, but bridge destinations are always
        /// updated.
        /// </summary>
        protected void Sync()
        {
            if (SyncToArticle)
                Sync(AceBase.ArticleSyncName);

            // Bridge sync
            Sync(AceBase.BridgeSyncName);
        }

        public virtual void OnClusterError(string err) { }

        /// <summary>
        /// A hierarchy change only needs the caption rebuilt, because the caption lists the
        /// cluster's names.
        /// </summary>
        public virtual void OnHierarchyChanged() { OnCaptionChanged(); }
        /// <summary>
        /// May be called off the UI thread. It then re-posts itself asynchronously to the AceBar
        /// thread and returns at once, so the checks below always run on the UI thread.
        /// </summary>
        public virtual void OnAccountName(string account)
        {
            if (MziGui.Application.AceBar.InvokeRequired)
            {
                Action done = () => OnAccountName(account);
                MziGui.Application.AceBar.BeginInvoke(done);
                return;
            }

            // Only the name of this control's own account refreshes the article text; other
            // accounts, a missing context, an inactive control and a disposed control are ignored.
            if (Context == null || Context["account"] != account)
                return;
            if (!ActiveStatus || IsDisposed)
                return;
            MziArticle article = MziArticle.GetArticle(this);
            if (article != null)
                article.RefreshText();
        }

        [Category("AceRT")]
        public event EventHandler ClusterChanged;
        /// <summary>
        /// The caption is rebuilt before the event so subscribers see the updated title.
        /// </summary>
        protected virtual void OnClusterChanged()
        {
            OnCaptionChanged();
            if (ClusterChanged != null)
                ClusterChanged(this, EventArgs.Empty);
        }

        public virtual void OnClusterUpdate(ClusterUpdates updates)
        {
        }

        /// <summary>
        /// Double-click opens the details dialog for the active item, which may be the pending item
        /// set while the control was inactive.
        /// </summary>
        protected override void HandleDoubleClick(object sender, EventArgs e)
        {
            var item = GetActiveItem();
            if (item != null) 
                ShowItemDialog(item);
        }

        /// <summary>
        /// Header rows are ignored. The time spent opening the details window is logged at verbose
        /// level in milliseconds.
        /// </summary>
        public virtual void ShowItemDialog(Item item, bool alt = false)
        {
            if (item == null || item is ItemHeader)
                return;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            DetailsWindow.Instance.Show(this, item, alt);
            sw.Stop();
            Logger.WriteVerbose("ShowItemDialog took {0}", sw.ElapsedMilliseconds);
        }

        // this is the default control to show when a skin is selected
        public AceRTControlBase ControlToStyle { get { return m_ControlToStyle ?? this; } set { m_ControlToStyle = value; } }

        /// <summary>
        /// Looks up the style in the current skin by this control's StyleID, passing the field
        /// symbol or null when no field is given.
        /// </summary>
        public DrawStyle GetDrawStyle(string elementsPath, Field field, string stance)
        {
            return AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this.StyleID, this, elementsPath, field != null ? field.Symbol : null, stance);
        }

        /// <summary>
        /// Shows the core client's display name for the active item, falling back to its symbol
        /// when the core has no name, and an empty string when there is no active item.
        /// </summary>
        public string CurrentItemName
        {
            get 
            {
                Item item = GetActiveItem();
                if (item == null) 
                    return string.Empty;
                
                var name = CoreClient.GetItemName( item.Symbol );
                if( string.IsNullOrEmpty(name) )
                    return item.Symbol;
                return name;
            }
        }

        /// <summary>
        /// An item whose info has no ViewType is reported as "s"; no active item gives an empty
        /// string.
        /// </summary>
        public string CurrentItemViewType
        {
            get
            {
                var item = GetActiveItem();
                if (item == null)
                    return string.Empty;
                var itemInfo = CoreClient.GetItemInfo(item.Symbol, string.Empty);
                if (itemInfo.ViewType == null )
                    return "s";
                return itemInfo.ViewType.ToString();
            }
        }

        public string CurrentItemSymbol
        {
            get
            {
                var item = GetActiveItem();
                if (item == null)
                    return string.Empty;
                return item.Symbol;
            }
        }

        /// <summary>
        /// Getter order: the designer always gets NaN, an unset value falls back to the application
        /// option, and a set value wins. Once set, the value stays explicit; the setter never
        /// restores the fallback.
        /// </summary>
        [GlobalizedDisplayName("Highlight Time (seconds)"), GlobalizedCategory("AceRT")]
        [Saveable, DefaultValue((string)null)]
        public double HighlightTime 
        {
            get
            {
                if (DesignMode)
                    return double.NaN;
                
                if (m_HighlightTime == null)
                    return AceBase.ApplicationOptions.HighlightTime;

                return (double)m_HighlightTime;
            }
            set
            {
                m_HighlightTime = value;
            }
        }

        /// <summary>
        /// Accepts a data object carrying any one of the seven item, field or bridge payload types;
        /// the check is by presence only, not by content.
        /// </summary>
        public static bool CanAcceptObjects(IDataObject data)
        {
            if (data.GetDataPresent(typeof(Item)))
                return true;
            if (data.GetDataPresent(typeof(ItemInfo)))
                return true;
            if (data.GetDataPresent(typeof(ItemList)))
                return true;
            if (data.GetDataPresent(typeof(ItemInfoList)))
                return true;
            if (data.GetDataPresent(typeof(Field)))
                return true;
            if (data.GetDataPresent(typeof(FieldList)))
                return true;
            if (data.GetDataPresent(typeof(DragBridgeData)))
                return true;
            return false;
        }

        /// <summary>
        /// Adds or removes the DragOver handler on a control and all of its current descendants,
        /// depth first.
        /// </summary>
        private void SetDragOverEvent(Control c, bool set)
        {
            if( set )
                c.DragOver += HandleDragOver;
            else
                c.DragOver -= HandleDragOver;

            foreach (Control ctrl in c.Controls)
                SetDragOverEvent(ctrl, set);
        }

        /// <summary>
        /// Same recursion as SetDragOverEvent, for the DragDrop handler.
        /// </summary>
        private void SetDragDropEvent(Control c, bool set)
        {
            if( set )
                c.DragDrop += HandleDragDrop;
            else
                c.DragDrop -= HandleDragDrop;

            foreach (Control ctrl in c.Controls)
                SetDragDropEvent(ctrl, set);
        }

        public DragDropEffects DefaultDragDropEffect 
        {
            get { return m_DefaultDragDropEffect; } 
            set { m_DefaultDragDropEffect = value; }
        }

        protected bool RightMouseDrop { get { return m_RightMouseDrop; } }

        /// <summary>
        /// Tells DropItems what to do with the bridge from the drag source: create it, remove it or
        /// leave it as it is.
        /// </summary>
        protected enum BridgeAction
        {
            None,
            Add,
            Remove
        }

        /// <summary>
        /// Order matters. A cluster query string wins and replaces the items (DropCluster).
        /// Otherwise the bridge action is applied first, then a single-item control takes just the
        /// item. Otherwise an ItemList takes precedence over a single Item, and an empty or missing
        /// cluster forces replace.
        /// </summary>
        protected virtual void DropItems(IDataObject data, bool replace, BridgeAction bridgeAction)
        {
            ItemList newilist = data.GetData(typeof(ItemList)) as ItemList;
            Item item = data.GetData(typeof(Item)) as Item;
            string cluster = data.GetData("Cluster") as string;
            if (!string.IsNullOrEmpty(cluster))
            {
                DropCluster(cluster);
                OnClusterChanged();
                return;
            }

            // The control the drag came from; bridge changes are made between it and this control.
            IMziControl source = data.GetData(typeof(IMziControl)) as IMziControl;
            if (bridgeAction == BridgeAction.Add)
                AddBridgeToMe(source);
            else if (bridgeAction == BridgeAction.Remove)
                RemoveBridgeFromMe(source);

            // In single-item mode a dropped Item replaces the active item and skips the
            // replace/add logic and the trailing OnClusterChanged.
            if (IsSingleItem && item != null)
            {
                ReplaceActiveItem(item);
                return;
            }

            // If we doing an empty cluster, eplace anyways
            if (Cluster == null || Cluster.Elements.Count == 0)
                replace = true;

            // Note that OnReplaceCluster(ItemList) raises OnClusterChanged itself, so a list
            // replace raises it twice, once there and once at the end of this method.
            if (newilist != null)
            {
                if (replace)
                    OnReplaceCluster(newilist);
                else
                    OnAddToCluster(newilist);
            }
            else if (item != null)
            {
                if (replace)
                    OnReplaceCluster(item);
                else
                    OnAddToCluster(item);
            }
            OnClusterChanged();
        }

        /// <summary>
        /// Parses the query into the existing cluster and requests a new id. Any exception,
        /// including the one thrown when there is no cluster, turns into a false return with
        /// nothing logged.
        /// </summary>
        public bool SetCluster(string query)
        {
            try
            {
                Cluster.Parse(query);
                Cluster.GetNewClusterId(true);
                OnClusterChanged();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Only the item part of the cluster comes from the dropped query. The columns and the
        /// headers option are restored from copies taken before Parse, and the old context is
        /// merged with the parsed one. A bad query is logged and swallowed.
        /// </summary>
        protected virtual void DropCluster(string cluster)
        {
            try
            {
                FieldInfoList oldColumns = new FieldInfoList();
                oldColumns.AddRange(Cluster.Columns) ;
                HashSet<string> oldheaders = new HashSet<string>(Cluster.HeadersOption);
                Context oldctx = Cluster.Context;

                Cluster.Parse(cluster);
                Cluster.Columns.Clear();

                Cluster.Columns.AddRange(oldColumns);
                Cluster.HeadersOption = new HashSet<string>( (IEnumerable<string>)oldheaders);
                Cluster.Context = Context.MergeContexts(oldctx, Cluster.Context);
                
                Cluster.GetNewClusterId(true);
            }
            catch(Exception x)
            {
                Logger.WriteException(x, "Bad cluster dropped: " + cluster);
            }
        }

        /// <summary>
        /// True when the cluster already holds a context intersect ("$&amp;") or union ("$+")
        /// operator; IntersectAccount uses this to decide whether to add another "$&amp;".
        /// </summary>
        private bool ClusterHasContextOperator()
        {
            foreach (var el in Cluster.Elements)
            {
                if (el.Kind == ClusterElementKind.Operator)
                {
                    if ("$&" == el.Symbol || "$+" == el.Symbol)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An ItemList takes precedence over a single Item, the same rule DropItems uses; data
        /// carrying neither does nothing.
        /// </summary>
        protected void DeleteItems(IDataObject data)
        {
            ItemList newilist = data.GetData(typeof(ItemList)) as ItemList;
            Item item = data.GetData(typeof(Item)) as Item;

            if (newilist != null)
                OnDeleteFromCluster(newilist);
            else if (item != null)
                OnDeleteFromCluster(item);
        }

        /// <summary>
        /// Dispatches to the OnIntersectCluster hooks, which are empty in this class.
        /// </summary>
        protected void IntersectItems(IDataObject data)
        {
            ItemList newilist = data.GetData(typeof(ItemList)) as ItemList;
            Item item = data.GetData(typeof(Item)) as Item;

            if (newilist != null)
                OnIntersectCluster(newilist);
            else if (item != null)
                OnIntersectCluster(item);
        }

        /// <summary>
        /// Default add behaviors just append to the cluster; derived controls override them to
        /// place items elsewhere.
        /// </summary>
        protected virtual void OnAddToCluster(ItemList itemList)
        {
            Cluster.AddRange(itemList);
        }
        protected virtual void OnAddToCluster(Item item)
        {
            Cluster.Add(item);
        }

        /// <summary>
        /// Unlike the single-item overload, this one raises OnClusterChanged itself.
        /// </summary>
        protected virtual void OnReplaceCluster(ItemList itemList)
        {
            Cluster.Clear();
            Cluster.AddRange(itemList);
            OnClusterChanged();
        }

        protected virtual void OnReplaceCluster(Item item)
        {
            Cluster.Clear();
            Cluster.Add(item);
        }

        /// <summary>
        /// Each item is removed in turn and one new cluster id is requested at the end, not one per
        /// item.
        /// </summary>
        protected virtual void OnDeleteFromCluster(ItemList itemList)
        {
            foreach (Item item in itemList)
                Cluster.Remove(item);
            
            Cluster.GetNewClusterId(true);
            OnClusterChanged();
        }

        protected virtual void OnDeleteFromCluster(Item item)
        {
            Cluster.Remove(item);
            Cluster.GetNewClusterId(true);
            OnClusterChanged();
        }

        protected virtual void OnIntersectCluster(ItemList itemList)
        {
        }

        protected virtual void OnIntersectCluster(Item item)
        {
        }


        #region FIELDS

        /// <summary>
        /// A single dropped FieldInfo is wrapped into a one-element list so both cases share one
        /// path. A missing cluster or column list forces replace. A columnIndex of -1 means append,
        /// as GetColumnIndexFromPoint returns when no column is under the mouse.
        /// </summary>
        protected virtual void DropFields(IDataObject data, bool replace, int columnIndex)
        {
            FieldInfoList newflist = data.GetData(typeof(FieldInfoList)) as FieldInfoList;
            FieldInfo fi = data.GetData(typeof(FieldInfo)) as FieldInfo;


            if (Cluster == null || Cluster.Columns == null || Cluster.Columns.Count == 0)
                replace = true;

            if (newflist == null && fi != null)
            {
                newflist = new FieldInfoList();
                newflist.Add(new FieldInfo(fi));
            }
                
            if( newflist != null )
            {
                if (replace)
                    OnReplaceFields(newflist);
                else
                {
                    OnInsertFields(columnIndex, newflist);
                }
            }
        }

        /// <summary>
        /// Clears all columns and adds a newly constructed FieldInfo for each dropped one, so the
        /// dropped instances are not placed in the cluster directly.
        /// </summary>
        protected virtual void OnReplaceFields(FieldInfoList fieldInfoList)
        {
            Cluster.Columns.Clear();
            FieldInfoList newFl = new FieldInfoList();
            foreach (FieldInfo fi in fieldInfoList)
                newFl.Add(new FieldInfo(fi));
            Cluster.AddFields(newFl);
        }

        /// <summary>
        /// An index of -1 appends the new fields; any other index inserts them at that column
        /// position.
        /// </summary>
        protected virtual void OnInsertFields(int index, FieldInfoList fieldInfoList)
        {
            FieldInfoList newFl = new FieldInfoList();
            foreach (FieldInfo fi in fieldInfoList)
                newFl.Add(new FieldInfo(fi));
            if (index == -1)
                Cluster.AddFields(newFl);
            else
                Cluster.InsertFields(index, newFl);
        }

        #endregion

        #region ACCOUNT

        /// <summary>
        /// Throws on a null account. An extra "$&amp;" operator is appended only when the cluster
        /// already contains a context operator. The new context carries just the account's Symbol,
        /// and assigning it runs the Context setter with all its side effects.
        /// </summary>
        protected void IntersectAccount(Context account)
        {
            if (account == null)
                throw new AceNullParameterException("account");

            Context ncont = new Context(account.Symbol);

            if (ClusterHasContextOperator())
                Cluster.Elements.Add(new ClusterElement("$&", ClusterElementKind.Operator, null));
            Context = ncont;
        }

        /// <summary>
        /// Always appends a "$+" operator before switching context, unlike IntersectAccount, which
        /// checks first.
        /// </summary>
        protected void UnionAccount(Context account)
        {
            if (account == null)
                throw new AceNullParameterException("account");

            Cluster.Elements.Add(new ClusterElement("$+", ClusterElementKind.Operator, null));
            Context = new Context(account.Symbol);
        }

        /// <summary>
        /// The link mode is set before the context changes, so the Context setter's account sync
        /// check sees the new mode. An account with an empty Symbol clears the context instead of
        /// setting it.
        /// </summary>
        protected void ChangeAccount(Context account, bool link)
        {
            if (account == null)
                throw new AceNullParameterException("account");

            if (!link)
                LinkAccount = LinkAccountsOptions.NoLink;
            else
                LinkAccount = AceBase.ApplicationOptions.LinkAccountsMode;

            if (string.IsNullOrEmpty(account.Symbol))
            {
                Context = null;
                return;
            }

            Context = new Context(account.Symbol);
        }

        #endregion

        /// <summary>
        /// Cluster-kind data is a "Cluster" query string, a non-empty ItemList, a non-empty Item,
        /// or any ItemFooter. A footer counts by presence alone, while lists and items must also
        /// hold content.
        /// </summary>
        public virtual bool IsDragDropClusterKind(IDataObject data)
        {
            if (data.GetDataPresent("Cluster"))
                return true;

            if (data.GetDataPresent(typeof(ItemList)))
            {
                ItemList newilist = data.GetData(typeof(ItemList)) as ItemList;
                if( newilist != null && newilist.Count > 0)
                    return true;
            }

            if (data.GetDataPresent(typeof(Item)))
            {
                Item item = data.GetData(typeof(Item)) as Item;
                if (item != null && !item.IsEmpty)
                    return true;
            }

            if (data.GetDataPresent(typeof(ItemFooter)))
                return true;

            return false;
        }


        /// <summary>
        /// Field-kind data is any FieldInfoList or FieldInfo; content is not inspected.
        /// </summary>
        public virtual bool IsDragDropFieldKind(IDataObject data)
        {
            if (data.GetDataPresent(typeof(FieldInfoList)))
                return true;

            if (data.GetDataPresent(typeof(FieldInfo)))
                return true;
            return false;
        }

        /// <summary>
        /// Locked controls refuse everything. Bridge data is refused when it comes from this
        /// control's own article or when there is no article, and otherwise depends on the bridge
        /// attributes of source and target. A Context is accepted only when accounts are supported.
        /// </summary>
        public override bool CanAcceptDragDrop(IDataObject data)
        {
            if( Locked )
                return false;

            if( data.GetDataPresent(typeof(DragBridgeData)))
            {
                DragBridgeData dbd = data.GetData(typeof(DragBridgeData)) as DragBridgeData;
                MziArticle myArticle = MziArticle.GetArticle(this);
                if (myArticle == null || myArticle.Equals(dbd.Article))
                    return false;

                var source = dbd.BridgeControl;
                return IsBridgeable(source, this);
            }
            return
                IsDragDropClusterKind(data) ||
                IsDragDropFieldKind(data) ||
                (SupportAccount && data.GetDataPresent(typeof(Context)));
        }

        // Returns the column index the mouse is hovering on. Zero-based. -1 if no column has been found.
        protected virtual int GetColumnIndexFromPoint(int x, int y)
        {
            return -1;
        }

        /// <summary>
        /// Entry point used by external dispatchers; it runs the same path as a real DragDrop
        /// event.
        /// </summary>
        public override void DropTheDrag(object sender, DragEventArgs drgevent)
        {
            HandleDragDrop(sender, drgevent);
        }

        /// <summary>
        /// Refused data is passed to the enclosing article so it can handle the drop itself. Bridge
        /// data only creates the bridge. Everything else goes either to the right-button menu or
        /// straight to the matching drop method.
        /// </summary>
        protected virtual void HandleDragDrop(object sender, DragEventArgs e)
        {
            IDataObject obj = e.Data;

            if (!CanAcceptDragDrop(obj))
            {
                // if target is control let it handle
                // if not give the article another shot
                var article = MziArticle.GetArticle(this);
                if (article != null)
                    DragEventsDispatcher.DispatchDragDrop(this, article, e);
                return;
            }

            if (e.Data.GetDataPresent(typeof(DragBridgeData)))
            {
                SetBridge(e.Data.GetData(typeof(DragBridgeData)) as DragBridgeData);
                return;
            }

            // The effect chosen in HandleDragOver from the modifier keys carries the user's
            // intent: the Scroll flag means replace and the Link flag means bridge. For example,
            // Alt alone maps to Scroll, so the drop replaces; Ctrl+Shift maps to Link, so it asks
            // for a bridge.
            bool replace = (e.Effect &  DragDropEffects.Scroll) == DragDropEffects.Scroll;
            bool bridgeable = (e.Effect & DragDropEffects.Link) == DragDropEffects.Link;
            

            IMziControl ctrl = e.Data.GetData(typeof(IMziControl)) as IMziControl;
            AceBridgeAttribute source = AceBridgeAttribute.GetAttribute(ctrl);
            AceBridgeAttribute target = AceBridgeAttribute.GetAttribute(this);

            // A bridge request is cancelled unless the source's attribute marks it as a bridge
            // Source and this control's marks it as a Destination, the same test IsBridgeable
            // uses.
            if (source == null || ((source.Type & AceBridgeAttribute.BridgeType.Source) == 0) ||
                target == null || ((target.Type & AceBridgeAttribute.BridgeType.Destination) == 0))
                bridgeable = false;

            // make sure we are active
            MziControlHelper.SetActive(this);
            
            // With the right button held, no change is made yet; the menu entries run DropItems,
            // DropFields or the account commands later when chosen.
            if (m_RightMouseDrop)
            {
                OpenDragDropMenu(e);
                return;
            }

            // Cluster kinds are checked before field kinds, so data carrying both is treated as
            // items. A Context is used only when neither kind matches.
            if (IsDragDropClusterKind(obj))
            {
                BridgeAction bridgeAction = BridgeAction.None;
                // No new bridge is added when the source already feeds this control, which avoids
                // a duplicate sync link.
                if (bridgeable && !IsBridgeSource(ctrl))
                    bridgeAction = BridgeAction.Add;
                DropItems(obj, replace, bridgeAction);
            }
            else if (IsDragDropFieldKind(obj))
            {
                // The column under the drop point decides where the fields are inserted; -1 from
                // the base GetColumnIndexFromPoint means append.
                int columnIndex = GetColumnIndexFromPoint(e.X, e.Y);
                DropFields(obj, replace, columnIndex);
            }
            else if (obj.GetDataPresent(typeof(Context)))
            {
                // Only the dropped context's Symbol is kept; the Context setter then handles
                // seeding, ids and account sync.
                Context ctx = e.Data.GetData(typeof(Context)) as Context;
                if (ctx != null)
                    Context = new Context(ctx.Symbol);
            }
        }

        /// <summary>
        /// Builds a right-to-left menu with entries for the first kind found: a non-empty item
        /// list, then fields, then an account when supported. A separator and a cancel entry are
        /// always appended. The menu opens at the drop point converted to client coordinates. Data
        /// holding only a single Item and no ItemList gets no item entries.
        /// </summary>
        private void OpenDragDropMenu(DragEventArgs e)
        {
            IDataObject data = e.Data;

            MziControlHelper.SetActive(this);

            ItemList newilist = data.GetData(typeof(ItemList)) as ItemList;
            Item item = data.GetData(typeof(Item)) as Item;
            FieldInfoList newflist = data.GetData(typeof(FieldInfoList)) as FieldInfoList;
            Field field = data.GetData(typeof(Field)) as Field;
            Context ctx = data.GetData(typeof(Context)) as Context;
            IMziControl sourceControl = data.GetData(typeof(IMziControl)) as IMziControl;
            

            ContextMenuStrip cms = new ContextMenuStrip();
            cms.RightToLeft = RightToLeft.Yes;
            cms.Renderer = LanralinMenuManager.Instance.CreateMenuRenderer();

            if (newilist != null && newilist.Count > 0)
                SetItemsMenu(data, newilist, sourceControl, cms);
            else if (newflist != null || field != null)
            {
                int columnIndex = GetColumnIndexFromPoint(e.X, e.Y);
                SetFieldsMenu(data, newflist, cms, columnIndex);
            }
            else if (ctx != null && SupportAccount)
                SetAccountMenu(data, ctx, sourceControl, cms);

            cms.Items.Add(new ToolStripSeparator());
            AceSimpleCommand acCancel = new AceSimpleCommand("בטל", null, null, null);
            cms.Items.Add(new CommandToolStripMenuItem(acCancel));

            Point pt = this.PointToClient(new Point(e.X, e.Y));
            cms.Show(this, pt);

            return;
        }

        /// <summary>
        /// The default entry of a menu is marked by making its font bold; items without a font are
        /// left alone.
        /// </summary>
        private void SetAsDefault(CommandToolStripMenuItem item)
        {
            if (item == null || item.Font == null)
                return;
            Font oldFont = item.Font;
            item.Font = new Font(oldFont.FontFamily, oldFont.Size, oldFont.Style | FontStyle.Bold);
        }

        /// <summary>
        /// With no current context the menu offers intersect (marked default) and union with the
        /// dropped account. With a context it shows a disabled header and two ChangeAccount
        /// entries, one that links and one that unlinks. Their labels depend on whether the link
        /// mode is page or zone. Commands name methods on this control and carry the account as
        /// argument.
        /// </summary>
        private void SetAccountMenu(IDataObject data, Context account, IMziControl sourceControl, ContextMenuStrip menu)
        {
            if (account == null)
                throw new AceNullParameterException("account");

            if (menu == null)
                throw new AceNullParameterException("menu");

            if (this.Context == null)
            {
                string acN = account.Symbol;
                AceSimpleCommand acIntMenu = new AceSimpleCommand("בחיתוך עם החשבון " + acN, null, this, "IntersectAccount", account);
                CommandToolStripMenuItem intMenu = new CommandToolStripMenuItem(acIntMenu);
                SetAsDefault(intMenu);
                menu.Items.Add(intMenu);

                AceSimpleCommand acAddMenu = new AceSimpleCommand("באיחוד עם החשבון " + acN, null, this, "UnionAccount", account);
                CommandToolStripMenuItem addMenu = new CommandToolStripMenuItem(acAddMenu);
                menu.Items.Add(addMenu);
            }
            else
            {
                AceSimpleCommand acs = new AceSimpleCommand("החלף חשבון", null, null, string.Empty);
                acs.Enabled = false;
                CommandToolStripMenuItem cstm = new CommandToolStripMenuItem(acs);

                string tit = "וגם לדף";
                if (!LinkAccountToPage)
                    tit = "וחבר לדף";
                if (AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToZone)
                    tit = LinkAccountToZone ? "וגם לאזור" : "וחבר לאזור";

                AceSimpleCommand lacs = new AceSimpleCommand(tit, null, this, "ChangeAccount", account, true);
                CommandToolStripMenuItem lcstm = new CommandToolStripMenuItem(lacs);
                SetAsDefault(lcstm);

                tit = "ונתק מהדף";
                if (AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToZone)
                    tit = "ונתק מהאזור";

                AceSimpleCommand uacs = new AceSimpleCommand(tit, null, this, "ChangeAccount", account, false);
                CommandToolStripMenuItem ucstm = new CommandToolStripMenuItem(uacs);

                menu.Items.Add(cstm);
                menu.Items.Add(lcstm);
                menu.Items.Add(ucstm);
            }
        }

        /// <summary>
        /// Builds the item-drop entries. There are add entries in multi-item mode, and replace,
        /// delete and a disabled intersect entry when in single-item mode or the cluster is not
        /// empty. When bridging is possible, each add or replace entry comes as a pair: one that
        /// creates or keeps the bridge and one that drops or leaves it out. Example: a bridgeable
        /// source not yet linked, dropped onto a non-empty multi-item control, gives add+bridge
        /// (Add), add plain (None), replace+bridge (Add), replace plain (None), delete and
        /// intersect.
        /// </summary>
        private void SetItemsMenu(IDataObject data, ItemList newilist, IMziControl sourceControl, ContextMenuStrip menu)
        {
            bool bridgeable = false;
            AceBridgeAttribute source = AceBridgeAttribute.GetAttribute(sourceControl);
            AceBridgeAttribute target = AceBridgeAttribute.GetAttribute(this);
            if (source != null && ((source.Type & AceBridgeAttribute.BridgeType.Source) != 0) &&
                target != null && ((target.Type & AceBridgeAttribute.BridgeType.Destination) != 0))
                bridgeable = true;

            // sameType stays true only when bridging is possible and at least one side is a
            // FastGrid. It decides whether the bridged add entry, or in single-item mode the
            // bridged replace entry, is the default.
            bool sameType = bridgeable;
            const string fgTypeName = "Solvelin.Ace.UI.FastGrid";
            if (sourceControl == null || sourceControl.GetType().FullName != fgTypeName && this.GetType().FullName != fgTypeName)
                sameType = false;

            // If the source already feeds this control, the bridged entry keeps the link (None)
            // and the plain entry removes it (Remove).
            bool isBridgeSource = IsBridgeSource(sourceControl);

            string stock = "נייר";
            // The singular or plural label is picked from the list size; one item gives the
            // singular.
            if (newilist != null && newilist.Count > 1)
                stock = "ניירות";

            BridgeAction bridgeAction = BridgeAction.None;

            if (!IsSingleItem)
            {
                string mls;
                CommandToolStripMenuItem menuItem;
                if (bridgeable)
                {
                    mls = "הוסף " + stock;
                    if (isBridgeSource)
                        mls += " ושמור על קישוריות";
                    else
                        mls += " וצור קישוריות";

                    bridgeAction = BridgeAction.Add;
                    if (isBridgeSource)
                        bridgeAction = BridgeAction.None;

                    AceSimpleCommand acNew = new AceSimpleCommand(mls, null, this, "DropItems", data, false, bridgeAction);
                    menuItem = new CommandToolStripMenuItem(acNew);
                    if (sameType)
                        SetAsDefault(menuItem);
                    menu.Items.Add(menuItem);
                }

                mls = "הוסף " + stock;
                if (bridgeable)
                {
                    if (isBridgeSource)
                        mls += " ובטל קישוריות";
                    else
                        mls += " ללא קישוריות";

                    bridgeAction = BridgeAction.None;
                    if (isBridgeSource)
                        bridgeAction = BridgeAction.Remove;
                }

                AceSimpleCommand acAdd = new AceSimpleCommand(mls, null, this, "DropItems", data, false, bridgeAction);
                CommandToolStripMenuItem addMenu = new CommandToolStripMenuItem(acAdd);
                // Without bridging, the plain add entry becomes the default.
                if (!bridgeable)
                    SetAsDefault(addMenu);
                menu.Items.Add(addMenu);
            }

            // Replacing and deleting only make sense when there is something to act on, or when
            // the control holds a single item.
            if (IsSingleItem || (Cluster != null && Cluster.Elements.Count != 0))
            {
                string mls;
                CommandToolStripMenuItem menuItem;
                if (bridgeable)
                {
                    mls = "החלף " + stock;
                    if (isBridgeSource)
                        mls += " ושמור על קישוריות";
                    else
                        mls += " וצור קישוריות";

                    bridgeAction = BridgeAction.Add;
                    if (isBridgeSource)
                        bridgeAction = BridgeAction.None;

                    AceSimpleCommand acNew = new AceSimpleCommand(mls, null, this, "DropItems", data, true, bridgeAction);
                    menuItem = new CommandToolStripMenuItem(acNew);
                    if (sameType && IsSingleItem)
                        SetAsDefault(menuItem);
                    menu.Items.Add(menuItem);
                }

                mls = "החלף " + stock;
                if (bridgeable)
                {
                    if (isBridgeSource)
                        mls += " ובטל קישוריות";
                    else
                        mls += " ללא קישוריות";

                    bridgeAction = BridgeAction.None;
                    if (isBridgeSource)
                        bridgeAction = BridgeAction.Remove;
                }
                AceSimpleCommand acRep = new AceSimpleCommand(mls, null, this, "DropItems", data, true, bridgeAction);
                CommandToolStripMenuItem repMenu = new CommandToolStripMenuItem(acRep);
                // The plain replace entry is the default only in single-item mode without
                // bridging.
                if (!bridgeable && IsSingleItem)
                    SetAsDefault(repMenu);
                menu.Items.Add(repMenu);
            
                mls = "מחק " + stock;
                AceSimpleCommand acDel = new AceSimpleCommand(mls, null, this, "DeleteItems", data);
                CommandToolStripMenuItem delMenu = new CommandToolStripMenuItem(acDel);
                menu.Items.Add(delMenu);


                mls = "בצע חיתוך עם " + stock;
                AceSimpleCommand acInt = new AceSimpleCommand(mls, null, this, "IntersectItems", data);
                // The intersect entry is shown but disabled; the base OnIntersectCluster hooks it
                // would reach are empty.
                acInt.Enabled = false;
                CommandToolStripMenuItem intMenu = new CommandToolStripMenuItem(acInt);
                menu.Items.Add(intMenu);
            }
        }

        /// <summary>
        /// The add entry always appends (-1). When the drop was over a column and columns exist, an
        /// insert-here entry for that index is added and marked default; otherwise add is the
        /// default. A replace entry is offered only when the cluster already has columns.
        /// </summary>
        private void SetFieldsMenu(IDataObject data, FieldInfoList newflist, ContextMenuStrip menu, int columnIndex)
        {
            string fields = "שדה";
            if (newflist != null && newflist.Count > 1)
                fields = "שדות";

            string mls;

            mls = "הוסף " + fields;
            AceSimpleCommand acAdd = new AceSimpleCommand(mls, null, this, "DropFields", data, false, -1);
            CommandToolStripMenuItem addMenu = new CommandToolStripMenuItem(acAdd);
            menu.Items.Add(addMenu);

            // If we droppped on a column - insert here
            if (columnIndex >= 0 && Cluster.Columns.Count != 0)
            {
                mls = "הכנס " + fields + " כאן";
                AceSimpleCommand acIns = new AceSimpleCommand(mls, null, this, "DropFields", data, false, columnIndex);
                CommandToolStripMenuItem insMenu = new CommandToolStripMenuItem(acIns);
                SetAsDefault(insMenu);
                menu.Items.Add(insMenu);
            }
            else
                SetAsDefault(addMenu);

            if (Cluster.Columns.Count != 0)
            {
                mls = "החלף ב" + fields;
                AceSimpleCommand acRep = new AceSimpleCommand(mls, null, this, "DropFields", data, true, -1);
                CommandToolStripMenuItem repMenu = new CommandToolStripMenuItem(acRep);
                menu.Items.Add(repMenu);
            }
        }

        /// <summary>
        /// Sets the effect the drag shows. Locked controls show None. The article may claim the
        /// drag first, and its non-None effect is kept. Otherwise the effect is reset and stays
        /// None when the data is this very control or is not acceptable. For acceptable data it
        /// starts from the default effect and is adjusted by the modifier keys.
        /// </summary>
        protected virtual void HandleDragOver(object sender, DragEventArgs e)
        {
            if (Locked)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            // dispatch event to article.
            // give him ability to see if an 'external' (outside our article) drag is intended
            // - and 'cancel' our default drop mode to  perform his own.
            MziArticle myArticle = MziArticle.GetArticle(this);
            if (myArticle != null)
            {
                DragEventsDispatcher.DispatchDragOver(this, myArticle, e);
                if (e.Effect != DragDropEffects.None)
                    return;
            }
            
            // no special cases, go the normal path
            e.Effect = DragDropEffects.None; 
            m_RightMouseDrop = false; 
            IDataObject data = e.Data;
            // A control dragged onto itself is ignored, which keeps its own title drag from
            // dropping back into it.
            if (data.GetDataPresent(this.GetType()))
            {
                AceRTControlBase ctrl = data.GetData(this.GetType()) as AceRTControlBase;
                if (ctrl == this)
                    return;
            }

            if (!CanAcceptDragDrop(data))
                return;

            // KeyState combines mouse and key bits: 1 left button, 2 right button, 4 Shift, 8
            // Ctrl, 32 Alt. With the left button, Ctrl (9) means copy, Shift (5) move, Ctrl+Shift
            // (13) link, Alt (33) replace, and Alt with Shift, Ctrl or both (37, 41, 45) adds
            // replace to move, copy or link. Exact equality means any other combination keeps the
            // default effect.
            e.Effect = m_DefaultDragDropEffect;
            if (e.KeyState == 9) 
                e.Effect = DragDropEffects.Copy;
            if (e.KeyState == 5)
                e.Effect = DragDropEffects.Move;
            if (e.KeyState == 13)
                e.Effect = DragDropEffects.Link;
            if (e.KeyState == 33)
                e.Effect = DragDropEffects.Scroll;
            if (e.KeyState == 37)
                e.Effect = DragDropEffects.Move | DragDropEffects.Scroll;
            if (e.KeyState == 41)
                e.Effect = DragDropEffects.Copy | DragDropEffects.Scroll;
            if (e.KeyState == 45)
                e.Effect = DragDropEffects.Link | DragDropEffects.Scroll;
            if ((e.KeyState & 2) != 0) // On mouse right button, open edit drop menu
                m_RightMouseDrop = true;
        }

#region "Property Getting"

        public bool IsActiveItem
        {
            get { return GetActiveItem() != null; }
        }

        /// <summary>
        /// Only a prop matching the app pattern is looked up, through the application's property
        /// table; every other prop, and an application value of null, gives an empty string.
        /// </summary>
        public string GetStringProperty(string prop)
        {
            if (string.IsNullOrEmpty(prop))
                return string.Empty;
            
            if( prop == (rx)(rx_i)@"^app:(.+)$" ) 
            {
                prop = rx.D1;
                object o = GetAppProperty(prop);
                if (o == null)
                    return string.Empty;
                return o.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// The text has the form "property[,field]". The first part goes through GetPropertyValue;
        /// if a field part follows, the core's data for that symbol and field replaces it, and a
        /// null result gives an empty string. The menu manager then maps the resulting symbol to a
        /// menu command, or an empty string when none is known.
        /// </summary>
        private string GetSymbolCommand(string cmd0)
        {
            string[] pp = cmd0.Split(',');
            if (pp.Length < 1)
                return string.Empty;

            string p0 = GetPropertyValue(pp[0]);

            if (pp.Length > 1)
            {
                string p1 = pp[1].Trim();
                object res = CoreClient.GetData(p0, p1, null);
                if (res == null)
                    return string.Empty;
                p0 = res.ToString();
            }

            // use the old menu system to find the command
            string cmd;
            if (LanralinMenuManager.Instance.TryGetSymbolCommand(p0, out cmd))
                return cmd;
            return string.Empty;
        }

        /// <summary>
        /// A symbol with no command is logged and ignored; otherwise the command is performed as a
        /// menu click at the current cursor position in client coordinates, with MenuClick as the
        /// callback.
        /// </summary>
        private void ExecuteSymbolCommand(string component, string symbol)
        {
            string cmd = GetSymbolCommand(symbol);
            if( string.IsNullOrEmpty(cmd) )
            {
                Logger.WriteError("ExecuteSymbolCommand - cant find menu command for {0}", symbol);
                return;
            }

            Point pt = this.PointToClient(Cursor.Position);
            LanralinMenuManager.Instance.PerformMenuClick(component, pt, cmd, MenuClick);
        }

        /// <summary>
        /// Only template-opening commands are accepted; anything else is logged and dropped. An
        /// accepted command is re-issued as an OpenFloatingTemplate command with the rest of the
        /// original command appended.
        /// </summary>
        private void OpenFloatingSymbolCommand(string component, string symbol)
        {
            string cmd = GetSymbolCommand(symbol);
            if (string.IsNullOrEmpty(cmd))
            {
                Logger.WriteError("OpenFloatingSymbolCommand - cant find menu command for {0}", symbol);
                return;
            }
            if( cmd != (rx)@"^Open(Floating)?Template" )
            {
                Logger.WriteError("OpenFloatingSymbolCommand - bad command for {0} = {1}", symbol, cmd);
                return;
            }

            cmd = "OpenFloatingTemplate" + rx.Post;
            Point pt = this.PointToClient(Cursor.Position);
            LanralinMenuManager.Instance.PerformMenuClick(component, pt, cmd, MenuClick);
        }

        /// <summary>
        /// The parameter holds a template file and a context separated by a comma. The template is
        /// opened as a floating article, and the context goes to that article's selected control.
        /// Each failure step is logged and stops the process.
        /// </summary>
        private void OpenTemplateWithContext(string component, string parm)
        {
            if (!ParseTemplateContext(parm, out string templateFile, out string context))
            {
                Logger.WriteError("OpenTemplateWithContext - bad parm {0}", parm);
                return;
            }
            MziArticle article = OpenFloatingTemplate(templateFile);
            if (article == null)
            {
                Logger.WriteError("OpenTemplateWithContext - failed to load template from {0}", templateFile);
                return;
            }

            AceRTControlBase ctrl = article.GetSelectedControl() as AceRTControlBase;
            if (ctrl == null)
            {
                Logger.WriteError("OpenTemplateWithContext - no selected control in article from template {0}", templateFile);
                return;
            }
            ctrl.SetTemplateContext(context);
        }

        /// <summary>
        /// Returns false for null or for text without the comma separator; both parts are trimmed.
        /// A context with no ':' gets the "item:" prefix, so a bare symbol X becomes "item:X".
        /// </summary>
        private bool ParseTemplateContext(string parm, out string templateFile, out string context)
        {
            templateFile = null;
            context = null;
            if (parm == null) return false;

            if (parm != (rx)(rx_i)@"\s*,\s*")
                return false;
            
            templateFile = rx.Pre.Trim();
            context = rx.Post.Trim();
            // Contains(':') here is the char overload, so any colon at all counts as an explicit
            // prefix.
            if (!context.Contains(':'))
                context = "item:" + context;
            return true;
        }

        /// <summary>
        /// Returns null when the control has no mesh or the template fails to load; a failed
        /// article is closed before returning so it is not left open.
        /// </summary>
        protected MziArticle OpenFloatingTemplate(string templateFile)
        {
            MziMesh mesh = MziMesh.GetMesh(this);
            if (mesh == null)
                return null;

            MziArticle article = new MziArticle();
            if (!article.LoadArticleTemplate(templateFile, true))
            {
                article.Close();
                return null;
            }

            MziNotebook.OpenFloatingArticle(mesh, article, true);
            return article;
        }

        // called only on floating control, not on docking control, by opening method.
        protected virtual void SetTemplateContext(string context)
        {
        }

        /// <summary>
        /// Needs exactly two comma-separated parts, each resolved by GetPropertyValue and used as
        /// symbol and field for a core data query; any other count, or a null result, gives an
        /// empty string.
        /// </summary>
        public string GetDataStringProperty(string prop)
        {
            string[] pp = prop.Split(',');
            if (pp.Length != 2)
                return string.Empty;

            string p0 = GetPropertyValue(pp[0]);
            string p1 = GetPropertyValue(pp[1]);

            object res = CoreClient.GetData(p0, p1 , null);
            if( res == null )
                return string.Empty;
            return res.ToString();
        }

        /// <summary>
        /// Reads the alert arrays cached by the last GetItemAlerts and GetClusterAlerts calls, so
        /// the result reflects the last menu build, not the server. MenuClick clears those caches,
        /// after which every flag is false until the menus are rebuilt.
        /// </summary>
        public bool GetProperty(string prop)
        {
            bool itemAlert = m_ItemAlerts != null && m_ItemAlerts.Length > 0;
            bool clusterAlert = m_ClusterAlerts != null && m_ClusterAlerts.Length > 0;
            
            if (prop == "AnyItemAlert")
                return itemAlert;
            if (prop == "AnyClusterAlert")
                return clusterAlert;
            if( prop == "AnyAlert")
            {
                if (clusterAlert == false)
                    return itemAlert;
                return true;   
            }
            return false;
        }

        /// <summary>
        /// Evaluates "property,operator,value"; any other number of comma parts is false, so a
        /// value containing a comma cannot be tested. Only the left side is resolved through
        /// GetPropertyValue. The operator is lower-cased, so "MATCH" works. Ordering uses
        /// string.Compare, which is lexical, not numeric: "10" &gt; "9" is false.
        /// </summary>
        protected virtual bool EvalProperty(string prop)
        {
            string[] pp = prop.Split(',');
            if (pp.Length != 3)
                return false;

            string p0 = pp[0] == null ? "" : pp[0].Trim();
            string p1 = pp[1] == null ? "" : pp[1].ToLower().Trim();
            string p2 = pp[2] == null ? "" : pp[2].Trim();
            

            p0 = GetPropertyValue(p0);

            switch (p1)
            {
                case "=":
                case "==":
                    return p0 == p2;
                case ">":
                    return string.Compare(p0, p2) > 0;
                case "<":
                    return string.Compare(p0, p2) < 0;
                case "!=":
                case "<>":
                    return !(string.Compare(p0, p2) == 0);                
                case "match":
                case "mi":
                    return p0 == (rx)(rx_i)p2;
                case "m":
                    return p0 == (rx)p2;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the resolved property value as text, or the input itself when nothing resolves,
        /// so a literal like "abc" passes through unchanged; null or empty input is returned as is.
        /// </summary>
        protected string GetPropertyValue(string prop)
        {
            object res = null;

            if (!string.IsNullOrEmpty(prop))
                res = LanralinMenuManager.GetPropertyValue(this, prop);

            if (res != null)
                return res.ToString();

            return prop;
        }

        public object GetAppProperty(string p)
        {
            return MziGui.Application.GetProperty(p);
        }
#endregion "Property Getting"

        // Menu Item Commands //

        public override void MenuClick(string component, string cmd, string parm)
        {
            // Item commands are tried first, and only unhandled commands reach the base class. The
            // alert caches are cleared after ItemMenuClick has used them: the Get...Alerts
            // commands look up their menu index in those arrays, so clearing first would make
            // every index miss.
            Item item = GetActiveItem();
            bool executed = ItemMenuClick(item, component, cmd, parm);

            // Any menu action invalidates my alerts, they can be reloaded
            m_ItemAlerts = null;
            m_AlertTemplates = null;
            m_ClusterAlertTemplates = null;
            m_ClusterAlerts = null;
            m_AlertsClusterString = null;

            if( executed )
                return;

            base.MenuClick(component, cmd, parm);
        }

        /// <summary>
        /// Returns true for every command it recognises, even when it did nothing because there was
        /// no item or the index was bad, so those commands never fall through to the base class.
        /// </summary>
        protected virtual bool ItemMenuClick(Item item, string component, string cmd, string parm)
        {
            switch(cmd)
            {
                case "ExpandItem":
                    if (item != null)
                        ExpandItem(false);
                    return true;

                case "ExpandItemAlt":
                    if (item != null)
                        ExpandItem(true);
                    return true;

                case "ShowItemRssMessages":
                    if (item != null)
                        ShowItemRssMessages(item);
                    return true;

                case "ShowRelatedItem":
                    if (item == null)
                        return true;
                    // The parameter carries the related symbol from the command text built in
                    // GetRelatedItemsForItem; an active item only has to exist, it is not used.
                    ShowRelatedItem(new Item(parm.Trim()));
                    return true;
   
                case "ShowRelatedItemsRTGrid":
                case "ShowRelatedItemsRTGridInArticle":
                    if (item == null)
                        return true;

                    ItemInfo[] related = CoreClient.GetRelatedItems(item.Symbol);
                    if (related == null)
                        return true;

                    // The ...InArticle variant puts the grid in this control's splitter panel; the
                    // plain variant leaves the target null, so ShowRelatedItemsGrid opens a
                    // floating article instead.
                    MziSplitterPanel target = null;
                    if( cmd == "ShowRelatedItemsRTGridInArticle" )
                        target = MziSplitterPanel.GetMziSplitterPanel(this);

                    ShowRelatedItemsGrid(target, related, item ); 
                    return true;

                case "GetItemAlerts":
                    if (item == null)
                        return true;
                    {
                        int alertIdx = 0;
                        // The parameter is the menu index written into the command by
                        // GetItemAlerts; text that is not a number, or an index outside the cached
                        // array, is ignored.
                        if (!int.TryParse(parm, out alertIdx))
                            return true;

                        if (m_ItemAlerts == null || alertIdx < 0 || alertIdx >= m_ItemAlerts.Length)
                            return true;

                        OpenAlertEditor(item.Symbol, m_ItemAlerts[alertIdx].Id, null);
                        return true;
                    }

                case "GetAlertTemplates":
                    if (item == null)
                        return true;
                    {
                        int alertIdx = 0;
                        if (!int.TryParse(parm, out alertIdx))
                            return true; 

                        // Reads the field once into a local, so the bounds check and the element
                        // access use the same array.
                        var AlertTemplates = m_AlertTemplates;
                        if (AlertTemplates != null && alertIdx >= 0 && alertIdx < AlertTemplates.Length)
                            OpenAlertEditor(item.Symbol, -1, AlertTemplates[alertIdx].Name);
                        return true;
                    }

                case "GetClusterAlerts":
                    // Cluster alerts are addressed by the joined cluster string cached when the
                    // menu was built; without it the command does nothing.
                    if (m_AlertsClusterString == null)
                        return true;

                    {
                        int alertIdx = 0;
                        if (!int.TryParse(parm, out alertIdx))
                            return true;

                        if (m_ClusterAlerts != null && alertIdx >= 0 && alertIdx < m_ClusterAlerts.Length)
                            OpenAlertEditor(m_AlertsClusterString, m_ClusterAlerts[alertIdx].Id, null);
                        return true;
                    }

                case "GetClusterAlertTemplates":
                    if (m_AlertsClusterString == null)
                        return true;
                    {
                        int alertIdx = 0;
                        if (!int.TryParse(parm, out alertIdx))
                            return true;

                        var ClusterAlertTemplates = m_ClusterAlertTemplates;
                        if (ClusterAlertTemplates != null && alertIdx >= 0 && alertIdx < ClusterAlertTemplates.Length)
                            OpenAlertEditor(m_AlertsClusterString, -1, ClusterAlertTemplates[alertIdx].Name);
                        return true;
                    }

                case "CopyItemToClipboard":
                    if (item != null)
                        Clipboard.SetText(item.Symbol, TextDataFormat.Text);
                    return true;

                case "NewOrder":
                    // Opens the order feed as a floating 530x450 control and gives it this
                    // control's context and the active item, which may be null.
                    IMziControl control = MziControlHelper.OpenFloating("Solvelin.Ace.UI.HtmlOrderFeed", new Size(530, 450));
                    
                    HtmlDetailsBase hd = control as HtmlDetailsBase;
                    hd.Context = Context;
                    hd.SetItem(item, null);
                    return true;

                case "AddSimulation":
                    if (item == null || Context == null)
                        return true;
                    MziDialogLoader.Open("Solvelin.Ace.UI.AddSimulationForm", item, Context);
                    return true;

                case "ExecuteSymbolCommand":
                    ExecuteSymbolCommand(component, parm);
                    return true;
            
                case "OpenFloatingSymbolCommand":
                    OpenFloatingSymbolCommand(component, parm);
                    return true;


                case "CopyClusterId":
                    // Uses a single space when there is no cluster, because Clipboard.SetText
                    // rejects an empty string.
                    string ClusterId = " ";
                    if (this.Cluster != null)
                        ClusterId = this.Cluster.ClusterId;
                    Clipboard.SetText(ClusterId);
                    return true;

                case "OpenTemplateWithContext":
                    OpenTemplateWithContext(component, parm);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Opens the details window for the active item in the given window type; there is no
        /// effect without an active item.
        /// </summary>
        private void Expand(DetailsWindowType type, bool alt)
        {
            Item item = GetActiveItem();
            if (item != null)
                DetailsWindow.Instance.Show(this, item, type, alt);
        }

        protected void ExpandItem(bool alt)
        {
            Expand(DetailsWindowType.Expand, alt);
        }

        /// <summary>
        /// Opens a floating messages control for the item with every available source enabled; any
        /// failure is logged with the item's symbol instead of thrown.
        /// </summary>
        public void ShowItemRssMessages(Item item )
        {
            try
            {
                AceMessagesControl props = MziControlHelper.OpenFloating(typeof(AceMessagesControl)) as AceMessagesControl;
                props.Props.SourcesToShow.Clear();
                props.Props.SourcesToShow.AddRange(AceMessagesManager.Instance.GetAvailableSources());
                props.ReplaceActiveItem(item);
                props.Refresh();
            }
            catch
            {
                Logger.WriteError("Cant open RSS control for item {0}", item.Symbol);
            }
        }

        public LanralinAttribsList GetRelatedItems()
        {
            return GetRelatedItemsForItem(GetActiveItem());
        }

        /// <summary>
        /// Builds one menu attribute entry per related item. For a related item whose FullSymbol is
        /// X this gives name "ShowRelatedItemX", command "ShowRelatedItem(X)" and the item's name
        /// as text. Choosing it comes back through ItemMenuClick with X as the parameter.
        /// </summary>
        protected LanralinAttribsList GetRelatedItemsForItem(Item item)
        {
            LanralinAttribsList ret = new LanralinAttribsList();
            if (item == null)
                return ret;

            ItemInfo[] ii = CoreClient.GetRelatedItems(item.Symbol);
            if (ii == null || ii.Length == 0)
                return ret;

            foreach (ItemInfo inf in ii)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                string name = String.Format("ShowRelatedItem{0}", inf.FullSymbol);
                string cmd = String.Format("ShowRelatedItem({0})", inf.FullSymbol);
                d.Add("name", name);
                d.Add("command", cmd);
                d.Add("text", inf.Name);

                ret.Add(d);
            }
            return ret;
        }

        /// <summary>
        /// The default reaction to a related item is to make it the active item, which only changes
        /// the cluster in single-item mode.
        /// </summary>
        protected virtual void ShowRelatedItem(Item item)
        {
            ReplaceActiveItem(item);
        }

        protected virtual void ShowRelatedItemsRTGrid(ItemInfo[] items, Item item )
        {
            ShowRelatedItemsGrid(MziSplitterPanel.GetMziSplitterPanel(this), items, item);
        }

        /// <summary>
        /// Process-wide cache of the related-items columns, shared by all instances; OnConnected
        /// clears it so it is rebuilt after a reconnect.
        /// </summary>
        private static FieldChainList m_RelItemsFields = null;

        /// <summary>
        /// The list starts with the active item, using its ItemInfo directly when it already is
        /// one, followed by the related items. With no panel the list opens in a floating FastGrid
        /// article with the related-items columns; otherwise a FastGrid is added to the panel with
        /// the list as its data, and the column list is not passed.
        /// </summary>
        public virtual void ShowRelatedItemsGrid(MziSplitterPanel panel, ItemInfo[] items, Item item)
        {
            FieldChainList fcl = GetRelatedItemsFields();

            ItemList newiList = new ItemList();
            ItemInfo active = item as ItemInfo;
            if (active != null)
                newiList.Add(active);
            else
                newiList.Add(CoreClient.GetItemInfo(item.Symbol, ""));

            foreach (ItemInfo inf in items)
                newiList.Add(inf);

            if (panel == null)
            {
                AceBase.OpenFloatingArticle(MziMesh.GetMesh(this), "Solvelin.Ace.UI.FastGrid", newiList, item, fcl );
                return;
            }
            MziControlDescription fgDesc = AceControlsManager.Instance.GetMziControlDescription("Solvelin.Ace.UI.FastGrid");
            MziControlHelper.AddNewControl(panel, fgDesc, new DataObject(newiList));
        }

        /// <summary>
        /// Prefers the user's default fields for the "relitems" layout. If that layout is empty, it
        /// builds one chain from a fixed list of 17 field symbols, looked up one by one in the
        /// core. The result is cached either way.
        /// </summary>
        public static FieldChainList GetRelatedItemsFields()
        {
            if (m_RelItemsFields != null)
                return m_RelItemsFields;

            string layout = "relitems";
            m_RelItemsFields = AceBase.GetDefaultFields(layout);
            if (m_RelItemsFields != null && m_RelItemsFields.Count > 0)
                return m_RelItemsFields;

            string[] fieldList = new string[] 
            {
                "base", "trade_status_rezef", "last", "percentchange", "ask", "bid" 
                , "yield_bruto", "duration_bruto", "ConvertPremium" , "value"  , "volume" 
                , "last_2high_365", "last_2low_365", "market_value", "pe_ratio"
                , "dividend_yield", "symbol"
            };
            
            FieldChain chain = new FieldChain("relitems", "כללי");
            chain.Content = new FieldInfo[ fieldList.Length ];
            for( int i = 0; i < fieldList.Length; i++)
                chain.Content[i] = Lanralin.CoreClient.CoreClient.Instance.GetFieldInfo( fieldList[i], "" );

            m_RelItemsFields = new FieldChainList();
            m_RelItemsFields.Add(chain);
            return m_RelItemsFields;
        }

        // Test if there are related items needed for the edit menu
        public virtual bool AnyRelatedItem
        {
            get
            {
                Item item = GetActiveItem();
                return HasRelatedItems(item);
            }
        }

        /// <summary>
        /// Asks the core client every time, so the edit menu check can be costly for controls with
        /// many menu refreshes.
        /// </summary>
        protected virtual bool HasRelatedItems(Item item)
        {
            if (item == null)
                return false;

            ItemInfo[] related = CoreClient.GetRelatedItems(item.Symbol);
            return related != null && related.Length > 0;
        }

        public virtual bool CanDeleteItem
        {
            get { return false; }
        }

        // ToolBar commands
        
        public bool IsBSCalculator
        {
            // True when the active item's type has the Call or Put bit set.
            get
            {
                Item item = GetActiveItem();
                if (item == null)
                    return false;
                var itemInfo = CoreClient.GetItemInfo(item.Symbol, "");
                if (itemInfo == null)
                    return false;
                
                return (itemInfo.ItemType & (ItemType.Call | ItemType.Put)) != 0;
            }
        }

        /// <summary>
        /// True when the active item's type has either bond bit set.
        /// </summary>
        public bool IsBondCalculator
        {
            get
            {
                Item item = GetActiveItem();
                if (item == null)
                    return false;
                var itemInfo = CoreClient.GetItemInfo(item.Symbol, "");
                if (itemInfo == null)
                    return false;
                
                return (itemInfo.ItemType & (ItemType.TASEBond | ItemType.StockportfolioABorBond)) != 0;
            }
        }

        /// <summary>
        /// True only when the context exists and has an "account" value.
        /// </summary>
        public bool HasAccount
        {
            get { return Context != null && Context["account"] != null; }
        }

        /// <summary>
        /// All three must hold: trading connected, an account in the context, and an active item
        /// whose type shares at least one bit with the tradable types.
        /// </summary>
        public bool CanTrade
        {
            get
            {
                if (!AceBase.TradeHelper.Connected || !HasAccount)
                    return false;

                Item item = GetActiveItem();
                if (item == null)
                    return false;
                var itemInfo = CoreClient.GetItemInfo(item.Symbol, "");
                if (itemInfo == null)
                    return false;
                return ((itemInfo.ItemType & TradeTags.TradableTypes) != ItemType.None);
            }
        }

        /// <summary>
        /// Only "Cluster" and "ClientCluster" are handled. The value is parsed as a query while the
        /// previous context is merged back in, and any parse error gives false.
        /// </summary>
        public virtual bool SetStringProperty(string prop, string val)
        {
            if (string.IsNullOrEmpty(prop))
                return false;

            switch (prop)
            {
                case "Cluster":
                case "ClientCluster":
                    try
                    {
                        Context oldctx = Cluster.Context;
                        Cluster.Parse(val);
                        Cluster.Context = Context.MergeContexts(oldctx, Cluster.Context);
                        Cluster.GetNewClusterId(true);
                        OnClusterChanged();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }

                default:
                    return false;
            }
        }

        protected void OpenAlertEditor(string itemId, int alertId, string templateName)
        {
            AlertActionPerformer.Instance.OpenEditor(itemId, alertId, templateName);
        }

        /// <summary>
        /// Order matters. Pending layout XML is applied first, then the pending active item is
        /// replaced and cleared. After base activation the cluster is enabled, the caption rebuilt,
        /// and bridges saved in the layout are connected now that sibling controls may exist.
        /// </summary>
        protected override void OnControlActivate(bool firstTime)
        {
            if (XmlElement != null)
                DoLoadFromElement();

            if (m_PendingActiveItem != null)
                ReplaceActiveItem(m_PendingActiveItem);
            m_PendingActiveItem = null;

            base.OnControlActivate(firstTime);
            Cluster.Enabled = true;
            OnCaptionChanged();
            SetBridgesfromLayout();
        }

        /// <summary>
        /// Disabling the cluster on deactivation pairs with enabling it in OnControlActivate.
        /// </summary>
        protected override void OnControlDeactivated()
        {
            base.OnControlDeactivated();
            Cluster.Enabled = false;
        }

        /// <summary>
        /// Ignored entirely when the account is not linked. A context with an account records it as
        /// the last account used and rewrites the account in the '#' elements. A null context
        /// clears both the last used account and the default account option.
        /// </summary>
        protected virtual void OnContextChanged(Context newContext)
        {
            if (LinkAccount == LinkAccountsOptions.NoLink)
                return;

            if (newContext != null)
            {
                string account = newContext["account"];
                if (account != null)
                    AceBase.LastAccountUsed = account;
                UpdateClusterElementsContext(newContext);
            }
            else
                AceBase.LastAccountUsed = AceBase.ApplicationOptions.DefaultAccount = null;

            OnCaptionChanged();
        }

        /// <summary>
        /// Copies the new account into the context of every '#' element that already has one; '#'
        /// elements without a context, and other elements, are left unchanged.
        /// </summary>
        private void UpdateClusterElementsContext(Context newContext)
        {
            if (Cluster == null)
                return;

            string account = newContext["account"];
            if (account == null)
                return;

            foreach (ClusterElement el in Cluster.Elements)
            {
                if (el.Symbol == "#" && !string.IsNullOrEmpty(el.Context))
                {
                    Context elCtx = new Context(el.Context);
                    elCtx["account"] = account;
                    el.Context = elCtx.ToString();
                }
            }
        }

        /// <summary>
        /// Clears the article and bridge syncs in both directions and the account sync. It detaches
        /// every handler this class attached to the bridge button, disposes the button, and
        /// unregisters from the core client before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SyncManager.ClearSync(AceBase.ArticleSyncName, this, true, true);
                SyncManager.ClearSync(AceBase.BridgeSyncName, this, true, true);
                SyncManager.ClearSync(AceBase.AccountSyncName, this, true, false);

                if (m_BridgeButton != null)
                {
                    m_BridgeButton.MouseEnter -= BridgeButtonToolTipPopup;
                    m_BridgeContextMenu.Renderer = null;
                    m_BridgeButton.ContextMenuStrip = null;
                    m_BridgeContextMenu.Opening -= BridgeContextStripOpening;
                    m_BridgeButton.MouseClick -= m_BridgeButton_MouseClick;
                    m_BridgeButton.Dispose();
                    m_BridgeButton = null;
                }

                CoreClient.UnRegisterCoreClientUser(this);
                if (m_Cluster != null)
                    CoreClient.UnRegisterCluster(m_Cluster);
                m_Cluster = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns title markup for the account link, or an empty string when accounts are not
        /// supported. Without an account the link has id "Account" and invites a choice. With one,
        /// the id is "Account-" plus the context symbol and the text is the account name, a
        /// right-to-left mark and the account number; when the name is unknown, only the account is
        /// shown.
        /// </summary>
        protected string TitleAccountLink()
        {
            if (!SupportAccount)
                return string.Empty;

            DrawStyle linkDs = MziGui.Application.GetDrawStyle("ArticleTitleLink");
            string account = null;
            if (Cluster.Context != null)
                account = Cluster.Context["account"];

            if (string.IsNullOrEmpty(account))
                return string.Format("חשבון <btn id=Account style=Underline color={0}>בחר</btn>", MziControlHelper.Color2LinkString(linkDs.ForeColor));

            string accountName = AceBase.GetAccountName(account);
            if (string.IsNullOrEmpty(accountName))
                accountName = account;
            else
                accountName = accountName + " \u200F" + account;

            return string.Format("חשבון <btn id=Account-{0} style=Underline color={1}>{2}</btn>", Cluster.Context.Symbol, MziControlHelper.Color2LinkString(linkDs.ForeColor), accountName);
        }

        /// <summary>
        /// Builds the title markup with one link per cluster element. A '+' operator becomes ", ".
        /// A '&lt;' sets reorder, so the following elements are neither shown nor counted until the
        /// next operator. Other operators are shown with spaces around them. Operators count toward
        /// the limit, so after 11 counted entries the title is cut with a continuation marker.
        /// </summary>
        protected string GetTitleCaption()
        {
            if (!m_SupportItems)
                return "";

            bool reorder = false;
            DrawStyle linkDs = MziGui.Application.GetDrawStyle("ArticleTitleLink");
            if (Cluster == null || Cluster.Elements.Count == 0)
                return string.Format("<btn id={0} color={1} style=Underline>{2}</btn> ", "Item", MziControlHelper.Color2LinkString(linkDs.ForeColor), "ללא ניירות");

            // Iterates over a copy, so the caption can be built without holding onto the cluster's
            // own list.
            List<ClusterElement> elements = new List<ClusterElement>(Cluster.Elements);
            if (elements.Count == 0)
                return " ללא ניירות";

            StringBuilder title = new StringBuilder(string.Empty);
            int count = 0;
            foreach (ClusterElement el in elements)
            {
                if (count > 10)
                {
                    title.Append("...ועוד");
                    return title.ToString();
                }

                if (el.Kind == ClusterElementKind.Operator)
                {
                    switch (el.Symbol)
                    {
                        case "+":
                            reorder = false;
                            title.Append(", ");
                            break;
                        case "<":
                            reorder = true;
                            break;
                        default:
                            reorder = false;
                            title.Append(' ');
                            title.Append(el.Symbol);
                            title.Append(' ');
                            break;
                    }
                }
                else if (!reorder)
                {
                    string linkType = "Item";
                    if (el.Kind == ClusterElementKind.Chain)
                        linkType = "Chain";

                    bool hasName = true;
                    string name = null;
                    // '#' is shown with a fixed label and always links as a chain; header and
                    // footer elements are skipped entirely.
                    if (el.Symbol == "#")
                    {
                        name = "הכל";
                        linkType = "Chain";
                    }
                    else
                    {
                        if (el.Kind == ClusterElementKind.Header || el.Kind == ClusterElementKind.Footer)
                            continue;
                        name = CoreClient.GetItemName(el.Symbol);
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        name = el.Symbol;
                        hasName = false;
                    }

                    // In the article title's small mode names are treated as missing, so the
                    // compact form shows symbols.
                    MziArticle article = MziArticle.GetArticle(this);
                    if (article != null && article.ArticleTitle.SmallMode)
                        hasName = false;

                    string separator = " ";
                    if (hasName && name == (rx)@"\d+")
                        separator = " - ";
                    if (hasName)
                        separator = "\u200F" + separator;

                    // Only the first item in the title gets its symbol appended after the name, so
                    // a long cluster does not repeat symbols.
                    if (linkType == "Item" && title.Length == 0 && hasName)
                        name = name + separator + el.Symbol;

                    // In single-item mode the link id carries the active item's full symbol
                    // instead of the element symbol.
                    string symbol = el.Symbol;
                    if (IsSingleItem)
                    {
                        Item activeItem = GetActiveItem();
                        if (activeItem != null)
                            symbol = activeItem.FullSymbol;
                    }

                    title.AppendFormat("<btn id={0}-{1} color={2} style=Underline,Bold>{3}</btn> ", linkType, symbol, MziControlHelper.Color2LinkString(linkDs.ForeColor), name);
                }

                if (!reorder)
                    count++;
            }
            return title.ToString();
        }

        /// <summary>
        /// Adds the filter link only when the cluster has a filter or a top-N operator; GetTop
        /// fills the operator, count and field through its ref parameters.
        /// </summary>
        protected string GetFilterTitle()
        {
            if (Cluster == null)
                return string.Empty;

            Lanralin.Core.Cluster.TopOperator topOperator = default(Lanralin.Core.Cluster.TopOperator);
            int topCount = 0;
            string topField = null;
            Cluster.GetTop(ref topOperator, ref topCount, ref topField);
            if (Cluster.Filter == null && topOperator == Lanralin.Core.Cluster.TopOperator.None)
                return string.Empty;

            DrawStyle linkDs = MziGui.Application.GetDrawStyle("ArticleTitleLink");
            return string.Format("<btn id=Filter style=Underline color={0}>חתך</btn>", MziControlHelper.Color2LinkString(linkDs.ForeColor));
        }

        private void SyncButtonToolTipPopup(object sender, EventArgs e)
        {
            SyncTitleButton stb = sender as SyncTitleButton;
            if (stb == null)
                return;

            StringBuilder ret = new StringBuilder();

            if (SyncToArticle)
                ret.AppendLine("מתואם");
            else
                ret.AppendLine("לא מתואם");

            stb.ToolTipText = ret.ToString();
        }

        /// <summary>
        /// Rebuilds the tooltip each time the mouse enters the button: one line for the article
        /// sync state, one or two for the bridge source and destination counts (or not linked),
        /// and, when accounts are supported, one for the account link state.
        /// </summary>
        private void BridgeButtonToolTipPopup(object sender, EventArgs e)
        {
            BridgeTitleButton btb = sender as BridgeTitleButton;
            if (btb == null)
                return;

            var src = SyncManager.GetSyncSources(this, AceBase.BridgeSyncName);
            var dst = SyncManager.GetSyncDestinations(this, AceBase.BridgeSyncName);

            StringBuilder ret = new StringBuilder();
            if (SyncToArticle)
                ret.AppendLine("מתואם");
            else
                ret.AppendLine("לא מתואם");

            if (src.Count == 0 && dst.Count == 0)
                ret.AppendLine("לא מקושר");
            else
            {
                if (src.Count > 0)
                    ret.AppendLine(string.Format("מקבל נתונים מ {0} חלונות", src.Count));
                if (dst.Count > 0)
                    ret.AppendLine(string.Format("מספק נתונים ל {0} חלונות", dst.Count));
            }

            if (SupportAccount)
            {
                bool zoneChanges = AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToZone;
                if (LinkAccountToPage)
                    ret.AppendLine("חשבון מקושר לדף");
                else if (LinkAccountToZone)
                    ret.Append("חשבון מקושר לאזור");
                else if (zoneChanges)
                    ret.Append("חשבון מנותק מהאזור");
                else
                    ret.AppendLine("חשבון מנותק מהדף");
            }

            btb.ToolTipText = ret.ToString();
        }

        /// <summary>
        /// The menu is cleared and rebuilt every time it opens, so it always shows the current
        /// links. The order is the sync entries, the account entry, the bridge sources, then the
        /// bridge destinations. The menu skin is then applied to every entry recursively.
        /// </summary>
        private void BridgeContextStripOpening(object sender, EventArgs e)
        {
            ContextMenuStrip cm = sender as ContextMenuStrip;
            if (cm == null)
                return;

            cm.Items.Clear();

            SyncContextStripOpening(sender, e);

            if (SupportAccount)
                cm.Items.Add(GetAccountSyncToolStripItem());

			var sources = SyncManager.GetSyncSources(this, AceBase.BridgeSyncName);
            AddMenuToStrip(cm, sources, false);

            var destinations = SyncManager.GetSyncDestinations(this, AceBase.BridgeSyncName);
            AddMenuToStrip(cm, destinations, true);


            DrawStyle menuDs = LanralinMenuManager.Instance.DrawStyle;
            if (menuDs == null)
                return;

            // Skins the items of m_BridgeContextMenu, which is the strip being opened whenever it
            // is the bridge button's menu.
            foreach( var o in m_BridgeContextMenu.Items )
                MenuApplySkin((ToolStripItem)o, menuDs);
        }

        private void MenuApplySkin(ToolStripItem menuItem, DrawStyle menuDs)
        {
            menuItem.ImageScaling = ToolStripItemImageScaling.None;
            menuItem.BackColor = menuDs.BackColor;
            menuItem.ForeColor = menuDs.ForeColor;
            menuItem.Font = menuDs.Font;
            var subMenu = menuItem as ToolStripMenuItem;
            if (subMenu == null)
                return;

            for (int i = 0; i < subMenu.DropDownItems.Count; i++)
                MenuApplySkin(subMenu.DropDownItems[i], menuDs);
        }

        /// <summary>
        /// Adds two entries, of which only one is visible. While synced, the visible entry turns
        /// this control's article sync off. While not synced, the visible entry syncs every sibling
        /// in the article, and it is enabled only when the article holds more than one view.
        /// </summary>
        private void SyncContextStripOpening(object sender, EventArgs e)
        {
            ContextMenuStrip cm = sender as ContextMenuStrip;
            if (cm == null)
                return;

            

            ToolStripMenuItem selectAll = new ToolStripMenuItem();
            ToolStripMenuItem articleAll = new ToolStripMenuItem();
            articleAll.Click += 
                (s, l) =>
                {
                    SyncToArticle = !SyncToArticle;
                    SetSyncButtonImage();
                };

            MziArticle myArticle = MziArticle.GetArticle(this);

            articleAll.Enabled = true;

            if (SyncToArticle)
            {
                selectAll.Image = Util.ImageLoader.Load("unsync.png", true);
                selectAll.Text = "הפסק תיאום כל החלונות";
                if (myArticle != null && myArticle.ControlViewCollection.Count > 1)
                    selectAll.Click += (s, l) => SyncAllSiblingsToArticle(false);
                else
                    selectAll.Enabled = false;
                selectAll.Visible = false;

                articleAll.Text = "בטל תיאום לטאבים אחרים";
            }
            else
            {
                selectAll.Image = Util.ImageLoader.Load("sync.png", true);
                selectAll.Text = "תאם כל הטאבים";
                if (myArticle != null && myArticle.ControlViewCollection.Count > 1)
                    selectAll.Click += (s, l) => SyncAllSiblingsToArticle(true);
                else
                    selectAll.Enabled = false;

                articleAll.Text = "תאם טאב ";
                articleAll.Visible = false;
            }
            articleAll.Image = selectAll.Image;
            cm.Items.Add(selectAll);
            cm.Items.Add(articleAll);
        }

        /// <summary>
        /// Builds one entry that toggles account linking. When linked it unlinks (NoLink); when not
        /// linked it links to page or zone, following the application's link mode at the time the
        /// menu was built.
        /// </summary>
        private ToolStripItem GetAccountSyncToolStripItem()
        {
            ToolStripMenuItem ret = new ToolStripMenuItem();
            if (LinkAccount != LinkAccountsOptions.NoLink)
            {
                ret.Image = Util.ImageLoader.Load("__DeleteLink.png", true);
                ret.Text = "נתק חשבון מדף";
                if (LinkAccountToZone)
                    ret.Text = "נתק חשבון מאזור";
                ret.Click += (s, l) => LinkAccount = LinkAccountsOptions.NoLink;
            }
            else
            {
                ret.Image = Util.ImageLoader.Load("__AddLink.png", true);
                ret.Text = "קשר חשבון לדף";
                bool isZone = AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToZone;
                if (isZone)
                    ret.Text = "קשר חשבון לאזור";
                ret.Click += (s, l) => LinkAccount = isZone ? LinkAccountsOptions.LinkToZone : LinkAccountsOptions.LinkToPage;
            }
            return ret;
        }

        /// <summary>
        /// Applies the setting to every AceRTControlBase view in the article, including this one.
        /// Turning sync off also clears each control's bridge links in both directions.
        /// </summary>
        public void SyncAllSiblingsToArticle(bool doSync)
        {
            MziArticle article = MziArticle.GetArticle(this);
            if (article == null)
                return;

            foreach (MziControlView cv in article.ControlViewCollection)
            {
                AceRTControlBase c = cv.MziControl as AceRTControlBase;
                if (c != null)
                {
                    c.SyncToArticle = doSync;
                    if (!doSync)
                        SyncManager.ClearSync(AceBase.BridgeSyncName, c, true, true);
                    c.SetSyncButtonImage();
                }
            }
        }

        /// <summary>
        /// Does nothing when the control is not inside an article, so a floating control without an
        /// article keeps its setting.
        /// </summary>
        public void SyncMeToArticle(bool doSync)
        {
            MziArticle article = MziArticle.GetArticle(this);
            if (article == null)
                return;

            SyncToArticle = doSync;
            if (!doSync)
                SyncManager.ClearSync(AceBase.BridgeSyncName, this, true, true);
            SetSyncButtonImage();
        }

        private void SetInitialSyncToArticle()
        {
        }

        /// <summary>
        /// Controls inside an article are named by the article title; other controls by their own
        /// caption, and non-controls by ToString.
        /// </summary>
        private string GetControlCaption(object o)
        {
            AceControlBase c = o as AceControlBase;
            if (c == null)
                return o.ToString();

            MziArticle article = MziArticle.GetArticle(c);
            if( article == null )
                return c.Caption;
            return article.ArticleTitle.Caption;
        }

        /// <summary>
        /// Adds a submenu per bridge partner, with its caption shortened to 30 characters,
        /// containing a disconnect entry and a locate entry. src is true when this control is the
        /// sync source, so the listed objects are its destinations, and it selects the disconnect
        /// handler that matches that direction.
        /// </summary>
        private void AddMenuToStrip(ContextMenuStrip strip, HashSet<object> bridges, bool src)
        {
            foreach (var o in bridges)
            {
                ToolStripMenuItem artitem = new ToolStripMenuItem();
                string control = GetControlCaption(o);

                artitem.Text = MLRenderer.GetShortInnerText(control, 30);
                artitem.Image = Util.ImageLoader.Load("link.png", true);

                ToolStripMenuItem removeItem = new ToolStripMenuItem();
                removeItem.Tag = o;
                removeItem.Text = "נתק קישור " + (src ? "יעד" : "מקור");
                removeItem.Image = Util.ImageLoader.Load("DeleteLink.png", true);

                if (src)
                    removeItem.Click += HandleBridgeSourceDeleteButtonClicked;
                else
                    removeItem.Click += HandleBridgeDestinationDeleteButtonClicked;
                artitem.DropDownItems.Add(removeItem);

                ToolStripMenuItem findItem = new ToolStripMenuItem();
                findItem.Tag = o;
                findItem.Text = "אתר חלון " + (src ? "יעד" : "מקור");
                findItem.Image = Util.ImageLoader.Load("ViewWin.png;", true);
                findItem.Click += HandleBridgeFindButtonClicked;
                artitem.DropDownItems.Add(findItem);


                strip.Items.Add(artitem);
            }
        }

        /// <summary>
        /// The menu item's Tag holds the partner; only partners that are Controls can be flashed.
        /// </summary>
        private void HandleBridgeFindButtonClicked(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if (mi == null)
                return;
            Control c = mi.Tag as Control;
            if (c != null)
                Flash(c);
        }

        private void Flash(Control c)
        {
            ControlFlasher.Flash(this, c);
        }

        private void HandleBridgeSourceDeleteButtonClicked(object sender, EventArgs e)
        {
            HandleBridgeDeleteButtonClicked(sender, true);
        }

        private void HandleBridgeDestinationDeleteButtonClicked(object sender, EventArgs e)
        {
            HandleBridgeDeleteButtonClicked(sender, false);
        }

        /// <summary>
        /// Removes the bridge link in the direction given by src. The partner comes from the menu
        /// item's Tag, and the button image is refreshed afterwards.
        /// </summary>
        private void HandleBridgeDeleteButtonClicked(object sender, bool src)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item == null)
                return;

            if (src)
                SyncManager.RemoveSync(AceBase.BridgeSyncName, this, item.Tag, false);
            else
                SyncManager.RemoveSync(AceBase.BridgeSyncName, item.Tag, this, false);
            SetSyncButtonImage();
        }

        /// <summary>
        /// Variant for bridge tool items. The item is removed from its owning strip, which is
        /// closed once at most one item remains, before the link itself is removed.
        /// </summary>
        private void HandleBridgeDeleteButtonClicked(BridgeUIToolItem item, bool src)
        {
            if (item == null)
                return;

            ContextMenuStrip p = item.Owner as ContextMenuStrip;
            if (p == null)
                return;

            p.Items.Remove(item);
            if (p.Items.Count <= 1)
                p.Close();

            if (src)
                SyncManager.RemoveSync(AceBase.BridgeSyncName, this, item.Bridge, false);
            else
                SyncManager.RemoveSync(AceBase.BridgeSyncName, item.Bridge, this, false);
            SetSyncButtonImage();
        }

        /// <summary>
        /// Both controls must exist, the source must carry the bridge Source flag and the
        /// destination the Destination flag.
        /// </summary>
        private static bool IsBridgeable(IMziControl source, IMziControl dest)
        {
            if (source == null || dest == null)
                return false;

            AceBridgeAttribute src = AceBridgeAttribute.GetAttribute(source);
            AceBridgeAttribute tgt = AceBridgeAttribute.GetAttribute(dest);
            if (src != null && ((src.Type & AceBridgeAttribute.BridgeType.Source) != 0) &&
                tgt != null && ((tgt.Type & AceBridgeAttribute.BridgeType.Destination) != 0))
                return true;

            return false;
        }

        /// <summary>
        /// Bridges between controls in the same article are refused, as in CanAcceptDragDrop, and
        /// so is a control that is not in an article.
        /// </summary>
        public void SetBridge(DragBridgeData dbd)
        {
            MziArticle myArticle = MziArticle.GetArticle(this);
            if (myArticle == null || myArticle.Equals(dbd.Article))
                return;

            IMziControl source = dbd.BridgeControl;
            AddBridgeToMe(source);
        }

        /// <summary>
        /// Adds a link from the source to this control, then resyncs this control so it immediately
        /// receives the source's current value. Both buttons are refreshed, and the GUI is marked
        /// dirty so the new link is saved with the layout.
        /// </summary>
        private void AddBridgeToMe(IMziControl sourceControl)
        {
            if (!IsBridgeable(sourceControl, this))
                return;

            SyncManager.AddSync(AceBase.BridgeSyncName, sourceControl, this, false);
            SyncManager.ReSyncMe(AceBase.BridgeSyncName, this);
            SetSyncButtonImage();

            AceRTControlBase ac = sourceControl as AceRTControlBase;
            if (ac != null)
                ac.SetSyncButtonImage();

            MziGui.Dirty = true;
        }

        /// <summary>
        /// Removes only the link from that source to this control, not the reverse direction.
        /// </summary>
        private void RemoveBridgeFromMe(IMziControl sourceControl)
        {
            SyncManager.RemoveSync(AceBase.BridgeSyncName, sourceControl, this, false);
        }

        /// <summary>
        /// True when the control already feeds this control over a bridge.
        /// </summary>
        private bool IsBridgeSource(IMziControl source)
        {
            var ret = SyncManager.GetSyncSources(this, AceBase.BridgeSyncName);
            if (ret == null)
                return false;
            return ret.Contains(source);
        }

        /// <summary>
        /// A control that receives bridged data does not allow automatic closing; one that only
        /// sends data does.
        /// </summary>
        public override bool AllowAutoClose
        {
            get
            {
                var sourceBridges = SyncManager.GetSyncSources(this, AceBase.BridgeSyncName);
                bool bridged = sourceBridges != null && sourceBridges.Count > 0;
                return !bridged;
            }
        }

        /// <summary>
        /// Leaving NoLink adds the account sync to the page or the selected zone, and throws if the
        /// new mode is neither. Leaving page or zone linking removes the old sync. A direct switch
        /// between page and zone only removes the old link and adds none.
        /// </summary>
        protected void OnLinkAccountChanged(LinkAccountsOptions prevLink)
        {
            if (prevLink == LinkAccountsOptions.NoLink)
            {
                if (LinkAccountToPage)
                    AddAccSyncToObj(MziPage.GetPage(this));
                else if (LinkAccountToZone)
                    AddAccSyncToObj(MziGui.Application.ZoneCollection.SelectedZone);
                else
                    throw new Exception("Bad Link Account Mode: " + LinkAccount);
            }
            else if (prevLink == LinkAccountsOptions.LinkToPage)
                RemoveAccSyncFromObj(MziPage.GetPage(this));
            else if (prevLink == LinkAccountsOptions.LinkToZone)
                RemoveAccSyncFromObj(MziGui.Application.ZoneCollection.SelectedZone);
        }

        /// <summary>
        /// The account sync partner is the selected zone in zone mode, or this control's page in
        /// any other mode.
        /// </summary>
        private object GetAccSyncObj()
        {
            object o = null;
            if (AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToZone)
                o = MziGui.Application.ZoneCollection.SelectedZone;
            else
                o = MziPage.GetPage(this);

            return o;
        }

        /// <summary>
        /// Only for account-capable controls with a partner. A control with no account context, or
        /// a caller asking for resyncMe, pulls the partner's account; otherwise this control pushes
        /// its own account to the partner.
        /// </summary>
        private void AddAccSyncToObj(object o, bool resyncMe = false)
        {
            if (o == null)
                return;

            if (!SupportAccount)
                return;

            bool hasContext = Context != null && !string.IsNullOrEmpty(Context.Symbol);
            
            SyncManager.AddSync(AceBase.AccountSyncName, this, o, true);

            if( resyncMe || !hasContext )
                SyncManager.ReSyncMe(AceBase.AccountSyncName, this);
            else
                Sync(AceBase.AccountSyncName);
        }

        private void RemoveAccSyncFromObj(object o)
        {
            if (o != null)
                SyncManager.RemoveSync(AceBase.AccountSyncName, this, o, true);
        }

        /// <summary>
        /// Runs only while active. Each pending id that resolves to a control becomes a bridge from
        /// this control to it, matching the destination ids GetXmlElement saves. Resolved ids are
        /// removed after the loop, so the set is not modified while it is being enumerated.
        /// </summary>
        private void SetBridgesfromLayout()
        {
            if (!ActiveStatus)
                return;

            var removes = new HashSet<string>();
            foreach (string id in m_PendingBridges)
            {
                IMziControl ctrl = MziControlView.GetControl(id);
                if (ctrl == null)
                    continue;

                SyncManager.AddSync(AceBase.BridgeSyncName, this, ctrl, false);
                SetSyncButtonImage();
                AceRTControlBase ac = ctrl as AceRTControlBase;
                if (ac != null)
                    ac.SetSyncButtonImage();
                removes.Add(id);
            }

            foreach (string toRemove in removes)
                m_PendingBridges.Remove(toRemove);
        }

        /// <summary>
        /// Account kinds rebuild the context with the new account, starting from a copy of the
        /// current one or an empty one. A result with an empty Symbol becomes null. A null account
        /// with no current context changes nothing. Item kinds replace the active item, except that
        /// "ItemArticle" is ignored while article sync is off.
        /// </summary>
        public void SetSyncValue(string kind, object val)
        {
            if (kind == (rx)@"^Account")
            {
                string acc = val as string;
                if (Context == null && acc == null)
                    return;
                Context ncx = null;
                if (Context == null)
                    ncx = new Context(string.Empty);
                else ncx = new Context(Context);
                ncx["account"] = acc;
                if (string.IsNullOrEmpty(ncx.Symbol))
                    ncx = null;
                Context = ncx;
            }
            else if (kind == (rx)@"^Item")
            {
                if( !SyncToArticle && kind == "ItemArticle" )
                    return;

                Item item = val as Item;
                if (item != null)
                    ReplaceActiveItem(item);
            }
        }

        /// <summary>
        /// Account kinds return an empty string, not null, when there is no context; item kinds
        /// return the active item, which may be the pending one; other kinds return null.
        /// </summary>
        public virtual object GetSyncValue(string kind)
        {
            if (kind == (rx)@"^Account")
            {
                if (Context == null)
                    return string.Empty;
                return Context["account"];
            }
            else if (kind == (rx)@"^Item")
            {
                return GetActiveItem();
            }
            return null;
        }

#region Article Chooser

        /// <summary>
        /// Folder under the user's application data where cluster files are opened and saved.
        /// </summary>
        protected static string m_ClustersFolder = "Clusters";

        // local variables for default visualization
        private ContextMenuStripExt m_BridgeContextMenu = null;
        private BridgeTitleButton m_BridgeButton = null;

        private ContextMenuStripExt m_SyncContextMenu = null;

        // Properties
        [Saveable]
        public virtual string ClusterFileName
        {
            get { return m_ClusterFileName; }
            set { m_ClusterFileName = value; }
        }

        /// <summary>
        /// Makes sure the folder exists, then asks the user for an .ace file. Returns null when the
        /// dialog is cancelled or loading fails; a load error is shown to the user. On success the
        /// file is loaded into the given cluster and its name returned.
        /// </summary>
        public string LoadCluster(Cluster cluster)
        {
            if (cluster == null)
                return null;
            AceFile.Instance.CreateUserFolder(null, m_ClustersFolder);
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "ACE files (*.ace)|*.ace|All files (*.*)|*.*";
            ofd.InitialDirectory = Path.Combine(AceFile.Instance.UserAppData, m_ClustersFolder);
            ofd.Title = "בחר קובץ אוכלוסיה";
            ofd.FilterIndex = 0;
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() != DialogResult.OK)
                return null;

            string fileName = ofd.FileName;
            string err = string.Empty;
            if (!cluster.LoadFromFile(fileName, ref err))
            {
                AceMessageBox.Show("שגיאה", err);
                return null;
            }
            return fileName;
        }

        /// <summary>
        /// Makes sure the folder exists, asks the user for a target name with an overwrite prompt,
        /// and saves only on OK with a non-empty name.
        /// </summary>
        protected void SaveAsCluster(Cluster cluster)
        {
            AceFile.Instance.CreateUserFolder(null, m_ClustersFolder);
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "ACE files (*.ace)|*.ace|All files (*.*)|*.*";
            sfd.InitialDirectory = Path.Combine(AceFile.Instance.UserAppData, m_ClustersFolder);
            sfd.Title = "בחר קובץ בו תשמר האוכלוסיה";
            sfd.OverwritePrompt = true;
            sfd.FilterIndex = 0;
            sfd.RestoreDirectory = true;
            if (sfd.ShowDialog() != DialogResult.OK)
                return;
            string fileName = sfd.FileName;
            if (string.IsNullOrEmpty(fileName))
                return;

            SaveCluster(fileName, cluster);
        }

        /// <summary>
        /// Refuses paths inside the program's system folder and tells the user. Otherwise the
        /// cluster's query is written as the text of a Cluster element under a document type,
        /// wrapped in newlines. The file name is remembered only when the write succeeds.
        /// </summary>
        protected void SaveCluster(string fileName, Cluster cluster)
        {
            if (AceFile.Instance.IsSysPath(fileName))
            {
                string err = @"לא ניתן לשמור קבצים למחיצת " + AceFile.Instance.RunDir;
                AceMessageBox.Show(MziGui.Application.Caption, err);
                return;
            }

            string query = cluster.Query;
            XmlDocument doc = new XmlDocument();
            XmlDocumentType docType = doc.CreateDocumentType(typeof(Cluster).Name, @"clusters.example", null, null);
            doc.AppendChild(docType);
            XmlElement root = doc.CreateElement("Cluster");
            root.InnerText = string.Format("\n{0}\n", query);
            doc.AppendChild(root);

            if (!AceFile.Instance.TryWriteUserXmlFile(null, doc, fileName))
                Logger.WriteError("Unable to save cluster to file {0}", fileName);
            else
                ClusterFileName = fileName;
        }

        /// <summary>
        /// OnClusterChanged is raised even when the dialog is cancelled, so the caption is
        /// refreshed either way.
        /// </summary>
        protected virtual void LoadCluster()
        {
            string fileName = LoadCluster(Cluster);
            if (!string.IsNullOrEmpty(fileName))
                ClusterFileName = fileName;
            OnClusterChanged();
        }

        /// <summary>
        /// Saves to the remembered file name without asking.
        /// </summary>
        protected virtual void SaveCluster()
        {
            SaveCluster(ClusterFileName, Cluster);
        }

        protected virtual void SaveAsCluster()
        {
            SaveAsCluster(Cluster);
        }
#endregion

        /// <summary>
        /// Joins the item title, the filter link and the account link. When there is a real
        /// account, not the choose-account placeholder, the empty-cluster label from
        /// GetTitleCaption is swapped for the other label, because the account then supplies the
        /// content.
        /// </summary>
        public override string Caption
        {
            get 
            {
                if (InDesignMode)
                    return string.Empty;
                string ti = GetTitleCaption();
                string acTit = TitleAccountLink();
                string fltTit = GetFilterTitle();

                if (!string.IsNullOrEmpty(fltTit))
                    ti += " " + fltTit;

                if (!string.IsNullOrEmpty(acTit))
                {
                    if (!acTit.Contains(@">בחר<"))
                        ti = ti.Replace(@"ללא ניירות", @"כל הניירות");
                    ti += " " + acTit;
                }
                
                return ti;
            }
        }

        /// <summary>
        /// Splits a title link id at its first '-': "Item-ABC" gives Type "Item" and Symbol "ABC";
        /// "Account-X-Y" gives Symbol "X-Y"; "Filter" or "Item-" gives a Type and a null Symbol.
        /// Data that is not caption event data leaves every property null.
        /// </summary>
        private class TitleLinkArgs
        {
            public TitleLinkArgs(object data)
            {
                TitleBarCaptionEventArgs e = data as TitleBarCaptionEventArgs;
                if (e == null)
                    return;

                EventArgs = e;
                Text = e.Text;

                int hi = e.Id.IndexOf('-');
                if (hi >= 0)
                {
                    Type = e.Id.Substring(0, hi);
                    if (hi < e.Id.Length - 1)
                        Symbol = e.Id.Substring(hi + 1);
                }
                else
                    Type = e.Id;
            }
            public TitleBarCaptionEventArgs EventArgs { get; set; }
            public string Type { get; set; }
            public string Symbol { get; set; }
            public string Text { get; set; }
        }


        /// <summary>
        /// Dispatches application events. Link clicks open the matching chooser or the filter
        /// dialog. Link shows build drag data for the link. A change of active control follows the
        /// other control's item. Page, article and zone membership changes add or remove the
        /// article and account syncs. Some cases pass the event to the base class first, others
        /// never pass it at all.
        /// </summary>
        public override void NotifyEvent(AceApplicationEventArgs args)
        {
            switch (args.EventType)
            {
                case AceApplicationEventType.TooltipLinkClicked:
                    base.NotifyEvent(args);
                    MziControlHelper.SetActive(this);

                    TitleLinkArgs tla = new TitleLinkArgs(args.EventData);
                    if (string.IsNullOrEmpty(tla.Type))
                        return;

                    switch (tla.Type)
                    {
                        case "Field":
                            OpenFieldChooser(tla.Symbol);
                            return;
                        case "Item":
                        case "Chain":
                            OpenItemChooser(tla.Symbol);
                            return;
                        case "Account":
                            OpenAccountChooser(tla.Symbol);
                            return;
                        case "Filter":
                            OpenFilterDialog();
                            return;
                        default:
                            break;
                    }

                    if (tla.Symbol == string.Empty)
                        OpenItemChooser(null);
                    return;

                case AceApplicationEventType.TooltipLinkShow:
                    base.NotifyEvent(args);
                    tla = new TitleLinkArgs(args.EventData);
                    if (string.IsNullOrEmpty(tla.Type))
                        return;

                    // The drag data is filled per link type so the title link can be dragged onto
                    // another control as a field, an item or chain, or an account context; unknown
                    // types leave the drag data unchanged.
                    DataObject d = new DataObject();
                    switch (tla.Type)
                    {
                        case "Field":
                            d.SetData(new Field(tla.Symbol));
                            break;
                        case "Item":
                        case "Chain":
                            ItemInfo ii = CoreClient.GetItemInfo(tla.Symbol, "");
                            d = CommonDragArgs.MakeData(ii, null);
                            d.SetData(ii);

                            break;
                        case "Account":
                            Context ctx = new Context(tla.Symbol);
                            d = CommonDragArgs.MakeData(new ItemList(), ctx);
                            d.SetText(tla.Text);
                            break;
                        default:
                            return;
                    }

                    // The originating control is added to the data as well, which lets
                    // HandleDragOver recognise a drag from this control onto itself.
                    d.SetData(this);
                    tla.EventArgs.DragEventArgs.Data = d;
                    return;

                case AceApplicationEventType.MziActiveControlChanged:
                    {
                        // Another real-time control becoming active pushes its active item here;
                        // activation of this control itself, or of one without an item, changes
                        // nothing.
                        AceRTControlBase nac = args.EventData as AceRTControlBase;
                        if (nac != null && nac != this)
                        {
                            Item nacItem = nac.GetActiveItem();
                            if (nacItem != null)
                                ReplaceActiveItem(nacItem);
                        }
                        return;
                    }

                case AceApplicationEventType.NewMziPage:
                    // Locked controls keep their content on a new page; unlocked ones take the
                    // last active item of their item type (single-item mode) and the last used
                    // account (when supported).
                    if (!Locked)
                    {
                        if (IsSingleItem)
                        {
                            Item nitem = AceBase.GetLastActiveItem(this.ItemType);
                            if (nitem != null)
                                ReplaceActiveItem(nitem);
                        }

                        if (SupportAccount)
                        {
                            string account = AceBase.LastAccountUsed;
                            if (account != null)
                            {
                                Context ctx = null;
                                if (Context != null)
                                    ctx = new Context(Context);
                                else ctx = new Context(string.Empty);
                                ctx["account"] = account;
                                Context = ctx;
                            }
                        }
                    }
                    SetInitialSyncToArticle();
                    break;

                case AceApplicationEventType.ControlAddedToArticle:
                    MziArticle nart = args.EventData1 as MziArticle;
                    if (nart != null)
                    {
                        // Joins the account sync first and pulls its current value, then joins
                        // article sync only when SyncToArticle is on.
                        AddAccSyncToObj(GetAccSyncObj(), true);
                        if (!SyncToArticle)
                            return;
                        SyncManager.AddSync(AceBase.ArticleSyncName, this, nart, true);
                        SyncManager.ReSyncMe(AceBase.ArticleSyncName, this);
                    }
                    break;

                case AceApplicationEventType.ControlReleasedFromArticle:
                    RemoveAccSyncFromObj(GetAccSyncObj());

                    MziArticle part = args.EventData1 as MziArticle;
                    if (part != null)
                        SyncManager.RemoveSync(AceBase.ArticleSyncName, this, part, true);
                    break;

                case AceApplicationEventType.ControlAddedToPage:
                    MziPage pge = args.EventData1 as MziPage;
                    if (pge != null)
                    {
                        if (AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToPage)
                            AddAccSyncToObj(pge, true);
                        else if (AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToZone)
                            AddAccSyncToObj(MziGui.Application.ZoneCollection.SelectedZone, true);
                    }
                    break;

                case AceApplicationEventType.ControlReleasedFromPage:
                    if (AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToPage)
                        RemoveAccSyncFromObj(args.EventData1 as MziPage);
                    else if (AceBase.ApplicationOptions.LinkAccountsMode == LinkAccountsOptions.LinkToZone)
                        RemoveAccSyncFromObj(MziGui.Application.ZoneCollection.SelectedZone);
                    break;
                case AceApplicationEventType.OptionPropertyChanged:
                    HandleOptionPropertyChanged(args.EventData as string, args.EventData1);
                    break;

                case AceApplicationEventType.ControlDockingChanged:
                    OnControlDockChanged(args.EventData);
                    break;

                default:
                    base.NotifyEvent(args);
                    break;
            }
        }


        protected virtual void OnControlDockChanged(object data)
        {
        }

        /// <summary>
        /// The base handler only reports whether the control is active; derived controls extend it.
        /// </summary>
        protected virtual bool HandleOptionPropertyChanged(string name, object value)
        {
            return ActiveStatus;
        }

        /// <summary>
        /// The clone receives a cluster rebuilt from this cluster's text with the clone as owner,
        /// which the Cluster setter requires. The raw link setting is copied before the Context so
        /// the Context setter sees the right link mode, and Locked is copied last.
        /// </summary>
        public override object Clone()
        {
            AceRTControlBase ctl = base.Clone() as AceRTControlBase;
            if (Cluster != null)
                ctl.Cluster = ((Cluster.Core as Lanralin.CoreClient.CoreClient).CreateCluster(Cluster.ToString(), ctl));

            ctl.m_LinkAccount = m_LinkAccount;
            ctl.Context = Context;
            ctl.Locked = Locked;

            return ctl;
        }

        /// <summary>
        /// Removes the HighlightTime and LinkAccount attributes while they are unset, so reloading
        /// keeps following the application options. When XmlElement is non-null the base output is
        /// returned as is. Otherwise a Cluster element with the query is added, and a Sync element
        /// listing destination ids is added only when bridge destinations exist. The pending active
        /// item is saved when one exists.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
        {
            XmlElement ret = base.GetXmlElement(doc, saveableOption);
            
            if (m_HighlightTime == null )
                ret.RemoveAttribute("HighlightTime");
            if (m_LinkAccount == null)
                ret.RemoveAttribute("LinkAccount");

            if (XmlElement != null)
                return ret;

            XmlElement clstrEl = doc.CreateElement("Cluster");
            clstrEl.SetAttribute("Data", Cluster.ToString());
            ret.AppendChild(clstrEl);

            clstrEl = doc.CreateElement("Sync");
            string color = Misc.SafeConvert<string>(m_SyncButtonColor);
            if (color != null)
                clstrEl.SetAttribute("Color", color);

            var dst = SyncManager.GetSyncDestinations(this, AceBase.BridgeSyncName);
            var destsEl = doc.CreateElement("Destinations");
            StringBuilder ids = new StringBuilder();
            // Only IMziObject destinations have an id that can be saved; the ids are joined with
            // commas, the format LoadBridgesFromElement splits.
            foreach (var o in dst)
            {
                var ctrl = o as IMziObject;
                if (ctrl != null)
                {
                    if (ids.Length != 0)
                        ids.Append(',');
                    ids.Append(ctrl.Id);
                }
            }
            destsEl.SetAttribute("Ids", ids.ToString());
            clstrEl.AppendChild(destsEl);

            if (dst.Count != 0)
                ret.AppendChild(clstrEl);

            if (m_PendingActiveItem != null)
                ret.SetAttribute("ActiveItem", m_PendingActiveItem.FullSymbol);

            return ret;
        }

        /// <summary>
        /// A saved active item is taken only when no pending item is already set. SyncToArticle is
        /// written to the field directly, so loading does not trigger the setter's sync
        /// registration.
        /// </summary>
        public override void LoadFromElement(XmlElement xmlElement)
        {
            base.LoadFromElement(xmlElement);
            
            string actItem = xmlElement.GetAttribute("ActiveItem");
            if( !string.IsNullOrEmpty(actItem) && m_PendingActiveItem == null )
                m_PendingActiveItem = CoreClient.GetItem(actItem);

            var syncArticleString = xmlElement.GetAttribute("SyncToArticle");
            bool syncArticle;
            if (!string.IsNullOrEmpty(syncArticleString)&& bool.TryParse(syncArticleString, out syncArticle))
                m_SyncToArticle = syncArticle;
        }

        /// <summary>
        /// Translates an old-format item list into the query syntax, mapping the old operator ids
        /// to "+", "-", "&lt;", "$&amp;" and "$+". For example, children with ids X, opitemadd and
        /// Y yield "from X + Y". Returns null when the old list node is missing.
        /// </summary>
        private string GetClusterFromOldLayout(XmlElement el)
        {
            XmlNode i = el.SelectSingleNode(@"Cluster/Solvelin.Ace.Finance.ItemCluster/ItemBaseList/Solvelin.Ace.Finance.ItemBaseList");
            XmlElement ii = i as XmlElement;
            if (ii == null)
                return null;

            string res = "";
            foreach (XmlNode n in ii.ChildNodes)
            {
                XmlElement xEl = n as XmlElement;
                if (xEl == null)
                    continue;

                string id = xEl.GetAttribute("Id");
                id -= (rx)@"^solvelin:" / "";

                if (id == "opitemadd")
                    id = "+";
                else if (id == "opitemsubtract")
                    id = "-";
                else if (id == "opitemreorder")
                    id = "<";
                else if (id == "opitemcontextintersect")
                    id = "$&";
                else if (id == "opitemcontextunion")
                    id = "$+";

                if (res == "")
                    res = "from " + id;
                else
                    res = res + " " + id;
            }

            return res;
        }

        /// <summary>
        /// Applies only the article sync flag and the bridge settings from the element, leaving the
        /// cluster as it is.
        /// </summary>
        public override void OverrideFromElement(XmlElement xmlElement)
        {
            var syncArticleString = xmlElement.GetAttribute("SyncToArticle");
            bool syncArticle;
            if (!string.IsNullOrEmpty(syncArticleString) && bool.TryParse(syncArticleString, out syncArticle))
                m_SyncToArticle = syncArticle;

            LoadBridgesFromElement(xmlElement);
        }
        
        /// <summary>
        /// Old-to-new field symbol map, loaded at most once per process; if the file cannot be read
        /// it stays empty but non-null, so the file is not read again.
        /// </summary>
        private static Dictionary<string, string> m_OldFieldSymbols = null;

        /// <summary>
        /// Rows without a Symbol are ignored. OldSymbol maps to Symbol, and InternalSymbol gets the
        /// prefix and maps to Symbol too, unless it equals OldSymbol. For example, OldSymbol "a",
        /// Symbol "b" and InternalSymbol "7" give a→b and solvelin:7→b.
        /// </summary>
        private static void LoadOldFieldSymbols(string fileName)
        {
            m_OldFieldSymbols = new Dictionary<string,string>();
            XmlDocument doc = new XmlDocument();
            if (!AceFile.Instance.TryReadUserXmlFile(null, doc, fileName))
                return;

            var nodes = doc.SelectNodes(@"Fields/Field");
            foreach (XmlNode i in nodes)
            {
                XmlElement el = i as XmlElement;
                if (el == null)
                    continue;
                string oldsym = el.GetAttribute("OldSymbol");
                string sym = el.GetAttribute("Symbol");
                string internSym = el.GetAttribute("InternalSymbol");

                // internal field symbol does not need the full name, but it must point to a new symbol,
                // we implement these rules here.
                if (!string.IsNullOrEmpty(sym))
                {
                    if (!string.IsNullOrEmpty(oldsym))
                        m_OldFieldSymbols[oldsym] = sym;

                    if (!string.IsNullOrEmpty(internSym))
                    {
                        internSym = "solvelin:" + internSym;
                        if( internSym != oldsym )
                            m_OldFieldSymbols[internSym] = sym;
                    }
                }
            }
        }

        /// <summary>
        /// The old width is divided by 8 with integer division, so a width of 100 becomes 12. A
        /// non-empty Caption overrides the field's name. Unknown or empty field symbols give null.
        /// </summary>
        protected FieldInfo GetFieldFromOldXml(XmlElement el)
        {
            if (el == null)
                return null;

            string hdr = el.GetAttribute("Field");
            FieldInfo fi = GetFieldFromOldSymbol(hdr);
            if (fi == null)
                return null;

            int width;
            if (int.TryParse(el.GetAttribute("Width"), out width))
                fi.Width = width / 8;

            string nm = el.GetAttribute("Caption");
            if (nm != "")
                fi.Name = nm;

            return fi;
        }

        /// <summary>
        /// An empty symbol gives null. Otherwise the symbol is mapped through the old-symbol table,
        /// rewritten by the two patterns, and looked up in the core. A field the core does not know
        /// (empty FullSymbol) becomes a new FieldInfo using the symbol as both symbol and name.
        /// </summary>
        protected FieldInfo GetFieldFromOldSymbol(string symbol)
        {
            if (symbol == "")
                return null;

            if (m_OldFieldSymbols == null)
                LoadOldFieldSymbols("FieldsConvert.xml");

            string res = null;
            if (m_OldFieldSymbols.TryGetValue(symbol, out res))
                symbol = res;

            // code added to facilitate the new "internal only" field symbols - from old xml files
            symbol -= (rx)(rx_i)@"^(solvelin):(\d+)$" / @"$1_$2";
            
            symbol -= (rx)"^.*," / "";

            FieldInfo fi = CoreClient.GetFieldInfo(symbol, "");
            if (fi.FullSymbol == "")
                fi = new FieldInfo(symbol, symbol);

            return fi;
        }

        /// <summary>
        /// Builds the column list from old AceColumn nodes; a column whose field cannot be resolved
        /// is dropped.
        /// </summary>
        protected FieldInfoList GetColumnsFromOldLayout(XmlElement xmlElement)
        {
            if (xmlElement == null)
                return null;

            var islist = xmlElement.SelectNodes(@"Solvelin.Ace.Finance.AceColumnCollection/Solvelin.Ace.Finance.AceColumn");
            if (islist == null)
                return null;

            FieldInfoList res = new FieldInfoList();
            foreach (XmlNode n in islist)
            {
                XmlElement el = n as XmlElement;
                if (el == null)
                    continue;

                FieldInfo i = GetFieldFromOldXml(el);
                if (i != null)
                    res.Add(i);
            }

            return res;
        }

        /// <summary>
        /// Loads the saved layout only when connected, active and holding an XmlElement, and only
        /// after the base load succeeds; any failure returns false so the load can be retried.
        /// Details windows keep their cluster and bridges and skip those parts.
        /// </summary>
        protected override bool InternalLoadFromElement()
        {
            ConnectionStatus status = CoreClient.GetConnectionStatus();
            if (status != ConnectionStatus.Connected)
                return false;

            XmlElement el;
            if (!ActiveStatus || XmlElement == null)
                return false;
            
            el = XmlElement;

            if (!base.InternalLoadFromElement())
                return false;

            BuildTabs();
            MziNotebook mziNb = MziNotebook.GetWindow(this);
            MziFrameWin win = MziFrameWin.GetAceFrameWin(this);

            if ((mziNb == null || !mziNb.IsDetailsWindow) &&
                (win == null || !win.IsDetails))
            {
                LoadClusterFromElement(el);
                LoadBridgesFromElement(el);
                if (ActiveStatus)
                    SetBridgesfromLayout();
            }

            SetSyncButtonImage();
            OnPropertyChanged();
            OnCaptionChanged();
            return true;
        }

        /// <summary>
        /// Reads the saved button color, then replaces the whole pending set with the saved
        /// destination ids; a missing Sync or Destinations node, or an empty id list, leaves the
        /// pending set unchanged.
        /// </summary>
        private void LoadBridgesFromElement(XmlElement xmlElement)
        {
            XmlNode node = xmlElement.SelectSingleNode("Sync");
            XmlElement element = node as XmlElement;
            if (element == null)
                return;

            Color c = Misc.SafeConvert<Color>(element.GetAttribute("Color"));
            m_SyncButtonColor = c;

            node = element.SelectSingleNode("Destinations");
            element = node as XmlElement;
            if (element == null)
                return;

            string i = element.GetAttribute("Ids");
            if (i == string.Empty)
                return;

            string[] ids = i.Split(',');
            m_PendingBridges = new HashSet<string>(ids);
        }

        /// <summary>
        /// Reads the new Cluster element first, then the old FilteredCluster path; the Data
        /// attribute wins over the old item-list translation. The cluster is replaced with one
        /// owned by this control, keeping the Enabled state. Without article sync the loaded
        /// cluster decides the item, so a pending active item is dropped.
        /// </summary>
        private void LoadClusterFromElement(XmlElement xmlElement)
        {
            XmlNode nod = xmlElement.SelectSingleNode("Cluster");
            if (nod == null)
                nod = xmlElement.SelectSingleNode("ItemCluster/Solvelin.Ace.Finance.FilteredCluster");

            XmlElement cel = nod as XmlElement;
            if (cel != null)
            {
                string cam = cel.GetAttribute("Data");
                if (string.IsNullOrEmpty(cam))
                    cam = GetClusterFromOldLayout(cel);
                // For backwards compatibility - append the solvelin: prefix if it's missing
                if (!string.IsNullOrEmpty(cam))
                    cam += (rx)@"solvelin:" / "";

                // What if we don't have a cluster at all in the file?
                if (!string.IsNullOrEmpty(cam))
                {
                    bool wasEnabled = Cluster.Enabled;
                    Cluster = CoreClient.CreateCluster(cam, this);
                    Cluster.Enabled = wasEnabled;

                    if (!SyncToArticle) // overrriden by sync mode
                        m_PendingActiveItem = null;
                }
            }
        }

        /// <summary>
        /// Caption updates are held back while a pending active item exists, because the title
        /// would describe a cluster the item is about to replace.
        /// </summary>
        protected override void OnCaptionChanged()
        {
            if (m_PendingActiveItem != null)
                return;
            
            base.OnCaptionChanged();
        }
        
        #region IClientUser Members
        /// <summary>
        /// The related-items column cache is cleared before reloading, since field information can
        /// differ after a reconnect.
        /// </summary>
        public void OnConnected()
        {
            m_RelItemsFields = null;
            
            OnConnectToCore();
        }

        /// <summary>
        /// Needs an active, connected control. The saved layout is applied on the AceBar thread
        /// with a synchronous Invoke, using a cached delegate, so the cluster reload after it sees
        /// the loaded layout. The cluster is then reparsed and given a new id.
        /// </summary>
        protected virtual bool OnConnectToCore()
        {
            if (!ActiveStatus)
                return false;

            ConnectionStatus status = CoreClient.GetConnectionStatus();
            if (status != ConnectionStatus.Connected)
                return false;
                
            XMziBar myBar = AceBase.Application.AceBar;
            if (myBar != null && myBar.InvokeRequired && !myBar.IsDisposed)
            {
                if (m_DoLoadFromElementDelegate == null)
                    m_DoLoadFromElementDelegate = DoLoadFromElement;
                myBar.Invoke(m_DoLoadFromElementDelegate);
            }
            else
                DoLoadFromElement();

            ReloadCluster();

            if( Cluster != null )
                Cluster.GetNewClusterId(true);

            return true;
        }

        private Solvelin.Ace.VoidDelegateVoid m_DoLoadFromElementDelegate;

        /// <summary>
        /// A permissions change reparses the cluster and requests a new id, just as after a
        /// connect.
        /// </summary>
        public virtual void OnPermissions()
        {
            ReloadCluster();
            if (Cluster != null)
                Cluster.GetNewClusterId(true);
        }

        /// <summary>
        /// Errors are logged with the current query and swallowed, so a connect or permissions
        /// change never throws from here.
        /// </summary>
        private void ReloadCluster()
        {
            try
            {
                Cluster.Query = null;
                if (!string.IsNullOrEmpty(Cluster.Query))
                    Cluster.Parse(Cluster.Query);
            }
            catch (Exception x)
            {
                Logger.WriteException(x, "error reloading cluster after connect to core: cluster = " + (Cluster == null ? "null" : Cluster.Query) );
            }
        }
        #endregion

        #region ICHoosableControl Memebers

        /// <summary>
        /// Opens the item chooser tool for this control, preselected with the given item when one
        /// is named, and puts it in select mode.
        /// </summary>
        public virtual void OpenItemChooser(string item)
        {
            IMziControl ch = MziControlHelper.OpenTool(this, MziGui.Application.AceControlsManager.GetMziControlDescription(typeof(ItemChooser)));
            ItemChooser chooser = ch as ItemChooser;
            System.Diagnostics.Trace.Assert(chooser != null);

            Item itemi = null;
            if (item != null)
                itemi = CoreClient.GetItem(item);
            chooser.OriginatingControl(this, itemi);
            chooser.CurrentMode = ItemChooserMode.SelectMode;
        }

        /// <summary>
        /// Opens the field chooser tool for this control, optionally refreshing its tree at the
        /// given field, and preselects that field when one is named.
        /// </summary>
        public FieldChooser OpenFieldChooser(string field, bool refresh = false)
        {
            IMziControl ch = MziControlHelper.OpenTool(this, MziGui.Application.AceControlsManager.GetMziControlDescription(typeof(FieldChooser)));
            FieldChooser chooser = ch as FieldChooser;

            if (refresh)
                chooser.RefreshTree(field);
            
            System.Diagnostics.Trace.Assert(chooser != null);
            FieldInfo fi = null;
            if (field != null)
                fi = CoreClient.GetFieldInfo(field, "");
            
            chooser.OriginatingControl(this, fi);
            return chooser;
        }

        /// <summary>
        /// Opens the account chooser with an Account whose Id is the given context text, which may
        /// be null for a new choice.
        /// </summary>
        public virtual AccountChooser OpenAccountChooser(string context)
        {
            IMziControl ch = MziControlHelper.OpenTool(this, MziGui.Application.AceControlsManager.GetMziControlDescription(typeof(AccountChooser)));
            AccountChooser chooser = ch as AccountChooser;
            System.Diagnostics.Trace.Assert(chooser != null);
            Account acc = new Account();
            acc.Id = context;

            chooser.Account = acc;
            chooser.OriginatingControl(this, acc);
            return chooser;
        }

        public virtual void OpenFilterDialog()
        {
        }

        /// <summary>
        /// Equal previous and new data is refused, and a locked control beeps and refuses. Item
        /// choices return the item result, with a previous value given as text resolved to an Item
        /// first. Field and account choices always report true.
        /// </summary>
        public virtual bool SetChooserData(ChooserBase chooser, object previousData, object newData)
        {
            if (previousData != null && previousData.Equals(newData))
                return false;

            if (Locked)
            {
                System.Media.SystemSounds.Beep.Play();
                return false;
            }

            ItemChooser ic = chooser as ItemChooser;
            FieldChooser fc = chooser as FieldChooser;
            AccountChooser ac = chooser as AccountChooser;

            if (ic != null)
            {
                Item pi = previousData as Item;
                if (previousData is string)
                    pi = m_CoreClient.GetItem(previousData as string);
                return SetItemChooserData(pi, newData as Item);
            }
            if (fc != null)
                SetFieldChooserData(previousData as Field, newData as Field);
            else if (ac != null)
                SetAccountChooserData(ac, previousData as Account, newData as Account);

            return true;
        }

        /// <summary>
        /// For particular controls, return whether to allow setting chooser data by examining the
        /// new and previous data.
        /// EXAMINE ONLY! Do not change anything in the control!
        /// </summary>
        /// <param name="chooser"></param>
        /// <param name="previousData"></param>
        /// <param name="newData"></param>
        /// <returns></returns>
        public virtual bool ExamineSetChooserData(ChooserBase chooser, object previousData, object newData)
        {
            if (previousData != null && previousData.Equals(newData))
                return false;

            if (Locked)
                return false;

            ItemChooser ic = chooser as ItemChooser;
            if (ic != null)
            {
                Item pi = previousData as Item;
                if (previousData is string)
                    pi = m_CoreClient.GetItem(previousData as string);

                Item pni = newData as Item;

                if (pi == null || pni == null)
                    return false;

                var prevInfo = CoreClient.GetItemInfo(pi.FullSymbol, "");
                var newInfo = CoreClient.GetItemInfo(pni.FullSymbol, "");
                if (prevInfo == null || newInfo == null)
                    return false;

                // An item cannot be replaced by a chain; in single-item mode a chain also cannot
                // become an item. These are the same rules SetItemFromChooser applies.
                if (!prevInfo.IsChain && newInfo.IsChain)
                    return false;

                if (IsSingleItem && (prevInfo.IsChain != newInfo.IsChain))
                    return false;

                return true;
            }

            return true;
        }

        /// <summary>
        /// The caption is always refreshed, but item syncing happens only when the chosen item
        /// differs from the previous one.
        /// </summary>
        protected virtual bool SetItemChooserData(Item previousItem, Item newItem)
        {
            if (newItem == null)
                return false;

            bool ret = SetItemFromChooser(previousItem, newItem);
            OnClusterChanged();

            if (!newItem.Equals(previousItem))
                OnClusterItemsChanged();

            return ret;
        }

        /// <summary>
        /// Rules: turning a non-chain into a chain is refused. In single-item mode the kind must
        /// match and the item is simply replaced. With a kind change or no previous item the new
        /// one is appended. Otherwise the element holding the previous symbol is replaced, keeping
        /// its context. For example, replacing chain P with chain Q rewrites the P element to Q; if
        /// P is not found, Q is appended.
        /// </summary>
        protected virtual bool SetItemFromChooser(Item previousItem, Item newItem)
        {
            if (newItem == null)
                return false;

            ItemInfo previousInfo = null;
            if (previousItem != null)
                previousInfo = CoreClient.GetItemInfo(previousItem.FullSymbol, "");

            var newInfo = CoreClient.GetItemInfo(newItem.FullSymbol, "");
            if (newInfo == null)
                return false;

            bool prevChain = false;
            if (previousInfo != null)
                prevChain = previousInfo.IsChain;

            if (!prevChain && newInfo.IsChain)
                return false;

            if (IsSingleItem)
            {
                if (prevChain != newInfo.IsChain)
                    return false;
                ReplaceActiveItem(newItem);
                return true;
            }

            if (prevChain != newInfo.IsChain || previousItem == null)
            {
                Cluster.Add(newItem);
                return true;
            }

            for (int i = 0; i < Cluster.Elements.Count; i++)
            {
                ClusterElement el = Cluster.Elements[i];
                if (el.Kind == ClusterElementKind.Chain || el.Kind == ClusterElementKind.Item)
                {
                    if (el.Symbol == previousItem.Symbol)
                    {
                        Cluster.Elements[i] = new ClusterElement(newItem.Symbol,
                                newInfo.IsChain ? ClusterElementKind.Chain : ClusterElementKind.Item,
                                el.Context);
                        return true;
                    }
                }
            }

            Cluster.Add(newItem);
            return true;
        }

        /// <summary>
        /// Chains are appended directly. Other items go into the additional-items group: the group
        /// header is found by caption, and the index moves over the items right after it. For
        /// [header, X, Y, chain Z] the index ends at 2, Y's position. Without such a header a new
        /// one is appended and the item is appended after it.
        /// </summary>
        private void AddItemFromChooser(Item item, bool isChain)
        {
            if (isChain)
            {
                Cluster.Add(item);
                return;
            }

            // Find the special item rows
            const string NonChainGroup = "ניירות נוספים";

            int otherItemsInsertIdx = -1;
            for (int i = 0; i < Cluster.Elements.Count; i++)
            {
                ClusterElement el = Cluster.Elements[i];
                if (el.Kind == ClusterElementKind.Header)
                {
                    ItemHeader hdr = new ItemHeader(el.Symbol);
                    if (hdr.Caption == NonChainGroup)
                    {
                        otherItemsInsertIdx = i;
                        break;
                    }
                }
            }

            // count to the last "non chain" item in this group
            if (otherItemsInsertIdx >= 0)
            {
                for (int i = otherItemsInsertIdx + 1; i < Cluster.Elements.Count; i++)
                {
                    ClusterElement el = Cluster.Elements[i];
                    if (el.Kind != ClusterElementKind.Item)
                        break;
                    otherItemsInsertIdx++;
                }
            }

            if (otherItemsInsertIdx == -1)
                Cluster.Add(new ItemHeader(NonChainGroup, "header_other_items", 1));

            if (otherItemsInsertIdx >= 0 && otherItemsInsertIdx < Cluster.Elements.Count)
                Cluster.InsertItem(item, otherItemsInsertIdx);
            else
                Cluster.Add(item);
        }

        /// <summary>
        /// The new field goes right after the previous field's column. When the previous field is
        /// the last column or not present, it is appended instead, which for the last column puts
        /// it in the same place. For columns [a, b, c] and previous b, it is inserted at index 2.
        /// </summary>
        protected virtual void SetFieldChooserData(Field previousField, Field newField)
        {
            if (newField == null)
                return;

            int index = -1;
            if (previousField != null)
            {
                for (int i = 0; i < Cluster.Columns.Count; i++)
                {
                    if (Cluster.Columns[i].Symbol == previousField.Symbol)
                    {
                        index = i;
                        break;
                    }
                }
            }

            FieldInfo fi = newField as FieldInfo;
            if (fi == null)
                fi = CoreClient.GetFieldInfo(newField.FullSymbol, "");
            
            if (index >= 0 && index < Cluster.Columns.Count - 1)
                Cluster.InsertField(index + 1, fi);
            else
                Cluster.AddField(fi);
        }

        /// <summary>
        /// Copies the current context, or starts from an empty one, and sets its account to the
        /// chosen id, or an empty string when the id is null. A resulting empty Symbol becomes a
        /// null context.
        /// </summary>
        protected virtual void SetAccountChooserData(AccountChooser chooser, Account previousAccount, Account newAccount)
        {
            if (newAccount == null)
                return;

            Context ncx = null;
            if (Context == null)
                ncx = new Context(string.Empty);
            else
                ncx = new Context(Context);
            ncx["account"] = newAccount.Id ?? string.Empty;
            if (string.IsNullOrEmpty(ncx.Symbol))
                ncx = null;

            Context = ncx;
        }
        #endregion

        #region Menus

        /// <summary>
        /// Fetches the item's alerts and keeps only the non-cluster ones in the cache, so each menu
        /// entry's index, written into its command, is the same index GetItemAlerts in
        /// ItemMenuClick reads back.
        /// </summary>
        protected LanralinAttribsList GetItemAlerts()
        {
            LanralinAttribsList menuItems = new LanralinAttribsList();
            Item item = GetActiveItem();
            if (item == null)
                return menuItems;
            
            m_ItemAlerts = CoreClient.GetAlerts(item.Symbol, false);
            if (m_ItemAlerts == null || m_ItemAlerts.Length == 0)
                return menuItems;
            m_ItemAlerts = m_ItemAlerts.Where(a => !a.IsClusterAlert).ToArray();

            int idx = 0;
            // m_ItemAlerts keeps only the kind listed, so a menu index matches the stored array
            // index.
            foreach (Alert al in m_ItemAlerts)
            {
                if (!al.IsClusterAlert)
                {
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    string name = String.Format("GetItemAlerts{0}", idx);
                    string cmd = String.Format("GetItemAlerts({0})", idx);
                    d.Add("name", name);
                    d.Add("command", cmd);
                    d.Add("text", al.Message);

                    menuItems.Add(d);
                    idx++;
                }
            }
            return menuItems;
        }

        private Alert[] m_ItemAlerts = null;
        private AlertTemplateInfo[] m_AlertTemplates = null;

        /// <summary>
        /// Keeps only the non-cluster templates, in the same order as the menu entries, so a menu
        /// index maps directly to the cached array.
        /// </summary>
        protected LanralinAttribsList GetAlertTemplates()
        {
            LanralinAttribsList menuItems = new LanralinAttribsList();
            Item item = GetActiveItem();
            if (item == null)
                return menuItems;

            AlertTemplateInfo[] at = CoreClient.GetAlertsTemplates(item.Symbol);
            if (at == null || at.Length == 0)
                return menuItems;
            
            var nonClusterTemplates = new List<AlertTemplateInfo>();
            int idx = 0;
            foreach (AlertTemplateInfo info in at)
            {
                if (!info.IsCluster)
                {
                    nonClusterTemplates.Add(info);

                    Dictionary<string, object> d = new Dictionary<string, object>();
                    string name = String.Format("GetAlertTemplates{0}", idx);
                    string cmd = String.Format("GetAlertTemplates({0})", idx);
                    d.Add("name", name);
                    d.Add("command", cmd);
                    d.Add("text", info.Caption);

                    menuItems.Add(d);
                    idx++;
                }
            }
            m_AlertTemplates = nonClusterTemplates.ToArray();
            return menuItems;
        }

        private AlertTemplateInfo[] m_ClusterAlertTemplates = null;
        private Alert[] m_ClusterAlerts = null;
        /// <summary>
        /// Computed once by the cluster alert menus and kept until MenuClick clears it, so the menu
        /// build and the command that follows use the same string.
        /// </summary>
        private string m_AlertsClusterString = null;

        /// <summary>
        /// Fetches alerts for the joined cluster string and keeps only cluster alerts, in menu
        /// order. Each message is shortened by the pattern and its tabs turned into spaces so it
        /// fits one menu line.
        /// </summary>
        protected LanralinAttribsList GetClusterAlerts()
        {
            LanralinAttribsList menuItems = new LanralinAttribsList();

            if (m_AlertsClusterString == null)
                m_AlertsClusterString = GetClusterAlertString();
            if (m_AlertsClusterString == null)
                return menuItems;

            m_ClusterAlerts = CoreClient.GetAlerts(m_AlertsClusterString, false);
            if (m_ClusterAlerts == null || m_ClusterAlerts.Length == 0)
                return menuItems;
            m_ClusterAlerts = m_ClusterAlerts.Where(a => a.IsClusterAlert).ToArray();

            int idx = 0;
            foreach (Alert al in m_ClusterAlerts)
            {
                if (al.IsClusterAlert)
                {
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    string name = String.Format("GetClusterAlerts{0}", idx);
                    string cmd = String.Format("GetClusterAlerts({0})", idx);
                    d.Add("name", name);
                    d.Add("command", cmd);
                    string text = al.Message;
                    text -= (rx)@"\r\n.*$" / " ";
                    text = text.Replace("\t", " ");
                    d.Add("text", text);

                    menuItems.Add(d);
                    idx++;
                }
            }
            return menuItems;
        }

        /// <summary>
        /// Single-item controls offer no cluster templates. The others keep only cluster templates,
        /// in menu order, for the GetClusterAlertTemplates command to index.
        /// </summary>
        protected LanralinAttribsList GetClusterAlertTemplates()
        {
            LanralinAttribsList menuItems = new LanralinAttribsList();

            if (IsSingleItem)
                return menuItems;
            
            if (m_AlertsClusterString == null)
                m_AlertsClusterString = GetClusterAlertString();
            if (m_AlertsClusterString == null)
                return menuItems;

            AlertTemplateInfo[] at = CoreClient.GetAlertsTemplates(m_AlertsClusterString);
            if (at == null || at.Length == 0)
                return menuItems;

            var clusterTemplates = new List<AlertTemplateInfo>();
            int idx = 0;
            foreach (AlertTemplateInfo info in at)
            {
                if (info.IsCluster)
                {
                    clusterTemplates.Add(info);

                    Dictionary<string, object> d = new Dictionary<string, object>();
                    string name = String.Format("GetClusterAlertTemplates{0}", idx);
                    string cmd = String.Format("GetClusterAlertTemplates({0})", idx);
                    d.Add("name", name);
                    d.Add("command", cmd);
                    d.Add("text", info.Caption);

                    menuItems.Add(d);
                    idx++;
                }
            }
            m_ClusterAlertTemplates = clusterTemplates.ToArray();
            return menuItems;
        }

        /// <summary>
        /// Joins the cluster with itself using the given union and join actions and returns the
        /// result as text, or null when the join gives nothing; this string is the key for cluster
        /// alerts and templates.
        /// </summary>
        protected string GetClusterAlertString()
        {
            Lanralin.Core.Cluster.JoinAction union = Lanralin.Core.Cluster.JoinAction.NoChange;
            Lanralin.Core.Cluster.JoinAction join  = Lanralin.Core.Cluster.JoinAction.AddReplace;
            Cluster newcluster = Lanralin.Core.Cluster.JoinClusters(CoreClient, Cluster, Cluster, 
                        union, join, join, join, union, union, union, union);

            return newcluster == null ? null : newcluster.ToString();
        }
        #endregion

        #region Item Location

        /// <summary>
        /// Sets the item that GetActiveItem reports before the control has applied it.
        /// </summary>
        internal void SetPendingItem(Item item)
        {
            m_PendingActiveItem = item;
        }
        
        protected Item GetPendingItem()
        {
            return m_PendingActiveItem;
        }


        /// <summary>
        /// A pending item always wins; otherwise the first item the cluster yields, or null for no
        /// cluster or no items.
        /// </summary>
        public virtual Item GetActiveItem()
        {
            if (m_PendingActiveItem != null)
                return m_PendingActiveItem;

            if (Cluster == null)
                return null;
            ItemList info = Cluster.GetItems();
            
            if (info == null || info.Count == 0)
                return null;
            
            return info[0];
        }

        /// <summary>
        /// Item chosen while the control could not yet apply it. It takes priority in
        /// GetActiveItem, suppresses caption updates, and is applied and cleared in
        /// OnControlActivate.
        /// </summary>
        private Item m_PendingActiveItem = null;

        /// <summary>
        /// An inactive control only records the item and passes it on through article and bridge
        /// sync, returning false; an active one applies it through SetActiveItem.
        /// </summary>
        public virtual bool ReplaceActiveItem(Item item)
        {
            if (!ActiveStatus)
            {
                m_PendingActiveItem = item;
                if (SyncToArticle)
                    Sync(AceBase.ArticleSyncName);

                Sync(AceBase.BridgeSyncName);
                return false;
            }

            return SetActiveItem(item);
        }

        /// <summary>
        /// Only single-item controls change here. A cluster with more than one element, or already
        /// holding this symbol, is left alone and false is returned. Otherwise the item is recorded
        /// as the last active item and becomes the only element.
        /// </summary>
        protected virtual bool SetActiveItem(Item item)
        {
            if (!IsSingleItem)
                return false;

            var lst = Cluster.Elements;
            if (lst != null)
            {
                if (lst.Count > 1)
                    return false;
                if (lst.Count == 1 && lst[0].Symbol == item.Symbol)
                    return false;
            }

            AceBase.SetLastActiveItem(item);
            Cluster.Elements.Clear();
            Cluster.Add(item);
            OnClusterChanged();
            return true;
        }

        /// <summary>
        /// Backing field for SyncToArticle; layout loading writes it directly to avoid the setter's
        /// sync registration.
        /// </summary>
        protected bool m_SyncToArticle = false;

        /// <summary>
        /// Sync requests are handed to the AceBar's UI thread. From another thread the method posts
        /// itself asynchronously and returns at once. Without a bar nothing is synced.
        /// </summary>
        protected virtual void Sync(string kind)
        {
            Solvelin.Ace.VoidDelegateString d = new Solvelin.Ace.VoidDelegateString(Sync);
            XMziBar bar = MziGui.Application.AceBar;
            if (bar == null)
                return;
            if (bar.InvokeRequired)
                bar.BeginInvoke(d, kind);
            else
                SyncManager.DoSync(this, kind);
        }

        /// <summary>
        /// Turning it on registers this control with its article and pulls the article's current
        /// value at once; turning it off removes the registration. Without an article only the flag
        /// changes.
        /// </summary>
        [Saveable, DefaultValue(false)]
        [GlobalizedDisplayName("סנכרן נייר למאמר"), GlobalizedCategory("Properties")]
        public bool SyncToArticle
        {
            get { return m_SyncToArticle; }
            set 
            {
                if (m_SyncToArticle == value)
                    return;
                
                m_SyncToArticle = value;
                if (m_SyncToArticle)
                {
                    MziArticle article = MziArticle.GetArticle(this);
                    if (article != null)
                    {
                        SyncManager.AddSync(AceBase.ArticleSyncName, this, article, true);
                        SyncManager.ReSyncMe(AceBase.ArticleSyncName, this);
                    }
                }
                else
                {
                    MziArticle article = MziArticle.GetArticle(this);
                    if (article != null)
                        SyncManager.RemoveSync(AceBase.ArticleSyncName, this, article, true);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only single-item controls report themselves as syncable.
        /// </summary>
        public virtual bool IsSyncable
        {
            get { return IsSingleItem; }
        }

        /// <summary>
        /// Null means "follow the application's link mode"; a set value pins the mode for this
        /// control and is saved with the layout.
        /// </summary>
        private LinkAccountsOptions? m_LinkAccount = null; 

        /// <summary>
        /// Controls without account support always report NoLink and ignore assignments. The change
        /// handler runs only when the effective value changes. For example, with the field unset
        /// and the app mode LinkToPage, assigning LinkToPage pins the value but does not call
        /// OnLinkAccountChanged.
        /// </summary>
        [GlobalizedCategory("Properties"), GlobalizedDisplayName("חשבון מקושר"), Saveable]
        public LinkAccountsOptions LinkAccount
        {
            get
            {
                if (!m_SupportAccount)
                    return LinkAccountsOptions.NoLink;

                return m_LinkAccount ?? AceBase.ApplicationOptions.LinkAccountsMode;
            }
            set
            {
                if (!SupportAccount)
                    return;
                     
                if (m_LinkAccount == value && m_LinkAccount != null)
                    return;

                LinkAccountsOptions prev = LinkAccount;
                m_LinkAccount = value;
                if (LinkAccount != prev)
                    OnLinkAccountChanged(prev);
                
            }
        }

        public bool LinkAccountToPage
        {
            get { return LinkAccount == LinkAccountsOptions.LinkToPage; }
        }

        public bool LinkAccountToZone
        {
            get { return LinkAccount == LinkAccountsOptions.LinkToZone; }
        }

        /// <summary>
        /// Palette of four colors handed out in turn to newly bridged groups, so linked controls
        /// share a visibly distinct color.
        /// </summary>
        private static List<Color> m_AvailableColors = new List<Color>() 
        { 
            Color.FromArgb(0xB7, 0x00, 0x00), // Strong red
            Color.FromArgb(0x23, 0x8F, 0x00),
            Color.FromArgb(0x71, 0x05, 0xE8),
            Color.FromArgb(0xF6, 0xA0, 0x02),
        };

        /// <summary>
        /// Color of this control's bridge group, copied from a partner when one has a color. It is
        /// saved in the layout's Sync element and reset to Empty whenever the control has no
        /// bridges.
        /// </summary>
        private Color m_SyncButtonColor = Color.Empty;
        /// <summary>
        /// Shared by all instances, so successive new groups get successive palette colors whatever
        /// control creates them.
        /// </summary>
        private static int m_CurrentColorIdx = 0;

        /// <summary>
        /// Creates the bridge button once, with its tooltip, image and context menu. The
        /// placeholder menu item keeps the strip non-empty so it opens; BridgeContextStripOpening
        /// then clears and refills it. Later calls return the same button.
        /// </summary>
        public override List<ILTControl> GetControlButtons()
        {
            if (m_BridgeButton == null)
            {
                m_BridgeButton = new BridgeTitleButton(this);
                m_BridgeButton.ToolTipText = "לא מקושר";
                m_BridgeButton.MouseEnter += BridgeButtonToolTipPopup;
                m_BridgeButton.Alignment = ContentAlignment.MiddleLeft;
                m_BridgeButton.AutoInActiveColor = false;
                m_BridgeButton.TextAlignV = StringAlignment.Far;
                

                SetSyncButtonImage();
                BridgeButtonToolTipPopup(m_BridgeButton, EventArgs.Empty);

                m_BridgeContextMenu = new ContextMenuStripExt();
                m_BridgeContextMenu.RightToLeft = RightToLeft.Yes;
                m_BridgeContextMenu.Renderer = new MenuToolStripRenderer(LanralinMenuManager.Instance.CheckedDrawStyle, LanralinMenuManager.Instance.SelectedDrawStyle, LanralinMenuManager.Instance.DrawStyle, LanralinMenuManager.Instance.BorderStyle);
                m_BridgeContextMenu.Items.Add(new ToolStripMenuItem());
                m_BridgeButton.ContextMenuStrip = m_BridgeContextMenu;

                m_BridgeContextMenu.Opening += BridgeContextStripOpening;
                m_BridgeButton.MouseClick += m_BridgeButton_MouseClick;
            }

            return new List<ILTControl>(){ m_BridgeButton };
        }

        /// <summary>
        /// The image depends on state. An unbridged control shows the synced or unsynced image. One
        /// that only sends to destinations shows the link image, and any other bridged state shows
        /// the add-link image. The color is reset first, so GetSyncColor looks only at partners
        /// before handing out a new one.
        /// </summary>
        private void SetSyncButtonImage()
        {
            if (m_BridgeButton == null)
                return;

            string imgName = m_SyncToArticle ? @"__synced.png" : @"__sync.png";

            var src = SyncManager.GetSyncSources(this, AceBase.BridgeSyncName);
            var dst = SyncManager.GetSyncDestinations(this, AceBase.BridgeSyncName);
            bool unbridged = dst.Count == 0 && src.Count == 0;

            m_SyncButtonColor = Color.Empty;
            if (!unbridged)
            {
                if (dst.Count != 0 && src.Count == 0)
                    imgName = @"__Link.png";
                else if (dst.Count != 0 || src.Count != 0)
                    imgName = "__AddLink.png";

                m_SyncButtonColor = GetSyncColor();
            }

            Image im = Util.ImageLoader.Load(imgName, true);
            Bitmap bmp = new Bitmap(im);
            ReplaceBackgroundColor(bmp, m_SyncButtonColor);
            m_BridgeButton.Image = bmp;
        }

        /// <summary>
        /// Reuses the first non-empty color found among the sources, then among the destinations,
        /// so a bridged group keeps one color. Otherwise the next palette color is taken and the
        /// shared index wraps after the fourth.
        /// </summary>
        private Color GetSyncColor()
        {
            var src = SyncManager.GetSyncSources(this, AceBase.BridgeSyncName);
            var dst = SyncManager.GetSyncDestinations(this, AceBase.BridgeSyncName);

            // Search for an existing color in a sync pair
            foreach( var o in src)
            {
                AceRTControlBase ctrl = o as AceRTControlBase;
                if( ctrl != null && ctrl.m_SyncButtonColor != Color.Empty)
                    return ctrl.m_SyncButtonColor;
            }

            foreach (var o in dst)
            {
                AceRTControlBase ctrl = o as AceRTControlBase;
                if (ctrl != null && ctrl.m_SyncButtonColor != Color.Empty)
                    return ctrl.m_SyncButtonColor;
            }

            // Otherwise take the next color in turn
            var ret = m_AvailableColors[ m_CurrentColorIdx++ ];
            if( m_CurrentColorIdx >= m_AvailableColors.Count)
                m_CurrentColorIdx = 0;
            return ret;
        }

        /// <summary>
        /// Recolors the pixels in the top-left 6x6 corner that match the corner pixel's color. With
        /// Color.Empty those pixels become fully transparent, which clears the group marker.
        /// </summary>
        private void ReplaceBackgroundColor(Bitmap bitmap, Color color)
        {
            var bgColor = bitmap.GetPixel(0,0);
            for( int x = 0; x < bitmap.Width && x < 6; x++)
                for (int y = 0; y < bitmap.Height && y < 6; y++)
                {
                    if (bitmap.GetPixel(x, y) == bgColor)
                        bitmap.SetPixel(x, y, color);
                }
        }

        /// <summary>
        /// Left click opens the bridge menu at the click position; other buttons use the default
        /// context menu handling of the button.
        /// </summary>
        private void m_BridgeButton_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                m_BridgeContextMenu.Show(e.X, e.Y);
        }

        private void m_SyncButton_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                m_SyncContextMenu.Show(e.X, e.Y);
        }
#endregion

        #region ISyncable Members for Bridges

        /// <summary>
        /// Sync notifications only need the bridge button image refreshed, since link counts may
        /// have changed.
        /// </summary>
        public void NotifyUpdate(string notification)
        {
            SetSyncButtonImage();
        }

        #endregion
    }
}
