/*
 * Loads curve group definitions from two XML files and keeps the field descriptors that curve
 * calculations read from the core client. GetCurveGroupsInfo reads curveinf.ace into a map from
 * group code to cluster settings. ReadHistCurveFile then reads m2kbndyc.sec and keeps only groups
 * whose code is in that map. It reloads only when the data file's write time or size has changed.
 * DataUpdated is raised after loads and online refreshes, outside the lock. When a core client
 * connects, field descriptors are fetched on a separate thread after a 10-second delay.
 * GetGroupInfo seeds seven default groups if no info has been loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Threading;


using Lanralin;
using Lanralin.CoreClient;
using Lanralin.Misc;
using Solvelin.Ace;

namespace Lanralin.Core.Curve
{
    public class CurveDataManager : ICoreClientBase
    {
        public enum YieldKind
        {
            Bruto,
            Neto
        }

        /// <summary>
        /// AceCurveMathManager subscribes to this event and clears its formula cache when it fires.
        /// </summary>
        public event EventHandler DataUpdated;

        ICoreClient m_CoreClient;

        static CurveDataManager m_Instance;

        /// <summary>
        /// These ten descriptors are set only by UpdateFields. They stay null until a connected
        /// core client has been available.
        /// </summary>
        public FieldInfo RedemptionDateField;
        public FieldInfo RateDateField;
        public FieldInfo GrossYieldField;
        public FieldInfo NetYieldField;
        public FieldInfo GrossDurField;
        public FieldInfo NetDurField;
        public FieldInfo VolumeTodayField;
        public FieldInfo VolumeYesterdayField;
        public FieldInfo VolumeWeekField;
        public FieldInfo VolumeMonthField;

        /// <summary>
        /// The collections are created before UpdateOnlineData runs. With a null client,
        /// UpdateFields returns at once, so only the event is raised here. Unlike the property
        /// setter, this does not register with the client.
        /// </summary>
        public CurveDataManager(ICoreClient coreClient)
        {
            this.m_CoreClient = coreClient;

            this.m_CurveGroupDictionary = new Dictionary<long, CurveGroup>();
            this.m_CurveGroupArrange = new List<long>();

            UpdateOnlineData();
        }

        public ICoreClient CoreClient
        {
            get { return m_CoreClient; }
            // Changing clients keeps the old field descriptors when RedemptionDateField already
            // has a symbol, because UpdateFields stops early in that case.
            set
            {
                if (this.m_CoreClient != null) this.m_CoreClient.UnRegisterCoreClientUser(this);
                this.m_CoreClient = value;
                if (this.m_CoreClient != null) this.m_CoreClient.RegisterCoreClientUser(this);

                this.UpdateFields();
                this.UpdateHierarchyItems();
            }
        }

        /// <summary>
        /// Created with no core client, which must be assigned later through CoreClient. A failure
        /// while reading the files is logged, and the instance is still returned, possibly empty.
        /// </summary>
        public static CurveDataManager Instance
        {
            get
            {
                if (m_Instance != null) return m_Instance;
                m_Instance = new CurveDataManager(null);

                try
                {
                    m_Instance.ReadHistCurveFile();
                }
                catch (Exception e)
                {
                    Lanralin.Logger.WriteException(e, "CurveDataManager.Instance");
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Returns immediately. The field refresh happens on the CurveDataUpdate thread.
        /// </summary>
        public void OnConnected()
        {
            this.StartUpdateOnlineData();
        }
        public void OnPermissions() { }

        /// <summary>
        /// Runs on its own thread, so the 10-second sleep does not block the connection callback.
        /// </summary>
        void DelayUpdateOnlineData()
        {
            // Give some sleep to ensure positions are loaded to the client
            System.Threading.Thread.Sleep(new TimeSpan(0, 0, 10));

            this.UpdateFields();
            this.UpdateOnlineData();
        }

        void StartUpdateOnlineData()
        {
            // A new Thread is a foreground thread by default, so it can keep the process alive
            // until the sleep and update finish.
            Thread t = new Thread(DelayUpdateOnlineData);
            t.Name = "CurveDataUpdate";
            t.Start();
        }

        /// <summary>
        /// Requires a connected client. RedemptionDateField acts as the flag for all ten fields:
        /// once it has a non-empty symbol, later calls fetch nothing. Every field gets width 80.
        /// </summary>
        public void UpdateFields()
        {
            if (m_CoreClient == null ||
                m_CoreClient.GetConnectionStatus() != Lanralin.CoreClient.ConnectionStatus.Connected)
                return;

            if (this.RedemptionDateField != null && !string.IsNullOrEmpty(this.RedemptionDateField.Symbol))
                return;

            this.RedemptionDateField = this.CoreClient.GetFieldInfo("redemptiondate", "");
            this.RedemptionDateField.Width = 80;

            this.RateDateField = this.CoreClient.GetFieldInfo("last_rate_date", "");
            this.RateDateField.Width = 80;

            this.GrossYieldField = this.CoreClient.GetFieldInfo("yield_bruto", "");
            this.GrossYieldField.Width = 80;

            this.NetYieldField = this.CoreClient.GetFieldInfo("yield_neto", "");
            this.NetYieldField.Width = 80;

            this.GrossDurField = this.CoreClient.GetFieldInfo("duration_bruto", "");
            this.GrossDurField.Width = 80;

            this.NetDurField = this.CoreClient.GetFieldInfo("duration_neto", "");
            this.NetDurField.Width = 80;

            this.VolumeTodayField = this.CoreClient.GetFieldInfo("value", "");
            this.VolumeTodayField.Width = 80;

            this.VolumeYesterdayField = this.CoreClient.GetFieldInfo("prev_trade_turnover_nis", "");
            this.VolumeYesterdayField.Width = 80;

            this.VolumeWeekField = this.CoreClient.GetFieldInfo("average_turnover_nis_week", "");
            this.VolumeWeekField.Width = 80;

            this.VolumeMonthField = this.CoreClient.GetFieldInfo("average_turnover_nis_30", "");
            this.VolumeMonthField.Width = 80;
        }        

        /// <summary>
        /// Resolved through AceFile under the "Curve" folder on each access.
        /// </summary>
        string m_FileName = "m2kbndyc.sec";
        public string FileName

        {
            get { return AceFile.Instance.GetFile(null, @"Curve", m_FileName); }
        }

        string m_CurveInfFileName = "curveinf.ace";
        public string CurveInfFileName
        {
            get { return AceFile.Instance.GetFile(null, @"Curve", m_CurveInfFileName); }
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can iterate it while a reload clears and
        /// refills the list. The codes are sorted ascending after each load.
        /// </summary>
        public List<long> CurveGroupArrange
        {
            get
            {
                List<long> list = new List<long>();
                using (TimedLock.Lock(this))
                {
                    for (int i = 0; i < this.m_CurveGroupArrange.Count; i++)
                    {
                        list.Add(this.m_CurveGroupArrange[i]);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Returns null for a code not loaded from the data file.
        /// </summary>
        public CurveGroup GetCurveGroup(long gcode)
        {
            using (TimedLock.Lock(this))
            {
                if (!this.m_CurveGroupDictionary.ContainsKey(gcode))
                    return null;

                return m_CurveGroupDictionary[gcode];
            }
        }

        Dictionary<long, CurveGroup> m_CurveGroupDictionary;
        List<long> m_CurveGroupArrange;

        /// <summary>
        /// Snapshot of the data file at the last successful read. MinValue or 0 means it has never
        /// been read.
        /// </summary>
        DateTime m_FileTime = DateTime.MinValue;
        long m_FileSize = 0;

        /// <summary>
        /// Filled on the first PeriodToHebrew call.
        /// </summary>
        Dictionary<string, string> m_PeriodToHebrew = new Dictionary<string, string>();


        /// <summary>
        /// Returns empty for a null cluster, and a fixed caption when there are no elements.
        /// Otherwise it uses the first element: its item name from the core client, empty if the
        /// client does not know the symbol, or the raw symbol when there is no client. Example:
        /// symbols A and B with no client give "A ...".
        /// </summary>
        public string GetClusterCaption(Cluster fc)
        {
            if (fc == null) return string.Empty;

            string ret = string.Empty;
            var lst = fc.Elements;

            if (lst.Count == 0)
            {
                return " ללא ניירות";
            }

            var ele1 = lst[0];
            if (this.CoreClient != null)
            {
                ItemInfo ii = CoreClient.GetItemInfo(ele1.Symbol, string.Empty);

                if (string.IsNullOrEmpty(ii.Symbol))
                    return string.Empty;

                ret = ii.Name;
            }
            else
            {
                ret = ele1.Symbol;
            }
            
            if (lst.Count > 1)
            {
                ret += " ...";
            }

            return ret;
        }

        public string GetClusterId(Lanralin.CoreClient.ClientCluster fc)
        {
            string id = string.Empty;
            if (fc != null)
            {
                id = fc.ClusterId;
            }
            return id;
        }

        /// <summary>
        /// Keys match exactly and case-sensitively. An unknown period is returned unchanged.
        /// YieldCurveGraph, "curve trade", is also a key.
        /// </summary>
        public string PeriodToHebrew(string period)
        {
            if (this.m_PeriodToHebrew.Count == 0)
            {
                this.m_PeriodToHebrew.Add("yesterday", "אתמול");
                this.m_PeriodToHebrew.Add("week", "שבוע");
                this.m_PeriodToHebrew.Add("month", "חודש");
                this.m_PeriodToHebrew.Add("3month", "‏3 חודשים");
                this.m_PeriodToHebrew.Add("year", "שנה");
                this.m_PeriodToHebrew.Add("3year", "‏3 שנים");
                this.m_PeriodToHebrew.Add(YieldCurveGraph, "עקום זמן אמת");
            }

            if (this.m_PeriodToHebrew.ContainsKey(period))
            {
                return m_PeriodToHebrew[period];
            }
            else
            {
                return period;
            }
        }

        public static string YieldCurveGraph
        {
            get
            {
                return "curve trade";
            }
        }

        /// <summary>
        /// 10E-15 is 1e-14. Both bounds are strict, so 5e-15 counts as zero but 1e-14 does not.
        /// </summary>
        private const double _epsilon = 10E-15;

        public static bool IsZero(double v)
        {
            return ((v < _epsilon) && (v > -_epsilon));
        }

        #region private methods
        void ResetData()
        {
            this.m_CurveGroupDictionary.Clear();
            this.m_CurveGroupArrange.Clear();
        }

        void OnDataUpdated()
        {
            if (this.DataUpdated != null)
            {
                this.DataUpdated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Accepts only a "prop" element with at least two attributes. Attribute names are compared
        /// lowercased and other attributes are ignored. The id is lowercased. A value that
        /// double.TryParse rejects, or a missing name, gives null.
        /// </summary>
        CurveProp ParseCurvePropNode(XmlNode node)
        {
            if (node.Name != "prop" ||
                node.Attributes.Count < 2)
                return null;

            CurveProp res = new CurveProp();
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                string pName = node.Attributes[i].Name.ToLower();
                if (pName == "name")
                {
                    res.Id = node.Attributes[i].Value.ToLower();
                }
                else if (pName == "value")
                {
                    if (!double.TryParse(node.Attributes[i].Value, out res.Value))
                        return null;
                }            
            }

            if (string.IsNullOrEmpty(res.Id))
                return null;

            return res;
        }

        /// <summary>
        /// A code counts as valid only when the info map, loaded from curveinf.ace or seeded with
        /// defaults, contains it.
        /// </summary>
        bool IsValidCode(long code)
        {
            using (TimedLock.Lock(this))
            {
                return this.m_GroupCodeToInfo.ContainsKey(code);
            }
        }

        /// <summary>
        /// Needs an "xsec" element whose code attribute parses and appears in the info map, and
        /// whose name attribute is non-empty. A missing code stays -1. The info file's caption,
        /// when present, replaces the name. For props with the same id, the first one is kept.
        /// </summary>
        CurveGroup ParseCurveGroupNode(XmlNode cNode)
        {
            if (cNode.Name != "xsec" ||
                cNode.ChildNodes == null)
                return null;

            long code = -1;
            string name = "";

            for (int i = 0; i < cNode.Attributes.Count; i++)
            {
                XmlAttribute aa = cNode.Attributes[i];
                string aname = aa.Name.ToLower();
                if (aname == "code")
                {
                    if (!long.TryParse(aa.Value, out code)) return null;
                }
                else if (aname == "name")
                {
                    name = aa.Value;
                }
            }

            if (!IsValidCode(code) ||
                string.IsNullOrEmpty(name))
                return null;

            using (TimedLock.Lock(this))
            {
                if (!string.IsNullOrEmpty(m_GroupCodeToInfo[code].Caption))
                    name = m_GroupCodeToInfo[code].Caption;
            }

            Dictionary<string, CurveProp> dct = new Dictionary<string, CurveProp>();

            for (int i = 0; i < cNode.ChildNodes.Count; i++)
            {
                CurveProp csp = this.ParseCurvePropNode(cNode.ChildNodes[i]);
                if (csp != null &&
                    !dct.ContainsKey(csp.Id))
                {
                    dct.Add(csp.Id, csp);
                }
            }

            return new CurveGroup(code, name, dct);          
        }

        /// <summary>
        /// Returns true if the file has never been read. Otherwise it compares the current write
        /// time and length with the snapshot. FileInfo.Length throws for a missing file, which
        /// makes this return false, so existing data is kept.
        /// </summary>
        bool NeedReadFile()
        {
            if (this.m_FileTime == DateTime.MinValue || m_FileSize == 0)
                return true;

            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(FileName);
                DateTime dt = fi.LastWriteTime;
                long size = fi.Length;

                return m_FileTime != dt || m_FileSize != size;
            }
            catch { return false; }
        }

        /// <summary>
        /// On any error the previous snapshot is left in place.
        /// </summary>
        void SetFileInfo()
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(FileName);
                m_FileTime = fi.LastWriteTime;
                m_FileSize = fi.Length;
            }
            catch { }
        }

        /// <summary>
        /// parse file holding structure of the curve groups and their params
        /// </summary>
        public bool ReadHistCurveFile()
        {
            // Only a change to the data file triggers a reload. A change to curveinf.ace alone is
            // picked up on the next reload. When no reload is needed, the result is true only if
            // groups are already loaded. The snapshot and ResetData come after a successful read.
            // A failed read therefore keeps the old groups, returns false, and leaves the snapshot
            // unchanged, so the next call retries.
            Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - start");

            using (TimedLock.Lock(this))
            {
                if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - checking need read");
                if (!NeedReadFile())
                {
                    return m_CurveGroupDictionary.Count > 0;
                }

                if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - before GetCurveGroupsInfo()");
                // The info map must be current before parsing, because ParseCurveGroupNode drops
                // groups whose code is not in it.
                GetCurveGroupsInfo();

                if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - before ReadCurveFile()");
                XmlNode node = ReadCurveFile(FileName);
                if (node == null)
                {
                    return false;
                }

                if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - before SetFileInfo()");
                SetFileInfo();

                if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - before ResetData()");
                this.ResetData();

                if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - adding {0} groups", node.ChildNodes.Count);
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    CurveGroup cg = this.ParseCurveGroupNode(node.ChildNodes[i]);
                    if (cg != null && !this.m_CurveGroupDictionary.ContainsKey(cg.Code))
                    {
                        if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - adding group {0}",
                            cg.Code);

                        this.m_CurveGroupDictionary.Add(cg.Code, cg);
                        this.m_CurveGroupArrange.Add(cg.Code);
                    }
                }

                if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - before sorting");

                // Groups are added in file order and then sorted by code for CurveGroupArrange.
                this.m_CurveGroupArrange.Sort();
            }
            // Raised after the lock is released.
            this.OnDataUpdated();
            Logger.WriteVerbose("CurveDataManager.ReadHistCurveFile - end");
            return true;
        }

        /// <summary>
        /// The file is read and written as code page 1255. The regex joins "&lt;?" followed by
        /// whitespace and "xml", so "&lt;? xml version" becomes "&lt;?xml version". The file is
        /// rewritten only when the text changed. A missing file is left alone.
        /// </summary>
        static void FixM2kBndyc(string file)
        {
            if (!System.IO.File.Exists(file))
                return;

            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(1255);

            string s_content = System.IO.File.ReadAllText(file, enc);

            Logger.WriteVerbose("CurveDataManager.FixM2kBndyc length={0} ({1})", s_content.Length, FileLength(file));

            string s_content2 = s_content;

            s_content = System.Text.RegularExpressions.Regex.Replace(s_content, @"\<\?\s+xml", "<?xml");

            if (s_content == s_content2)
            {
                Logger.WriteVerbose("CurveDataManager.FixM2kBndyc no need to fix");
                return;
            }

            System.IO.File.WriteAllText(file, s_content, enc);

            Logger.WriteVerbose("CurveDataManager.FixM2kBndyc after fix length={0} ({1})", s_content.Length, FileLength(file));
        }

        /// <summary>
        /// Used only in log messages. It returns -1 when the length cannot be read.
        /// </summary>
        static long FileLength(string fileName)
        {
            long len = 0;

            try
            {
                len = new System.IO.FileInfo(fileName).Length;
            }
            catch (Exception e)
            {
                Logger.WriteException(e, "failed to get length of file " + fileName);
                len = -1;
            }

            return len;
        }

        /// <summary>
        /// Any exception, including one from the rewrite step, is logged and turned into null. Only
        /// a top-level "xsecs_file" element is returned.
        /// </summary>
        XmlNode ReadCurveFile(string fname)
        {
            try
            {
                Logger.WriteVerbose("CurveDataManager.ReadCurveFile before fixing file");
                FixM2kBndyc(fname);
                Logger.WriteVerbose("CurveDataManager.ReadCurveFile after fixing file");

                XmlDocument doc = Solvelin.Ace.Util.XmlFileLoader.Load(fname);
                if (doc.ChildNodes == null)
                    return null;

                for (int i = 0; i < doc.ChildNodes.Count; i++)
                {
                    if (doc.ChildNodes[i].Name == "xsecs_file")
                        return doc.ChildNodes[i];
                }

                return null;
            }
            catch (Exception ee)
            {
                Logger.WriteVerbose("HistoricalCurveReader: Can't read file " + fname + ". " + ee.Message);
                return null;
            }
        }

        /// <summary>
        /// Same pattern as ReadCurveFile, looking for a top-level "curv" element and without the
        /// header rewrite.
        /// </summary>
        XmlNode ReadCurveInfoFile(string fname)
        {
            try
            {
                XmlDocument doc = Solvelin.Ace.Util.XmlFileLoader.Load(fname);
                if (doc.ChildNodes == null)
                    return null;

                for (int i = 0; i < doc.ChildNodes.Count; i++)
                {
                    if (doc.ChildNodes[i].Name == "curv")
                        return doc.ChildNodes[i];
                }

                return null;
            }
            catch (Exception ee)
            {
                Logger.WriteVerbose("HistoricalCurveReader: Can't read file " + fname + ". " + ee.Message);
                return null;
            }
        }

        /// <summary>
        /// Maps a group code to its cluster string, caption, minimum expiry days and volume kind.
        /// It is read and written under the lock.
        /// </summary>
        Dictionary<long, CurveGroupCluster> m_GroupCodeToInfo = new Dictionary<long, CurveGroupCluster>();

        /// <summary>
        /// The map is cleared only after the file parsed, so a failed read keeps the previous
        /// entries. Element and attribute names are matched case-insensitively. A repeated desc,
        /// code or anaf child keeps its last value. Groups whose code is not numeric are skipped. A
        /// repeated code makes Add throw partway through the loop.
        /// </summary>
        void GetCurveGroupsInfo()
        {
            using (TimedLock.Lock(this))
            {
                XmlNode node;
                try
                {
                    Logger.WriteVerbose("before read curve file");
                    node = this.ReadCurveInfoFile(this.CurveInfFileName);
                    Logger.WriteVerbose("after read curve file");
                }
                catch (Exception ee)
                {
                    Logger.WriteException(ee);
                    node = null;
                }

                if (node == null)
                    return;

                m_GroupCodeToInfo.Clear();

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    if (node.ChildNodes[i].Name.ToLower() != "group")
                        continue;

                    XmlNode curNode = node.ChildNodes[i];

                    string s_vol_kind = "none";
                    int i_min_expire_days = 0;
                    for (int j = 0; j < curNode.Attributes.Count; j++)
                    {
                        string attrName = curNode.Attributes[j].Name.ToLower();
                        if (attrName == "min_expire_days")
                        {
                            // A non-integer value becomes 0.
                            if (!int.TryParse(curNode.Attributes[j].Value, out i_min_expire_days))
                            {
                                i_min_expire_days = 0;
                            }
                        }
                        else if (attrName == "vol_kind")
                        {
                            s_vol_kind = curNode.Attributes[j].Value.ToLower();
                        }
                    }

                    string codeText = "";
                    string desc = "";
                    string clusterStr = "";

                    for (int j = 0; j < curNode.ChildNodes.Count; j++)
                    {
                        if (curNode.ChildNodes[j].Name.ToLower() == "desc")
                        {
                            desc = curNode.ChildNodes[j].InnerText;
                        }
                        else if (curNode.ChildNodes[j].Name.ToLower() == "code")
                        {
                            codeText = curNode.ChildNodes[j].InnerText;
                        }
                        else if (curNode.ChildNodes[j].Name.ToLower() == "anaf")
                        {
                            clusterStr = curNode.ChildNodes[j].InnerText;
                        }
                    }

                    long gc;
                    if (!long.TryParse(codeText, out gc))
                    {
                        continue;
                    }

                    CurveGroupCluster cgc = new CurveGroupCluster(gc, clusterStr, null);
                    if (!string.IsNullOrEmpty(desc))
                        cgc.Caption = desc;
                    cgc.ExpireDays = i_min_expire_days;
                    cgc.VolumeKind = StringToVolKind(s_vol_kind);

                    m_GroupCodeToInfo.Add(gc, cgc);
                }
            }
        }

        /// <summary>
        /// Expects lowercase input, as GetCurveGroupsInfo supplies. Any other text maps to None.
        /// </summary>
        CurveVolumeKind StringToVolKind(string svk)
        {
            if (svk == "today")
                return CurveVolumeKind.Today;

            if (svk == "yesterday")
                return CurveVolumeKind.Yesterday;

            if (svk == "week")
                return CurveVolumeKind.Week;

            if (svk == "month")
                return CurveVolumeKind.Month;

            return CurveVolumeKind.None;
        }
        #endregion

        /// <summary>
        /// Raises DataUpdated every time, even when nothing changed, which clears
        /// AceCurveMathManager's cache.
        /// </summary>
        public void UpdateOnlineData()
        {
            UpdateFields();
            UpdateHierarchyItems();
            OnDataUpdated();
        }

        private void UpdateHierarchyItems()
        {
        }

        /// <summary>
        /// If the map is empty, it seeds seven codes with cluster strings only. Captions, expiry
        /// days and volume kinds keep whatever CurveGroupCluster's constructor sets. A later
        /// successful info read clears these defaults. Returns null for an unknown code.
        /// </summary>
        public CurveGroupCluster GetGroupInfo(long gcode)
        {
            using (TimedLock.Lock(this))
            {
                if (this.m_GroupCodeToInfo.Count == 0)
                {
                    #region set defaults
                    this.m_GroupCodeToInfo.Add(600000101, new CurveGroupCluster(600000101, "galil", null));
                    this.m_GroupCodeToInfo.Add(600000102, new CurveGroupCluster(600000102, "shahar+makam", null));
                    this.m_GroupCodeToInfo.Add(600000103, new CurveGroupCluster(600000103, "shahar", null));
                    this.m_GroupCodeToInfo.Add(600000104, new CurveGroupCluster(600000104, "gilon", null));
                    this.m_GroupCodeToInfo.Add(600000105, new CurveGroupCluster(600000105, "makam", null));
                    this.m_GroupCodeToInfo.Add(600000106, new CurveGroupCluster(600000106, "telbond20", null));
                    this.m_GroupCodeToInfo.Add(600000107, new CurveGroupCluster(600000107, "telbond40", null));
                    #endregion

                    UpdateHierarchyItems();
                }

                CurveGroupCluster ret;
                if (this.m_GroupCodeToInfo.TryGetValue(gcode, out ret))
                {
                    return ret;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns null for an unknown code.
        /// </summary>
        public string GroupCodeToClusterString(long gcode)
        {
            CurveGroupCluster gcs = this.GetGroupInfo(gcode);
            if (gcs != null)
            {
                return gcs.ClusterString;
            }
            return null;
        }

        /// <summary>
        /// Example: "FROM galil" becomes "galil" after lowercasing and removing every "from ", and
        /// returns 600000101 when the defaults are loaded. The comparison with stored cluster
        /// strings is exact. Returns 0 when nothing matches.
        /// </summary>
        public long ClusterStringToGroupCode(string clusterStr)
        {
            using (TimedLock.Lock(this))
            {
                if (this.m_GroupCodeToInfo.Count == 0 || string.IsNullOrEmpty(clusterStr))
                    this.GroupCodeToClusterString(0);

                clusterStr = clusterStr.ToLower();
                clusterStr = System.Text.RegularExpressions.Regex.Replace(clusterStr, "from ", "");
                foreach (long l in this.m_GroupCodeToInfo.Keys)
                {
                    if (clusterStr == this.m_GroupCodeToInfo[l].ClusterString)
                        return l;
                }
            }
            return 0;
        }
    }
}
