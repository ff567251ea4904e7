/*
 * Holds one instrument's point on a trade curve (x value, yield, volume, years to expiry) and
 * provides a validity test and ordering by XValue.
 */
using System;

namespace Lanralin.Core.Curve
{
    #region CurveTradeItemInfo
    public class CurveTradeItemInfo : IComparable
    {
        public string Name;
        public double XValue;
        public double Yield;
        public double Volume;
        public double YearsToExpire;
        public Item Item;
        /// <summary>
        /// A point counts only when no field is NaN, Volume is not negative and YearsToExpire is
        /// above zero, so expired items and items with unreadable data drop out.
        /// </summary>
        public bool IsValid()
        {
            bool ok = !Double.IsNaN(XValue) && !Double.IsNaN(Yield) && !Double.IsNaN(Volume) && !Double.IsNaN(YearsToExpire);
            if (!ok)
            {
                return false;
            }
            return Volume >= 0 && YearsToExpire > 0;
        }

        #region IComparable Members

        /// <summary>
        /// Orders by XValue ascending; a null or an object of another type sorts before this item.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || !(obj is CurveTradeItemInfo))
            {
                return 1;
            }
            CurveTradeItemInfo info2 = obj as CurveTradeItemInfo;
            if (this.XValue > info2.XValue)
            {
                return 1;
            }
            else if (this.XValue < info2.XValue)
            {
                return -1;
            }
            return 0;
            
        }

        #endregion
    }
    #endregion
}
