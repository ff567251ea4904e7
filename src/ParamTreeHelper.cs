/*
 * Keeps a client-side copy of the parameter tree pulled from the core as XML, merges later core
 * updates into it, and sends the whole tree back after each local edit. A core change notification
 * is marshalled to the UI thread and re-pulls the tree. The tree is then merged value by value, or
 * replaced when its structure differs; after that the NSS group list is rebuilt and registered
 * listeners are told whether a full refresh is needed. User parameters live under a 'userparams'
 * calc node and are created, edited and deleted directly in the shared XmlDocument, then saved and
 * broadcast the same way. The merge, save and creation steps take TimedLock on this instance; the
 * NSS list is guarded by locking the list itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Lanralin.CoreClient;
using Lanralin.FinMath.Bond;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    public class ParamTreeHelper : ICoreInfoUserOwner
    {
        /// <summary>
        /// One named group of the four NSParms values read from a key under the nsscalc node. Name
        /// is the key id and Caption its header, falling back to the id.
        /// </summary>
        public class NssGroup
        {
            public NssGroup()
            {
            }

            /// <summary>
            /// Copies the name, the caption and a fresh NSParms, so the returned group shares no
            /// parameter object with the cached list. A null source leaves every property null.
            /// </summary>
            public NssGroup(NssGroup g)
            {
                if (g == null)
                    return;
                Name = g.Name;
                Caption = g.Caption;
                Parms = new NSParms(g.Parms.tau, g.Parms.beta0, g.Parms.beta1, g.Parms.beta2);
            }
            
            public string Name{get;set;}
            
            public string Caption{get;set;}

            public NSParms Parms{get;set;}

            /// <summary>
            /// A group whose four values are all zero counts as invalid and is left out of the NSS
            /// list. GetParamValue also returns zero for missing or unparsable values.
            /// </summary>
            public bool Valid()
            {
                if (Parms == null)
                    return false;
                return Parms.beta0 != 0 || Parms.beta1 != 0 || Parms.beta2 != 0 || Parms.tau != 0;
            }

        }

        /// <summary>
        /// Xmlnode attributes keys
        /// </summary>
        private const string m_IdAttr = "@id";

        /// <summary>
        /// Xpath for params goup by id
        /// </summary>
        private const string m_ParamGroupFormat = "/tree/calc[@id='{0}']";

        /// <summary>
        /// Xpath for param by id
        /// </summary>
        private const string m_ParamFormat = "/param[@id='{0}']";

        // 'Selected'-preseletced combo value
        private const string m_SelectedItemPath = "/combo/item[1 + ../@selectedIndex]";

        /// <summary>
        /// Xpath for param starting by prefix
        /// </summary>
        private const string m_ParamIdStartsWithFormat = "//param[starts-with(@id,'{0}')]";

        /// <summary>
        /// Id of the calc node that holds user-created parameters. GetUserParamsNode creates it on
        /// demand.
        /// </summary>
        private const string m_UserParamsGroupId = "userparams";
        private const string m_NewUserParamSymbolPrefix = "uparam";
        /// <summary>
        /// Matches only the exact prefix followed by digits. For example, 'uparam12' captures 12,
        /// while 'uparam_x' and 'UParam3' do not match.
        /// </summary>
        private const string m_UserParamSymbolIndexPattern = @"^uparam([0-9]+)$";
        private const string m_NewUserParamNamePrefix = "פרמטר משתמש ";
        private const string m_UserParamFormat = "/tree/calc[@id='userparams']/param[@id='{0}']";
        
        public static readonly string IllegalSymbolHebMessage =
            string.Format("{0}: {1}.", "סמל לא יכול להיות ריק להכיל אותיות בעברית ואת התווים הבאים",
            "'.', ',', ':', ' ', '/', ''");
        
        private ICoreInfoUser m_ParamInfoUser = null;
        private ICoreClient m_CoreClient;
        /// <summary>
        /// Delegate created on the first cross-thread call and reused for each BeginInvoke in
        /// UpdateCoreClientParams.
        /// </summary>
        private VoidDelegateVoid m_UpdateCoreClientParams;

        private static ParamTreeHelper m_Instance = null;

        /// <summary>
        /// Listeners receive RefreshParamsTree after each merge or local edit. RegisterUser keeps
        /// the entries distinct.
        /// </summary>
        private List<IParamTreeListener> m_ParamTreeListeners = new List<IParamTreeListener>();

        /// <summary>
        /// The shared in-memory tree. It starts empty and is filled by UpdateParametersTreeXml,
        /// either merged in place or reloaded whole.
        /// </summary>
        private XmlDocument m_ParametersXml = new XmlDocument();
        public XmlDocument ParametersTreeXml
        {
            get { return m_ParametersXml; }
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static ParamTreeHelper Instance
        {
            // Lazily creates the shared instance on first access. Its constructor registers with
            // the core client and builds the NSS list as a side effect.
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new ParamTreeHelper();
                }

                return m_Instance;
            }
        }

        public ParamTreeHelper()
        {
            // When the core client is null, registration is skipped, and GetParametersTreeXml and
            // Save throw later. The tree is still empty at this point, so the NSS list built below
            // starts empty.
            m_CoreClient = CoreClient.Instance;
            
            // Init CoreInfoUser to listen to broadcasts
            InitParamInfoUser();

            // Init Nss list
            UpdateNssGroups();
        }

        /// <summary>
        /// Init own CoreInfoUser
        /// </summary>
        private void InitParamInfoUser()
        {
            // The wrapper is built around this helper, and it is what gets registered with the
            // core client below.
            m_ParamInfoUser = new ParamsInfoUser(this);
            // Register as CoreClient User

            if (m_CoreClient != null)
                m_CoreClient.RegisterCoreClientUser(m_ParamInfoUser);
        }

        /// <summary>
        /// Occurs when some of the "ICoreInfoUser" Parameters have changed
        /// </summary>
        /// <param name="oldVal">Previous parameters string</param>
        /// <param name="newVal">Updated parameters string</param>
        public void OnCoreInfoValueChanged(string oldVal, string newVal)
        {
            // The old and new strings are not used; any change triggers a full re-pull and merge
            // of the tree.
            UpdateCoreClientParams();
        }

        #region Core And ParamTreeXml

        /// <summary>
        /// Pulls a new XmlDocument from the core
        /// </summary>
        /// <returns>Core data in XmlDocument format</returns>
        public XmlDocument GetParametersTreeXml()
        {
            // A missing core client is treated as a setup error and throws, unlike a disconnected
            // one, which returns an empty document.
            if (m_CoreClient == null)
            {
                throw new Lanralin.AceException("ParamManager: Fail to init core=null");
            }

            // When merged, this empty document makes UpdateParametersTreeXml reload from an empty
            // OuterXml, which LoadXml ignores, so the current tree stays as it is.
            if (m_CoreClient.GetConnectionStatus() != ConnectionStatus.Connected)
            {
                return new XmlDocument();// don't give a core exception when disconnected 
            }
            string strXml = m_CoreClient.GetParams();

            XmlDocument doc = new XmlDocument();
            // An empty reply, or one starting with '!error!', yields an empty document and is
            // handled like a disconnected core.
            if (string.IsNullOrEmpty(strXml) || strXml.StartsWith("!error!"))
                return doc;
            // Load opened XML
            LoadXml(doc, strXml);
            return doc;
        }

        /// <summary>
        /// Returns false without touching doc for empty input. Invalid XML is logged and rethrown
        /// as AceException. Callers therefore get a loaded document, an untouched one or an
        /// exception.
        /// </summary>
        private bool LoadXml(XmlDocument doc, string sxml)
        {
            try
            {
                if (string.IsNullOrEmpty(sxml))
                    return false;
                doc.LoadXml(sxml);
                return true;
            }
            catch (Exception ex2)
            {
                Lanralin.Logger.WriteException(ex2, "Faild to load Params Xml");
                throw new Lanralin.AceException("ParamManager: Faild to load Params Xml");
            }
        }

        /// <summary>
        /// Update tree values from core
        /// </summary>
        public bool UpdateParametersTreeXml()
        {
            // The core call happens before the lock is taken, so only the merge or reload holds
            // it.
            XmlDocument doc = GetParametersTreeXml();
            using (TimedLock.Lock(this))
            {
                // True means the structures matched and values were copied in place, keeping the
                // existing node objects. False means a mismatch: values copied before it stay,
                // then the whole tree is replaced from the pulled document.
                if (!UpdateXmlValues(doc, m_ParametersXml))
                {
                    LoadXml(m_ParametersXml, doc.OuterXml);
                    return false;
                }
                return true;
            }
            
        }

        public void UpdateCoreClientParams()
        {
            // Returns quietly while the bar window is missing, not yet created or disposed, since
            // there is then no UI thread to marshal to.
            XMziBar zMziBar = MziGui.Application.AceBar;
            if (zMziBar == null || !zMziBar.Created || zMziBar.IsDisposed)
            {
                return;
            }
            // From a non-UI thread the update is queued asynchronously on the bar's thread, so
            // this call returns before the update runs.
            if (zMziBar.InvokeRequired)
            {
                if (m_UpdateCoreClientParams == null)
                    m_UpdateCoreClientParams = new VoidDelegateVoid(InternalUpdateCoreClientParams);
                zMziBar.BeginInvoke((Delegate)m_UpdateCoreClientParams);
                return;
            }
            InternalUpdateCoreClientParams();
        }

        private void InternalUpdateCoreClientParams()
        {
            if (m_CoreClient == null)
            {
                return;
            }
            if (m_CoreClient.GetConnectionStatus() != ConnectionStatus.Connected)
            {
                return;
            }
            // A failed in-place merge means the tree was reloaded, so listeners are told to
            // rebuild fully rather than only refresh values.
            bool paramsChanged = !UpdateParametersTreeXml();
            // Runs after the tree update, so the NSS groups read the new values and are ready
            // before listeners refresh.
            UpdateNssGroups();
            RefreshdParamTreeControls(paramsChanged);
        }
        /// <summary>
        /// Updates trees Values from a given source xml
        /// </summary>
        /// <param name="src">source xml</param>
        /// <param name="dest">target tree</param>
        private bool UpdateXmlValues(XmlDocument src, XmlDocument dest)
        {
            // Only the number of calc nodes is compared here. Each calc is then looked up in dest
            // by id, so their order may differ, but every source id must exist in dest.
            XmlNodeList calcsInSrc = src.SelectNodes("/tree/calc");
            XmlNodeList calcsInDest = dest.SelectNodes("/tree/calc");

            if (calcsInSrc.Count != calcsInDest.Count)
                return false;

            foreach (XmlNode calcInSrc in calcsInSrc)
            { // for all "Calc"s
                // The extra leading slash gives '//tree/calc[...]', a descendant search. A calc id
                // missing from dest makes the node overload return false.
                string path = "/" + string.Format(ParamTreeHelper.m_ParamGroupFormat,
                    calcInSrc.Attributes["id"].Value);
                XmlNode calcInDest = dest.SelectSingleNode(path);
                if (!UpdateXmlValues(calcInSrc, calcInDest))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Updates trees Values from a given source node
        /// </summary>
        /// <param name="src">source node</param>
        /// <param name="dest">target node</param>
        private bool UpdateXmlValues(XmlNode src, XmlNode dest)
        {
            if (dest == null)
                return false;

            // Keys, params and constParams are checked in that order. The first failure
            // short-circuits, and values already copied into dest stay.
            return UpdateXmlValues("key", src, dest) &&
                UpdateXmlValues("param", src, dest) &&
                UpdateXmlValues("constParam", src, dest);
        }

        private bool UpdateXmlValues(string nodename, XmlNode src, XmlNode dest)
        {
            if (dest == null)
                return false;

            // Only direct children named nodename are compared. Both sides must have the same
            // count, and every source id must be found in dest.
            XmlNodeList paramList = src.SelectNodes(nodename);
            XmlNodeList dparamList = dest.SelectNodes(nodename);
            if (paramList != null)
            {
                if (dparamList == null || (dparamList.Count != paramList.Count))
                    return false;

                foreach (XmlNode param in paramList)
                {
                    // The id is quoted through FormatIdXPath, so ids holding apostrophes still
                    // form a valid XPath. Every compared child must carry an id attribute.
                    string xpath = FormatIdXPath("./" + param.Name + "[@id='{0}']", param.Attributes["id"].Value);
                    XmlNode dparamnode = dest.SelectSingleNode(xpath);

                    // Key children recurse through the node overload, so nested keys merge to any
                    // depth. Params merge their combo, and constParams copy their value attribute.
                    switch (nodename)
                    {
                        case "param":
                            if(!UpdateXmlParamValues(param, dparamnode))
                                return false;
                            break;
                        case "constParam":
                            if (!UpdateNodeValue(param, dparamnode))
                                return false;
                            break;
                        default:
                            if (!UpdateXmlValues(param, dparamnode))
                                return false;
                            break;
                           
                    }
                }
                return true;
            }
            else
                return dparamList == null;
        }

        /// <summary>
        /// updates values recursively from a source "param" node to a dest "param" node
        /// </summary>
        private bool UpdateXmlParamValues(XmlNode src, XmlNode dest)
        {
            if (dest == null)
                return false;

            XmlNode srccomboNode = src.SelectSingleNode("combo");
            XmlNode destcomboNode = dest.SelectSingleNode("combo");

            // Combo items merge first, then the selected index is copied. A param with no combo on
            // either side passes UpdateComboItems but fails on the attribute access below and
            // returns false.
            if (!UpdateComboItems(srccomboNode, destcomboNode))
                return false;

            try
            {
                // A missing selectedIndex on either side throws and is caught as a mismatch.
                if (destcomboNode.Attributes["selectedIndex"].Value !=
                        srccomboNode.Attributes["selectedIndex"].Value)
                    destcomboNode.Attributes["selectedIndex"].Value = srccomboNode.Attributes["selectedIndex"].Value;
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Updates combo items
        /// </summary>
        /// <param name="srccomboNode">source combo node</param>
        /// <param name="destcomboNode">target combo node</param>
        /// <returns>false, if failed to update</returns>
        private bool UpdateComboItems(XmlNode srccomboNode, XmlNode destcomboNode)
        {
            // Both combos absent counts as a match; exactly one absent is a structural difference.
            if (srccomboNode == null && destcomboNode == null)
                return true;

            if (srccomboNode == null || destcomboNode == null)
                return false;

            XmlNodeList comboNodes = srccomboNode.SelectNodes("item");
            XmlNodeList dcomboNodes = destcomboNode.SelectNodes("item");
            if (comboNodes == null && dcomboNodes == null)
                return true;
            if (comboNodes == null)
                return false;
            // Items are matched by id, so they may be reordered, but the counts must agree. For
            // example, 3 source items against 2 dest items forces a full reload.
            if (dcomboNodes.Count != comboNodes.Count)
                return false;
            foreach (XmlNode combo_item in comboNodes)
            {
                string xpath = string.Format("{0}[@id='{1}']",
                    combo_item.Name, combo_item.Attributes["id"].Value);
                XmlNode destcomboItemNode = destcomboNode.SelectSingleNode(xpath);
                if (!UpdateNodeValue(combo_item, destcomboItemNode))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Simple Updates values
        /// </summary>
        private bool UpdateNodeValue(XmlNode src, XmlNode dest)
        {
            // Copies the value attribute only when it differs. A missing dest node, or a missing
            // value attribute on either side, returns false.
            if (dest == null)
                return false;

            try
            {
                if (dest.Attributes["value"].Value != src.Attributes["value"].Value)
                    dest.Attributes["value"].Value = src.Attributes["value"].Value;
                return true;
            }
            catch { return false; }
        }

        #endregion

        #region Client

        public void Reset()
        {
        }

        #endregion

        /// <summary>
        /// Always saves the whole tree, regardless of the save argument. It rebuilds the NSS groups
        /// only for ids starting with 'nss_', then asks listeners for a value-only refresh.
        /// </summary>
        public void OnParameterValueChanged(string changedParamId, bool save)
        {
            Save(); // Save to core
            if (changedParamId.StartsWith("nss_"))
                UpdateNssGroups();
            RefreshdParamTreeControls(false);
        }

        /// <summary>
        /// Sends an xml text to the core
        /// </summary>
        public bool Save()
        {
            // Throws when there is no core client. Any failure while serializing or sending is
            // logged and reported as false.
            if (m_CoreClient == null)
            {
                throw new Lanralin.AceException("ParamManager: Fail to init core=null");
            }
            using (TimedLock.Lock(this))
            {
                string params2 = null;
                try
                {
                    // Sends the whole document, not just the changed parameter, under the same
                    // lock the merge uses.
                    params2 = m_ParametersXml.OuterXml;
                    m_CoreClient.SetParams(params2);
                }
                catch (Exception ex)
                {
                    Lanralin.Logger.WriteException(ex, "Fail to send ParamTree");
                    return false;
                }
            }
            return true;
        }

        private void ClearCache()
        {
        }



        #region Events and Delegates

        public void RegisterUser(IParamTreeListener client)
        {
            // Registering the same listener twice has no effect. Listeners are notified in
            // registration order.
            if (m_ParamTreeListeners.Contains(client))
            {
                return;
            }
            m_ParamTreeListeners.Add(client);
        }

        public void UnRegisterUser(IParamTreeListener client)
        {
            if (!m_ParamTreeListeners.Contains(client))
            {
                return;
            }
            m_ParamTreeListeners.Remove(client);
        }

        public void RefreshdParamTreeControls(bool totalRefresh)
        {
            // Calls each listener synchronously on the caller's thread. totalRefresh is true after
            // a full tree reload.
            for (int i = 0; i < m_ParamTreeListeners.Count; i++)
            {
                m_ParamTreeListeners[i].RefreshParamsTree(totalRefresh);
            }
        }

        #endregion

        #region User Params

        public bool ContainsParamWithSymbol(string paramId)
        {
            // find opened path
            // find own path
            string xpath = "/" + FormatIdXPath(m_ParamFormat, paramId.ToLower());
            XmlNode node = ParametersTreeXml.SelectSingleNode(xpath);
            return (node != null);
        }

        /// <summary>
        /// Fills the quoted id placeholder of an XPath format with a literal that may hold quotes.
        /// </summary>
        private static string FormatIdXPath(string format, string id)
        {
            // Picks the XPath literal form: single quotes when possible, double quotes if the id
            // has an apostrophe, and concat() when it has both. For example, a'b"c becomes
            // concat('a',"'",'b"c').
            string literal;
            if (!id.Contains("'"))
                literal = "'" + id + "'";
            else if (!id.Contains("\""))
                literal = "\"" + id + "\"";
            else
                literal = "concat('" + id.Replace("'", "',\"'\",'") + "')";
            // Strips the quotes around '{0}' in the format before filling it, so the literal
            // brings its own quoting. Other quoted text, such as 'userparams', is left untouched.
            return string.Format(format.Replace("'{0}'", "{0}"), literal);
        }

        /// <summary>
        /// finds the first free "uparamN" index starting with 1
        /// </summary>
        public void GetNewParamDefaults(out string paramSymbol, out string paramName)
        {
            int index = 1;
            // starts-with narrows the search to ids beginning with 'uparam', then the regex keeps
            // exact uparamN forms. The result is one above the highest N, not the lowest gap: with
            // uparam1 and uparam3 present the new symbol is uparam4, and with none it is uparam1.
            XmlNodeList nodes = ParametersTreeXml.DocumentElement.SelectNodes(
                string.Format(m_ParamIdStartsWithFormat, m_NewUserParamSymbolPrefix));
            
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    string id = node.Attributes["id"].Value;
                    if (string.IsNullOrEmpty(id))
                        continue;
                    Match m = Regex.Match(id, m_UserParamSymbolIndexPattern);
                    if (m.Success)
                    {
                        int res;
                        if (int.TryParse(m.Groups[1].Value, out res))
                        {
                            if (res >= index)
                                index = res + 1;
                        }
                    }
                }
            }

            paramSymbol = m_NewUserParamSymbolPrefix + index;
            // The display name is the prefix constant followed by the same number.
            paramName = m_NewUserParamNamePrefix + index;
        }

        public static bool IsLegalSymbol(string symbol)
        {
            // Rejects null or empty symbols, and any symbol containing a space, '.', '/', ',', ':'
            // or a Hebrew letter in the range א to ת.
            return !string.IsNullOrEmpty(symbol) &&
                !Regex.Match(symbol, "[ ./\\,:א-ת]").Success;
        }

        /// <summary>
        /// removes user param from data tree xml
        /// allso saves xml and updates sockets
        /// </summary>
        public void DeleteUserParam(string paramId)
        {
            // Only params directly under the userparams calc are found, so other tree params
            // cannot be deleted this way. An unknown id does nothing.
            XmlNode uparamNode = GetUserParamNode(paramId);

            if (uparamNode == null)
                return;

            // The node is removed from the shared tree before saving, so it is gone locally even
            // if Save returns false.
            uparamNode.ParentNode.RemoveChild(uparamNode);

            Save();
            RefreshdParamTreeControls(false);
        }

        private XmlNode GetUserParamNode(string paramId)
        {

            // The id is used as given, without the lowercasing CreateUserParam applies, so this
            // lookup is case-sensitive.
            string xpath = FormatIdXPath(m_UserParamFormat, paramId);

            return ParametersTreeXml.DocumentElement.SelectSingleNode(xpath);
        }

        public bool IsUserParam(string paramId)
        {
            return GetUserParamNode(paramId) != null;
        }

        /// <summary>
        /// gets all user param details
        /// </summary>
        public bool GetUserParamValues(string paramId, 
            out string paramName, out string paramValue)
        {
            paramName = paramValue = null;

            XmlNode uparamNode = GetUserParamNode(paramId);
            if (uparamNode == null)
                return false;
            // Requires the header attribute that CreateUserParam writes.
            paramName = uparamNode.Attributes["header"].Value;
            // XPath positions are 1-based, so selectedIndex 0 picks the first item and '2' picks
            // item[3]. An index past the last item finds nothing and returns false with only the
            // name set.
            XmlNode selectedItem = uparamNode.SelectSingleNode("./combo/item[1 + ../@selectedIndex]");
            if (selectedItem == null)
                return false;
            paramValue = selectedItem.Attributes["value"].Value;

            return true;
        }

        /// <summary>
        /// creates and adds a new user param node in data xml doc
        /// </summary>
        public bool CreateUserParam(string paramId, string paramHeader, string paramValue)
        {
            // Ids are stored lowercased; for example, 'Rate1' becomes 'rate1'.
            paramId = paramId.ToLower();

            if (ContainsParamWithSymbol(paramId))
                return false;

            // An empty or null value is stored as "0".
            if (string.IsNullOrEmpty(paramValue))
                paramValue = "0";

            // Creates and saves the userparams group when it is missing. Null means that step
            // failed.
            XmlNode userParamsNode = GetUserParamsNode();
            if (userParamsNode == null)
                return false;

            // Builds <param id header><combo selectedIndex="0"><item id="user"
            // value/></combo></param>, the shape that GetUserParamValues and EditUserParam read
            // back.
            XmlElement paramNode = ParametersTreeXml.CreateElement("param");
            paramNode.SetAttribute("id", paramId);
            paramNode.SetAttribute("header", paramHeader);
            XmlElement comboNode = ParametersTreeXml.CreateElement("combo");
            comboNode.SetAttribute("selectedIndex", "0");
            XmlElement itemNode = ParametersTreeXml.CreateElement("item");
            itemNode.SetAttribute("id", "user");
            itemNode.SetAttribute("value", paramValue);
            comboNode.AppendChild(itemNode);
            paramNode.AppendChild(comboNode);

            using (TimedLock.Lock(this))
            {
                // Append to "userparams" group 
                if (userParamsNode.SelectSingleNode("/" + FormatIdXPath(m_ParamFormat, paramId.ToLower())) != null)
                    return false; // id already in use
                try
                {
                    userParamsNode.AppendChild(paramNode);
                }
                catch (Exception ex)
                {
                    Lanralin.Logger.WriteException(ex);
                    return false;
                }
            }

            // Save runs after the lock is released. The new node stays in the tree even if sending
            // fails; the caller sees the failure through the return value.
            var saved = Save();
            RefreshdParamTreeControls(false);

            return saved;
        }

        private XmlNode GetUserParamsNode()
        {
            // Returns the existing group. Otherwise it appends a new calc with a Hebrew header to
            // the root element and saves the tree.
            XmlNode userparamsNode =
                ParametersTreeXml.SelectSingleNode("/" + string.Format(m_ParamGroupFormat, m_UserParamsGroupId));
            if (userparamsNode != null)
                return userparamsNode;

            // Add if not exists
            XmlElement userParamsGroup = ParametersTreeXml.CreateElement("calc");
            userParamsGroup.SetAttribute("id", m_UserParamsGroupId);
            userParamsGroup.SetAttribute("header", "משתמש"); // Hardcoded hebrew

            userparamsNode = userParamsGroup;
            using (TimedLock.Lock(this))
            {
                try
                {
                    ParametersTreeXml.DocumentElement.AppendChild(userparamsNode);
                }
                catch (Exception ex)
                {
                    Lanralin.Logger.WriteException(ex);
                    return null;
                }
                // A failed save returns null even though the group is already appended to the
                // local tree.
                if (!Save())
                    return null;
                userparamsNode =
                    ParametersTreeXml.SelectSingleNode("/" + string.Format(m_ParamGroupFormat, m_UserParamsGroupId));
                return userparamsNode;
            }
        }

        /// <summary>
        /// edits user param name and value and save
        /// </summary>
        public void EditUserParam(string paramId, string paramName, string paramValue)
        {
            // Unknown ids, and params without a resolvable selected item, are ignored silently.
            XmlNode uParamNode = GetUserParamNode(paramId);
            if (uParamNode == null)
                return;

            XmlNode seleceteItem = uParamNode.SelectSingleNode("./combo/item[1 + ../@selectedIndex]");

            if (seleceteItem == null)
                return;

            // The header and the selected value change together under a lock on the document
            // object. Save and the refresh follow outside that lock.
            using (TimedLock.Lock(ParametersTreeXml))
            {
                // edit new node
                uParamNode.Attributes["header"].Value = paramName;
                seleceteItem.Attributes["value"].Value = paramValue;
            }
            Save();
            RefreshdParamTreeControls(false);
        }

        #endregion

        #region NSS
        /// <summary>
        /// Rebuilt from scratch by UpdateNssGroups. Readers lock the list and receive copies.
        /// </summary>
        private List<NssGroup> m_NssList = new List<NssGroup>();

        public int NssGroupsCount
        {
            get
            {
                lock (m_NssList)
                {
                    return m_NssList.Count;
                }
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the cached parameters. An out-of-range index
        /// returns null.
        /// </summary>
        public NssGroup GetNssGroup(int idx)
        {
            lock (m_NssList)
            {
                if (idx >= 0 && idx < m_NssList.Count)
                    return new NssGroup(m_NssList[idx]);
            }
            return null;
        }

        /// <summary>
        /// Linear search by key id using ordinal string equality. The first match wins, and null is
        /// returned when none is found.
        /// </summary>
        public NssGroup GetNssGroup(string name)
        {
            lock (m_NssList)
            {
                for (int i = 0; i < m_NssList.Count; i++)
                {
                    if (m_NssList[i].Name == name)
                        return new NssGroup(m_NssList[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// Id of the calc whose key children each define one NSS group.
        /// </summary>
        private string m_NssCalcId = "nsscalc";
        
        /// <summary>
        /// Build list of NSS Parameers
        /// </summary>
        private void UpdateNssGroups()
        {
            lock (m_NssList)
            {
                // Cleared and refilled under the same lock, so a locked reader sees either the old
                // list or the finished new one.
                m_NssList.Clear();

                string[] nssParamNames = new string[] { "nss_b0", "nss_b1", "nss_b2", "nss_tau" };

                XmlNodeList nssGroupNodes = ParametersTreeXml.SelectNodes(string.Format(
                    "/tree/calc[@id='{0}']/key", m_NssCalcId));

                // Example: a key with id 'g1', no header and only nss_b0 = 3.5 gives Name and
                // Caption 'g1' and parameters tau 0, beta0 3.5, beta1 0, beta2 0, which counts as
                // valid.
                for (int idx = 0; idx < nssGroupNodes.Count; idx++)
                {
                    NssGroup group = new NssGroup();
                    group.Parms = new NSParms(0, 0, 0, 0);
                    XmlNode nssGroupNode = nssGroupNodes[idx];
                    try
                    {
                        // A key without an id attribute is skipped entirely.
                        group.Name = nssGroupNode.Attributes["id"].Value;
                    }
                    catch { continue; }
                    try
                    {
                        group.Caption = nssGroupNode.Attributes["header"].Value;
                    }
                    catch { group.Caption = group.Name; }

                    // iterate over all required NSS params
                    for (int i = 0; i < nssParamNames.Length; i++)
                    {
                        string paramId = nssParamNames[i];
                        double val = GetParamValue(nssGroupNode, paramId);
                        switch (paramId)
                        {
                            case "nss_b0":
                                group.Parms.beta0 = val;
                                break;
                            case "nss_b1":
                                group.Parms.beta1 = val;
                                break;
                            case "nss_b2":
                                group.Parms.beta2 = val;
                                break;
                            case "nss_tau":
                                group.Parms.tau = val;
                                break;
                            default:
                                break;
                        }
                    }

                    if (group.Valid())
                        m_NssList.Add(group);
                }
            }
        }

        /// <summary>
        /// reads parameter value from xml tree
        /// </summary>
        private double GetParamValue(XmlNode keyNode, string id)
        {
            // Only a direct param child of the key is read, with the id inserted without quote
            // handling.
            XmlNode paramNode = keyNode.SelectSingleNode(string.Format("param[@id='{0}']", id));
            if (paramNode == null)
                return 0;

            int selIdx = 0;
            // Reads the combo item at selectedIndex, using the same 1-based XPath expression as
            // the other readers of this tree.
            XmlNode selectedItem = paramNode.SelectSingleNode(
                string.Format("combo/item[1 + ../@selectedIndex]", selIdx));

            if (selectedItem == null)
                return 0;

            string valueStr = "";
            try
            {
                valueStr = selectedItem.Attributes["value"].Value;
            }
            catch
            {
                return 0;
            }

            double value = 0;

            // Parsed with the current culture. A missing node, a missing value attribute and
            // unparsable text all give 0, which cannot be told apart from a real zero.
            if (!double.TryParse(valueStr, out value))
                return 0;

            return value;
        }
        #endregion
    }
}
