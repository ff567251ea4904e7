/*
 * Shows details for a single item inside an embedded browser page. It builds a cluster query for
 * the item's symbol and picks an HTML template, plus optional database query ids, from the
 * template XML. It then passes the cluster data and the query results to the page as JSON
 * messages. SetActiveItem resets state, navigates and sets the cluster query. OnClusterUpdate then
 * spots new data, and SendNewCluster announces it. DoSend answers the resulting cluster.newdata
 * message by running QueryData on a background thread and sending dbtables. Messages from the page
 * come in through browser__HTMLNotify: reload, button clicks, export requests and enabling the
 * Excel command. The symbol, cluster id and query ids are shared between the UI path and the
 * worker thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using Mzi;
using System.Collections.Generic;
using Lanralin.Core;
using Core = Lanralin.Core;
using System.Xml.XPath;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Web;
using fastJSON;
using Solvelin.Ace.Util;
using Lanralin;

namespace Solvelin.Ace.UI
{
    public abstract class HtmlDetailsBase : HtmlClusterBase
    {
        /// <summary>
        /// Symbol of the item being shown. It is compared with the cluster's first element and with
        /// update cells to tell new data from stale data, and GetActiveItem uses it to rebuild an
        /// item when the base has none.
        /// </summary>
        protected string m_HtmlSymbol = string.Empty;
        protected string m_HtmlViewType = string.Empty;                
        protected string m_HtmlTemplate = String.Empty;
        /// <summary>
        /// The list is replaced, never edited in place, each time SendNewCluster reads the
        /// configuration, and the background QueryData loop reads it.
        /// </summary>
        protected List<string> m_DbQueryIds = new List<string>();


        /// <summary>
        /// Stays false until the page sends setexcelcommands. Its value is copied onto the export
        /// command's visibility both there and in GetCurrentCommands.
        /// </summary>
        private bool m_SupportExcelCommand = false;

        /// <summary>
        /// The cluster starts disabled, and SetActiveItem disables it again whenever the item
        /// changes.
        /// </summary>
        public HtmlDetailsBase(string html_page)
            : base(html_page)
        {
            this.SupportSetCodeJS = true;
            this.Cluster.Enabled = false;
            this.Size = MziSplitterPanel.DefaultFloatControlSize;
            
        }

        /// <summary>
        /// Messages are checked in order. Reload, button and export messages return once handled,
        /// while setexcelcommands and anything unmatched also reach the base handler. A reload
        /// re-applies the active item, which navigates again and rebuilds the cluster query.
        /// </summary>
        protected override void browser__HTMLNotify(Solvelin.AIEBrowser.aieBrowserEventArgs e)
        {
            if (e.Url == "cluster.reload")
            {
                Core.Item item = GetActiveItem();
                if (item != null)
                {
                    SetActiveItem(item);
                }
                return;
            }
            if (e.Url == (rx)"^button.click=")
            {
                OnButtonClick(rx.Post);

                return;
            }
            if (e.Url == (rx)(rx_i)"^doexport(ex)?:")
            {
                // The optional ex in the matched prefix selects the external export mode.
                HandleExportMessage(rx.Post, rx.D1 == "ex");
                return;
            }

            if (e.Url == (rx)(rx_i)"setexcelcommands")
            {
                // The flag is kept so that an export command created later by GetCurrentCommands
                // also becomes visible.
                m_SupportExcelCommand = true;
                if (m_ExportCommand != null)
                    m_ExportCommand.Visible = m_SupportExcelCommand;
            }
            base.browser__HTMLNotify(e);
        }

        /// <summary>
        /// Any failure in parsing or exporting is only written to the verbose log, and nothing is
        /// exported.
        /// </summary>
        protected virtual void HandleExportMessage(string data, bool extrn = false)
        {
            try
            {
                var json = JSON.Instance.ToObject(data, typeof(JSExportObject));
                var exportObj = json as JSExportObject;
                ExportToExcel(exportObj, extrn);
            }
            catch (Exception e)
            {
                Logger.WriteVerbose("Html export fail: {0}", e.Message);
            }
        }

        /// <summary>
        /// A background thread is started only for a newdata message about the current cluster, and
        /// only when query ids are configured. Its result is sent with the cluster id captured when
        /// the queries began. Nothing is sent if QueryData gave up because the cluster changed.
        /// </summary>
        protected override void DoSend(JSMessage msg)
        {
            base.DoSend(msg);

            if (msg.Kind == "cluster.newdata" && m_lastClusterId == msg.Info && m_DbQueryIds.Count > 0)
            {
                ThreadStart threadStart = () =>
                {
                    string cid;
                    var res = QueryData(out cid);
                    if (res != null)
                        base.Send("dbtables", cid, res);
                };
                var t = new Thread(threadStart) { IsBackground = true };
                t.Start();
            }
        }

        /// <summary>
        /// Query results are wrapped and then JavaScript-string encoded. For example, {"q1":…}
        /// becomes {"MultiQueryResult": {"q1":…}} with its quotes escaped, ready to be placed in a
        /// script string. Data of the wrong type returns "{}".
        /// </summary>
        protected override string StringifyMessageData(JSMessage msg)
        {
            if (msg.Kind == "dbtables")
            {
                var resultTable = msg.Data as Dictionary<string, LanralinDayResponse>;
                if (resultTable == null)
                {
                    Logger.WriteError("null aocday response {0}", msg.Data ?? "");
                    return "{}";
                }
                var jsonQRes = fastJSON.JSON.Instance.ToJSON(msg.Data, jsonParams);
                var jscriptQres = string.Format("{{ \"MultiQueryResult\": {0} }}", jsonQRes);
                return HttpUtility.JavaScriptStringEncode(jscriptQres);
            }
            return base.StringifyMessageData(msg);
        }

        /// <summary>
        /// Runs on the worker thread and makes one day query per configured id, keyed by that id.
        /// It returns null if the cluster changed partway through.
        /// </summary>
        private Dictionary<string, LanralinDayResponse> QueryData(out string cid)
        {
            cid = m_lastClusterId;
            var item = GetActiveItem();
            // The busy indicator goes on before the first query, and the finally block turns it
            // off, including on early return or exception.
            AceBase.SetBusyIndicator(this, true);
            try
            {
                var resultTable = new Dictionary<string, LanralinDayResponse>();
                foreach (var queryId in m_DbQueryIds)
                {
                    // Checked before each query so that a cluster switch during a slow lookup abandons
                    // the whole batch instead of sending tables for the previous symbol; the busy
                    // indicator is cleared either way.
                    if (cid != m_lastClusterId) return null;
                    var adr = CoreClient.LanralinDayQ(item, HtmlClusterBase.GetDbQuery(queryId));
                    resultTable.Add(queryId, adr);
                }

                return resultTable;
            }
            finally
            {
                AceBase.SetBusyIndicator(this, false);
            }
        }

        protected virtual void OnButtonClick(string text)
        {            
        }

        public virtual void SetItem(Core.Item item, string orderId = null)
        {
            SetActiveItem(item);
        }

        /// <summary>
        /// The option string is split on spaces and commas with empty entries dropped, so "A, B C"
        /// gives three entries A, B and C. These are serialized and passed through FastToLower
        /// before being sent.
        /// </summary>
        public virtual void SendBondYieldTypes()
        {
            var yts = AceBase.ApplicationOptions.BondDetailsYieldTypes.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var settings = fastJSON.JSON.Instance.ToJSON(yts, HtmlCtrlBase.jsonParams);
            Send("ppd.setprop", "SetBondYieldTypes", settings.FastToLower());
        }

        /// <summary>
        /// Runs under the sync lock. A non-null update with no cells is ignored, but a null update
        /// still goes ahead. Data counts as new when the cluster id changed or the first element's
        /// symbol differs from the shown symbol. If there are no items, nothing is sent.
        /// </summary>
        public override void OnClusterUpdate(Lanralin.CoreClient.ClusterUpdates updates)
        {
            lock (m_SyncObj)
            {
                if (updates != null && updates.Cells.Count == 0)
                    return;
                bool isNewData = m_lastClusterId != Cluster.ClusterId;

                if (!isNewData && ((Lanralin.Core.Cluster)Cluster).Elements.Count > 0)
                    isNewData = ((Lanralin.Core.Cluster)Cluster).Elements[0].Symbol != m_HtmlSymbol;

                if (isNewData && !SendNewCluster())
                    return;

                // SendNewCluster must run first because it sets m_lastClusterId, which this send
                // uses. The newdata kind is what makes DoSend start the database queries.
                var kind = "cluster." + (isNewData ? "newdata" : "updates");
                Send(kind, m_lastClusterId, updates);

                if (isNewData)
                    SendBondYieldTypes();
            }
        }

        /// <summary>
        /// Returns false, changing nothing, when the cluster has no items. Otherwise the first item
        /// sets the symbol, view type, template and query ids. The template is tried before
        /// cluster.new and the columns are sent.
        /// </summary>
        protected bool SendNewCluster()
        {
            var items = Cluster.GetItems();
            if (items.Count == 0)
            {
                return false;
            }
            m_lastClusterId = Cluster.ClusterId;
            var item = items[0];
            m_HtmlSymbol = item.Symbol;
            m_HtmlViewType = item.ViewType;
            m_HtmlTemplate = GetItemHtmlTemplate();
            var queryIds = GetItemDbQueryIds();
            if (queryIds != null)
            {
                // The ids are split on commas without trimming, so "a,b" gives a and b, but "a, b"
                // gives a and " b".
                m_DbQueryIds = new List<string>(queryIds.Split(','));
            }
            else
            {
                m_DbQueryIds = new List<string>();
            }

            var data = new Lanralin.Collections.DSi<object>();
            data["symbol"] = m_HtmlSymbol;
            data["ppd"] = m_HtmlTemplate;
            TrySendTemplate(m_HtmlTemplate);

            Send("cluster.new", m_lastClusterId, AppendContext(data));
            Send("cluster.columns", m_lastClusterId, ((Lanralin.Core.Cluster)Cluster).Columns);

            return true;
        }

        /// <summary>
        /// Moves to the UI thread only when there is no web address. With a web address it calls
        /// Sync instead of the base handler. The item is re-applied only when its symbol or view
        /// type changed, so an unchanged item does not navigate again.
        /// </summary>
        public override void OnClusterItemsChanged()
        {
            if (MziGui.Application.AceBar.InvokeRequired && String.IsNullOrEmpty(WebAddress))
            {
                Action action = () => OnClusterItemsChanged();
                MziGui.Application.AceBar.BeginInvoke(action);
                return;
            }
            if (String.IsNullOrEmpty(WebAddress))
            {
                base.OnClusterItemsChanged();
            }
            else
            {
                Sync();
            }
            var item = GetActiveItem();            
            if (item != null)
            {
                if (m_HtmlSymbol != item.Symbol || m_HtmlViewType != item.ViewType)
                    SetActiveItem(item);
            }
            OnCaptionChanged();
        }

        /// <summary>
        /// If the base has no active item, a new item is built from the remembered symbol and view
        /// type, so reload, save and navigation still find one.
        /// </summary>
        public override Core.Item GetActiveItem()
        {
            var activeItem = base.GetActiveItem();
            if (activeItem != null) return activeItem;

            if (!string.IsNullOrEmpty(m_HtmlSymbol))
                return new Item(m_HtmlSymbol) { ViewType = m_HtmlViewType };
            return null;
        }

        public override void MenuClick(string component, string cmd, string parm)
        {
            // These command names match the ones given to the export sub-commands in
            // GetCurrentCommands. Each sends a request to the page with an empty id and no data.
            if (cmd == "DoExportToExcel")
            {
                DoExportToExcel();
                return;
            }
            if (cmd == "DoExportToExcelEx")
            {
                DoExportToExcelEx();
                return;
            }
            base.MenuClick(component, cmd, parm);
        }

        public void DoExportToExcel()
        {
            Send("dbexport", "", null);
        }

        public void DoExportToExcelEx()
        {
            Send("dbexportex", "", null);
        }


        private AceSimpleCommand m_ExportCommand;

        /// <summary>
        /// The export command is added only when the control is active and no caller is given. It
        /// is created once and then reused, its icon is reloaded on each call, and its visibility
        /// follows the flag set by the page.
        /// </summary>
        public override List<Solvelin.Ace.ICommand> GetCurrentCommands(object caller)
        {
            var list = base.GetCurrentCommands(caller);
            if (!ActiveStatus)
                return list;

            if (caller != null)
                return list;


            var excelIcon = ImageLoader.Load("Solvelin.Ace.UI.Resources.excel.png;Mzi");
            if (m_ExportCommand == null)
            {
                m_ExportCommand = new AceSimpleCommand((string)null, excelIcon, null, string.Empty);
                m_ExportCommand.ToolbarName = "כללי";
                m_ExportCommand.AddSubCommand(new AceSimpleCommand("תמונת מצב", null,this, "DoExportToExcel"));
                m_ExportCommand.AddSubCommand(new AceSimpleCommand("תמונת מצב חיצוני", null, this, "DoExportToExcelEx"));
            }
            else
            {
                m_ExportCommand.Image = excelIcon;
            }

            m_ExportCommand.Visible = m_SupportExcelCommand;
            list.Add(m_ExportCommand);

            return list;
        }

        /// <summary>
        /// After a successful navigation the page is marked not ready under the lock. The method
        /// returns false when there is no item, the symbol is null or the symbol starts with "#".
        /// In that case navigation has happened but the item is not re-applied.
        /// </summary>
        protected override bool InternalNavigate(string url)
        {
            bool b = base.InternalNavigate(url);
            if (b)
            {
                lock (m_SyncObj)
                {
                    m_HtmlReady = false;
                }
                OnNavigate();
                Core.Item item = GetActiveItem();
                if (item == null || item.Symbol == null || item.Symbol == (rx)(rx_i)"^#") return false;
                SetActiveItem(item);
            }
            return b;
        }

        /// <summary>
        /// ActiveItem is written only when the base left it empty, and it uses the full symbol. A
        /// non-empty view type is saved as HtmlViewType, which LoadFromElement reads back.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc, SaveableOption saveableOption)
        {
            var xe = base.GetXmlElement(doc, saveableOption);
            if (String.IsNullOrEmpty(xe.GetAttribute("ActiveItem")))
            {
                Core.Item item = GetActiveItem();
                if (item != null)
                {
                    xe.SetAttribute("ActiveItem", item.FullSymbol);
                }
            }
            if (!String.IsNullOrEmpty(m_HtmlViewType))
            {
                xe.SetAttribute("HtmlViewType", m_HtmlViewType);
            }

            return xe;
        }

        public override void LoadFromElement(System.Xml.XmlElement xmlElement)
        {
            base.LoadFromElement(xmlElement);

            // An empty or missing attribute leaves the current view type unchanged.
            var viewType = xmlElement.GetAttribute("HtmlViewType");
            if (!String.IsNullOrEmpty(viewType))
            {
                m_HtmlViewType = viewType;
            }
        }

        public override object Clone()
        {
            // The symbol, view type and template are copied onto the clone so it shows the same
            // item and layout.
            var clone = base.Clone() as HtmlDetailsBase;
            clone.m_HtmlViewType = this.m_HtmlViewType;
            clone.m_HtmlSymbol = this.m_HtmlSymbol;
            clone.m_HtmlTemplate = this.m_HtmlTemplate;
            return clone;
        }

        /// <summary>
        /// Returns null for a null update and, unless forceEmpty is set, for an update with no
        /// cells. The cell with RowIndex 1 must belong to the shown symbol. If that cell is
        /// missing, the update is logged and dropped.
        /// </summary>
        protected override string ClusterUpdates2JSON(Lanralin.CoreClient.ClusterUpdates updates, bool forceEmpty = false)
        {
            if (updates == null) return null;
            if (!forceEmpty)
            {
                if (updates.Cells.Count == 0)
                    return null;
            }
            var firstCellCkangeWithRowIndex1 =  updates.Cells.Where(x => x.RowIndex == 1).FirstOrDefault();
            if (firstCellCkangeWithRowIndex1 == null)
            {
                Logger.WriteError("HtmlDetails bad updates: {0} cells out of {1} rows (cell[0].RowIndex={2}) in cluster: {3}",
                                  updates.Cells.Count,
                                  updates.RowsCount,
                                  updates.Cells.Count > 0 ? updates.Cells[0].RowIndex : -1,
                                  Cluster);
                return null;
            }

            if (firstCellCkangeWithRowIndex1.Item.Symbol != m_HtmlSymbol)
                return null; // old cluster-update


            var cont = base.ClusterUpdates2JSON(updates, forceEmpty);
            if (cont == null) return null;

            // For template stock and symbol X, the result is {"GetClusterUpdatesResult":{"ppd":
            // "stock", "symbol": "X", followed by the base content and }}. The base content must
            // therefore be member text, not a whole object.
            var sb = new StringBuilder();
            sb.Append("{\"GetClusterUpdatesResult\":{");
            sb.Append("\"ppd\": \"" + this.m_HtmlTemplate + "\", ");
            sb.Append("\"symbol\": \"" + this.m_HtmlSymbol + "\", ");
            sb.Append(cont);
            sb.Append("}}");

            return sb.ToString();
        }

        /// <summary>
        /// Works only for single-item controls. Under the lock it drops pending messages and pushed
        /// templates, disables the cluster, stores the new symbol, view type and template, and
        /// navigates. The cluster query is built and applied after the lock is released.
        /// </summary>
        protected override bool SetActiveItem(Core.Item item)
        {
            lock (m_SyncObj)
            {
                if (!IsSingleItem)
                    return false;

                AceBase.SetLastActiveItem(item);

                m_PendingMessages.Clear();
                m_ppdPushed.Clear();
                Cluster.Enabled = false;

                m_HtmlSymbol = item.Symbol;
                m_HtmlViewType = item.ViewType;
                m_HtmlTemplate = GetItemHtmlTemplate();

                DoItemNavigate(item);
            }           
            var cql = GetCql();
            SetHtmlCluster(cql);
            return true;
        }

        protected override bool SetItemChooserData(Core.Item previousItem, Core.Item newItem)
        {
            if (newItem == null) return false;
            return SetItemFromChooser(previousItem, newItem);
        }

        protected virtual string GetCql()
        {
            // If template stock maps to fields a,b and the symbol is X, the query is "select a,b
            // from X headers none , nototal".
            return "select " + ClustersFields[m_HtmlTemplate] + " from " + m_HtmlSymbol + " headers none , nototal";
        }

        /// <summary>
        /// Reads the templates/&lt;type&gt; section and throws if it is missing. A symbol-specific
        /// item with a field attribute selects by that field and falls back to the type default. An
        /// item without one returns its html attribute with no fallback. Otherwise the first field,
        /// in document order, that yields a template wins, and the type default is used last.
        /// </summary>
        protected virtual string GetItemHtmlTemplate(string type = null)
        {
            string html = null;
            string @field = "";
            var typename = string.IsNullOrEmpty(type) ? GetTypeName() : type;

            XElement xType = XmlCluster.XPathSelectElement("templates/" + typename);
            if (xType == null) throw (E)"oops..missing type";
            string deft = (string)xType.Attribute("default");
            XElement xItem = xType.XPathSelectElement("item[@symbol='" + m_HtmlSymbol + "']");
            if (xItem != null)
            {
                var xfieldAttrib = xItem.Attribute("field");
                if (xfieldAttrib!=null)
                {
                    field = xfieldAttrib.Value;
                    var xField = xType.XPathSelectElement("field[@id='" + xfieldAttrib.Value + "']");
                    return SelectTemplate(xField, m_HtmlSymbol, m_HtmlViewType, field) ?? deft;
                }
                else
                {
                    html = (string)xItem.Attribute("html");
                }
                return html;
            }
            foreach (XElement xField in xType.Elements("field"))
            {
                field = (string)xField.Attribute("id");
                html = SelectTemplate(xField, m_HtmlSymbol, m_HtmlViewType, field);
                if (html != null) break;
            }
            return html ?? deft;
        }

        private string SelectTemplate(XElement xfield, string symbol, string view, string field)
        {
            if (xfield==null) return null;
            object val = null;
            if (field == "view_type")
            {
                val = view;
            }
            else
            {
                val = CoreClient.GetData(symbol, field);
            }
            if (val == null || CoreResult.IsCoreError(val) || val.ToString() == "")
                val = "default";
            var xSelect = xfield.XPathSelectElement("select[@v='" + val.ToString() + "']");
            if (xSelect == null) return null;
            var attribute = xSelect.Attribute("html");
            if (attribute == null) return null;
            return attribute.Value;
        }

        /// <summary>
        /// Follows the same lookup as the template search but reads db attributes. The type's db
        /// attribute is the default, and a symbol item without a field returns its own db
        /// attribute.
        /// </summary>
        protected virtual string GetItemDbQueryIds(string type = null)
        {            
            var field = "";
            var typename = string.IsNullOrEmpty(type) ? GetTypeName() : type;

            XElement xType = XmlCluster.XPathSelectElement("templates/" + typename);
            if (xType == null) throw (E)"oops..missing type";
            string deft = (string)xType.Attribute("db");
            XElement xItem = xType.XPathSelectElement("item[@symbol='" + m_HtmlSymbol + "']");
            if (xItem != null)
            {
                var xfieldAttrib = xItem.Attribute("field");
                if (xfieldAttrib != null)
                {
                    field = xfieldAttrib.Value;
                    var xField = xType.XPathSelectElement("field[@id='" + xfieldAttrib.Value + "']");
                    return GetDbQueryIds(xField, m_HtmlSymbol, m_HtmlViewType, field) ?? deft;
                }
                else
                {
                    return (string)xItem.Attribute("db");
                }                
            }
            foreach (XElement xField in xType.Elements("field"))
            {
                field = (string)xField.Attribute("id");
                string dbQueries = GetDbQueryIds(xField, m_HtmlSymbol, m_HtmlViewType, field);
                if (dbQueries != null)
                    return dbQueries;
            }
            return deft;
        }

        /// <summary>
        /// Uses the same value rules as SelectTemplate, including the "default" fallback, but
        /// returns the matching select's db attribute.
        /// </summary>
        private string GetDbQueryIds(XElement xfield, string symbol, string view, string field)
        {
            if (xfield == null) return null;
            object val = null;
            if (field == "view_type")
            {
                val = view;
            }
            else
            {
                val = CoreClient.GetData(symbol, field);
            }
            if (val == null || CoreResult.IsCoreError(val) || val.ToString() == "")
                val = "default";
            var xSelect = xfield.XPathSelectElement("select[@v='" + val.ToString() + "']");
            if (xSelect == null) return null;
            var attribute = xSelect.Attribute("db");
            if (attribute == null) return null;
            return attribute.Value;
        }

        public virtual void ExportToExcel(JSExportObject exportData, bool external)
        {
            // The export data carries the source cluster so the export handler can relate the
            // cells to it.
            var htmlExportData = new HtmlExportDragData(exportData);
            htmlExportData.Cluster = this.Cluster;

            DataObject data = new DataObject(this);
            data.SetData(typeof(Control), this);
            data.SetData(htmlExportData);

            DragDropEffects effect = DragDropEffects.None;
            // A synthetic drag event carries the export data so the existing drag-to-spreadsheet
            // export path can be reused; external means editing with Excel, otherwise the normal
            // snapshot.
            DragEventArgs e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, effect);
            AceBase.ExcelExport(MziMesh.GetMesh(this), e, external ? ExportToExcelAction.EditWithExcel : ExportToExcelAction.ExportWithNoAction);
        }
        protected void OpenSingleControl(string fullTypeName, Item item)
        {
            // Returns silently when there is no item or the control type is not registered.
            // Otherwise it opens a floating control given a list of just that item.
            if (item == null) return;
            var desc = AceControlsManager.Instance.GetMziControlDescription(fullTypeName);
            if (desc==null) return;
            Lanralin.CoreClient.ItemList list = new Lanralin.CoreClient.ItemList();
            list.Add(item);
            AceBase.OpenFloatingArticle(MziMesh.GetMesh(this), desc.Type.FullName, list, item, null);
        }
    }

    [MziControl("פרטים לנייר", "הצגת פרטים לנייר", "__DetailsIcon.png", MziControlUsage.Visible66535, "מידע לנייר בודד")]
    [TypeConverter(typeof(Solvelin.Ace.UI.MziControlTypeConverter))]
    [AceBridge(AceBridgeType.Json)]
    [NeededTool("Solvelin.Ace.UI.ParamChooser")]
    [NeededTool("Solvelin.Ace.UI.ItemChooser")]
    public class HtmlDetails : HtmlDetailsBase
    {
        public HtmlDetails()
            : base(AceBase.ApplicationOptions.HtmlDetailsPageNew)
        {
            // Account support is turned on for this variant only.
            m_SupportAccount = true;
        }
    }

    [MziControl("פרטים לנייר", "הצגת פרטים לנייר", "__DetailsIcon.png", MziControlUsage.Visible66535, "מידע לנייר בודד")]    
    [TypeConverter(typeof(Solvelin.Ace.UI.MziControlTypeConverter))]
    [AceBridge(AceBridgeType.Json)]
    [NeededTool("Solvelin.Ace.UI.ItemChooser")]
    [NeededTool("Solvelin.Ace.UI.ParamChooser")]
    public class HtmlControl: HtmlDetailsBase
    {
        public HtmlControl()
            : base(AceBase.ApplicationOptions.HtmlDetailsPageNew)
        {
        }

        /// <summary>
        /// Names the template section used for lookups. A null value means the HtmlDetails section.
        /// </summary>
        string m_DetailsType;
        [Saveable]
        public string DetailsType
        {
            get { return m_DetailsType; }
            // Setting the same value does nothing. A new value clears the symbol, so
            // OnClusterItemsChanged sees a change and re-applies the active item with the new
            // type's template.
            set
            {
                if (m_DetailsType == value)
                    return;

                m_DetailsType = value;
                m_HtmlSymbol = null;

                OnClusterItemsChanged();
            }
        }

        protected override string GetTypeName()
        {
            return m_DetailsType ?? typeof(HtmlDetails).Name;
        }

        /// <summary>
        /// Any failure, including a missing type section, falls back to the stock template.
        /// </summary>
        protected override string GetItemHtmlTemplate(string type = null)
        {
            try
            {
                return base.GetItemHtmlTemplate(type);
            }
            catch (Exception)
            {
                return "stock";
            }
        }       
    }

    /// <summary>
    /// One exported cell as sent by the page, with its position, text value and style name.
    /// </summary>
    public class JSDataObject
    {
        public string name;
        public int col;
        public int row;
        public string value;
        public string stylename;

        /// <summary>
        /// Returns a double when the text parses as a number. Otherwise it returns the text,
        /// trimmed if it was not empty.
        /// </summary>
        public object GetValue()
        {
            double d;
            if (TryGetNumber(out d))
                return d;
            return value;
        }

        /// <summary>
        /// Trims the value and stores it back. Commas are removed before parsing, and the suffix
        /// then scales the number: "1,250k" gives 1250000, "12.5%" gives 0.125 and "-3m" gives
        /// -3000000. "1.2.3" fits the pattern but fails to parse, so the method returns false with
        /// NaN.
        /// </summary>
        public bool TryGetNumber(out double d)
        {
            d = double.NaN;
            if (string.IsNullOrEmpty(this.value)) return false;
            value = this.value.Trim();
            if (value == (rx)(rx_i)"^([+-]?[\\d\\.,]+)([%mk]?)$")
            {
                var sd = rx.D1;
                sd = sd.Replace(",", "");
                if (!double.TryParse(sd, out d))
                    return false;                
                var m = rx.D2;
                if (m== "") return true;
                if (m == "%") { d = d / 100.0; }
                if (m == "k" || m=="K") { d = d * 1000; }
                if (m == "m" || m == "M") { d = d * 1000000; }
                return true;            
            }
            return false;
        }
    }

    public class JSRowObject
    {
        public string name;
        public JSDataObject[] rows;
    }

    public class JSTableObject
    {
        public string name;
        public JSRowObject[] table;
    }

    /// <summary>
    /// Root object parsed from the page's export message: tables made of named rows of cells.
    /// </summary>
    public class JSExportObject
    {
        public JSTableObject[] data;
    }


    /// <summary>
    /// Drag payload handed to the export path. It pairs the page's exported tables with the cluster
    /// they came from.
    /// </summary>
    public class HtmlExportDragData
    {
        public HtmlExportDragData(JSExportObject data)
        {
            this.Data = data;
        }
        public JSExportObject Data { get; private set; }

        public Lanralin.CoreClient.ClientCluster Cluster { get; set; }
    }
}
