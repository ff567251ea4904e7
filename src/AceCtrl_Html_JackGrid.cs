/*
 * Two browser-hosted controls live here: a grid that shows a cluster query in an HTML page, and a
 * panel for editing inflation parameter sets. The grid sends cluster updates wrapped in a JSON
 * envelope and turns quiet update cycles into a highlights-off message. It also applies the page's
 * row-range, column width, order, sort and delete notifications to Cluster, then requests a new
 * cluster id. The panel loads each inflation set's parameters from CoreClient into m_ParamsList,
 * answers page requests with JSON messages numbered by a shared static counter, and writes edits
 * back through CoreClient.SetParamValue. Closing either asks the page first through DoClosing or
 * ends in DoClose, which may store the chosen set and closes the hosting form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Lanralin;
using Lanralin.Core;
using Lanralin.Elements;
using Lanralin.CoreClient;

using Mzi;
using Solvelin.AIEBrowser;

using Magic = Lanralin.Core.Magic;
using ItemType = Lanralin.Core.ItemType;
using Item = Lanralin.Core.Item;

using mi = Solvelin.Icons.Resources;
using HtmlMziControlAttribute = Solvelin.Ace.MziControlAttribute;

using fastJSON;


namespace Solvelin.Ace.UI  
{  
    #region Html GRid

    /// <summary>
    /// Multi-item grid built on the cluster base; m_HtmlTemplate is the key used to find default
    /// fields when the cluster has no columns.
    /// </summary>
    public class HtmlGridBase : HtmlClusterBase
    {
        /// <summary>
        /// Key into ClustersFields, read by GetCql only when Cluster.Columns is empty; subclasses
        /// may overwrite it in their constructors.
        /// </summary>
        protected string m_HtmlTemplate = "jackgrid";
        public HtmlGridBase(string html_page):base(html_page)
        {
            IsSingleItem = false;
        }

        protected override void OnControlActivate(bool firstTime)
        {
            base.OnControlActivate(firstTime);
            // Runs on every activation, not only the first, so the page's cluster is rebuilt from
            // the current query each time.
            string cql= this.GetCql();
            this.SetHtmlCluster(cql);
        }


        /// <summary>
        /// Time of the last update that carried cells; MinValue makes the first empty update
        /// qualify for highlights-off at once.
        /// </summary>
        DateTime m_LastHighlightOff = DateTime.MinValue;
        /// <summary>
        /// Milliseconds without cell updates before highlights are switched off.
        /// </summary>
        int m_HighlightInterval = 1000;

        public override void OnClusterUpdate(ClusterUpdates updates)
        {

            // Measured before the base handles the update, so it compares against the previous
            // update with cells. Example: cells at 10:00:00.000 and an empty update at
            // 10:00:01.200 give 1200 > 1000, so highlights go off.
            bool timeOffHighlights = (DateTime.Now - m_LastHighlightOff).TotalMilliseconds > m_HighlightInterval;

            base.OnClusterUpdate(updates);

            if (updates != null && updates.Cells.Count > 0)
            {
                m_LastHighlightOff = DateTime.Now;
            }
            else
            {
                //else - if cluster have no udate cells we begin off highlights
                if (timeOffHighlights)
                {
                    // An empty cell list with the current row count clears highlights without
                    // changing data; m_LastHighlightOff is not updated here, so each later empty
                    // update sends this again until cells arrive.
                    updates = new ClusterUpdates();
                    updates.Cells = new List<ClusterCellUpdate>();
                    updates.RowsCount = this.m_RowsCount;
                    Send("cluster.highlights-off", this.m_lastClusterId, updates);
                }
            }
        } 

        public override Lanralin.Core.Item GetActiveItem()
        {
            // Uses the last active item of any type known to AceBase rather than an item held by
            // the grid.
            return AceBase.GetLastActiveItem(ItemType.Any);
        }


        /// <summary>
        /// Prefers the cluster's own columns, serialised by FieldInfoListTostring, over the
        /// template defaults; a null or empty field list throws. The returned query text is a fixed
        /// literal, and fields is used only for that check.
        /// </summary>
        protected virtual string GetCql()
        {
            //if cluster table have already columns we use it
            //else just use the fields info for m_HtmlTemplate from the dictionary
            string fields = (Cluster.Columns.Count > 0) ? Lanralin.Core.Cluster.FieldInfoListTostring(Cluster.Columns, Cluster.Core) :
                            ClustersFields[m_HtmlTemplate];
             
            if (string.IsNullOrEmpty(fields))
                throw (E)("error - no cluster fields for " + m_HtmlTemplate);
       
            return "select updatetime,name,last,percentchange,ask,bid,value from ta25 headers none,nototal";
        }

        /// <summary>
        /// if cluster changed the content only it recived from him ant DOM change - we have to call the base OnCaptionChanged()
        /// </summary>
        protected override void OnClusterChanged()
        {
            base.OnCaptionChanged();
        }


        /// <summary>
        /// Overrides the base with no action, so item changes do nothing in the grid.
        /// </summary>
        public override void  OnClusterItemsChanged()
        {
        }


        /// <summary>
        /// wraps the cluster updates json in the grid's envelope
        /// </summary>
        /// <param name="updates"></param>
        /// <param name="forceEmpty"></param>
        /// <returns></returns>
        protected override string ClusterUpdates2JSON(ClusterUpdates updates, bool forceEmpty = false)
        {
            // Null updates produce no message, and updates without cells produce none unless
            // forceEmpty is set.
            if (updates == null || (!forceEmpty && updates.Cells.Count == 0))
                return null;


            string jsonUpdates = base.ClusterUpdates2JSON(updates, forceEmpty);
            if (jsonUpdates == null)
                return null;
            //for grid we just add envelope for json object - 
            //  {"GetClusterUpdatesResult":{"RowsCount":258,"Cells":[{"R":8,"C":19,"V":2231},{"R":8,"C":20,"V":2232}]}}

            StringBuilder sb = new StringBuilder();
            // The base JSON goes between the opening braces and the closing "}}", so it has to be
            // the bare member list, as in the example above.
            sb.Append("{\"GetClusterUpdatesResult\":{");
            sb.Append(jsonUpdates);
            sb.Append("}}");
            return sb.ToString();
        }

        /// <summary>
        /// Page notification URLs are matched in turn against fixed prefixes, and the handler gets
        /// rx.Post from that match; anything unmatched goes to the base.
        /// </summary>
        protected override void browser__HTMLNotify(aieBrowserEventArgs e)
        {
            if (e.Url == (rx)"^cluster.rows=")
            {
                this.OnSetClusterRows(rx.Post);
                return;
            }
            if (e.Url == (rx)"^columns.resized=")
            {
                this.OnColumnsResized(rx.Post);
                return;
            }
            if (e.Url == (rx)"^columns.reordered=")
            {
                this.OnColumnsReordered(rx.Post);
                return;
            }
            if (e.Url == (rx)"^columns.sorted=")
            {
                this.OnColumnsSorted(rx.Post);
                return;
            }
            if (e.Url == (rx)"^columns.deleted=")
            {
                this.OnColumnsDeleted(rx.Post);
                return;
            }


            base.browser__HTMLNotify(e);
        }
        private void OnSetClusterRows(string args)
        {
            // Expects "start,end", for example "20,60", which sets the cluster bounds to rows 20
            // and 60 with -1 for the last two arguments. A different part count or a non-number is
            // logged and ignored.
            String[] ss = Lanralin.rx.Post.Split(new char[] { ',' });
            int s, e;
            if (ss.Length != 2 || !int.TryParse(ss[0], out s) || !int.TryParse(ss[1], out e))
            {
                Logger.WriteError("Illegal query rows range input - rowStart or rowEnd are missing or non numeric");
                return;
            }

            this.Cluster.SetBounds(s, e, -1, -1);
            return;
        }

        /// <summary>
        /// Input is a JSON array of {name,width} objects in column order. Entry i must match column
        /// i's FullSymbol, ignoring case, or an exception is thrown; earlier widths have already
        /// changed by then.
        /// </summary>
        private void OnColumnsResized(string args)
        {
            List<object> pp = fastJSON.JSON.Instance.Parse(args) as List<object>;
            FieldInfoList cols = Cluster.Columns;

            for (int i = 0; i < pp.Count; i++)
            {
                Dictionary<string, object> pair = pp[i] as Dictionary<string, object>;
                string fullfield = Convert.ToString(pair["name"]);
                int w = Convert.ToInt32(pair["width"]);

                FieldInfo col = cols[i];
                if (!col.FullSymbol.Equals(fullfield, StringComparison.CurrentCultureIgnoreCase))
                    throw (E)"html grid - inconsistency in cluster's columns";

                cols[i].Width = w;
            }
            // Each column handler ends by requesting a new cluster id with true once Cluster has
            // been changed.
            Cluster.GetNewClusterId(true);
        }

        private void OnColumnsReordered(string args)
        {
            // Input is a JSON array of old indices in the new order; for example [2,0,1] turns
            // columns A,B,C into C,A,B. The new list is filled before cols is cleared because it
            // reads from cols.
            FieldInfoList cols_reordered = new FieldInfoList();
            FieldInfoList cols = Cluster.Columns;
            List<object> pp = fastJSON.JSON.Instance.Parse(args) as List<object>;

            foreach (object o in pp)
            {
                int iold = Convert.ToInt32(o);
                FieldInfo col = cols[iold];
                cols_reordered.Add(col);
            }
            cols.Clear();

            Cluster.SetColumns(cols_reordered);

            Cluster.GetNewClusterId(true);
        }
        private void OnColumnsSorted(string args)
        {
            // Input is a JSON object of field to direction. Each field becomes a sort entry with a
            // trailing "-" only when the direction is exactly "desc", so
            // {"last":"desc","name":"asc"} gives "last-", "name".
            Dictionary<string, Object> pp = fastJSON.JSON.Instance.Parse(args) as Dictionary<string, Object>;
            List<string> sortedFields = Cluster.SortFields;
            // Cluster.SortFields is cleared and refilled in place, in the object's key order.
            sortedFields.Clear();

            foreach (var pair in pp)
            {
                string field = pair.Key;
                string sort = Convert.ToString(pair.Value);
                string item = field + (sort=="desc" ? "-" : ""); 
                sortedFields.Add(item);
            }

            Cluster.GetNewClusterId(true);
        }
        private void OnColumnsDeleted(string args)
        {
            // Input is one column index as text, with surrounding whitespace trimmed; the column
            // at that index is removed.
            string a1 = args.Trim();
            int i = Convert.ToInt32(a1);
            Cluster.Columns.RemoveAt(i);
            Cluster.GetNewClusterId(true);
        }
    }

    [TypeConverter(typeof(Solvelin.Ace.UI.MziControlTypeConverter))]
    [HtmlMziControl("טבלת מסחר", "מסחרהוראות", "__orders.png", MziControlUsage.HtmlControls, "Jack")]

    public class HtmlJackGrid : HtmlGridBase
    {
        /// <summary>
        /// The page comes from ApplicationOptions.JackGrid, and the control navigates at once to an
        /// Item built from an empty string.
        /// </summary>
        public HtmlJackGrid()
            : base(AceBase.ApplicationOptions.JackGrid)
        {
            m_HtmlTemplate = "jackgrid";
            DoItemNavigate(new Item(""));
        }
    }
    #endregion Html GRid


    #region InfSet Panel


    [TypeConverter(typeof(Solvelin.Ace.UI.MziControlTypeConverter))]
    [HtmlMziControl("InfSetControl", "InfSetControl", "__Inflation.png", MziControlUsage.HtmlControls, "InfSetControl")]

    public class InfSetControl : HtmlCtrlBase
    {

        /// <summary>
        /// Turns off account and item support, then loads every inflation set and its parameters
        /// from CoreClient during construction.
        /// </summary>
        public InfSetControl()
            : base(AceBase.ApplicationOptions.InfSetControlPage)
        {
            this.m_SupportAccount = false;
            m_SupportItems = false;

            InitParamsList();
        }

        /// <summary>
        /// One inflation set: its id, its display name and its parameter values keyed by short
        /// parameter name.
        /// </summary>
        class SetInfo
        {
            public string Id;
            public string name;
            public Dictionary<string, string> ParamValues = new Dictionary<string, string>();

            public SetInfo(string id, string name)
            {
                this.Id = id;
                this.name = name;
            }
        }

        /// <summary>
        /// Sets keyed by id; in the old tree there is a single entry with id "".
        /// </summary>
        Dictionary<string, SetInfo> m_ParamsList = new Dictionary<string, SetInfo>();
        /// <summary>
        /// Id the server reports as selected, empty in the old tree; DoGetInfsetList marks it and
        /// DoClosing sends it.
        /// </summary>
        string m_SelectedInfSet = "";
        /// <summary>
        /// When true, parameters are read and written under "inflation/..." directly instead of
        /// "inflation/&lt;set&gt;/...".
        /// </summary>
        bool m_oldParamsTree;
        void InitParamsList()
        {
            //select infset + capital name for new InfSetControl or null for	old version, 
            // old BackEnd dosn't have such a parameters set - so we assume old version!
            string infsetNameCapital = CoreClient.GetParamValue("", "inflation/infsetname") as string;
            // A missing value, or one starting with "!error" in any letter case, selects the old
            // tree.
            m_oldParamsTree = string.IsNullOrEmpty(infsetNameCapital) || (infsetNameCapital.ToLower().StartsWith("!error"));
            m_SelectedInfSet = m_oldParamsTree ? "" : infsetNameCapital;

            List<string> list = new List<string>();
            list.Add("cpiseason");
            list.Add("nextmonthinf");
            list.Add("yearlyinf");
            list.Add("periodinfs");
            list.Add("negativeprospectusafterdate");
            string[] infSet = CoreClient.GetInflationSets();
            // A null set list also forces the old tree, even when infsetname was read.
            if (null == infSet) //means either old or error
                this.m_oldParamsTree = true;
            // The list is rebuilt from scratch, so calling this again after edits reloads every
            // set.
            m_ParamsList.Clear();
            if (m_oldParamsTree)
            {
                SetInfo si = new SetInfo("", "");
                si.ParamValues = GetInfsetParamsValues(si.Id, list);
                m_ParamsList[si.Id] = si;
                return;
            }

            //new version - each set is "id,name"
            for (int i = 0; i < infSet.Length; i++)
            {
                string s = infSet[i];
                string id = s;          //  "Id1, Id2, Id3 ..."
                string infsetName = s; // infsetNameCapital(toLoverCase) + [,infsetName] // "infsetNameCapital1 [,infsetName1] , infsetName2 [,infsetName2] , infsetName3 [,infsetName3]"
                // Entries are "id" or "id,name"; for example "x,Set X" gives id "x" and name "Set
                // X", while "x" gives both as "x". Parts after the second are ignored, and a
                // repeated id replaces the earlier entry.
                String[] dd = s.Split(new char[] { ',' });
                if (dd.Length > 1)
                {
                    id = dd[0];         //id is the lower case - for infsetsname
                    infsetName = dd[1];
                }
                SetInfo si = new SetInfo(id, infsetName);
                si.ParamValues = GetInfsetParamsValues(si.Id, list);
                m_ParamsList[si.Id] = si;
            }
        }

        public Dictionary<string, string> GetInfsetParamsValues(string infset, List<string> list)
        {
            // An empty set id reads from the old "inflation" root; otherwise "inflation/<set id>" is
            // the path prefix.
            string path = infset;
            if (string.IsNullOrEmpty(path))
                path = "inflation";
            else
                path = "inflation/" + path;

            Dictionary<string, string> paramValues = new Dictionary<string, string>();
            char delim = '|';
            string names = "";
            for (int i = 0; i < list.Count; i++)
            {
                string name = list[i];
                // A name containing "/" is cut to rx.Post before the set prefix is added; for
                // example set "x" and "cpiseason" become "inflation/x/cpiseason".
                if (name == (rx)"/")
                    name = rx.Post;
                name = path + "/" + name;
                if (names != "")
                    names += delim;
                names += name;
            }

            // All names are fetched in one call, for example
            // "inflation/bursa/cpiseason|inflation/bursa/nextmonthinf|...". Replies are matched by position, and a
            // short or null reply leaves the missing values as "".
            object o = CoreClient.GetParamValue("", names);
            string values = "";
            if (null != o)
                values = o.ToString();

            string[] vals = values.Split(new char[] { delim });
            for (int i = 0; i < list.Count; i++)
            {
                string val = "";
                if (i < vals.Length)
                    val = vals[i];
                // Keys are the short names from list, not the full paths, so DoGetParams reports
                // short names.
                paramValues[list[i]] = val;
            }
            return paramValues;
        }

        protected override string GetServerIp()
        {
            string address = base.GetServerIp();

            //example: http://server.example:82/
            if (string.IsNullOrEmpty(address))
                return null;

            address = address.Replace("http://", "");
            return address;
        }


        #region message interface
        protected override void browser__HTMLNotify(aieBrowserEventArgs e)
        {
            Logger.WriteLine("browser__HTMLNotify: {0}", e.Url);
            // getparams and doclose take the text after the match with ":" removed, while
            // infsetcmd, setparam and paramsset receive the whole URL to parse as JSON; "log:"
            // URLs are only logged.
            if (e.Url == (rx)(rx_i)"getinfsets")
            {
                DoGetInfsetList();
            }
            else if (e.Url == (rx)(rx_i)"infsetcmd")
            {
                this.InflationSetCmd(e.Url);
            }
            else if (e.Url == (rx)(rx_i)"getparams")
            {
                string infset = rx.Post.Replace(":", "").Trim();
                DoGetParams(infset);
            }
            else if (e.Url == (rx)(rx_i)"setparam")
            {
                DoSetParam(e.Url);
            }
            else if (e.Url == (rx)(rx_i)"paramsset")
            {
                DoParamsSet(e.Url);
            }
            else if (e.Url == (rx)(rx_i)"doclose")
            {
                string res = rx.Post.Replace(":", "").Trim();       //ok|noshow
                DoClose(res);
            }
            else if (e.Url.StartsWith("log:"))
            {
                Logger.WriteLine("JS {0}", e.Url);
            }
            else
            {
                base.browser__HTMLNotify(e);
            }
        }

        protected override void OnHtmlReady()
        {
            base.OnHtmlReady();
            this.TrySendTemplate("infset");                 //first step - sendTemplate - it will called also: "initHTML", "settheme", "changelanguage"
        }

        void DoGetInfsetList()
        {
            // Each loaded set is sent as {name,id,selected}; the initial "{}" is always replaced
            // by the array result, even when there are no sets.
            string data = "{}";
            List<jsInfSet> inf_sets = new List<jsInfSet>();
            foreach (SetInfo si in m_ParamsList.Values)
            {
                jsInfSet jpar = new jsInfSet();
                jpar.name = si.name;
                jpar.id = si.Id;
                jpar.selected = (jpar.id == m_SelectedInfSet);
                inf_sets.Add(jpar);
            }
            data = AceChatControl.ToJson(inf_sets.ToArray(), false);
            this.Send("ongetinfsets", (m_MsgId++).ToString(), data);
        }
        void InflationSetCmd(string data)
        {
            // A data.info of "close" calls DoClose with data.name as the result and data.id as the
            // set to store. Other commands go to CoreClient.InflationSetCmd, and a null result is
            // only logged.
            jsInfSetCommand cmd = fastJSON.JSON.Instance.ToObject(data, typeof(jsInfSetCommand)) as jsInfSetCommand;
            if (null == cmd || null == cmd.data)
                return;
            if (cmd.data.info == "close")
            {
                DoClose(cmd.data.name, cmd.data.id);
                return;
            }
            string res = CoreClient.InflationSetCmd(cmd.data.id, cmd.data.name, cmd.data.info);
            if (null == res)
            {
                Logger.WriteVerbose("InflationSetCmd: unable to set command {0}", data);
                return;
            }

            jsInfSet inflRes = new jsInfSet();
            inflRes.id = cmd.data.id;
            inflRes.name = cmd.data.name;
            inflRes.selected = true;
            // The reply echoes the command and the result joined by "|", for example info "add"
            // with result "" gives "add|"; an empty result also reloads every set.
            inflRes.info = cmd.data.info + "|"+ ((!string.IsNullOrEmpty(res)) ? res.ToString() :"");
            if (res == "")
                InitParamsList();
            string data2 = AceChatControl.ToJson(inflRes, false);

            this.Send("oninfsetcmd", (m_MsgId++).ToString(), data2);                  //and attr value is a json string representation of inner object
        }

        void DoGetParams(string infset="")
        {
            // An empty set id means "bursa" in the new tree and stays "" in the old one; an id not
            // in m_ParamsList gets the reply "{}".
            if (string.IsNullOrEmpty(infset) && !m_oldParamsTree)
                infset = "bursa";
            string data = "{}";
            SetInfo si;
            if (m_ParamsList.TryGetValue(infset, out si))
            {
                List<jsParam> jpars = new List<jsParam>();
                foreach (string s in si.ParamValues.Keys)
                {
                    jsParam jpar = new jsParam();
                    jpar.name = s;
                    jpar.value = si.ParamValues[s];
                    jpar.selkind = "";
                    // Each parameter goes back with an empty selkind and the requested set id.
                    jpar.infset = infset; 
                    jpars.Add(jpar);
                }
                data = AceChatControl.ToJson(jpars.ToArray(), false);
            }
            this.Send("ongetparams", (m_MsgId++).ToString(), data);
        }
        private string GetFullParamNameForSet(jsParam param)
        {
            // Builds the path to write: "inflation/infsetname" for that name in any case,
            // "inflation/<name>" in the old tree, otherwise "inflation/<set or bursa>/<name>".
            // Example: "yearlyinf" with no set in the new tree gives "inflation/bursa/yearlyinf".
            string fullName = param.name;
            if (fullName == (rx)"/")
                fullName = rx.Post;
            if (null != fullName && fullName.ToLower() == "infsetname") //infsetname is the only one param with path "inflation/infsetname" how ever it should be specified as "inflation/xxx"
            {
                return "inflation/infsetname"; 
            }

            string path = param.infset;
            if (m_oldParamsTree)
                path = "inflation";
            else
            {
                if (string.IsNullOrEmpty(path))
                    path = "bursa";
                path = "inflation/" + path;
            }
            fullName = path  + "/" + fullName;
            return fullName;
        }
        void DoSetParam(string data)
        {
            try
            {
                // The whole message is parsed as a jsParamCommand; any failure, including a null
                // parse result, is logged, not thrown.
                jsParamCommand par = fastJSON.JSON.Instance.ToObject(data, typeof(jsParamCommand)) as jsParamCommand;
                jsParam parr = par.data;
                DoSetParam(parr);
            }
            catch (Exception e)
            {
                Logger.WriteException(e, "InfSet Control: bad param");
            }
        }
        void DoSetParam(jsParam param)
        {
            if (param == null)
                return;

            // The same param object is reused for the reply, with its value replaced by what
            // SetParamValue returned, or "" when that was null.
            string name = GetFullParamNameForSet(param);

            string value = param.value; 
            object o = CoreClient.SetParamValue(name, param.selkind, value);
            string newValue = "";
            if (null != o)
                newValue = o.ToString();
            param.value = newValue;
            string data2 = AceChatControl.ToJson(param, false);
            this.Send("onsetparam", (m_MsgId++).ToString(), data2);                  //and attr value is a json string representation of inner object
        }
        void DoParamsSet(string data)
        {
            try
            {
                // All parameters except infsetname go into one "|"-joined SetParamValue call using
                // the first batched item's selkind; infsetname is written afterwards in its own
                // call.
                jsParamsComman pars = fastJSON.JSON.Instance.ToObject(data, typeof(jsParamsComman)) as jsParamsComman;

                char delim = '|';
                string names = "";
                string values = "";
                string selkind = "";
                jsParam infsetName = null;
                for (int i = 0; i < pars.data.Length; i++)
                {
                    jsParam par = pars.data[i];
                    string name = GetFullParamNameForSet(par);
                    // Any full name containing "infsetname" is held back; if several appear, only
                    // the last is kept.
                    if ((name.ToLower()).IndexOf("infsetname") >= 0)
                    {
                        infsetName = par;
                        continue;
                    }
                    // Separators and selkind depend on the first item that is not infsetname.
                    bool first = (names == "");
                    if (!first)
                    {
                        names += delim;
                        values += delim;
                    }

                    names += name;
                    values += par.value;

                    if (first)
                        selkind = par.selkind;
                }
                object o = CoreClient.SetParamValue(names, selkind, values);
                string newValuesOld = "";
                if (null != o)
                    newValuesOld = o.ToString();
                if (null != infsetName)
                {
                    o = CoreClient.SetParamValue(GetFullParamNameForSet(infsetName), infsetName.selkind, infsetName.value);
                    if (null != o)
                        newValuesOld += (!string.IsNullOrEmpty(newValuesOld) ? "|" : "") + o.ToString();
                }
                // Every set is reloaded after the writes, so later getparams replies show the
                // stored values.
                InitParamsList();//so the new params will be loaded loaded

                List<jsParam> jpars = new List<jsParam>();
                // Reply values hold the other parameters in request order, then infsetname last.
                string[] vals = newValuesOld.Split(new char[] { delim });
                // Example: request [a, infsetname, b] with reply "va|vb|vi" gives otherCount 2, so
                // a reads position 0, b position 1 and infsetname position 2; a position beyond
                // the reply leaves "".
                int otherCount = pars.data.Length - (null != infsetName ? 1 : 0);
                int k = 0;
                for (int i = 0; i < pars.data.Length; i++)
                {
                    jsParam jpar = new jsParam();
                    jpar.name = pars.data[i].name;
                    jpar.value = "";
                    int idx = (pars.data[i] == infsetName) ? otherCount : k++;
                    if (idx < vals.Length)
                        jpar.value = vals[idx];
                    jpar.selkind = pars.data[i].selkind;
                    jpar.infset = pars.data[i].infset;
                    jpars.Add(jpar);
                }
                string data2 = AceChatControl.ToJson(jpars.ToArray(), false);
                this.Send("onsetparams", (m_MsgId++).ToString(), data2);
            }
            catch (Exception e)
            {
                Logger.WriteException(e, "InfSet Control: bad param");
            }
        }
        #endregion

        /// <summary>
        /// Static, so message ids keep increasing across all InfSetControl instances; every Send
        /// here increments it.
        /// </summary>
        static int m_MsgId = 0;
        public void StartNavigate()
        {
            // Falls back to an Item named "infsetitem" when there is no active item.
            Item item = this.GetActiveItem();
            if (null == item)
                item = new Item("infsetitem");
            this.DoItemNavigate(item);  
        }
        public void DoSetParams()
        {
            this.Send("dosetparams", (m_MsgId++).ToString(), "{}");                  //second step - setParams
        }
        /// <summary>
        /// Like DoSetParams, this and the following commands only send a named command with an
        /// empty JSON body to the page.
        /// </summary>
        public void DoResetToBursa()
        {
            this.Send("doresettobursa", (m_MsgId++).ToString(), "{}");
        }
        public void DoSetActiveInfSet()
        {
            this.Send("dosetactiveinfset", (m_MsgId++).ToString(), "{}");
        }
        public void DoAddNewInfSet()
        {
            this.Send("doaddnewinfset", (m_MsgId++).ToString(), "{}");
        }
        public void DoRemoveInflationSet()
        {
            this.Send("doremoveinfset", (m_MsgId++).ToString(), "{}");
        }

        /// <summary>
        /// Set by DoClose; once true, DoClosing returns false and sends nothing.
        /// </summary>
        bool m_DoClossingFinished = false;
        /// <summary>
        /// return true if this asymyncronuos operation - otherrwise false
        /// </summary>
        public bool DoClosing()
        {
            // Returns false, so the caller closes at once, when closing has finished or
            // ShowInfsetMessage is off; otherwise it asks the page, sending the selected set id or
            // "".
            if (m_DoClossingFinished || !AceBase.ApplicationOptions.ShowInfsetMessage)
                return false;
            this.Send("doclosing", (m_MsgId++).ToString(), m_SelectedInfSet??"");
            return true;
        }
        void DoClose(string res, string infset = null)
        {
            // "noshow" turns off ShowInfsetMessage for later closings, and a non-empty set id is
            // stored as inflation/infsetname before the parent is closed if it is a Form and
            // disposed otherwise.
            m_DoClossingFinished = true;
            if (res == "noshow")
                AceBase.ApplicationOptions.ShowInfsetMessage = false;
            if (!string.IsNullOrEmpty(infset))
            {
                object o = CoreClient.SetParamValue("inflation/infsetname", infset, infset);
                if (null != o)
                {
                    string  s= o.ToString();
                }
            }
            Form form = this.Parent as Form;
            if (null != form)
                form.Close();
            else
                this.Parent.Dispose();
        }
    }
    /// <summary>
    /// Batch message for paramsset; fastJSON fills these classes by field name, so the names match
    /// the page's JSON keys.
    /// </summary>
    public class jsParamsComman
    {
        public string type;
        public jsParam[] data;
    }
    /// <summary>
    /// One parameter: short or "/"-prefixed name, value as text, selkind passed to SetParamValue,
    /// and the set id it belongs to.
    /// </summary>
    public class jsParam
    {
        public string name;
        public string value;
        public string selkind;
        public string infset;
    }
    public class jsParamCommand
    {
        public string type;
        public jsParam data;
    }
    /// <summary>
    /// Set descriptor; for infsetcmd, info carries the command, and in the reply it carries the
    /// command plus "|" and the server result.
    /// </summary>
    public class jsInfSet
    {
        public string name;
        public string id;
        public bool selected;
        public string info;
    }
    public class jsInfSetCommand
    {
        public string type;
        public jsInfSet data;
    }
}
    #endregion
