/*
 * Supplies a historical curve: the stored a and b coefficients of y = a + ln(x)·b for one curve
 * group, yield kind and period, read from CurveDataManager. Setting GroupCode loads the
 * CurveGroup, or an empty placeholder, and setting Period or YieldKind re-selects the
 * CurveFormulaInfo; each change then raises DataChanged. GetCurve does the selection and is
 * skipped while SuspendCalculation is true. The constructor relies on this to set all three values
 * before one final load.
 */
using System;

namespace Lanralin.Core.Curve
{
    #region HistCurveMath
    public class HistCurveMath : Solvelin.Ace.MziObjectNoId, ICurveMath
    {
        private CurveGroup m_CurveGroup;
        private CurveFormulaInfo m_CurveFormulaInfo;
        private bool m_SuspendCalculation = false;
        private string m_Period;
        private long m_GroupCode;
        private CurveYieldKind m_YieldKind;
        public HistCurveMath()
        {
            // No group is loaded here, and GetCurve keeps this empty info until GroupCode is set.
            m_CurveFormulaInfo = new CurveFormulaInfo("");
        }
        public HistCurveMath(long gcode, CurveYieldKind yield, string period)
        {
            // While suspended, the setters below still fire DataChanged and GroupCode still loads
            // the group, but GetCurve returns at once. After the flag is cleared, the group is
            // loaded again and the curve is read once.
            this.SuspendCalculation = true;
            this.GroupCode = gcode;
            this.YieldKind = yield;
            this.Period = period;
            this.SuspendCalculation = false;
            SetCurveGroup(gcode);
            GetCurve();
        }

        #region ICurve //
        public bool SuspendCalculation
        {
            get
            {
                return m_SuspendCalculation;
            }
            set
            {
                m_SuspendCalculation = value;
            }
        }
        [Solvelin.Ace.Saveable]
        public string Period
        {
            get { return m_Period; }
            set
            {
                // Only a changed value re-reads the curve and raises DataChanged.
                if (m_Period != value)
                {
                    m_Period = value;
                    GetCurve();
                    OnDataChanged();
                }
            }
        }
        [Solvelin.Ace.Saveable]
        public long GroupCode
        {
            get { return m_GroupCode; }
            set
            {
                // The group is reloaded even when the code is unchanged.
                m_GroupCode = value;
                SetCurveGroup(m_GroupCode);
                GetCurve();
                OnDataChanged();
            }
        }
        private void SetCurveGroup(long gcode)
        {

            CurveDataManager dataman = CurveDataManager.Instance;
            string cap = "";
            // An unknown code gets a placeholder group with no properties, so GetCurve always
            // finds a group and falls back to an empty formula; in that case the caption is left
            // empty rather than set to the code text.
            m_CurveGroup = dataman.GetCurveGroup(gcode);

            if (m_CurveGroup != null)
            {
                cap = m_CurveGroup.Caption;
            }
            else
            {
                m_CurveGroup = new CurveGroup(gcode, gcode.ToString(), new System.Collections.Generic.Dictionary<string, CurveProp>());
            }
            m_Caption = cap;
        }
        private CurveFormulaInfo GetFormulaInfo(long gcode, string yield, string period)
        {
            CurveFormulaInfo finfo = null;
            CurveDataManager dataman = CurveDataManager.Instance;
            CurveGroup curvegroup = dataman.GetCurveGroup(gcode);
            if (curvegroup != null)
            {
                string id = CurveFormulaInfo.GetId(yield, period);
                finfo = curvegroup.GetFormulaInfo(id);
                if (finfo != null)
                {
                    finfo.Name = String.Format("{0} {1}", curvegroup.Caption, dataman.PeriodToHebrew(period));
                }
            }
            if (finfo == null)
            {
                finfo = new CurveFormulaInfo("");
            }
            return finfo;
        }
        public void GetCurve()
        {
            if (this.SuspendCalculation == true)
            {
                return;
            }
            // Builds the same key that CurveGroup uses. For example, Net with a null or empty
            // period looks up the neto/yesterday entry, and None and Gross both read bruto.
            string per1 = m_Period;
            if (String.IsNullOrEmpty(m_Period))
            {
                per1 = "yesterday";
            }
            string yieldName = "bruto";
            if (m_YieldKind == CurveYieldKind.Net)
            {
                yieldName = "neto";
            }
            string id = CurveFormulaInfo.GetId(yieldName, per1);
            if (m_CurveGroup != null)
            {
                m_CurveFormulaInfo = m_CurveGroup.GetFormulaInfo(id);
            }

            // A missing entry gives a fresh empty info, so CurveFormula is never null after a
            // load.
            if (m_CurveFormulaInfo == null)
            {
                m_CurveFormulaInfo = new CurveFormulaInfo("");
            }

        }
        private void OnDataChanged()
        {
            if (DataChanged != null)
            {
                DataChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler DataChanged;
        public CurveFormulaInfo CurveFormula
        {
            get { return m_CurveFormulaInfo; }
        }
        [Solvelin.Ace.Saveable]
        public CurveYieldKind YieldKind
        {
            get { return m_YieldKind; }
            set
            {
                if (m_YieldKind != value)
                {
                    m_YieldKind = value;
                    GetCurve();
                    OnDataChanged();
                }
            }
        }
        public string GetCurveString()
        {
            // With either coefficient NaN, the formula name is shown instead. Otherwise up to four
            // decimals are kept: a = 1.23456 and b = 0.5 give "1.2346 + ln(x) * 0.5".
            if (Double.IsNaN(m_CurveFormulaInfo.bCurv) || Double.IsNaN(m_CurveFormulaInfo.aCurv))
            {
                return m_CurveFormulaInfo.Name;
            }
            return String.Format("{0:0.####} + ln(x) * {1:0.####}", m_CurveFormulaInfo.aCurv, m_CurveFormulaInfo.bCurv);
        }
        public CurveMathKind Kind
        {
            get { return CurveMathKind.HistoricalCurve; }
        }
        #endregion

        #region ICurve Realy
        private string m_Caption;
        /// <summary>
        /// Unlike the other saveable properties, setting Caption raises no event.
        /// </summary>
        [Solvelin.Ace.Saveable]
        public string Caption
        {
            get
            {
                return m_Caption;
            }
            set
            {
                m_Caption = value;
            }
        }
        #endregion
    }
    #endregion
}
