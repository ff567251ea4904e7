/*
 * Builds, from a flat set of curve properties, one coefficient pair per yield name and period for
 * a curve group. The constructor runs Process once when props is not null. Process matches each
 * property Id against yc_(a|b)_(neto|bruto)_period and puts its Value into aCurv or bCurv of a
 * CurveFormulaInfo keyed by CurveFormulaInfo.GetId(yield name, period). It also records each
 * distinct period. Periods that DateTimeParser.TryParseExact accepts widen FirstDate and LastDate,
 * and the others go to FixedPeriodList. GetFormulaInfo then serves lookups by that same key.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Lanralin.Core.Curve
{
    #region CurveGroup
    public class CurveGroup
    {
        private long m_Code; //נתוני קבוצה
        private string m_Caption;
        /// <summary>
        /// The caller's dictionary is stored as given, and Process reads it only from the
        /// constructor, so entries added to it later never reach the formula table.
        /// </summary>
        private Dictionary<string, CurveProp> m_CurvePropDictionary;
        private Dictionary<string, CurveFormulaInfo> m_CurveFormulaDictionary;
        private List<string> m_PeriodList;
        private List<string> m_FixedPeriodList;
        public CurveGroup(long code, string cap, Dictionary<string, CurveProp> props)
        {
            m_Code = code;
            m_Caption = cap;
            m_CurvePropDictionary = props;
            m_CurveFormulaDictionary = new Dictionary<string, CurveFormulaInfo>();
            m_PeriodList = new List<string>();
            m_FixedPeriodList = new List<string>();
            // MinValue doubles as the "no date seen yet" marker in Process; if no period parses as
            // a date, FirstDate stays MinValue and LastDate stays MaxValue.
            FirstDate = DateTime.MinValue;
            LastDate = DateTime.MaxValue;
            // A null props leaves both lists and the formula table empty.
            if (m_CurvePropDictionary != null)
            {
                Process();
            }
        }
        public long Code
        {
            get { return m_Code; }
        }
        public string Caption
        {
            get { return m_Caption; }
            set { m_Caption = value; }
        }
        public DateTime FirstDate { get; private set; }
        public DateTime LastDate { get; private set; }
        public List<string> PeriodList
        {
            get { return m_PeriodList; }
        }
        public List<string> FixedPeriodList
        {
            get { return m_FixedPeriodList; }
        }
        public CurveFormulaInfo GetFormulaInfo(string id)
        {
            // Returns null, not an empty info, for an id that no property produced; HistCurveMath
            // substitutes its own empty placeholder in that case.
            if (m_CurveFormulaDictionary == null || !m_CurveFormulaDictionary.ContainsKey(id))
            {
                return null;
            }
            return m_CurveFormulaDictionary[id];
        }
        private void Process()
        {
            m_CurveFormulaDictionary.Clear();
            m_PeriodList.Clear();
            if (m_CurvePropDictionary == null || m_CurvePropDictionary.Count == 0)
            {
                return;
            }
            //רשימת התשואות
            var rpExp = "^yc_(a|b)_(neto|bruto)_?(.*?)?$";
            // Used as a set of periods already seen, so PeriodList keeps each period once, in
            // first-seen order.
            Dictionary<string, string> properdic = new Dictionary<string, string>();
            foreach (var cprop in m_CurvePropDictionary.Values)
            {
                // Group 1 picks the coefficient letter, group 2 the yield name and group 3 the
                // optional period. For example, "yc_a_neto_week" gives a, neto and "week", while
                // "yc_b_bruto" gives an empty period; ids that don't match are skipped.
                Match match = Regex.Match(cprop.Id, rpExp);
                if (match.Success)
                {
                    bool isa = match.Groups[1].Value == "a";
                    bool isNeto = match.Groups[2].Value == "neto";
                    string period = match.Groups[3].Value;
                    if (String.IsNullOrEmpty(period))
                    {
                        // An id with no period suffix is filed under "yesterday", the same default
                        // that HistCurveMath.GetCurve uses for an empty period.
                        period = "yesterday";
                    }
                    if (!properdic.ContainsKey(period))
                    {
                        m_PeriodList.Add(period);
                        properdic.Add(period, period);
                        //period
                        DateTime dt = DateTime.MinValue;
                        if (DateTimeParser.TryParseExact(period, out dt))
                        {
                            // The first parsed date seeds both bounds, replacing the
                            // MinValue/MaxValue markers; later dates only widen them.
                            if (FirstDate == DateTime.MinValue)
                            {
                                FirstDate = dt;
                                LastDate = dt;
                            }
                            if (dt < FirstDate)
                            {
                                FirstDate = dt;
                            }
                            if (dt > LastDate)
                            {
                                LastDate = dt;
                            }
                        }
                        else
                        {
                            //text
                            m_FixedPeriodList.Add(period);
                        }
                    }
                    //finf
                    string infid = CurveFormulaInfo.GetId(match.Groups[2].Value, period);
                    // The key is built from the raw "neto"/"bruto" text, so the a and b properties
                    // for the same yield and period share one CurveFormulaInfo, which is created
                    // on first sight with the group Caption as its Name.
                    CurveFormulaInfo finfo;
                    if (m_CurveFormulaDictionary.ContainsKey(infid))
                    {
                        finfo = m_CurveFormulaDictionary[infid];
                    }
                    else
                    {
                        finfo = new CurveFormulaInfo(infid);
                        finfo.Name = Caption;
                        m_CurveFormulaDictionary.Add(infid, finfo);
                    }
                    // Two ids can land in the same slot: "yc_a_neto" and "yc_a_neto_yesterday"
                    // both write aCurv of the neto/yesterday entry, and the one enumerated last
                    // wins.
                    if (isa)
                    {
                        finfo.aCurv = cprop.Value;
                    }
                    else
                    {
                        finfo.bCurv = cprop.Value;
                    }
                }

            }//foreach
        }

    }
    #endregion
}
