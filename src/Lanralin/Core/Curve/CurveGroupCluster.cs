/*
 * Describes a curve group's trading cluster: its group code, cluster string and item list, plus
 * expiry-day and volume-kind settings that only this assembly can set.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Lanralin.Core.Curve
{
    #region CurveGroupCluster
    [DebuggerDisplay("Group = {Code}: {Caption}")]
    public class CurveGroupCluster
    {
        /// <summary>
        /// Left unset by the constructor.
        /// </summary>
        public string Caption;
        public long Code;
        public CurveGroupCluster(long gcode, string clusterStr, ItemInfoList items)
        {
            Code = gcode;
            ClusterString = clusterStr;
            Items = items;
        }
        private ItemInfoList m_Items = new ItemInfoList();
        /// <summary>
        /// Each read returns a new ItemInfoList filled from the stored one. A null assignment
        /// stores an empty list, so the getter never works on null.
        /// </summary>
        public ItemInfoList Items
        {
            get
            {
                ItemInfoList info = new ItemInfoList();
                info.AddRange(m_Items.ToArray());
                return info;
            }
            set
            {
                m_Items = value;
                if (m_Items == null)
                {
                    m_Items = new ItemInfoList();
                }
            }
        }
        public string ClusterString { get; private set; }
        private int m_ExpireDays;
        public int ExpireDays
        {
            get { return m_ExpireDays; }
            internal set { m_ExpireDays = value; }
        }
        private CurveVolumeKind m_VolumeKind;
        public CurveVolumeKind VolumeKind
        {
            get { return m_VolumeKind; }
            internal set { m_VolumeKind = value; }
        }
    }
    #endregion
}
