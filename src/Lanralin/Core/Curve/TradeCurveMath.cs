/*
 * Fits a live yield curve, y = a + b·ln(x), to the instruments of a core-client cluster.
 * SetCluster registers a cluster owned by this object and adds the redemption, rate-date, yield,
 * duration and volume fields to it. Cluster updates arrive through OnClusterUpdate, which calls
 * CalculateCurv. CalculateCurv rebuilds TradePoints from the latest cell values, filters them and
 * passes log-x, yield and weight lists to CalcCurvElements. It writes the result into the gross or
 * net CurveFormulaInfo chosen by YieldKind, then raises DataChanged. SuspendCalculation disables
 * the cluster and blocks recalculation.
 */
using System;
using System.Collections.Generic;
using Lanralin.CoreClient;

namespace Lanralin.Core.Curve
{
    #region TradeCurveMath
    public class TradeCurveMath : Solvelin.Ace.MziObjectNoId, ICurveMath, IClusterUser
    {
        #region ICurve
        #region ClusterCalculation Events
        public event EventHandler TradeYieldsUpdated;
        /// <summary>
        /// Exposed by reference through TradePoints; each calculation clears and refills this same
        /// list.
        /// </summary>
        private List<CurveTradeItemInfo> m_TradePoints = new List<CurveTradeItemInfo>();
        public TradeCurveMath()
        {
            // Without a cluster, IsValid fails, so CalculateCurv does nothing until a cluster is
            // set.
            m_GrossCurveItem = new CurveFormulaInfo("");
            m_NetCurveItem = new CurveFormulaInfo("");
        }
        public TradeCurveMath(long gcode, string clusterString, ICoreClient coreClient)
        {
            // The cluster is built and registered while suspended, and YieldKind moves from its
            // default None to Gross without a fit. VolField is already null, so that line changes
            // nothing. No fit runs when the flag is cleared, so the first curve comes from the
            // next cluster update or setting change.
            this.SuspendCalculation = true;
            m_CoreClient = coreClient;
            m_GroupCode = gcode;
            SetCluster(clusterString);
            this.YieldKind = CurveYieldKind.Gross;
            this.VolField = null;
            this.SuspendCalculation = false;
        }
        private void OnDataChanged()
        {
            if (DataChanged != null)
            {
                DataChanged(this, EventArgs.Empty);
            }
        }

        #region IClusterUser Members

        public void OnClusterId(string clusterId)
        {
        }

        public void OnAccountName(string context)
        {
        }


        #endregion
        private void OnCaptionChanged()
        {
            if (CaptionChanged != null)
            {
                CaptionChanged(this, EventArgs.Empty);
            }
        }
        private void OnTradeYieldsUpdated()
        {
            if (TradeYieldsUpdated != null)
            {
                TradeYieldsUpdated(this, EventArgs.Empty);
            }
        }
        private bool m_SuspendCalculation = false;
        public bool SuspendCalculation
        {
            get
            {
                return m_SuspendCalculation;
            }
            set
            {
                m_SuspendCalculation = value;
                if (m_Cluster != null)
                {
                    // Mirrors the flag onto the current cluster as Enabled = !suspended;
                    // SetCluster does the same for a newly set cluster.
                    m_Cluster.Enabled = !this.m_SuspendCalculation;
                }
            }
        }
        //group
        private long m_GroupCode;
        [Solvelin.Ace.Saveable]
        public long GroupCode
        {
            get { return m_GroupCode; }
            set
            {
                // Only stored; changing it neither rebuilds the cluster nor recalculates.
                m_GroupCode = value;
            }
        }
        //cluster
        private ICoreClient m_CoreClient;
        public ICoreClient CoreClient
        {
            get { return m_CoreClient; }
            set
            {
                // A null is ignored, so an existing client is never cleared here.
                if (value == null)
                {
                    return;
                }
                m_CoreClient = value;
            }
        }
        private string m_ClusterString;
        [Solvelin.Ace.Saveable]
        public string ClusterString
        {
            get { return m_ClusterString; }
            set
            {
                // An unchanged string is ignored; any other value, null included, rebuilds the
                // cluster.
                if (m_ClusterString == value)
                {
                    return;
                }
                SetCluster(value);
            }
        }
        private ClientCluster m_Cluster;
        public ClientCluster Cluster
        {
            get { return m_Cluster; }
            set { SetCluster(value); }
        }
        public void SetCluster()
        {
            // Re-runs the setup only when the last attempt did not set the fields, for example
            // because RedemptionDateField was still null.
            if (m_ClusterInitOk)
            {
                return;
            }
            SetCluster(m_ClusterString);
        }
        public void SetCluster(string clusterString)
        {

            if (clusterString == null)
            {
                // Null is stored as an empty string. Without a CoreClient only the string is kept,
                // and calling SetCluster() once a client is set builds the cluster.
                clusterString = "";
            }
            m_ClusterString = clusterString;
            if (this.CoreClient == null)
            {
                return;
            }
            // Passing this makes this object the owner, which the private overload checks.
            var cluster = this.CoreClient.CreateCluster(clusterString, this);
            SetCluster(cluster);

        }
        private bool m_ClusterInitOk = false;
        private void SetCluster(ClientCluster cluster)
        {
            // Re-applying the same, fully set-up cluster does nothing; a half-initialised one is
            // set up again.
            if ((m_Cluster == cluster) && m_ClusterInitOk)
            {
                return;
            }
            m_ClusterInitOk = false;
            if (m_Cluster != null)
            {
                // The previous cluster is unregistered before the owner check. When the check
                // throws, the old cluster is therefore already unregistered and m_Cluster already
                // points at the new one.
                m_CoreClient.UnRegisterCluster(m_Cluster);
            }
            m_Cluster = cluster;
            if (m_Cluster != null)
            {
                if (m_Cluster.Owner != this)
                {
                    string err = "TradeCurveMath Invalid cluster owner";
                    Lanralin.Logger.WriteError(err);
                    throw new Lanralin.AceException(err);
                }
                m_Cluster.Enabled = !this.SuspendCalculation;
                m_CoreClient.RegisterCluster(m_Cluster, false);
            }
            // Caption is written through the field, so CaptionChanged is not raised. Both formula
            // infos are replaced, which drops earlier coefficients, and only the one selected by
            // YieldKind gets the caption as its Name.
            m_Caption = CurveDataManager.Instance.GetClusterCaption(m_Cluster);
            string id = CurveDataManager.Instance.GetClusterId(m_Cluster);
            m_GrossCurveItem = new CurveFormulaInfo(id);
            m_NetCurveItem = new CurveFormulaInfo(id);
            this.CurveFormula.Name = this.Caption;
            if (m_Cluster != null)
            {
                m_Cluster.HeadersOption.Add("none");
                m_Cluster.HeadersOption.Add("nototal");
                bool en = m_Cluster.Enabled;
                // The cluster is disabled while its columns are replaced and a new cluster id is
                // requested, then its earlier Enabled state is restored.
                m_Cluster.Enabled = false;
                m_ClusterInitOk = SetClusterFields();
                if (!m_ClusterInitOk)
                {
                    Lanralin.Logger.WriteInfo("CurveMath.SetCluster(): fail to set fields for {0}", m_Cluster.ToString());
                }
                m_Cluster.GetNewClusterId(true);
                m_Cluster.Enabled = en;

            }
            // Runs the fit at once; while suspended it returns false without touching the new
            // infos.
            CalculateCurv();
        }
        public void UnRegisterCluster()
        {
            if (m_Cluster != null)
            {
                // Keeps the m_Cluster reference and the init flag, so a later SetCluster with the
                // same cluster returns early without registering it again.
                m_CoreClient.UnRegisterCluster(m_Cluster);
            }
        }
        private Field m_VolField;
        [Solvelin.Ace.Saveable]
        public Field VolField
        {
            get { return m_VolField; }
            set
            {
                // Two fields count as equal when both are null or they share a Symbol, and then no
                // recalculation happens. A non-null field turns volume weighting on, and null
                // turns it off.
                if (m_VolField == null && value == null ||
                   (m_VolField != null && value != null && m_VolField.Symbol == value.Symbol))
                {
                    return;
                }
                m_VolField = value;
                UseVolume = (m_VolField != null);

                CalculateCurv();
            }
        }
        private int m_MinimumExpDays;
        [Solvelin.Ace.Saveable]
        public int MinimumExpDays
        {
            get { return m_MinimumExpDays; }
            set
            {
                if (m_MinimumExpDays == value)
                {
                    return;
                }
                // The value is in days and CalculateCurv converts it to years, but it has an
                // effect only when UseMinExpDaysDisplay or UseMinExpDaysCalc is set.
                m_MinimumExpDays = value;
                CalculateCurv();
            }
        }
        private bool m_UseMinExpDaysDisplay;
        [Solvelin.Ace.Saveable]
        public bool UseMinExpDaysDisplay
        {
            get { return m_UseMinExpDaysDisplay; }
            set
            {
                if (m_UseMinExpDaysDisplay == value)
                {
                    return;
                }
                m_UseMinExpDaysDisplay = value;
                CalculateCurv();
            }
        }
        private bool m_UseMinExpDaysCalc;
        [Solvelin.Ace.Saveable]
        public bool UseMinExpDaysCalc
        {
            get { return m_UseMinExpDaysCalc; }
            set
            {
                if (m_UseMinExpDaysCalc == value)
                {
                    return;
                }
                m_UseMinExpDaysCalc = value;
                CalculateCurv();
            }
        }
        private bool m_DisplayTradePoints;
        [Solvelin.Ace.Saveable]
        public bool DisplayTradePoints
        {
            get { return m_DisplayTradePoints; }
            set
            {
                if (m_DisplayTradePoints == value)
                {
                    return;
                }
                m_DisplayTradePoints = value;
                CalculateCurv();
            }
        }
        #endregion
        #endregion

        #region Logic
        private bool UseVolume;
        public FieldInfo XField
        {
            get
            {
                // Net reads the net duration field, while None and Gross read the gross one;
                // YieldField below follows the same rule.
                if (this.YieldKind == CurveYieldKind.Net)
                {
                    return CurveDataManager.Instance.NetDurField;
                }
                //else
                return CurveDataManager.Instance.GrossDurField;
            }
        }
        public FieldInfo YieldField
        {
            get
            {
                if (this.YieldKind == CurveYieldKind.Net)
                {
                    return CurveDataManager.Instance.NetYieldField;
                }
                //else
                return CurveDataManager.Instance.GrossYieldField;
            }
        }
        public List<CurveTradeItemInfo> TradePoints
        {
            get { return m_TradePoints; }
        }
        private Boolean IsValid()
        {
            // Only checks that a cluster exists; CalculateCurv relies on this check before
            // UpdateTradePointsInfo reads m_Cluster.
            if (m_Cluster == null)
            {
                return false;
            }
            return true;
        }
        private double m_VolAvg;
        private bool SetClusterFields()
        {
            if (m_Cluster == null || m_CoreClient == null)
            {
                return false;
            }
            // Without a redemption date field, no years to expiry can be computed, so the setup
            // fails and SetCluster() can retry later.
            if (CurveDataManager.Instance.RedemptionDateField == null)
                return false;

            // Clears earlier columns so that a repeated setup doesn't add the fields twice.
            m_Cluster.Columns.Clear();
            m_Cluster.AddField(CurveDataManager.Instance.RedemptionDateField);
            m_Cluster.AddField(CurveDataManager.Instance.RateDateField);
            m_Cluster.AddField(CurveDataManager.Instance.GrossYieldField);
            m_Cluster.AddField(CurveDataManager.Instance.NetYieldField);
            m_Cluster.AddField(CurveDataManager.Instance.GrossDurField);
            m_Cluster.AddField(CurveDataManager.Instance.NetDurField);
            m_Cluster.AddField(CurveDataManager.Instance.VolumeTodayField);
            m_Cluster.AddField(CurveDataManager.Instance.VolumeYesterdayField);
            m_Cluster.AddField(CurveDataManager.Instance.VolumeWeekField);
            m_Cluster.AddField(CurveDataManager.Instance.VolumeMonthField);
            m_Cluster.Query = null;
            return true;
        }
        private double yearsToExpire(Item item)
        {
            // Years are counted as days/365 from the rate date, or from today when that field is
            // missing or unparsed; for example, 730 days gives 2.0. A missing redemption date
            // gives MinValue, which yields a large negative result that IsValid rejects.
            DateTime exp = GetDateTimeValue(item, CurveDataManager.Instance.RedemptionDateField);
            DateTime dt1 = DateTime.Today;
            if (CurveDataManager.Instance.RateDateField != null)
            {
                dt1 = GetDateTimeValue(item, CurveDataManager.Instance.RateDateField);
            }
            if (dt1 == DateTime.MinValue)
            {
                dt1 = DateTime.Today;
            }
            return (exp - dt1).TotalDays / 365;
        }
        public void UpdateTradePointsInfo()
        {
            m_VolAvg = 0;
            m_TradePoints.Clear();
            if (CurveDataManager.Instance.RedemptionDateField == null)
                return;
            // Needs a cluster; CalculateCurv calls this only after IsValid confirms that one
            // exists.
            ItemList items = m_Cluster.GetItems();
            //מחשבים את נקודות העקום
            for (int i = 0; i < items.Count; ++i)
            {
                CurveTradeItemInfo tinfo = new CurveTradeItemInfo();
                Item item = items[i];
                tinfo.Item = item;
                tinfo.Name = this.CoreClient.GetItemName(item.Symbol);
                tinfo.XValue = GetDoubleValue(item, this.XField);
                tinfo.Yield = GetDoubleValue(item, this.YieldField);
                tinfo.YearsToExpire = this.yearsToExpire(item);
                if (m_VolField != null)
                {
                    tinfo.Volume = GetDoubleValue(item, m_VolField);
                }
                else
                {
                    // Without a volume field, every point gets volume 1, which passes the Volume <
                    // 1 filter in CalculateCurv.
                    tinfo.Volume = 1;
                }
                if (tinfo.IsValid())
                {
                    m_VolAvg += tinfo.Volume;
                    m_TradePoints.Add(tinfo);
                }
            }
            // Until this line, m_VolAvg holds the sum of the valid volumes. With no valid point
            // this becomes 0.0 / 0, which gives NaN rather than an exception.
            m_VolAvg /= (m_TradePoints.Count);
            // Sorts by XValue ascending through CurveTradeItemInfo.CompareTo.
            m_TradePoints.Sort();
            OnTradeYieldsUpdated();
        }
        public Boolean CalculateCurv()
        {
            if (!IsValid())
            {
                return false;
            }
            if (SuspendCalculation)
            {
                return false;
            }

            UpdateTradePointsInfo();
            bool fe = false;
            double cexp = 0;
            double calcexp = 0;
            // Both thresholds convert days into years, so MinimumExpDays = 730 gives 2.0. The
            // display threshold shapes MinValue/MaxValue, and the calc threshold drops short-dated
            // points from the fit.
            if (this.UseMinExpDaysDisplay)
            {
                cexp = (double)this.MinimumExpDays / 365.0;
            }
            if (this.UseMinExpDaysCalc)
            {
                calcexp = (double)this.MinimumExpDays / 365.0; ;
            }

            List<Double> xPointArray = new List<double>();
            List<Double> yPointArray = new List<double>();
            List<Double> wPointArray = new List<double>();
            CurveFormulaInfo finfo = this.CurveFormula;
            int cnt = m_TradePoints.Count;
            for (int i = 0; i < cnt; ++i)
            {
                // Any point below the display threshold restarts the range at its own XValue. The
                // range therefore covers the last such point and the points after it in XValue
                // order. Points that are left out of the fit below still count here.
                if (!fe || (m_TradePoints[i].YearsToExpire < cexp))
                {
                    finfo.MinValue = m_TradePoints[i].XValue;
                    finfo.MaxValue = m_TradePoints[i].XValue;
                    fe = true;
                }
                else
                {
                    if (m_TradePoints[i].XValue < finfo.MinValue)
                    {
                        finfo.MinValue = m_TradePoints[i].XValue;
                    }
                    if (m_TradePoints[i].XValue > finfo.MaxValue)
                    {
                        finfo.MaxValue = m_TradePoints[i].XValue;
                    }

                }
                // XValue must be positive because its logarithm is taken; points under the calc
                // threshold or with volume below 1 are also skipped.
                if (((m_TradePoints[i].YearsToExpire < calcexp) || (m_TradePoints[i].Volume < 1) || (m_TradePoints[i].XValue <= 0)))
                {
                    continue;
                }
                xPointArray.Add(Math.Log(m_TradePoints[i].XValue));
                yPointArray.Add(m_TradePoints[i].Yield);
                if (this.UseVolume)
                {
                    // CalcCurvElements uses this value as a deviation and divides by its square.
                    // With m_VolAvg 100, volume 200 gives 0.5 and an effective weight of 4, while
                    // volume 50 gives 2 and an effective weight of 0.25.
                    wPointArray.Add(m_VolAvg / m_TradePoints[i].Volume);
                }
                else
                {
                    wPointArray.Add(1);
                }
            }

            // MinValue is raised to the display threshold when it falls below it; with the
            // threshold off (0), only a negative MinValue changes.
            if (finfo.MinValue < cexp)
            {
                finfo.MinValue = cexp;
            }
            double a;
            double b;
            CalcCurvElements(out a, out b, xPointArray, yPointArray, wPointArray);
            finfo.aCurv = a;
            finfo.bCurv = b;

            OnDataChanged();

            // Returns true whenever both coefficients are numbers, including the 0, 0 result from
            // fewer than two usable points.
            return (!double.IsNaN(finfo.bCurv) && !double.IsNaN(finfo.aCurv));
        }

        /// <summary>
        /// Weighted least-squares fit of y = a + b·x, where each VPoints entry acts as a standard
        /// deviation (weight 1/v²) and a null VPoints means equal weights. It takes the weighted
        /// mean x0 of x, then computes b = Σ(x−x0)y/v² ÷ Σ(x−x0)²/v² and a = (Σy/v² − b·Σx/v²) ÷
        /// Σ1/v². Unweighted example: x = {0, 1} and y = {1, 3} give x0 = 0.5, xx = 0.5 and xy = 1,
        /// so b = 2 and a = (4 − 2) / 2 = 1.
        /// </summary>
        public static void CalcCurvElements(out double a, out double b, List<Double> XPoints, List<Double> YPoints, List<Double> VPoints)
        {
            a = b = 0;
            // Fewer than two points leave a = b = 0 rather than NaN.
            if (XPoints.Count < 2)
            {
                return;
            }
            int cnt = XPoints.Count;
            int i;
            double x1;
            double w1;
            double w2;
            double x2;
            double y2;
            double xx;
            double xy;
            w2 = 0;
            x2 = 0;
            y2 = 0;
            if (VPoints != null)
            {
                //מכנהמשוקלל 1/ שקלול`2*wtot
                for (i = 0; i < cnt; ++i)
                {
                    w1 = (VPoints[i] * VPoints[i]);
                    w1 = 1.0 / w1;
                    w2 += w1;
                    //שלב א חלק ראשון
                    x2 += XPoints[i] * w1;
                    y2 += YPoints[i] * w1;
                }
            }
            else
            {
                for (i = 0; i < cnt; ++i)
                {
                    x2 += XPoints[i];
                    y2 += YPoints[i];
                }
                w2 = cnt;
            }
            double x0 = x2 / w2;

            xy = 0;
            xx = 0;
            if (VPoints != null)
            {
                //שלב ב חלק ראשון
                for (i = 0; i < cnt; ++i)
                {
                    x1 = (XPoints[i] - x0) / VPoints[i];
                    xx += (x1 * x1);
                    xy += (x1) * YPoints[i] / VPoints[i];
                }
            }
            else
            {
                for (i = 0; i < cnt; ++i)
                {
                    x1 = (XPoints[i] - x0);
                    xx += (x1 * x1);
                    xy += (x1) * YPoints[i];
                }
            }
            // When CurveDataManager.IsZero reports w2 or xx as zero, as when all x values are
            // equal, the fit returns a = b = 0 instead of dividing.
            if (CurveDataManager.IsZero(w2) || CurveDataManager.IsZero(xx))
            {
                return;
            }
            b = xy / xx;
            a = (y2 - x2 * b) / w2;
        }
        #endregion

        #region ICurve Realy
        //קריאות מהלקוח
        public event EventHandler DataChanged;
        public event EventHandler CaptionChanged;
        private CurveFormulaInfo m_GrossCurveItem;
        private CurveFormulaInfo m_NetCurveItem;
        public CurveFormulaInfo CurveFormula
        {
            get
            {
                // The two infos are separate objects, so switching YieldKind shows the other one,
                // which holds only results from fits run while that kind was selected.
                if (YieldKind == CurveYieldKind.Net)
                {
                    return m_NetCurveItem;
                }
                return m_GrossCurveItem;
            }
        }
        public CurveFormulaInfo GrossCurveItem
        {
            get { return m_GrossCurveItem; }
        }
        public CurveFormulaInfo NetCurveItem
        {
            get { return m_NetCurveItem; }
        }
        private CurveYieldKind m_YieldKind;
        public CurveYieldKind YieldKind
        {
            get { return m_YieldKind; }
            set
            {
                // A change runs a full fit into the newly selected info. DataChanged comes from
                // CalculateCurv, so none is raised while suspended or without a cluster.
                if (m_YieldKind != value)
                {
                    m_YieldKind = value;
                    this.CalculateCurv();
                }
            }
        }
        public string GetCurveString()
        {
            // Uses the same format as HistCurveMath, so a = 1 and b = 2 give "1 + ln(x) * 2"; with
            // no cluster or a NaN coefficient, the name is shown.
            if (!IsValid() || double.IsNaN(this.CurveFormula.bCurv) || double.IsNaN(this.CurveFormula.aCurv))
            {
                return this.CurveFormula.Name;
            }
            return String.Format("{0:0.####} + ln(x) * {1:0.####}", this.CurveFormula.aCurv, this.CurveFormula.bCurv);
        }
        public  CurveMathKind Kind
        {
            get { return CurveMathKind.TradeCurve; }
        }
        private string m_Caption;
        [Solvelin.Ace.Saveable]
        public override string Caption
        {
            get
            {
                return m_Caption;

            }
            set
            {
                // CaptionChanged is raised only for an actual change.
                if (m_Caption == value)
                {
                    return;
                }
                m_Caption = value;
                OnCaptionChanged();
            }
        }
        #endregion

        #region IClusterUser Members

        public void OnClusterUpdate(ClusterUpdates updates)
        {
            // Updates with no rows or no cells are ignored; anything else reruns the whole fit
            // rather than applying just the changed cells.
            if (updates.RowsCount == 0 || updates.Cells.Count == 0)
            {
                return;
            }
            this.CalculateCurv();
        }

        public void OnClusterItemsChanged()
        {
        }

        public void OnClusterError(string err)
        {
        }

        public void OnHierarchyChanged()
        {
        }
        #endregion

        private double GetDoubleValue(Item item, Field field)
        {
            if (m_Cluster == null)
            {
                return Double.NaN;
            }
            string sval = m_Cluster.GetLastUpdatedValue(item, field);
            if (sval == null)
            {
                return Double.NaN;
            }
            // A percent sign is stripped before parsing, so "3.5%" reads as 3.5. Parsing uses the
            // current culture, and a missing or unparsable value gives NaN, which makes the point
            // invalid.
            sval = sval.Replace("%", "");
            double ret;
            if (
                Double.TryParse(sval, out ret))
            {
                return ret;
            }
            return Double.NaN;
        }
        private DateTime GetDateTimeValue(Item item, Field field)
        {
            if (m_Cluster == null)
            {
                return DateTime.MinValue;
            }
            // A missing or unparsable date gives MinValue. yearsToExpire treats that as no rate
            // date, or as a far-past redemption date.
            string sval = m_Cluster.GetLastUpdatedValue(item, field);
            if (sval == null)
            {
                return DateTime.MinValue;
            }
            DateTime ret;
            if (
                DateTime.TryParse(sval, out ret))
            {
                return ret;
            }
            return DateTime.MinValue;
        }
    }
    #endregion
}
