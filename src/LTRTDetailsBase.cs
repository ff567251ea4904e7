namespace Solvelin.Ace.UI
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Threading;
	using System.Windows.Forms;

	using Lanralin.Core;
	using Lanralin.CoreClient;

	/// <summary>
	/// Illistonim Real Time Details Vase Control.
	/// It is a User ACE Control that contains an LTPanel, that contains 
	/// other Li'istonim and/or LTRtLabels
	/// The LTRTLabels get updated in a timer thread
	/// </summary>
	public partial class LTRTDetailsBase :
		AceRTControlBase
	{
		/// <summary>
		/// The timer thread activation period
		/// </summary>
		public const int TimerTimeout = 200;

		/// <summary>
		/// static list of live detail control, used to send them 
		/// one-by-one the timer thread signal 
		/// </summary>
		static Set<LTRTDetailsBase> m_DetailsBaseControls 
			= new Set<LTRTDetailsBase>();

		/// <summary>
		/// Guards the list of live detail controls
		/// </summary>
		static object SyncRoot = new object();

		/// <summary>
		/// The dynamic thread that updates the realtime data
		/// </summary>
		static Thread m_TimerThread;

		/// <summary>
		/// The ItemInfo of the item has been set to first as active/pending.
		/// </summary>
		protected ItemInfo m_Item;

		/// <summary>
		/// The UI containter
		/// </summary>
		LTPanel m_LTPanel;

		//we use the LTRtControlBase instance (containing this instance) NOT as our base class 
		//but as a "parent" - this is how we get to give the other "sepecial methods" to LtRtControlBase

		AceRTControlBase m_AceParent;

		/// <summary>
		/// The UI containter accessor
		/// </summary>
		protected LTPanel LTPanel
		{
			get
			{
				return m_LTPanel;
			}
		}

		/// <summary>
		/// Static constructor. Setup the timer thread
		/// </summary>
		static LTRTDetailsBase()
		{

			m_TimerThread = new Thread(TimerThread);
			m_TimerThread.IsBackground = true;
			m_TimerThread.Name = "LTRTDetailsBase - TimerThread";
			m_TimerThread.Start(null);

		}

		private ViewMode m_SelectedViewMode = ViewMode.Recent;

		/// <summary>
		/// Constructor.
		/// Create the containter UI
		/// </summary>
		public LTRTDetailsBase()
			: base()
		{
			m_LTPanel = new LTPanel();
			m_LTPanel.Dock = DockStyle.Fill;

			Controls.Add(m_LTPanel);
		}

		/// <summary>
		/// a list of all the LTRTLabel conatined in this control
		/// </summary>
		List<LTRTLabel> m_LTRTLabels = new List<LTRTLabel>();
		DateTime m_LastItemUpdateTime = DateTime.MinValue;
		/// <summary>
		/// The old UpdateMode of the Ace world
		/// </summary>
		UpdateMode m_UpdateMode = UpdateMode.Smart;

		/// <summary>
		/// Set once the first-time activation setup has run
		/// </summary>
		bool m_FirstActivationDone;

		public AceRTControlBase AceParentControl
		{
			private get
			{
				if (m_AceParent == null)
				{
					return this;
				}
				else
					return m_AceParent;
			}
			set
			{
				if (m_AceParent == value)
				{
					return;
				}
				m_AceParent = value;
				// A new parent changes the draw styles, so skin colours are reapplied immediately.
				OnSkinChanged();

			}
		}

		protected override void OnControlActivate(bool firstTime)
		{
			base.OnControlActivate(firstTime);
			// The timer thread walks this set under the same lock, so every change must hold it.
			using (TimedLock.Lock(SyncRoot))
			{
				m_DetailsBaseControls.Add(this);
			}

			if (firstTime)
			{
				m_FirstActivationDone = true;
				// Handlers are attached only on first activation, which keeps them from being
				// added twice. They are removed in Dispose.
				m_LTPanel.LTControls.ItemAdded += HandleControlsChange;
				m_LTPanel.LTControls.ItemRemoved += HandleControlsChange;
				m_LTPanel.LTControls.AfterClear += HandleControlsChange;

				GetLTRTLabels();
				OnClusterChanged();
			}
		}

		protected override void OnControlDeactivated()
		{
			// Cluster updates stop while deactivated; the re-enabling is done outside this class.
			Cluster.Enabled = false;
			base.OnControlDeactivated();
			using (TimedLock.Lock(SyncRoot))
			{
				m_DetailsBaseControls.Remove(this);
			}
		}

        public void ActivateControl()
        {
            OnControlActivate(!m_FirstActivationDone);
        }

        public void HideControl()
        {
            OnControlDeactivated();
        }

        public void SetID(string id)
		{
			this.Id = id;
		}

		protected override void OnSkinChanged()
		{
			AceRTControlBase c = AceParentControl;
            DrawStyle ds = c.GetDrawStyle();
			this.BackColor = ds.BackColor;
			this.ForeColor = ds.ForeColor;
            this.Font = ds.Font;
            ds = c.GetDrawStyle("Caption");
			// draw back for caption

            ColorLTLabels(this.LTPanel, ds);
			

			Refresh();
		}

		private void ColorLTLabels(ILTControl c, DrawStyle lblDs)
		{
			foreach (ILTControl ltc in c.LTControls)
			{
				LTLabel l = ltc as LTLabel;
				if (l != null)
				{
					l.BackColor = lblDs.BackColor;
					l.ForeColor = lblDs.ForeColor;
					l.Font = lblDs.Font;

				}
				else
				{
					ColorLTLabels(ltc, lblDs);
				}
				LTRTLabel rtl = ltc as LTRTLabel;
				if (rtl != null)
				{
					rtl.ForceNeedRepaint();
                    rtl.UpdateDrawingParams(AceParentControl);
				}
			}
		}

		private void GetLTRTLabels()
		{
			// The list is rebuilt whenever the panel's child collection changes, so cached labels
			// never outlive removed controls.
			m_LTRTLabels = ExtractLabels(m_LTPanel);
		}

		/// <summary>
		/// Recursivly extracts LTRTLabels out of a container
		/// </summary>
		/// <param name="ctrl">The ILTControl container</param>
		/// <returns>A list of LTRtLabels</returns>
		private List<LTRTLabel> ExtractLabels(ILTControl ctrl)
		{
			List<LTRTLabel> listRt = new List<LTRTLabel>();
			foreach (ILTControl ltc in ctrl.LTControls)
			{
				// Children come before their container, so nested labels are listed ahead of the
				// label itself.
				List<LTRTLabel> childLabels = ExtractLabels(ltc);
				foreach(LTRTLabel l in childLabels)
				{
					listRt.Add(l);
				}
				LTRTLabel rtl = ltc as LTRTLabel;
				if (rtl != null)
				{
					listRt.Add(rtl);
				}
			}
			return listRt;
		}

		void HandleControlsChange(object sender, EventArgs e)
		{
			GetLTRTLabels();
		}

		private static void TimerThread(object state)
		{

			// Runs for the life of the process as a background thread. A tick every 200 ms lets
			// highlights expire without any data update.
			while (true)
			{
				using (TimedLock.Lock(SyncRoot))
				{
					foreach (LTRTDetailsBase ltd in m_DetailsBaseControls)
					{
						// Ticks run on this background thread, not the UI thread, while holding
						// the lock. A slow tick delays every control.
						ltd.HandleTimerTick();
					}
				}

				Thread.Sleep(LTRTDetailsBase.TimerTimeout);
			}
		}

		internal void HandleTimerTick()
		{
			if (!this.Visible || !ActiveStatus)
			{
				return;
			}

			foreach (LTRTLabel lbl in m_LTRTLabels)
			{
				lbl.UpdateDrawingParams(AceParentControl);
				if (lbl.NeedRepaint)
				{
					LTControl.UpdateParent(lbl, false);
				}
			}
		}

		public override void OnClusterItemsChanged()
		{
			base.OnClusterItemsChanged();
            
            Item activeItem = GetActiveItem();
            if (activeItem == null)
            {
                return;
            }

			// All labels are bound to the active item's info. A lookup that returns null leaves
			// their previous binding in place.
			m_Item = CoreClient.GetItemInfo(activeItem.Symbol, "");

			if (m_Item == null)
			{
				return;
			}
			foreach (ILTControl ltc in m_LTRTLabels)
			{
				LTRTLabel l = ltc as LTRTLabel;
				if (l != null)
				{
					l.Item = m_Item;
				}
			}
		}

		protected override void OnClusterChanged()
		{
			InitializeRTLables();
			// Columns are rebuilt only from labels that have a field with a non-empty symbol.
			Cluster.Columns.Clear();

			FieldInfoList fif = new FieldInfoList();
			var cols = from x in m_LTRTLabels where x.Field != null && x.Field.Symbol != "" select x.Field;
			foreach(FieldInfo col in cols)
			{
				fif.Add(col);
			}

			Cluster.AddFields(fif);

			base.OnClusterChanged();
		}

		public override void OnClusterUpdate(ClusterUpdates updates)
		{
			base.OnClusterUpdate(updates);

			if (!this.Visible || !ActiveStatus)
			{
				return;
			}

			var cellUps =
					from x in updates.Cells
					where x.Item != null && x.Field != null
					select x;

			foreach (ClusterCellUpdate cu in cellUps)
			{
				var update =
						from x in m_LTRTLabels
						where x.Item != null && x.Field != null &&
						x.Item.Symbol == cu.Item.Symbol && x.Field.FullSymbol == cu.Field.FullSymbol
						select x;
				foreach (LTRTLabel lbl in update)
				{
					lbl.UpdateAndHighlight(AceParentControl, cu);
					LTControl.UpdateParent(lbl, false);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
				base.Dispose(disposing);
				if (disposing)
				{
					// Removed again in case Dispose runs without a prior deactivation. Removing a
					// missing entry is harmless to the set.
					using (TimedLock.Lock(SyncRoot))
					{
						m_DetailsBaseControls.Remove(this);
					}

					OnControlDeactivated();
					m_LTPanel.LTControls.ItemAdded -= HandleControlsChange;
					m_LTPanel.LTControls.ItemRemoved -= HandleControlsChange;
					m_LTPanel.LTControls.AfterClear -= HandleControlsChange;
					m_LTPanel.Dispose();
				}
		}
		/// <summary>
		/// Realtime controls collection.
		/// NOT LTRTLabels, just LTControls, 
		/// use LTRTLabels for realtime labels
		/// </summary>
		public LTControlsCollection LTControls
		{
			get
			{
				return m_LTPanel.LTControls;
			}
		}

		/// <summary>
		/// The updateion mode.
		/// only used to tell between smart and aces, 
		/// the old update mechanism
		/// </summary>
		internal UpdateMode UpdateMode
		{
			get
			{
				return m_UpdateMode;
			}
			set
			{
				m_UpdateMode = value;
			}
		}


		public virtual ViewMode SelectedViewMode
		{
			get { return m_SelectedViewMode; }
			set
			{
				m_SelectedViewMode = value;
			}
		}

		public LTRTLabel GetLabel(Point p)
		{
			foreach (LTRTLabel lbl in m_LTRTLabels)
			{
				if (lbl.Visible &&
					lbl.LTParent != null &&
					lbl.LTParent.Visible &&
					lbl.Contains(p))
				{
					return lbl;
				}
			}
			return null;
		}
	}
}
