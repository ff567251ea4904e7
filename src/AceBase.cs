/*
 * Static helpers shared by the UI. They track the most recently active item for each item type,
 * parse typed values from text and fill placeholders in column captions. They also open floating
 * articles, templates and spread controls and feed them data by calling their non-public
 * OnDragDrop through reflection, and they export cluster data to CSV. The Application property
 * must be set before most members run, because ApplicationOptions, the default item and the
 * controls manager are all read through it. Excel export runs in two steps:
 * ExportToSpreadAndDoAction turns on the source's busy indicator and starts the drag-drop on a
 * spread control, and DoAfterExportToSpread later clears it, reports any error and closes the
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Lanralin.CoreClient;
using Lanralin.Core;
using Lanralin.Client;
using System.IO;
using Janus.Windows.GridEX;
using Solvelin.Ace.AceUser;
using System.Xml;
using Lanralin;
using Lanralin.AceSpreadOld;
using System.Reflection;
using System.Linq;
using Solvelin.Ace.AceAgent;
using System.Xml.Linq;
using Solvelin.Ace.AceBroker;
using System.Collections.Concurrent;

namespace Solvelin.Ace.UI
{
    public static class AceBase
    {
        /// <summary>
        /// Full name looked up in the controls manager by OpenFloatingSpread and
        /// ExportToSpreadAndDoAction to create the spread control.
        /// </summary>
        const string SpreadControlName = "Solvelin.Ace.UI.FRSpread";

        private static IApplication m_Application = null;

        public static IApplication Application
        {
            get { return AceBase.m_Application; }
            set
            {
                AceBase.m_Application = value;
                // Kept in step with MziGui.Application, which DoAfterExportToSpread reads to reach
                // the AceBar for moving work onto the UI thread.
                MziGui.Application = value;
            }
        }

        public static AceApplicationOptions ApplicationOptions
        {
            get
            {
                // The as cast yields null when the options object is not an AceApplicationOptions,
                // and every member here that reads options dereferences the result directly.
                return AceBase.m_Application.Options as AceApplicationOptions;
            }
        }

        /// <summary>
        /// One entry per ItemType key, holding the item and the local time it became active.
        /// SetLastActiveItem overwrites by key and GetLastActiveItem picks the newest matching
        /// entry. It is a plain Dictionary with no locking.
        /// </summary>
        internal static Dictionary<ItemType, Tuple<Item, DateTime>> m_LastActiveItems = new Dictionary<ItemType, Tuple<Item, DateTime>>();

        public static void ExpandItem(System.Windows.Forms.Control c, string symbol, bool alt)
        {
            Item item = null;
            // An empty or null symbol means the latest active item of any type, since ItemTypeMask
            // is passed as the filter.
            if (String.IsNullOrEmpty(symbol))
            {
                item = GetLastActiveItem(ItemType.ItemTypeMask);
            }
            else
            {
                item = CoreClient.Instance.GetItemInfo(symbol, "");
            }
            if (item == null)
                return;
            // Items that are not already ItemInfo are looked up again by their CoreStringObject
            // symbol so the details window receives full item info.
            if (! (item is ItemInfo))
            {
                item = CoreClient.Instance.GetItemInfo((item as CoreStringObject).Symbol, "");
            }
            // A frame window contributes its own splitter panel, and otherwise the control itself
            // may be the panel. With a panel the details are shown inside it, and without one they
            // go to a separate details window tied to c.
            MziSplitterPanel panel = null;
            var frame = c as MziFrameWin;
            if (frame != null)
                panel = frame.MziSplitterPanel;
            else
                panel = c as MziSplitterPanel;
            if (panel != null)
            {
                DetailsWindow.Instance.ShowInPanel(panel, item, alt);
                return;
            }
            DetailsWindow.Instance.Show(c, item, DetailsWindowType.ItemDetails, alt);
        }

        /// <summary>
        /// Filters the stored entries by a bitwise AND of the key with the mask and keeps the one
        /// with the latest timestamp. Example: type A stored at 10:00 and type B at 10:05 both
        /// match the mask, so B's item is returned. With no match, a new Item built from the
        /// configured default item symbol is returned.
        /// </summary>
        public static Item GetLastActiveItem(ItemType type)
        {
            var inner = m_LastActiveItems.Where(x => ((x.Key & type) != 0));
            Item item = new Item(ApplicationOptions.DefaultItem);
            DateTime time = DateTime.MinValue;
            foreach (var kvp in inner)
            {
                if (kvp.Value.Item2 > time)
                {
                    time = kvp.Value.Item2;
                    item = kvp.Value.Item1;
                }
            }
            return item;
        }

        /// <summary>
        /// Stores the item under the type taken from its ItemInfo, resolving the info by symbol
        /// when the item is only a CoreStringObject. The original item object is stored, not the
        /// resolved info. Null items and symbols that cannot be resolved are logged and ignored.
        /// </summary>
        public static void SetLastActiveItem(Item item)
        {
            if (item == null)
            {
                Logger.WriteError("Null item in SetLastActiveItem()");
                return;
            }
            ItemInfo info = item as ItemInfo;
            if (info == null)
            {
                info = CoreClient.Instance.GetItemInfo((item as CoreStringObject).Symbol, "");
            }
            if (info == null)
            {
                Logger.WriteError("Cant get ItemInfo in SetLastActiveItem()");
                return;
            }
            m_LastActiveItems[info.ItemType] = Tuple.Create<Item, DateTime>(item, DateTime.Now);
        }

        /// <summary>
        /// Resolved from the core on every read, with no caching.
        /// </summary>
        public static ItemInfo DefaulItemInfo
        {
            get
            {
                return CoreClient.Instance.GetItemInfo(ApplicationOptions.DefaultItem, "");
            }
        }

        public static string ArticleSyncName = "ItemArticle";
        public static string BridgeSyncName = "ItemBridge";
        public static string AccountSyncName = "AccountPage";

        private static string m_LastAccountUsed = null;
        /// <summary>
        /// Falls back to the configured default account the first time it is read while unset.
        /// Assigning null makes the next read fall back again.
        /// </summary>
        public static string LastAccountUsed { get { if (m_LastAccountUsed == null) m_LastAccountUsed = ApplicationOptions.DefaultAccount; return m_LastAccountUsed; } set { m_LastAccountUsed = value; } }

        /// <summary>
        /// String fields take the text verbatim with no parsing, so quotes are kept. For other
        /// fields the text is first parsed generically and then converted to the field's DataType.
        /// A failed conversion returns false, and any other DataType keeps the parsed value as it
        /// is. Example: '42' parses as int 42 and becomes 42.0 for a double field.
        /// </summary>
        public static bool TryParseValue(string s, Lanralin.Core.FieldInfo field, out object val)
        {
            if (field != null && field.DataType == typeof(string))
            {
                val = s;
                return true;
            }
            if (!TryParseValue(s, out val))
                return false;

            try
            {
                if (field.DataType == typeof(double))
                    val = Convert.ToDouble(val);
                else if (field.DataType == typeof(decimal))
                    val = Convert.ToDecimal(val);
                else if (field.DataType == typeof(int))
                    val = Convert.ToInt32(val);
                else if (field.DataType == typeof(DateTime))
                    val = Convert.ToDateTime(val);
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// When sSeconds is empty, ':00' is appended, so a value written without seconds such as
        /// '12/05/2020 10:30' reaches the exact parser as '12/05/2020 10:30:00'.
        /// </summary>
        static bool TryParseDateTimeValue(string sdate, string sSeconds, out DateTime dt)
        {
            if (sSeconds == "")
                sdate += ":00";
            if (DateTimeParser.TryParseExact(sdate, out dt))
                return true;
            return false;
        }

        /// <summary>
        /// Tries the patterns in order and returns the first success: date with time, time only,
        /// date only, decimal number, integer of ten or more digits, integer, double-quoted string,
        /// single-quoted string. The order matters because every pattern is anchored only at the
        /// start. The date-only pattern would also match a date-time, and the integer pattern would
        /// match the leading digits of '3.14'. Any exception is logged and treated as no match,
        /// leaving val null.
        /// </summary>
        static bool TryParseValue(string s, out object val)
        {
            try
            {
                DateTime dt;
                if (s == (rx)@"^\d\d?[/-]\d\d?[/-](19|20)?\d\d\s\d\d:\d\d(:\d\d)?" && TryParseDateTimeValue(rx.D0, rx.D2, out dt))
                {
                    val = dt;
                    return true;
                }


                DateTime tm;
                // A bare time gets the minimum date as its date part, so only the time of day
                // carries meaning.
                if (s == (rx)@"^\d\d:\d\d(:\d\d)?" && TryParseDateTimeValue(rx.D0, rx.D1, out tm))
                {
                    dt = DateTime.MinValue;
                    val = dt.Date.Add(tm.TimeOfDay);
                    return true;
                }

                if (s == (rx)@"^\d\d?[/-]\d\d?[/-](19|20)?\d\d" && DateTimeParser.TryParseExact(rx.D0, out dt))
                {
                    val = dt;
                    return true;
                }

                if (s == (rx)@"^[-+]?\d*\.\d+([eE][-+]?\d+)?")
                {
                    val = Double.Parse(rx.D0);
                    return true;
                }
                // Ten or more digits go to double because Int32 tops out at 2147483647; for
                // example, 9999999999 would overflow Int32.Parse.
                if (s == (rx)@"^[-+]?\d{10,}")
                {
                    val = Double.Parse(rx.D0);
                    return true;
                }
                if (s == (rx)@"^[-+]?\d+")
                {
                    val = Int32.Parse(rx.D0);
                    return true;
                }
                // Inside a double-quoted string a doubled quote stands for one quote, so "a""b"
                // yields a"b. The single-quoted form below follows the same rule.
                if (s == (rx)@"^""(([^""]|"""")*)""")
                {
                    val = rx.D1.Replace("\"\"", "\"");
                    return true;
                }
                if (s == (rx)@"^'(([^']|'')*)'")
                {
                    val = rx.D1.Replace("''", "'");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException(ex, "TryParseValue(): error parsing value " + s);
            }
            val = null;
            return false;
        }

        /// <summary>
        /// Replaces each brace placeholder in the caption until none remain. With a null context
        /// every placeholder becomes empty, and empty braces become the whole context text. A name
        /// starting with @ is resolved through GetContextLookup, and any other name becomes the
        /// context value for that key.
        /// </summary>
        public static string ReplaceColumnHeaderContext(string cap, Context context)
        {
            while (cap == (rx)@"\{([^}]*)\}")
            {
                string pre = rx.Pre;
                string data = rx.D1;
                string post = rx.Post;
                if (context == null)
                    data = "";
                else if (data == "")
                    data = context.ToString();
                else if (data == (rx)"^@")
                    data = GetContextLookup(context, rx.Post);
                else
                    data = context[data];
                cap = pre + data + post;
            }
            return cap;
        }

        private static string GetContextLookup(Context context, string part)
        {
            // The item key is turned into the item's display name from the core, and every other
            // key returns its raw context value.
            if (part == "item")
                return CoreClient.Instance.GetItemName(context[part]);

            return context[part];
        }

        /// <summary>
        /// Builds a control from its registered description and feeds it the items through a
        /// simulated drop. Only then does it show the control floating, drop the field chains onto
        /// its tabs and activate it. If the control has no OnDragDrop method, the created control
        /// is returned without being shown. Null is returned when no description or control can be
        /// created.
        /// </summary>
        public static IMziControl OpenFloatingArticle(MziMesh mesh, string controlFullName, ItemList itemList, Item selectedItem, FieldChainList fieldListCollection)
        {
            MziControlDescription frMain = Application.AceControlsManager.GetMziControlDescription(controlFullName);
            if (frMain == null) return null;
            IMziControl c = frMain.CreateControl();
            if (c == null) return null;

            if (frMain.ToolStripVisible)
                MziControlHelper.SetToolStripVisible(c);

            if (!SimulateDropItems(c, itemList))
                return c;

            MziControlHelper.ShowFloatingArticle(mesh, c);
            SimulateFieldDropOnTab(c, fieldListCollection);
            c.ActiveStatus = true;
            return c;
        }

        /// <summary>
        /// Maps view type to template file name; filled by LoadItemTypeTemplates and read by
        /// OpenFloatingTemplate.
        /// </summary>
        static ConcurrentDictionary<string, string> m_ItemTypeTemplates = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Reads the ItemTypeTemplates/Item elements from the user XML file and maps each Type
        /// attribute to its Template file. A later entry for the same type replaces an earlier one,
        /// and entries with an empty Template are logged and skipped. Existing mappings are never
        /// cleared, and if the file cannot be read the map is left as it was.
        /// </summary>
        public static void LoadItemTypeTemplates()
        {
            var filename = "ItemTypeTemplates.ace";
            var xmldoc = new XmlDocument();
            if (!AceFile.Instance.TryReadUserXmlFile("", xmldoc, filename))
            {
                Logger.WriteError("LoadItemTypeTemplates: Failed to read item type templates from {0}", filename);
                return;
            }

            var items = xmldoc.SelectNodes("ItemTypeTemplates/Item");
            foreach (var itmObj in items)
            {
                XmlElement itm = itmObj as XmlElement;
                if (itm != null)
                {
                    var vtype = itm.GetAttribute("Type");
                    var file = itm.GetAttribute("Template");
                    if (vtype == null || String.IsNullOrEmpty(file))
                    {
                        Logger.WriteError("LoadItemTypeTemplates: bad item line {0} in file {1}", itm.OuterXml, filename);
                        continue;
                    }
                    m_ItemTypeTemplates[vtype] = file;
                }

            }
        }

        /// <summary>
        /// Looks up the template by the item's view type, treating a null view type as empty. The
        /// template article is loaded from Templates/ForTypes and closed again if loading fails.
        /// Its selected control is activated after the article opens floating, then receives the
        /// items by a simulated drop with the Move effect. Null is returned for null arguments, a
        /// missing template, a failed load or no selected control.
        /// </summary>
        public static IMziControl OpenFloatingTemplate(MziMesh mesh, Item item, ItemList itemList)
        {
            if (mesh == null || item == null)
                return null;

            var viewType = item.ViewType ?? "";

            string fileName;
            if (!m_ItemTypeTemplates.TryGetValue(viewType, out fileName))
            {
                Logger.WriteVerbose("OpenFloatingTemplate: unable to find template for item {0} vtype {1}", item.Symbol, item.ViewType);
                return null;
            }

            MziArticle arc = new MziArticle();
            if (!arc.LoadArticleFromFile(fileName, "Templates/ForTypes", true))
            {
                arc.Close();
                Logger.WriteWarning("OpenFloatingTemplate: cant load file {0}", fileName);
                return null;
            }

            IMziControl selectedCtrl = arc.GetSelectedControl();
            if (selectedCtrl == null)
            {
                Logger.WriteError("OpenFloatingTemplate: no selected control");
                return null;
            }

            MziNotebook.OpenFloatingArticle(mesh, arc);
            selectedCtrl.ActiveStatus = true;
            if (!SimulateDropItems(selectedCtrl, itemList, DragDropEffects.Move))
                return selectedCtrl;

            return selectedCtrl;
        }

        public static FieldChainList GetDefaultFields(ItemInfo item)
        {
            if (item == null)
                return null;
            return GetDefaultFields(item.ItemType, item.ViewType);
        }

        /// <summary>
        /// View types e, eb, ec, n, nb and ft are treated as funds whatever t holds. The flags are
        /// tested in a fixed priority and the first matching bit wins, so a type carrying both the
        /// Maam2 and Fund bits gets Bonds. A type matching none of them gets Stocks.
        /// </summary>
        public static FieldChainList GetDefaultFields(ItemType t, string viewType)
        {
            if (viewType == "e" || viewType == "eb" || viewType == "ec" || viewType == "n" || viewType == "nb" || viewType == "ft")
                t = ItemType.Fund;
            string defaultFieldChains = "Stocks";
            if ((t & ItemType.Maam2) != 0)
                defaultFieldChains = "Bonds";
            else if ((t & ItemType.Maof) != 0)
                defaultFieldChains = "Maof";
            else if ((t & ItemType.ItemTypeWarrant) != 0)
                defaultFieldChains = "Warrant";
            else if ((t & ItemType.ProvidentFund) != 0)
                defaultFieldChains = "ProvidentFund";
            else if ((t & ItemType.Fund) != 0)
                defaultFieldChains = "funds4grid";
            return GetDefaultFields(defaultFieldChains);
        }

        /// <summary>
        /// Expands a chain into its sub-chains. Every entry marked IsChain is fetched and added,
        /// and other entries are skipped. A missing top chain or any missing sub-chain makes the
        /// whole result null. A chain with no sub-chains yields a list holding just the chain
        /// itself; for example, a chain of three plain fields gives a one-element list.
        /// </summary>
        public static FieldChainList GetDefaultFields(string chainSymbol)
        {
            var ch = CoreClient.Instance.GetFieldChain(chainSymbol);
            if (ch == null)
                return null;
            var fieldListCollection = new FieldChainList();
            foreach (Lanralin.Core.FieldInfo f in ch.Content)
            {
                if (f.IsChain)
                {
                    FieldChain ch0 = CoreClient.Instance.GetFieldChain(f.Symbol);
                    if (ch0 == null)
                        return null;
                    fieldListCollection.Add(ch0);
                }
            }
            if (fieldListCollection.Count == 0)
                fieldListCollection.Add(ch);
            return fieldListCollection;
        }

        /// <summary>
        /// Applies only to multi-tab AceControlBase controls whose parent's first child is an
        /// UltraTabSelectionControl. The chains are passed as FieldChainList data to the control's
        /// non-public OnDragDrop through reflection. Afterwards both the tab selector and the
        /// control are set back to the first tab. A null list or any missing piece makes the call
        /// do nothing.
        /// </summary>
        private static void SimulateFieldDropOnTab(IMziControl control, FieldChainList fieldListCollection)
        {
            if (fieldListCollection != null)
            {
                AceControlBase ctrl = control as AceControlBase;
                if (ctrl == null || !ctrl.IsMultiTab)
                    return;

                UltraTabSelectionControl selCtrl = ctrl.Parent.Controls[0] as UltraTabSelectionControl;
                if (selCtrl == null)
                    return;
                var method = control.GetType().GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
                if (method == null)
                    return;

                DataObject data = new DataObject();
                data.SetData(typeof(FieldChainList), fieldListCollection);
                DragEventArgs eventArgs = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                method.Invoke(control, new object[] { eventArgs });
                selCtrl.SelectedIndex = 0;
                ctrl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns false only when the control has no non-public OnDragDrop method; a null item
        /// list still returns true with no drop. The list is always offered as ItemList. A single
        /// entry is also offered as Item unless it is an ItemInfo chain, so targets that read one
        /// Item get it while chains arrive only as a list.
        /// </summary>
        private static bool SimulateDropItems(IMziControl control, ItemList itemList, DragDropEffects dropEffect = DragDropEffects.All)
        {

            var method = control.GetType().GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
            if (method == null)
                return false;
            if (itemList != null)
            {

                DataObject data = new DataObject();
                if (itemList.Count == 1)
                {
                    var info = itemList[0] as Lanralin.Core.ItemInfo;
                    if (info == null || !info.IsChain)
                        data.SetData(typeof(Item), itemList[0]);
                }
                data.SetData(typeof(ItemList), itemList);
                DragEventArgs eventArgs = new DragEventArgs(data, 0, 0, 0, dropEffect, DragDropEffects.None);
                method.Invoke(control, new object[] { eventArgs });
            }
            return true;
        }


        /// <summary>
        /// Creates the spread control, opens it floating at 600 by 450 and hands the original drag
        /// event to its non-public OnDragDrop. It returns quietly when any step yields null.
        /// </summary>
        public static void OpenFloatingSpread(MziMesh mesh, DragEventArgs eventArgs)
        {
            MziControlDescription frMain = Application.AceControlsManager.GetMziControlDescription(SpreadControlName);
            if (frMain == null)
                return;
            IMziControl c = frMain.CreateControl();
            if (c == null)
                return;

            if (frMain.ToolStripVisible)
                MziControlHelper.SetToolStripVisible(c);

            IMziControl c0 = MziControlHelper.OpenFloatingControl(c, new System.Drawing.Size(600, 450), false);

            var method = c0.GetType().GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance);
            if (method == null)
                return;
            method.Invoke(c, new object[] { eventArgs });
        }

        /// <summary>
        /// Requires the drag data to carry its source Control. The spread is opened floating at 100
        /// by 100 and must implement IExcelExportControl. The source's busy indicator is switched
        /// on before the export starts and is switched off only in DoAfterExportToSpread.
        /// </summary>
        public static void ExportToSpreadAndDoAction(MziMesh mesh, DragEventArgs eventArgs, ExportToExcelAction doAfterExport, params string[] args)
        {
            Control source = eventArgs.Data.GetData(typeof(Control)) as Control;
            if (source == null)
                return;

            MziControlDescription frMain = Application.AceControlsManager.GetMziControlDescription(SpreadControlName);
            if (frMain == null)
                return;

            IMziControl c = frMain.CreateControl();
            if (c == null)
                return;

            IMziControl c0 = MziControlHelper.OpenFloatingControl(c, new System.Drawing.Size(100, 100), true);

            IExcelExportControl excelExportControl = c0 as IExcelExportControl;
            if (excelExportControl == null)
                return;

            SetBusyIndicator(source, true);

            excelExportControl.PerformDragDrop(source, eventArgs, doAfterExport, args);
        }

        /// <summary>
        /// When AceBar needs invoking, the call reposts itself through BeginInvoke and returns, and
        /// any exception while reaching the bar ends the call with no action. For an export control
        /// it clears the source's busy indicator and shows an error message box when
        /// ProcessDragDropError is set. It then resets the drag-drop data and closes the frame.
        /// Other controls just have their frame closed.
        /// </summary>
        public static void DoAfterExportToSpread(IMziControl ctrl)
        {
            XMziBar bar;
            try
            {
                bar = MziGui.Application.AceBar;
                if (bar != null)
                {
                    if (bar.InvokeRequired)
                    {
                        Action a = () => DoAfterExportToSpread(ctrl);
                        bar.BeginInvoke((Delegate)a);
                        return;
                    }
                }
            }
            catch
            {
                return;
            }

            Control c = ctrl as Control;
            if (c == null)
                return;

            var frame = MziFrameWin.GetAceFrameWin(c);

            if (frame == null)
                return;

            var excelExportControl = ctrl as IExcelExportControl;
            if (excelExportControl == null)
            {
                frame.Close();
                return;
            }

            // Remove busy indicator
            SetBusyIndicator(excelExportControl.DragDropSource as Control, false);

            var err = excelExportControl.ProcessDragDropError;
            if (!String.IsNullOrEmpty(err))
            {
                var s = string.Format("היצוא לאקסל נכשל\n{0}", err);
                AceMessageBox.Show("שגיאה", s);
            }

            excelExportControl.ResetDragDropData();
            frame.Close();
        }

        public static string ToCsvValue(string s)
        {
            // replace " with "" then and "s if s contains " or ,
            if (s == null) return "";
            // Example: ab,c becomes "ab,c" and x"y becomes "x""y", while text with neither a comma
            // nor a quote is returned unchanged.
            s = s.Replace("\"", "\"\"");
            if (s.Contains(",") || s.Contains("\""))
                s = "\"" + s + "\"";
            return s;
        }

        /// <summary>
        /// The caller needs to specify a valid filename and at least one cluster 
        /// This method gets cluster updates from core, parses them and writes csv file 
        /// </summary>
        /// <param name="fname"> a desitnation csv file. if the file is exists it will be overwritten</param>
        /// <param name="cluster"> a valid cluster object </param>
        /// <returns></returns>
        public static bool SaveToCSVFile(string fname, Cluster cluster)
        {
            if (cluster == null)
                return false;

            string clusterStr = cluster.ToString();
            string err;
            CellArrayResponse updateResult = GetClusterData(clusterStr, out err);
            // A failed fetch returns with err set and a null result, so err is checked before the
            // response is touched. An empty result also counts as failure.
            if (!String.IsNullOrEmpty(err) || updateResult.RowsCount == 0)
                return false;
            Dictionary<int, Dictionary<int, string>> data = new Dictionary<int, Dictionary<int, string>>();
            // Column 0 is dropped and the cells are grouped by row, then by column. Values that
            // are not strings become null and are written as empty fields.
            foreach (var c in updateResult.Cells)
            {
                if (c.Column == 0)
                    continue;
                Dictionary<int, string> d;
                if (!data.TryGetValue(c.Row, out d))
                {
                    d = new Dictionary<int, string>();
                    data[c.Row] = d;
                }
                d[c.Column] = c.Value as string;
            }
            StringBuilder sb = new StringBuilder();
            string colSep = ",";
            foreach (var colData in data.Values)
            {
                var sep = "";
                foreach (var k in colData.Keys)
                {
                    var value = colData[k];
                    if (value == null)
                        value = "";
                    // Core error values and the text NaN are written as empty fields.
                    if (CoreResult.IsCoreError(value) || value == "NaN")
                        value = "";
                    value = ToCsvValue(value);
                    sb.Append(sep + value);
                    sep = colSep;
                }
                sb.AppendLine();
            }
            return WriteTextFile(fname, sb.ToString());
        }

        /// <summary>
        /// Fetches cluster values from the core in chunks of 100 with the configured export
        /// timeout, raised to at least 5. On a reported error or an exception the message goes to
        /// err, is logged, and null is returned. On success err stays empty.
        /// </summary>
        public static CellArrayResponse GetClusterData(string clusterStr, out string err)
        {
            err = "";
            CellArrayResponse updateResult = null;
            try
            {
                int timeout = ApplicationOptions.SpreadOptions.ExportValuesTimeout;
                if (timeout < 5)
                    timeout = 5; // to prevent unexpectable timeout errors set in config  file

                updateResult = CoreClient.Instance.GetClusterValuesInChunks(clusterStr, 100, timeout);

                if (!String.IsNullOrEmpty(updateResult.Error))
                {
                    err = updateResult.Error;
                    Logger.WriteError("fail to get cluster updates " + updateResult.Error);
                    return null;
                }
                return updateResult;
            }
            catch (Exception exp)
            {
                Logger.WriteException(exp, "fail to get cluster updates: " + clusterStr);
                err = "fail to get cluster updates: " + exp.Message;
                return null;
            }
        }

        /// <summary>
        /// Overwrites any existing file, since append is false, using Encoding.Default. Any
        /// exception yields false, and the writer is closed in every case.
        /// </summary>
        public static bool WriteTextFile(string fname, string content)
        {
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(fname, false, Encoding.Default);
                writer.Write(content);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        /// <summary>
        /// Does nothing when the control is null or does not belong to an article.
        /// </summary>
        public static void SetBusyIndicator(Control c, bool isBusy)
        {
            if (c != null)
            {
                var article = MziArticle.GetArticle(c);
                if (article != null)
                    article.BusyIndicator = isBusy;
            }
        }

        /// <summary>
        /// ExportWithNoAction just opens the spread with the dragged data, and every other kind
        /// goes through the export path with its follow-up action and arguments.
        /// </summary>
        public static void ExcelExport(MziMesh mesh, DragEventArgs eventArgs, ExportToExcelAction exportToExcelKind, params string[] exportToExceArgs)
        {
            if (exportToExcelKind == ExportToExcelAction.ExportWithNoAction)
                OpenFloatingSpread(mesh, eventArgs);
            else
                ExportToSpreadAndDoAction(mesh, eventArgs, exportToExcelKind, exportToExceArgs);
        }

        static public void OpenInflationSetDialog()
        {
            InflationSetDialog d = new InflationSetDialog();
            d.ShowDialog();
        }
        static public ITradeHelper TradeHelper
        {
            get
            {
                return TorenHelper.Instance;
            }
        }
        /// <summary>
        /// Account data comes from TorenHelper when it reports Available, otherwise from the core;
        /// GetAccountName follows the same rule.
        /// </summary>
        public static XElement GetAllAccounts()
        {
            if (!TorenHelper.Instance.Available)
                return CoreClient.Instance.GetAllAccounts();
            else
                return TorenHelper.Instance.GetAllAccountsXml();
        }

        public static string GetAccountName(string id)
        {
            if (!TorenHelper.Instance.Available)
                return CoreClient.Instance.GetAccountName(id);
            else
                return TorenHelper.Instance.GetAccountName(id);
        }
    }
}
