/*
 * Keeps a per-group cache of gross and net curve formulas, keyed by the group name string.
 * GetGroupParams fills the cache lazily through TryAddCurveGroup. That method parses the name as a
 * group code, takes the group's settings and core client from CurveDataManager, and runs
 * TradeCurveMath once per yield kind. ReCalcData empties the whole cache and raises DataChanged,
 * so listeners can request fresh formulas. It runs on an hourly timer and whenever
 * CurveDataManager raises DataUpdated. Every cache access holds TimedLock on this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Solvelin.Ace;

namespace Lanralin.Core.Curve
{
    public class AceCurveMathManager
    {
        /// <summary>
        /// Raised after the cache has been cleared, outside the lock, so handlers may call
        /// GetGroupParams straight away.
        /// </summary>
        public event EventHandler DataChanged;

        /// <summary>
        /// Used as both the timer's first delay and its repeat interval: 1 hour, which is 3,600,000
        /// ms.
        /// </summary>
        TimeSpan m_UpdatePeriod = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Holds only groups that were built successfully. A name that fails to resolve is not
        /// stored, so each later request for it tries again.
        /// </summary>
        Dictionary<string, CurveInfoPair> m_CurveList = new Dictionary<string, CurveInfoPair>();
        Timer m_Timer;

        static AceCurveMathManager m_Instance;

        /// <summary>
        /// Constructing this also creates CurveDataManager.Instance, because of the subscription,
        /// and starts the hourly timer.
        /// </summary>
        public AceCurveMathManager()
        {
            this.InitTimer();
            CurveDataManager.Instance.DataUpdated += new EventHandler(this.HandleCurveDataUpdated);
        }

        /// <summary>
        /// Created on the first access.
        /// </summary>
        public static AceCurveMathManager Instance
        {
            get
            {
                if (m_Instance == null) m_Instance = new AceCurveMathManager();
                return m_Instance;
            }
        }


        void DailyFileAfterUpdate(object sender, string fileName)
        {
        }

        void HandleCurveDataUpdated(object sender, EventArgs e)
        {
            this.ReCalcData();
        }

        // this triggers the event for the listener 
        void OnDataChanged()
        {
            if (this.DataChanged != null)
                this.DataChanged(this, EventArgs.Empty);
        }

        #region Timer
        void InitTimer()
        {
            TimerCallback tcb = new TimerCallback(this.TimerCallback);
            // The first callback comes one hour after construction, not immediately.
            this.m_Timer = new System.Threading.Timer(tcb, null, (int)m_UpdatePeriod.TotalMilliseconds, (int)m_UpdatePeriod.TotalMilliseconds);
        }

        void TimerCallback(object state)
        {
            this.ReCalcData();
        }
        #endregion

        #region Calculated Data Update
        void ReCalcData()
        {
            // Only the clear is done under the lock. The event is raised after the lock is
            // released.
            using (TimedLock.Lock(this))
            {
                this.m_CurveList.Clear();
            }
            OnDataChanged();
        }
        #endregion 

        #region Adapter from FieldKind to FedInfo
        Dictionary<CurveVolumeKind, Field> m_VolumeKindToFieldList;
        /// <summary>
        /// Built once, on the first call. It keeps the field objects that CurveDataManager held at
        /// that moment, so later reassignments of those fields by UpdateFields are not seen here.
        /// </summary>
        void InitVolumeKindToFieldList()
        {
            if (m_VolumeKindToFieldList != null) return;
            m_VolumeKindToFieldList = new Dictionary<CurveVolumeKind, Field>();

            m_VolumeKindToFieldList.Add(CurveVolumeKind.Today, CurveDataManager.Instance.VolumeTodayField);
            m_VolumeKindToFieldList.Add(CurveVolumeKind.Yesterday, CurveDataManager.Instance.VolumeYesterdayField);
            m_VolumeKindToFieldList.Add(CurveVolumeKind.Week, CurveDataManager.Instance.VolumeWeekField);
            m_VolumeKindToFieldList.Add(CurveVolumeKind.Month, CurveDataManager.Instance.VolumeMonthField);
        }

        /// <summary>
        /// Returns null for None or any kind without an entry.
        /// </summary>
        public Field VolumeKindToField(CurveVolumeKind vk)
        {
            this.InitVolumeKindToFieldList();

            if (this.m_VolumeKindToFieldList.ContainsKey(vk))
            {
                return m_VolumeKindToFieldList[vk];
            }
            return null;
        }

        /// <summary>
        /// Matches by Symbol rather than by reference and returns the first matching kind. It
        /// returns None for a null argument or when no field matches.
        /// </summary>
        public CurveVolumeKind FieldToVolumeKind(Field tfld)
        {
            InitVolumeKindToFieldList();

            if (tfld != null)
            {
                foreach (CurveVolumeKind vk in m_VolumeKindToFieldList.Keys)
                {
                    Field fld = m_VolumeKindToFieldList[vk];
                    if (fld.Symbol == tfld.Symbol)
                    {
                        return vk;
                    }
                }                
            }
            return CurveVolumeKind.None;
        }

        #endregion        

        /// <summary>
        /// Returns the cached object itself, not a copy. Net gives NetCurve, and every other kind
        /// gives GrossCurve. It returns null when the group cannot be built.
        /// </summary>
        public CurveFormulaInfo GetGroupParams(string groupName,
            CurveYieldKind yk)
        {
            using (TimedLock.Lock(this))
            {
                CurveInfoPair cp;
                if (!this.m_CurveList.TryGetValue(groupName, out cp))
                {
                    cp = this.TryAddCurveGroup(groupName);
                }

                if (cp == null) return null;

                if (yk == CurveYieldKind.Net) return cp.NetCurve;

                return cp.GrossCurve;
            }
        }

        /// <summary>
        /// Example: "0600000101" parses to 600000101. The pair's id then becomes "600000101", while
        /// the cache key stays "0600000101". A non-numeric name, an unknown group or a missing core
        /// client gives null.
        /// </summary>
        CurveInfoPair TryAddCurveGroup(string sgroup)
        {
            using (TimedLock.Lock(this))
            {
                long group = 0;
                if (!long.TryParse(sgroup, out group))
                    return null;

                var cc = CurveDataManager.Instance.CoreClient;
                var gi = CurveDataManager.Instance.GetGroupInfo(group);
                if (gi == null || cc == null) 
                    return null;

                CurveInfoPair cp = new CurveInfoPair(group.ToString());

                TradeCurveMath ym = new TradeCurveMath(group,
                    gi.ClusterString, cc);

                // The three settings are applied between setting SuspendCalculation to true and
                // setting it back to false.
                ym.SuspendCalculation = true;
                ym.MinimumExpDays = gi.ExpireDays;
                ym.VolField = this.VolumeKindToField(gi.VolumeKind);
                ym.UseMinExpDaysCalc = true;
                ym.SuspendCalculation = false;

                // The gross and net formulas come from the same TradeCurveMath object, with only
                // YieldKind switched between the two runs. Clone gives the pair its own copy,
                // independent of ym.CurveFormula.
                ym.YieldKind = CurveYieldKind.Gross;
                ym.CalculateCurv(); // Calculate
                cp.GrossCurve = ym.CurveFormula.Clone();

                ym.YieldKind = CurveYieldKind.Net;
                ym.CalculateCurv();
                cp.NetCurve = ym.CurveFormula.Clone();

                // Add would throw on an existing key. GetGroupParams calls this only after
                // TryGetValue missed, under the same lock.
                this.m_CurveList.Add(sgroup, cp);

                return cp;
            }
        }

        internal class CurveInfoPair
        {
            public CurveFormulaInfo GrossCurve;
            public CurveFormulaInfo NetCurve;

            /// <summary>
            /// Both formulas start as zeroed placeholders with the group id. TryAddCurveGroup
            /// replaces them with computed clones.
            /// </summary>
            public CurveInfoPair(string id)
            {
                this.GrossCurve = new CurveFormulaInfo(id);
                this.NetCurve = new CurveFormulaInfo(id);
            }
        }
    }
}
