/*
 * Checks the two message paths. An RSS file added as a message source feeds a messages control
 * whose desktop alerts show new items one at a time, and deleting the source removes its messages.
 * Popup messages posted by the core are shown one at a time while later ones wait in a queue.
 * Checking the don't-show box turns the popup option off, and the queued message appears only
 * after popups are allowed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Lanralin.Message;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class DesktopAlertsTests
	{
		/// <summary>
		/// Each title is also the item's guid and description, so rewriting the file with an
		/// earlier title keeps that message the same and adds only the new titles.
		/// </summary>
		static string Rss(params string[] titles)
		{
			return "<rss version=\"2.0\"><channel><title>בדיקה</title>" + string.Concat(titles.Select(t =>
				"<item><guid>" + t + "</guid><title>" + t + "</title><description>" + t + "</description></item>")) + "</channel></rss>";
		}

		[Fact]
		public void NewMessagesOfAnAddedSourceComeAsDesktopAlertsAndLeaveWithTheSource()
		{
			App.Start();
			AceMessagesManager manager = AceMessagesManager.Instance;
			// Up to 15 s are allowed for the manager to become active.
			Assert.True(AlertUi.Until(() => manager.State == AceMessagesManagerState.Active, 15000));
			string file = Path.Combine(Path.GetTempPath(), "alerts-" + Guid.NewGuid().ToString("N") + ".rss");
			File.WriteAllText(file, Rss("ישנה"));
			AceMessageSource source = manager.AddSource("בדיקה", file);
			var ctrl = (AceMessagesControl)MziControlHelper.OpenFloating(typeof(AceMessagesControl));
			try
			{
				// Turning alerts on shows the settings alert; its start button says yes.
				using (AlertUi.OnForms(new List<string>(), f =>
				{
					if (!(f is DesktopAlert))
						return false;
					AlertUi.Field<Button>(f, "m_Start").PerformClick();
					return true;
				}))
					ctrl.ShowDesktopAlerts = true;
				Assert.True(ctrl.ShowDesktopAlerts);
				ctrl.Props.SourcesToShow.Add(source);
				Func<int> shown = () => AlertUi.Field<Dictionary<int, LanralinMessage>>(ctrl, "m_Messages").Count;
				// The feed starts with one item, which the control lists before any alert is
				// shown.
				Assert.True(AlertUi.Until(() => shown() == 1));

				DesktopAlertManager alerts = AlertUi.Field<DesktopAlertManager>(ctrl, "m_DAManager");
				Assert.Null(alerts.ActiveAlert);
				File.WriteAllText(file, Rss("ישנה", "ראשונה", "שנייה"));
				// The two added items give one active alert with the other waiting.
				Assert.True(AlertUi.Until(() => alerts.ActiveAlert != null && alerts.ActiveAlert.Waiting == 1));
				string first = alerts.ActiveAlert.AlertInfo.Subject;
				Assert.Contains(first, new[] { "ראשונה", "שנייה" });

				// The forward handler shows the waiting message and leaves none waiting.
				AlertUi.Call(alerts.ActiveAlert, "m_ForwardPanel_Click", null, EventArgs.Empty);
				Assert.True(AlertUi.Until(() => alerts.ActiveAlert.AlertInfo.Subject != first));
				Assert.Equal(0, alerts.ActiveAlert.Waiting);
				DesktopAlert last = alerts.ActiveAlert;
				AlertUi.Call(last, "plCroix_Click", null, EventArgs.Empty);
				Assert.True(AlertUi.Until(() => last.IsDisposed));

				// A deleted source leaves the control with its messages.
				manager.DeleteSource(source);
				Assert.Null(manager.GetMessageSource(source.Id.ToString()));
				Assert.Empty(ctrl.Props.SourcesToShow);
				Assert.Equal(0, shown());
			}
			finally
			{
				ctrl.FindForm().Close();
				// This runs even after a failed assertion, so the source and file never outlast
				// the test.
				manager.DeleteSource(source);
				File.Delete(file);
			}
		}

		[Fact]
		public void EachNewPopupMessageOfTheCoreIsShownOnceAndDontShowAgainIsKept()
		{
			App.Start();
			var core = Lanralin.CoreServer.CoreServerHost.Open("localhost");
			AcePopupManager popups = AcePopupManager.Instance;
			Func<AceMsgPopupDialog> open = () => Application.OpenForms.OfType<AceMsgPopupDialog>().FirstOrDefault(f => f.Visible);
			Func<AceMsgPopupDialog, string> text = f => AlertUi.Field<Label>(f, "m_MsgLabel").Text;
			AlertUi.Pump(1500);
			// Nothing is shown before the core posts.
			Assert.Null(open());

			core.PostMessage("2160001", "הודעה ראשונה", null);
			Assert.True(AlertUi.Until(() => open() != null));
			Assert.EndsWith("הודעה ראשונה", text(open()));
			AlertUi.Field<Button>(open(), "m_Ok").PerformClick();
			AlertUi.Pump(2500);
			Assert.Null(open());

			core.PostMessage("2160001", "הודעה שנייה", null);
			core.PostMessage("2160001", "הודעה שלישית", null);
			Assert.True(AlertUi.Until(() => open() != null));
			Assert.EndsWith("הודעה שנייה", text(open()));
			// The third message waits in the queue while the second is shown.
			Assert.Equal(1, popups.MegsInQueue);
			AlertUi.Field<CheckBox>(open(), "m_NoShowPopupMsgsChk").Checked = true;
			AlertUi.Field<Button>(open(), "m_Ok").PerformClick();
			AlertUi.Pump(1500);
			Assert.Null(open());
			Assert.False(((AceApplicationOptions)AceBase.Application.Options).ShowPopupMessages);
			// Allowing popups again releases the queued third message, although the option stays
			// off.
			popups.AllowPopup = true;
			Assert.True(AlertUi.Until(() => open() != null));
			Assert.EndsWith("הודעה שלישית", text(open()));
			open().Close();
		}
	}
}
