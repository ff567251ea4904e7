/*
 * Shows a checklist of alerts that have occurred and lets the user pause the checked alerts or
 * every alert in the system, or jump to the editor, details, status, log or delete actions.
 * AddToList hands new alerts to the dialog's thread, appends them to m_Items under a lock and
 * rebuilds the list through SetListBox. The buttons record a CloseAction and call Close.
 * AlertsOccurDisplay_FormClosing reads that action and the pause interval, applies the pause, and
 * empties both lists. SetButtons swaps the pause buttons with the single-row buttons whenever the
 * interval or the checks change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Lanralin.Core;
using Lanralin.WinUtility;


namespace Solvelin.Ace.UI
{
	public partial class AlertsOccuredDailog : MziForm
	{
		/// <summary>
		/// Set by the pause buttons just before Close, and read only in
		/// AlertsOccurDisplay_FormClosing. None means closing applies no pause.
		/// </summary>
		private enum CloseAction
		{
			None,
			PauseSelected,
			PauseAll
		}

		#region Fields

		/// <summary>
		/// Every alert added since the dialog last closed. The list box is rebuilt from this, and
		/// it is locked wherever it is read or changed.
		/// </summary>
		private readonly List <AlertToShow> m_Items = new List <AlertToShow> ();
		private CloseAction m_CloseAction;
		/// <summary>
		/// Set while ItemCheck clears the select-all box, so that
		/// m_SelectAllCheckBox_CheckedChanged does not then uncheck every row.
		/// </summary>
		private Boolean m_IgnoreChecked;

		#endregion // Fields

		#region Constructor

		public AlertsOccuredDailog ()
		{
			InitializeComponent ();

			// The data source replaces the items set in the designer. "Minutes" becomes
			// SelectedValue, which FormClosing casts to int.
			m_PauseTimeComboBox.DataSource = AlertIntervals.PauseDisplayList ("אל תציק...");
			m_PauseTimeComboBox.ValueMember = "Minutes";
			m_PauseTimeComboBox.DisplayMember = "Caption";
			m_SelectAllCheckBox.Checked = true;

			m_ToolTip.SetToolTip (m_BtnExit, "צא מבלי לבצע שינוי");
			m_ToolTip.SetToolTip (m_BtnDoForMarked, "צא והשהה את כל ההתראות שנבחרו לזמן המבוקש");
			m_ToolTip.SetToolTip (m_BtnPauseAll, "צא והשהה את כל ההתראות במערכת");
			m_ToolTip.SetToolTip (m_BtnEdit, "צא ופתח מסך עריכה על ההתראה בשורה המסומנת ");
            m_ToolTip.SetToolTip(m_BtnAlertsLog, "צא ופתח חלון לוג התראות ");
			m_ToolTip.SetToolTip (m_BtnStatusGird, "צא ופתח חלון סטטוס התראות ");
			
			OnSkinChanged ();
			// Dispose removes this handler again.
			AceSkinManager.Instance.CurrentSkinChanged += Instance_CurrentSkinChanged;
		}

		#endregion Constructor

		#region Overrides Method

		protected override int GetScreenId()
		{
			// The option is shifted down by one when positive, and anything outside the attached
			// screens falls back to 0. For example, 2 becomes 1; 0 stays 0; 5 with two screens
			// becomes 4, which is out of range, so 0.
			var screenId = ((AceApplicationOptions) MziGui.Application.Options).AlertsScreenId;
			
			if (screenId > 0)
				screenId--;

			if (screenId < 0 || screenId >= Screen.AllScreens.Length)
				screenId = 0;

			return screenId;
		}

		#endregion // Overrides Method

		#region Public Method
	
		internal void AddToList(List<AlertToShow> alerts)
		{
			// Alerts can still arrive after the dialog is disposed; they are dropped.
			if (IsDisposed)
				return;

			try
			{
				XMziBar mziBar = MziGui.Application.AceBar;
				// If the bar's thread is not the caller's thread, the same call is queued there
				// and this call ends. Any exception while checking drops the batch.
				if (mziBar != null && mziBar.InvokeRequired)
				{
					Action action = () => AddToList(alerts);
					mziBar.BeginInvoke(action);
					return;
				}
			}
			catch
			{
				return;
			}
			
			
			using (TimedLock.Lock(m_Items))
			{
				m_Items.AddRange(alerts);
				SetListBox();
			}
		}

		/// <summary>
		/// Callers must hold the m_Items lock. Inserting at index 0 puts the most recently added
		/// alert first. Alerts in pause display appear only when m_ShowOccurredInIdle is checked.
		/// New rows are checked only while select-all is on.
		/// </summary>
		private void SetListBox()
		{
			m_MainListBox.BeginUpdate();
			m_MainListBox.Items.Clear ();
			foreach (var alert in m_Items)
			{
				if(m_ShowOccurredInIdle.Checked || !alert.InPauseDisplay)
				{
					m_MainListBox.Items.Insert (0, alert);
					if(m_SelectAllCheckBox.Checked)
						m_MainListBox.SetItemChecked(0,true);
				}
			}
			if (m_MainListBox.Items.Count > 0)
				m_MainListBox.SelectedIndex = 0;
			
			m_MainListBox.EndUpdate();
		}

		#endregion // Public Method

		#region Private Method

		private void AlertsOccuredDailog_Load (Object sender, EventArgs e)
		{
			m_SelectAllCheckBox.Checked = true;
			m_CloseAction = CloseAction.None;
			// Resets the interval so that reopening the dialog starts with no pause chosen.
			m_PauseTimeComboBox.SelectedValue = 0;
		}

		private void Instance_CurrentSkinChanged (Object sender, SkinEventArgs e)
		{
			OnSkinChanged ();
		}

		private void OnSkinChanged ()
		{
			AceSkinManager skinManager = AceSkinManager.Instance;
			DrawStyle drawStyle = skinManager.CurrentSkin.GetDrawStyle (this);
			AceSkinManager.SimpleApplyDrawStyle (this, drawStyle);
		}

		private void AlertsOccurDisplay_FormClosing (object sender, FormClosingEventArgs e)
		{
			try
			{
				// Alert actions are suspended while the pause is applied, and the finally block
				// always resumes them, even if an exception is logged.
				AlertActionPerformer.Instance.SuspendActoins = true;

				AlertBase [] selectedAlerts = null;

				int pauseMinutes = (int) m_PauseTimeComboBox.SelectedValue;
				// A value of 0 means no interval was chosen, so closing by any other button
				// applies no pause.
				if(pauseMinutes != 0)
				{
					switch (m_CloseAction)
					{
						case CloseAction.PauseAll:
							// A null list pauses every alert, not just the listed ones.
							AlertActionPerformer.Instance.ResetPauseDisplay (pauseMinutes, null);
							break;
						case CloseAction.PauseSelected:
						using (TimedLock.Lock (m_Items))
						{
							Int32 checkedCount = m_MainListBox.CheckedItems.Count;
							selectedAlerts = new AlertBase[checkedCount];
							for (Int32 i = 0; i < m_MainListBox.CheckedItems.Count; i ++)
								selectedAlerts[i] = (AlertBase)m_MainListBox.CheckedItems[i];
						}
							AlertActionPerformer.Instance.ResetPauseDisplay (pauseMinutes, selectedAlerts);
							break;
					}
				}
				using(TimedLock.Lock(m_Items))
				{
					// Both lists are emptied so that a reopened dialog starts without the alerts
					// already handled.
					m_MainListBox.Items.Clear();
					m_Items.Clear();
				}

			}
			catch (Exception error)
			{
				Lanralin.Logger.WriteException(error);
			}
			finally
			{
				AlertActionPerformer.Instance.SuspendActoins = false;
			}
		}

		private void SetButtons ()
		{
			// Pause mode needs an interval past the placeholder at index 0 and at least one
			// checked row. In that mode the pause buttons replace edit, delete and close, and the
			// other buttons are disabled.
			Boolean doMarkedEnabled = m_PauseTimeComboBox.SelectedIndex > 0 && m_MainListBox.CheckedIndices.Count > 0;
			m_BtnEdit.Visible = !doMarkedEnabled;
            m_BtnDel.Visible = !doMarkedEnabled;
			m_BtnExit.Visible = !doMarkedEnabled;
			m_BtnEdit.Enabled = m_BtnDel.Enabled = m_BtnStatusGird.Enabled = m_BtnAlertsLog.Enabled = !doMarkedEnabled && m_MainListBox.SelectedIndex > -1;
			m_BtnPauseAll.Visible = m_BtnDoForMarked.Visible = doMarkedEnabled;
		}

		private void m_PauseTimeComboBox_SelectedIndexChanged (Object sender, EventArgs e)
		{
			SetButtons ();
		}

		private void m_SelectAllCheckBox_CheckedChanged (Object sender, EventArgs e)
		{
			if (m_IgnoreChecked)
				return;

			Boolean update = m_SelectAllCheckBox.Checked;
			// Only rows that are not in pause display are toggled, so paused alerts keep their
			// check state.
			for (int i = 0; i < m_MainListBox.Items.Count; i ++)
			{
				var alert = m_MainListBox.Items[i] as AlertToShow;
				if(alert == null ||	!alert.InPauseDisplay)
					m_MainListBox.SetItemChecked(i,update);	
			}

			SetButtons();
		}

		private void m_MainListBox_SelectedIndexChanged (Object sender, EventArgs e)
		{
			SetButtons ();
		}

		private void m_BtnDoMarked_Click (Object sender, EventArgs e)
		{
			m_CloseAction = CloseAction.PauseSelected;
			Close ();
		}

		private void m_BtnPauseAll_Click (Object sender, EventArgs e)
		{
			AceMessageBoxResult unWantedResult = AceMessageBox.Show(this,
				AceMessageBoxButtons.OKCancel, AceMessageBoxResult.OK, "השהיית התראות",
				" ההשהייה תכלול גם ההתראות שאינן במסך זה!");

			if (unWantedResult != AceMessageBoxResult.OK)
				return;

			m_CloseAction = CloseAction.PauseAll;
			Close();
		}

		private void m_MainListBox_ItemCheck (Object sender, ItemCheckEventArgs e)
		{
			// Check changes only affect the buttons once an interval is chosen.
			if (m_PauseTimeComboBox.SelectedIndex <= 0)
				return;

			if (e.NewValue == CheckState.Unchecked)
			{
				if (m_SelectAllCheckBox.Checked)
				{
					m_IgnoreChecked = true;
					m_SelectAllCheckBox.Checked = false;
					m_IgnoreChecked = false;
				}
				// ItemCheck fires before the state changes, so a count of 1 while unchecking means
				// the last checked row is being cleared.
				if (m_MainListBox.CheckedItems.Count == 1)
				{
					m_BtnDoForMarked.Visible = false;
					return;
				}
			}
			else
			{
				m_BtnDoForMarked.Visible = true;
			}
		}

		private void m_BtnExit_Click_1 (Object sender, EventArgs e)
		{
			Close ();
		}

		private void m_BtnStatusGird_Click (Object sender, EventArgs e)
		{
			if (m_MainListBox.SelectedIndex < 0)
				return;

			AlertActionPerformer.Instance.OpenStatusControl ();
			Close ();
		}

		private void m_EditBtn_Click (Object sender, EventArgs e)
		{
			if (m_MainListBox.SelectedIndex < 0)
				return;


			AlertActionPerformer.Instance.OpenEditor (m_MainListBox.SelectedItem as AlertToShow);
			Close ();
		}

		private void m_ShowOccurredInIdle_CheckedChanged(Object sender, EventArgs e)
		{
			using(TimedLock.Lock(m_Items))
				SetListBox();
		}

		private void m_MainListBox_DoubleClick(object sender, EventArgs e)
		{
			if (m_MainListBox.SelectedIndex < 0)
				return;

			var alert = m_MainListBox.SelectedItem as AlertBase;
			if(alert == null || String.IsNullOrEmpty(alert.ItemId))
				return;

			// Uses the active control under the cursor, or falls back to the bar.
			var control = GetControlFromActivePage();
			if (control == null)
				control = MziGui.Application.AceBar;

			var alertToShow = alert as AlertToShow;
			if(alertToShow != null && alertToShow.IsClusterAlert)
			{
				IDataObject data = new DataObject();
				data.SetData("Cluster", alert.ItemId);
				
				// Opens a floating grid and feeds it the cluster id as a simulated drop on its
				// non-public OnDragDrop. If that method is not found, the dialog stays open.
				IMziControl ctrl = AceBase.OpenFloatingArticle(MziMesh.GetMesh(control), "Solvelin.Ace.UI.FastGrid",null, null, null);
				var m = ctrl.GetType().GetMethod("OnDragDrop",
								System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				
				if (m == null)
					return;

				var de = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None); 
				m.Invoke(ctrl, new object[] { de });
			}
			else
			{
				// Any other alert opens the details window for its item id.
				Item item = new Item(alert.ItemId);
				DetailsWindow.Instance.Show(control, item, DetailsWindowType.Tbula, false);
			}

			Close();
		}
		
		#endregion
		
		private void m_BtnAlertsLog_Click(object sender, EventArgs e)
		{
			AlertActionPerformer.Instance.OpenOccurredLogControl();
			Close();
		}

		private void m_BtnDel_Click(object sender, EventArgs e)
		{
			if (m_MainListBox.SelectedIndex < 0)
				return;


            var alertToDel = m_MainListBox.SelectedItem as AlertToShow;
			AlertActionPerformer.Instance.DeleteAlert(this,alertToDel);
			Close();
		}
		
		#region Utility

		private Control GetControlFromActivePage()
		{
			// Returns the first control that reports ActiveStatus in the mesh under the cursor, or
			// null.
			var mesh = MziControlHelper.GetMeshAtPoint(Cursor.Position);
			if (mesh == null)
				return null;

			var mziControls = mesh.GetMziControls();
			if (mziControls != null)
				for (var i = 0; i < mziControls.Count; i++)
					{
						var controlBase = mziControls[i] as AceControlBase;
						if (controlBase != null && controlBase.ActiveStatus)
							return controlBase;
					}
			return null;
		}

		#endregion
	}
}
