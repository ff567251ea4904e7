/*
 * Queues desktop alerts for incoming messages and shows them one at a time in a single
 * DesktopAlert popup window. AddAlert drops duplicates and inserts each alert by Level. A 200 ms
 * timer calls Show, which pops the queue head into a new window. If the shown alert is not
 * critical and a critical one reaches the head, the critical one takes its place. When a window
 * closes, a one-shot timer clears the references and shows the next alert. In wait-for-OK mode,
 * the application windows stay disabled while any such popup is open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Mzi;
using Lanralin.Rss;
using Solvelin.Ace;
using Lanralin.Message;
using Solvelin.Ace.UI.Mail;
using Solvelin.AceLink.Code;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Immutable snapshot of what an alert shows, except Level, which stays settable. UserObject
	/// holds the source object, usually a LanralinMessage, so the alert can be matched to it and
	/// marked read.
	/// </summary>
	public class DesktopAlertInfo
	{
		private LanralinMessageType m_Type;
		private string m_Sender = string.Empty;
		private string m_Subject = string.Empty;
		private string m_Description = string.Empty;
		private Image m_Image;
		private object m_UserObject;
		private LanralinMessageLevel m_Level;

		/// <summary>
		/// Takes the display text from the message and keeps the message itself as UserObject. The
		/// description is the message's short description, built with 100 as its argument.
		/// </summary>
		public DesktopAlertInfo(LanralinMessage message, Image image)
			: this(message.MessageType, message.Sender, message.Subject, message.GetShortDescription(100), image, message, message.Level)
		{ }

		public DesktopAlertInfo(LanralinMessageType type, string sender, string subject, string description, Image image, object userObject, LanralinMessageLevel importance)
		{
			m_Type = type;
			m_Sender =  TrimNewLinesFromStart(sender);
			m_Subject =  TrimNewLinesFromStart(subject);
			m_Description =  TrimNewLinesFromStart(description);
			// A null image falls back to the default image for the message type, so Image is
			// non-null whenever that lookup returns one.
			if (image == null)
			{
				m_Image = AceMessageTypeProperties.GetImage(m_Type);
			}
			else
			{
				m_Image = image;
			}
			m_UserObject = userObject;
			m_Level = importance;
		}

		/// <summary>
		/// Only the first non-empty field among Subject, Sender and Description decides, in that
		/// order. For example, a Latin subject gives No even when the sender is Hebrew. If all
		/// three are empty, the result is Yes.
		/// </summary>
		public RightToLeft GetRightToLeft()
		{
			if (!string.IsNullOrEmpty(Subject))
				return Lanralin.Misc.Misc.ContainsHebrew(Subject)? RightToLeft.Yes : RightToLeft.No;
			if (!string.IsNullOrEmpty(Sender))
				return Lanralin.Misc.Misc.ContainsHebrew(Sender) ? RightToLeft.Yes : RightToLeft.No;
			if (!string.IsNullOrEmpty(Description))
				return Lanralin.Misc.Misc.ContainsHebrew(Description) ? RightToLeft.Yes : RightToLeft.No;
			return RightToLeft.Yes;
		}

		/// <summary>
		/// Applies two regex replacements with an empty replacement through the Lanralin.rx
		/// operators. The first pattern matches a leading run of CRLF pairs, and the second matches
		/// one leading LF.
		/// </summary>
		private string TrimNewLinesFromStart(string value)
		{
			string result = value + (Lanralin.rx)@"^(\r\n)*" / string.Empty;
			return result + (Lanralin.rx)@"^(\n)" / string.Empty;
		}

		#region Instance members
		/// <summary>
		/// Compares the displayed content only (sender, subject, description, type and image) and
		/// ignores UserObject and Level. Equals adds the UserObject check on top of this.
		/// </summary>
		public bool IsLike(DesktopAlertInfo alert)
		{
			if (alert == null)
				return false;

			// base.Equals is object's reference equality, so this is a shortcut for the same
			// instance.
			if (base.Equals(alert))
				return true;

			if (alert.Sender == Sender && alert.Subject == Subject && alert.Description == Description && alert.Type == Type)
			{
				// Images are compared with Equals, not by pixels. If only this side has an image,
				// the result is false.
				if ((alert.Image == null && Image == null) || (alert.Image != null && alert.Image.Equals(Image)))
					return true;
			}
			return false;
		}

		internal void MarkAsRead()
		{
			// Only alerts carrying an LanralinMessage can be marked read. Others are ignored.
			var alert = UserObject as LanralinMessage;
			if (alert != null)
			{
				AceMessagesManager.Instance.MarkMessage(alert, true);
			}
		}
		#endregion

		#region Instance properties
		public LanralinMessageType Type
		{
			get { return m_Type; }
		}
		public string Sender {
			get { return m_Sender; }
		}

		public string Subject {
			get { return m_Subject; }
		}

		public string Description {
			get { return m_Description; }
		}

		public Image Image {
			get { return m_Image; }
		}

		public object UserObject {
			get { return m_UserObject; }
		}

		public LanralinMessageLevel Level {
			get { return m_Level; }
			set { m_Level = value; }
		}
		#endregion

		#region Overrides
		public override bool Equals(object obj)
		{
			var a = obj as DesktopAlertInfo;
			if (a == null)
				return false;
			if (IsLike(a))
			{
				if ((a.UserObject == null && UserObject == null) || (a.UserObject != null && a.UserObject.Equals(UserObject)))
					return true;
			}
			return false;
		}
		#endregion
	}

	/// <summary>
	/// Owns the alert queue and the currently shown popup. Most display work runs on the AceBar's
	/// UI thread, so any call from another thread is re-posted there with BeginInvoke.
	/// </summary>
	public class DesktopAlertManager : IDisposable
	{
		public event EventHandler SubjectLinkClicked;
		public event EventHandler SourceLinkClicked;

		/// <summary>
		/// Ordered from highest to lowest Level, with equal levels kept in arrival order. It
		/// excludes the alert currently on screen and is locked with TimedLock for queue changes.
		/// </summary>
		private List<DesktopAlertInfo> m_AlertsQueue = new List<DesktopAlertInfo>();
		/// <summary>
		/// Popup for the queued alerts. Its AlertInfo is swapped in place when the user advances to
		/// the next alert.
		/// </summary>
		private DesktopAlert m_DesktopAlert;
		/// <summary>
		/// Non-null only while the modal edit popup from Edit is open. While it is set, Show does
		/// nothing.
		/// </summary>
		private DesktopAlert m_EditDesktopAlert;
		private DesktopAlertBehaviour m_Behaviour = new DesktopAlertBehaviour();
		private Timer m_CheckAlertsQueueTimer = new Timer { Interval = 200 };
		/// <summary>
		/// Set by the close button outside wait-for-OK mode. When the window finishes closing, the
		/// whole queue is discarded instead of showing the next alert.
		/// </summary>
		private bool m_CloseAndClear;
		/// <summary>
		/// Static, so it is shared by every manager instance. It counts open wait-for-OK popups,
		/// and the application windows are re-enabled only when it drops below 1.
		/// </summary>
		private static int m_WaitingForOkCounter;
		private ShowNewDesktopAlertDelegate m_ShowNewDesktopAlertDelegate;
		private UpdateWaitingcounterDelegate m_UpdateWaitingcounterDelegate;
		private MoveToNextMessageDelegate m_MoveToNextMessageDelegate;
		private AceControlBase m_Owner;
		private MziFrameWin m_MessagesFrameWin;
		/// <summary>
		/// Where the last popup was when it closed. GetLocation reuses it for the next popup if it
		/// still fits on a screen.
		/// </summary>
		public Point OldLocation { get; set; }

		public DesktopAlertManager(AceControlBase owner)
		{
			m_ShowNewDesktopAlertDelegate = new ShowNewDesktopAlertDelegate(this.ShowNewDesktopAlert);
			m_UpdateWaitingcounterDelegate = new UpdateWaitingcounterDelegate(this.UpdateWaitingCounter);
			m_MoveToNextMessageDelegate = new MoveToNextMessageDelegate(this.MoveToNextMessage);
			m_Owner = owner;
			m_CheckAlertsQueueTimer.Tick += new EventHandler(this.HandleCheckAlertsQueueTimerTick);
			m_CheckAlertsQueueTimer.Start();
		}

		public void Delete()
		{
			Delete(false);
		}

		/// <summary>
		/// Only queued alerts are marked read here, not the one on screen, which is force-closed
		/// after the lock is released.
		/// </summary>
		public void Delete(bool markAsRead)
		{
			using (TimedLock.Lock(m_AlertsQueue))
			{
				if (markAsRead)
				{
					foreach (DesktopAlertInfo alert in m_AlertsQueue)
					{
						alert.MarkAsRead();
					}
				}
				m_AlertsQueue.Clear();
			}

			if (m_DesktopAlert != null) m_DesktopAlert.ForceClose();
		}

		public void AddAlert(DesktopAlertInfo alert)
		{
			// Returns without queuing or playing a sound when the alert is null, the application
			// is in silent mode, or desktop alerts are turned off in the options.
			if (alert == null || AceBase.Application.SilentMode|| (AceBase.Application.Options as AceApplicationOptions).ShowDesktopAlerts==false) return;
			using (TimedLock.Lock(m_AlertsQueue))
			{
				// the is some message waiting to be shown - ignore the new message
				if (ContainsSimilarInQueue(alert)) return;

				// Skips a message that is already being shown. This check compares the
				// LanralinMessage, whereas the queue check above compares displayed content.
				if (m_DesktopAlert != null && !m_DesktopAlert.IsDisposed && !m_DesktopAlert.Disposing)
				{
					var a = alert.UserObject as LanralinMessage;
					if (a != null)
						if (a.Equals(m_DesktopAlert.AlertInfo.UserObject as LanralinMessage)) return; // this message is already shown!
				}
				EnqueueAlert(alert);
			}
			if (Behaviour.PlaySound) System.Media.SystemSounds.Asterisk.Play();
		}

		/// <summary>
		/// Called from the queue timer and after a window closes. A live popup is never replaced
		/// here, except to let a critical alert take its place. Otherwise only its waiting count is
		/// refreshed.
		/// </summary>
		private void Show()
		{
			if (MziGui.Application.SuspendDesktopAlerts == true || m_AlertsQueue.Count == 0 || m_EditDesktopAlert != null) return;
			if (m_DesktopAlert != null && !m_DesktopAlert.IsDisposed && !m_DesktopAlert.Disposing)
			{
				var activeMsg = m_DesktopAlert.AlertInfo.UserObject as LanralinMessage;
				if (activeMsg != null && activeMsg.Level != LanralinMessageLevel.Critical)
				{
					bool criticalMsgFound = false;
					using (TimedLock.Lock(m_AlertsQueue))
					{
						var firstMsg = m_AlertsQueue[0].UserObject as LanralinMessage;
						if (firstMsg!=null && firstMsg.Level == LanralinMessageLevel.Critical)
						{
							criticalMsgFound = true;
							// Puts the displaced alert right after the critical head. After
							// MoveToNextMessage pops the head, the displaced alert is next in line
							// again instead of being lost.
							m_AlertsQueue.Insert(1, m_DesktopAlert.AlertInfo);
						}
					}

					if (criticalMsgFound)
					{
						MoveToNextMessage();
						return;
					}
				}
				UpdateWaitingCounter();
				return;
			}
			DesktopAlertInfo alertToShow;
			int waiting;
			if (PopAlert(out alertToShow, out waiting)) ShowNewDesktopAlert(alertToShow, waiting);
		}

		#region Delegate actions
		private delegate void UpdateWaitingcounterDelegate();
		private void UpdateWaitingCounter()
		{
			if (MziGui.Application.AceBar.InvokeRequired)
			{
				MziGui.Application.AceBar.BeginInvoke(m_UpdateWaitingcounterDelegate);
				return;
			}
			// The count excludes the alert on screen, because PopAlert has already removed it.
			m_DesktopAlert.Waiting = m_AlertsQueue.Count;
		}
		#endregion

		private bool ContainsSimilarInQueue(DesktopAlertInfo alert)
		{
			DesktopAlertInfo found;
			using (TimedLock.Lock(m_AlertsQueue))
			{
				found = m_AlertsQueue.Find(a => alert.IsLike(a));
			}
			return (found != null);
		}

		/// <summary>
		/// Scans from the tail and inserts after the last alert whose Level is at least the new
		/// one. Example: with levels [3,2,1], a new 2 fails at 1, matches the 2 and goes to index
		/// 2, giving [3,2,new 2,1]. The method returns the insertion index.
		/// </summary>
		private int EnqueueAlert(DesktopAlertInfo newAlert)
		{
			if (m_AlertsQueue.Count == 0)
			{
				m_AlertsQueue.Add(newAlert);
				return 0;
			}

			for (int i = m_AlertsQueue.Count - 1; i >= 0; i--)
			{
				if (newAlert.Level <= m_AlertsQueue[i].Level)
				{
					m_AlertsQueue.Insert(i + 1, newAlert);
					return i + 1;
				}
			}

			// Reached only when every queued alert has a lower Level, so the new alert goes to the
			// front.
			m_AlertsQueue.Insert(0, newAlert);
			return 0;
		}

		/// <summary>
		/// Removes only a queued alert. The alert currently on screen is left alone.
		/// </summary>
		public void RemoveAlert(LanralinMessage message)
		{
			using (TimedLock.Lock(m_AlertsQueue))
			{
				int index = FindAlert(message);
				if (index == -1 || index >= m_AlertsQueue.Count) return;
				m_AlertsQueue.RemoveAt(index);
			}
		}

		private int FindAlert(LanralinMessage message)
		{
			if (message == null) return -1;

			int currentIndex = 0;
			foreach (DesktopAlertInfo alert in m_AlertsQueue)
			{
				if (message.Equals(alert.UserObject as LanralinMessage))
				{
					return currentIndex;
				}

				currentIndex++;
			}
			return -1;
		}

		private void RegisterToEvents(DesktopAlert da)
		{
			da.Closed += new EventHandler(this.HandleDesktopAlertClosed);
			da.CloseClicked += new EventHandler(this.HandleDesktopAlertCloseClicked);
			da.SubjectLinkClicked += new EventHandler(this.HandleSubjectLinkClicked);
			da.SourceLinkClicked += new EventHandler(this.HandleSourceLinkClicked);
			da.TimedOut += new EventHandler(this.HandleDesktopAlertTimedOut);
			da.ForwardClicked += new EventHandler(this.HandleDesktopAlertForwardClicked);
			da.OkClicked += new EventHandler(this.HandleDesktopAlertOkClicked);
		}

		/// <summary>
		/// Returns OldLocation only if a screen holds the whole alert rectangle there. Otherwise it
		/// uses the last screen containing OldLocation's corner, or else the AceBar's screen, and
		/// places the popup at the bottom-right of the working area. Example: a working area ending
		/// at 1920, 1040 with a 400x100 alert gives 1520, 940.
		/// </summary>
		private Point GetLocation()
		{
			Screen screen = null;

			if (OldLocation != Point.Empty)
			{
				foreach (Screen s in Screen.AllScreens)
				{
					if (s.Bounds.Contains(new Rectangle(OldLocation, DesktopAlert.AlertSize)))return OldLocation;
					if (s.Bounds.Contains(OldLocation)) screen = s;
				}
			}

			if (screen == null) screen = Screen.AllScreens[MziGui.Application.AceBar.GetScreenId()];

			int x = screen.WorkingArea.Right - DesktopAlert.AlertSize.Width;
			int y = screen.WorkingArea.Bottom - DesktopAlert.AlertSize.Height;
			return new Point(x, y);

		}

		#region Delegates
		private delegate void ShowNewDesktopAlertDelegate(DesktopAlertInfo alertToShow, int waiting);
		private void ShowNewDesktopAlert(DesktopAlertInfo alertToShow, int waiting)
		{
			if (MziGui.Application.AceBar.InvokeRequired)
			{
				MziGui.Application.AceBar.BeginInvoke(m_ShowNewDesktopAlertDelegate, new object[] { alertToShow, waiting });
				return;
			}
			// Only one queue popup exists at a time, so any earlier one is closed and disposed
			// before the new one is created.
			if (m_DesktopAlert != null)
			{
				if (!m_DesktopAlert.Disposing && !m_DesktopAlert.IsDisposed)
				{
					m_DesktopAlert.Close();
					m_DesktopAlert.Dispose();
				}
				m_DesktopAlert = null;
			}

			m_DesktopAlert = new DesktopAlert(m_Owner, this, Behaviour.FadeOut, !Behaviour.WaitForOk);
			m_DesktopAlert.StartOpacity = 99;

			RegisterToEvents(m_DesktopAlert);

			m_CloseAndClear = false;
			m_DesktopAlert.AlertInfo = alertToShow;
			m_DesktopAlert.Waiting = waiting;
			m_DesktopAlert.Location = GetLocation();

			// Wait-for-OK mode keeps the popup topmost and owned by the AceBar, and disables every
			// notebook window and the AceBar until HandleDesktopAlertFormClosed re-enables them.
			if (Behaviour.WaitForOk)
			{
				m_DesktopAlert.Visible = false;
				m_WaitingForOkCounter++;
				m_DesktopAlert.TopMost = true;
				m_DesktopAlert.FormClosed += new FormClosedEventHandler(HandleDesktopAlertFormClosed);
				m_DesktopAlert.Show(MziGui.Application.AceBar);
				foreach (MziNotebook wnd in MziGui.Application.WindowCollection)
				{
					wnd.Enabled = false;
				}
				MziGui.Application.AceBar.Enabled = false;
				return;
			}
			// Outside wait-for-OK mode, the popup appears without taking focus.
			m_DesktopAlert.ShowWithoutActivate();

		}
		#endregion

		#region Delegates
		private delegate void MoveToNextMessageDelegate();
		/// <summary>
		/// Reuses the open window rather than creating a new one. It shows the next queued alert
		/// or, when the queue is empty, force-closes the window. It does nothing if no live popup
		/// exists.
		/// </summary>
		private void MoveToNextMessage()
		{
			if (m_DesktopAlert == null || m_DesktopAlert.Disposing || m_DesktopAlert.IsDisposed)
				return;

			if (MziGui.Application.AceBar.InvokeRequired)
			{
				MziGui.Application.AceBar.BeginInvoke(m_MoveToNextMessageDelegate);
				return;
			}
			DesktopAlertInfo alertToShow;
			int waiting;
			if (PopAlert(out alertToShow, out waiting))
			{
				m_DesktopAlert.AlertInfo = alertToShow;
				m_DesktopAlert.Waiting = waiting;
				return;
			}


			if (m_AlertsQueue.Count == 0)
			{
				m_DesktopAlert.ForceClose();
			}
		} 
		#endregion

		/// <summary>
		/// Opens the edit popup modally with the current Behaviour, after clearing the queue and
		/// closing any alert. Queued display stays suspended until the dialog returns. A second
		/// call while the dialog is open returns Cancel.
		/// </summary>
		public DialogResult Edit()
		{
			if (m_EditDesktopAlert != null) return DialogResult.Cancel;

			Delete();
			MziGui.Application.SuspendDesktopAlerts = true;
			m_EditDesktopAlert = new DesktopAlert(m_Owner, this, Behaviour);
			m_EditDesktopAlert.Location = GetLocation();
			m_EditDesktopAlert.Closed += new EventHandler(this.HandleDesktopAlertClosed);
			DialogResult result = m_EditDesktopAlert.ShowDialog();
			MziGui.Application.SuspendDesktopAlerts = false;
			return result;

		}

		#region Properties
		public DesktopAlertBehaviour Behaviour
		{
			get { return m_Behaviour; }
			set { m_Behaviour = value; }
		}

		public DesktopAlert ActiveAlert {
			get { return m_DesktopAlert; }
		}
		#endregion

		/// <summary>
		/// Collects the shown message and all queued messages, clears everything, then opens the
		/// whole list in the web browser control outside the lock.
		/// </summary>
		internal void OpenAllMessages()
		{
			if (m_AlertsQueue == null || m_AlertsQueue.Count == 0) return;
			List<LanralinMessage> messages = new List<LanralinMessage>();
			using (TimedLock.Lock(m_AlertsQueue))
			{
				if (m_DesktopAlert != null)
				{
					var m = m_DesktopAlert.AlertInfo.UserObject as LanralinMessage;
					if (m != null)
						messages.Add(m);
				}
				foreach (DesktopAlertInfo dai in m_AlertsQueue)
				{
					var m = dai.UserObject as LanralinMessage;
					if (m!=null)
						messages.Add(m);
				}
				Delete();
			}
			WebBrowserControl.Show(messages);
		}

		#region Events

		private void HandleDesktopAlertFormClosed(object sender, FormClosedEventArgs e)
		{
			m_WaitingForOkCounter--;
			if (m_WaitingForOkCounter < 1)
			{
				foreach (MziNotebook wnd in MziGui.Application.WindowCollection)
				{
					wnd.Enabled = true;
				}
				MziGui.Application.AceBar.Enabled = true;
			}
		}

		/// <summary>
		/// In wait-for-OK mode, OK marks the shown alert read before advancing. Otherwise it only
		/// advances.
		/// </summary>
		private void HandleDesktopAlertOkClicked(object sender, EventArgs e)
		{
			if (!(sender is DesktopAlert))
				return;
			if (Behaviour.WaitForOk) ((DesktopAlert)sender).MarkAsRead();


			MoveToNextMessage();
		}

		private void HandleDesktopAlertForwardClicked(object sender, EventArgs e)
		{
			if (!(sender is DesktopAlert))
				return;
			if (Behaviour.WaitForOk) ((DesktopAlert)sender).MarkAsRead();

			MoveToNextMessage();
		}

		/// <summary>
		/// Removes the head of the queue. waiting is the number of alerts left after the removal,
		/// for example 0 when the queue held one alert. On an empty queue the method returns false,
		/// with alert null and waiting -1.
		/// </summary>
		private bool PopAlert(out DesktopAlertInfo alert, out int waiting)
		{
			alert = null;
			waiting = -1;
			using (TimedLock.Lock(m_AlertsQueue))
			{
				if (m_AlertsQueue.Count == 0)
					return false;

				alert = m_AlertsQueue[0];
				m_AlertsQueue.RemoveAt(0);
				waiting = m_AlertsQueue.Count;
			}
			return true;
		}

		/// <summary>
		/// Records the position, then defers cleanup to a 1 ms timer tick so that it runs after
		/// this Closed handler has returned.
		/// </summary>
		private void HandleDesktopAlertClosed(object sender, EventArgs e)
		{
			DesktopAlert da = sender as DesktopAlert;
			if (da == null) return;
			OldLocation = da.Location;
			var t = new Timer { Interval = 1 };
			t.Tick += HandleAfterDesktopAlertClosed;
			t.Tag = da;
			t.Start();
		}

		/// <summary>
		/// One-shot handler: the timer is stopped, unsubscribed and disposed before any work is
		/// done.
		/// </summary>
		private void HandleAfterDesktopAlertClosed(object sender, EventArgs e)
		{
			var t = sender as Timer;
			if (t == null)
				return;

			t.Stop();
			t.Tick -= HandleAfterDesktopAlertClosed;
			var da = t.Tag as DesktopAlert;
			t.Dispose();
			if (da == null)
				return;

			using (TimedLock.Lock(m_AlertsQueue))
			{
				// A close-button close discards all queued alerts and returns at once, so no next
				// alert is shown from here.
				if (m_CloseAndClear)
				{
					m_AlertsQueue.Clear();
					m_CloseAndClear = false;
					return;
				}
			}

			if (ReferenceEquals(da, m_EditDesktopAlert))
				m_EditDesktopAlert = null;

			if (ReferenceEquals(da, m_DesktopAlert))
				m_DesktopAlert = null;

			if (m_AlertsQueue.Count > 0)
				Show();
		}

		private void HandleDesktopAlertTimedOut(object sender, EventArgs e)
		{
		}

		private void HandleSubjectLinkClicked(object sender, EventArgs e)
		{
			DesktopAlert da = sender as DesktopAlert;
			if (da == null) return;

			// The message is read before ForceClose, and then opened in the shared messages frame
			// window. If none exists, a new one is created, and later messages are added to its
			// splitter panel.
			LanralinMessage msg = da.AlertInfo.UserObject as LanralinMessage;
			da.ForceClose();
			if (msg!=null)
			{
				if (MessagesFrameWin == null)
				{
					WebBrowserControl control = WebBrowserControl.Show(msg);
					MessagesFrameWin = MziFrameWin.GetAceFrameWin(control);
				}
				else
				{
					WebBrowserControl wb = new WebBrowserControl();
					MessagesFrameWin.MziSplitterPanel.AddControl(wb);
					wb.NavigateTo(msg);
				}
			}
			if (SubjectLinkClicked != null)
				SubjectLinkClicked(sender, EventArgs.Empty);
		}

		private void HandleSourceLinkClicked(object sender, EventArgs e)
		{
			MziGui.MaximizeMziControl(m_Owner, MaximizeType.WithDivider);
			Delete();
			if (SourceLinkClicked != null)
				SourceLinkClicked(sender, EventArgs.Empty);
		}

		/// <summary>
		/// Outside wait-for-OK mode, this only sets the clear flag, and the queue is cleared once
		/// the window has closed. In wait-for-OK mode, it marks the alert read unless it is the
		/// edit popup.
		/// </summary>
		private void HandleDesktopAlertCloseClicked(object sender, EventArgs e)
		{
			if (!Behaviour.WaitForOk)
			{
				m_CloseAndClear = true;
				return;
			}
			var da = sender as DesktopAlert;
			if (da == null || ReferenceEquals(da, m_EditDesktopAlert)) return;
			da.MarkAsRead();
		}

		/// <summary>
		/// Polls the queue. Each tick with queued alerts retries Show, which also covers alerts
		/// added while display was suspended.
		/// </summary>
		private void HandleCheckAlertsQueueTimerTick(object sender, EventArgs e)
		{
			if (m_AlertsQueue.Count == 0)
				return;
			Show();
		}

		private void HandleMessagesFrameWinClosed(object sender, EventArgs e)
		{
			MessagesFrameWin = null;
		}
		#endregion

		#region MessagesFrameWin
		/// <summary>
		/// The setter moves the Closed subscription from the old window to the new one. When the
		/// window closes, the field is reset to null, so the next subject click creates a fresh
		/// window.
		/// </summary>
		private MziFrameWin MessagesFrameWin
		{
			get { return m_MessagesFrameWin; }
			set
			{
				if (ReferenceEquals(m_MessagesFrameWin, value))
					return;
				if (m_MessagesFrameWin!=null)
				{
					m_MessagesFrameWin.Closed -= HandleMessagesFrameWinClosed;
				}
				m_MessagesFrameWin = value;
				if (m_MessagesFrameWin != null)
				{
					m_MessagesFrameWin.PlsCloseAll = true;
					m_MessagesFrameWin.Closed += HandleMessagesFrameWinClosed;
				}
			}
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Stops the polling timer before clearing the queue and closing the popup, so no tick can
		/// show a new alert during disposal.
		/// </summary>
		public void Dispose()
		{
			m_CheckAlertsQueueTimer.Tick -= new EventHandler(this.HandleCheckAlertsQueueTimerTick);
			m_CheckAlertsQueueTimer.Stop();
			m_CheckAlertsQueueTimer.Dispose();
			Delete();
		}
		#endregion
	}

	/// <summary>
	/// Stores the popup settings on the properties marked Saveable. The default constructor gives
	/// no sound, no wait-for-OK and fade-out on.
	/// </summary>
	[SaveAsElement]
	public class DesktopAlertBehaviour : MziObjectNoId
	{
		public DesktopAlertBehaviour(bool playSound, bool waitForOk, bool fadeOut)
		{
			PlaySound = playSound;
			WaitForOk = waitForOk;
			FadeOut = fadeOut;
		}

		public DesktopAlertBehaviour()
			: this(false, false, true)
		{
		}

		[Saveable]
		public bool PlaySound { get; set; }

		[Saveable]
		public bool WaitForOk { get; set; }

		[Saveable]
		public bool FadeOut { get; set; }
	}
}
