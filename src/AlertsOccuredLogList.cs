/*
 * Lists alerts that have occurred, newest first, polling the core client every second while the
 * control is active. Each poll asks only for alerts after the last fetch time and then advances
 * that time. Double-clicking a row opens the editor for it.
 */
using System;
using System.Windows.Forms;
using Lanralin.Core;
using System.ComponentModel;

namespace Solvelin.Ace.UI
{
	[NeededTool("Solvelin.Ace.UI.ItemChooser")]
	[TypeConverter(typeof(MziControlTypeConverter))]
	[MziControl("לוג התראות שהתרחשו ", "מאפשר לראות לוג התראות שהתרחשו מתחילת היום", "__AlertCluster.png")]
	public partial class AlertsOccuredLogList : AceControlBase
	{
		/// <summary>
		/// Starts at DateTime.MinValue, so the first poll asks for all alerts.
		/// </summary>
		private DateTime m_LastFecthTime;
		private Timer m_Timer = new Timer();

		public AlertsOccuredLogList()
		{
			InitializeComponent();

			OnSkinChanged();
			AceSkinManager.Instance.CurrentSkinChanged += Instance_CurrentSkinChanged;
		}

		protected override void OnControlActivate(Boolean firstTime)
		{
			base.OnControlActivate(firstTime);

			if (firstTime)
			{
				m_Timer.Interval = 1000;
				// The tick handler is attached only on the first activation, so later activations
				// do not add duplicate handlers.
				m_Timer.Tick += m_Timer_Tick;
			}
			AddNewAlerts();
			m_Timer.Start();
		}

		protected override void OnControlDeactivated()
		{
			base.OnControlDeactivated();
			m_Timer.Stop();
		}

		private void Instance_CurrentSkinChanged (Object sender, SkinEventArgs e)
		{
			OnSkinChanged();
		}

		#region Skin 

		protected override void OnSkinChanged ()
		{
			AceSkinManager skinManager = AceSkinManager.Instance;
			DrawStyle drawStyle = skinManager.CurrentSkin.GetDrawStyle (this);
			AceSkinManager.SimpleApplyDrawStyle (this, drawStyle);
		}

		#endregion Skin

		private void m_Timer_Tick (Object sender, EventArgs e)
		{
			AddNewAlerts ();
		}

		public void AddNewAlerts ()
		{
			AlertsOccurred alerts = Lanralin.CoreClient.CoreClient.Instance.GetAlertsOccurred (m_LastFecthTime);
			if (alerts == null)
				return;

			// Advanced before the list is checked, so the next poll skips what was just received.
			m_LastFecthTime = alerts.MaxOccurredTime;
			AlertToShow [] alertsToShow = alerts.Alerts;

			using(TimedLock.Lock(m_MainListBox))
			{
				if (alertsToShow == null || alertsToShow.Length == 0)
				{
					// An empty answer while the time is still MinValue clears the list rather than
					// keeping stale rows.
					if (m_LastFecthTime == DateTime.MinValue)
					{
						m_MainListBox.BeginUpdate();
						m_MainListBox.Items.Clear();
						m_MainListBox.EndUpdate();
					}
					return;
				}

				m_MainListBox.BeginUpdate();

				foreach (var alert in alertsToShow)
					m_MainListBox.Items.Insert(0, alert);
				
				m_MainListBox.SelectedIndex = 0;
				m_MainListBox.EndUpdate();
			}
		}

		private void m_MainListBox_DoubleClick(object sender, EventArgs e)
		{
			AlertToShow alert;
			using(TimedLock.Lock(m_MainListBox))
			{	
				alert = m_MainListBox.SelectedItem as AlertToShow;
			}

			// SelectedItem may be null if no row is selected; null is passed on as is.
			AlertActionPerformer.Instance.OpenEditor(alert);
		}
	}
}
