/*
 * Holds one curve formula: two coefficients, aCurv and bCurv, plus a minimum and maximum value,
 * under an id with an optional display name. AceCurveMathManager keeps a gross and a net copy per
 * group and hands these objects to callers. Clone produces an independent copy with the same
 * values.
 */
using System;

namespace Lanralin.Core.Curve
{
    public class CurveFormulaInfo : ICloneable
    {
        string m_Id;
        string m_Name;

        double m_aCurv;
        double m_bCurv;
        double m_MinValue;
        double m_MaxValue;

        public CurveFormulaInfo(string id)
        {
            this.m_Id = id;
            this.ResetData();
        }

        public string Id { get { return m_Id; } }

        /// <summary>
        /// Joins the two parts with an underscore, so GetId("gross", "week") gives "gross_week".
        /// </summary>
        public static string GetId(string yield, string period)
        { return yield + "_" + period; }

        /// <summary>
        /// Falls back to the id when no name has been set or the name is empty.
        /// </summary>
        public string Name 
        {
            get
            {
                if (string.IsNullOrEmpty(m_Name))
                    return this.m_Id;

                return this.m_Name;
            }
            set { this.m_Name = value; }
        }

        public double aCurv
        {
            get { return m_aCurv; }
            set { m_aCurv = value; }
        }

        public double bCurv
        {
            get { return m_bCurv; }
            set { m_bCurv = value; }
        }

        public double MinValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; }
        }

        public double MaxValue
        { 
            get { return m_MaxValue; }
            set { m_MaxValue = value; }
        }

        /// <summary>
        /// Zeroes the coefficients and the range. The constructor calls it, so new instances start
        /// at zero.
        /// </summary>
        public void ResetData()
        {
            m_aCurv = 0;
            m_bCurv = 0;
            m_MinValue = 0;
            m_MaxValue = 0;
        }
        Object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Copies Name through its getter, so a clone of an unnamed formula stores the id as its
        /// explicit name. The displayed Name stays the same.
        /// </summary>
        public CurveFormulaInfo Clone()
        {
            return new CurveFormulaInfo(this.m_Id)
            {
                Name = this.Name,
                aCurv = this.aCurv,
                bCurv = this.bCurv,
                MinValue = this.MinValue,
                MaxValue = this.MaxValue
            };
        }
    }
}
