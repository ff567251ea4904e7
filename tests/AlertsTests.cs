/*
 * Exercises the program's alert screens end to end on the test thread, which is also the UI
 * thread. AlertUi waits by pumping the message loop with DoEvents. It answers forms from a Windows
 * Forms timer that keeps ticking inside modal loops, and it uses reflection to read private fields
 * and call non-public handlers. Each test starts the shared program with App.Start and wraps the
 * actions that open dialogs in a using block around OnForms, so the timer stops when the block
 * ends. Message boxes are clicked on their first button, and their label texts are collected so
 * the tests can check how many appeared and what they said.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Lanralin.Core;
using Lanralin.CoreClient;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	/// <summary>
	/// Pumps the UI thread; answers the modal windows that open meanwhile.
	/// </summary>
	static class AlertUi
	{
		/// <summary>
		/// Checks cond first, so a condition that already holds returns true without pumping. After
		/// that it pumps and sleeps about 20 ms per round, and gives up with false once more than
		/// ms have passed; the 10000 ms default allows roughly 500 rounds.
		/// </summary>
		public static bool Until(Func<bool> cond, int ms = 10000)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!cond())
			{
				if (sw.ElapsedMilliseconds > ms)
					return false;
				// The test blocks the UI thread while it waits, so without this call no timer
				// tick, posted BeginInvoke or form event would run.
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return true;
		}

		public static void Pump(int ms)
		{
			// A condition that never holds turns Until into a fixed wait that still processes
			// messages; the false it returns is ignored.
			Until(() => false, ms);
		}

		/// <summary>
		/// Until disposed, every shown form is offered once to the handler (which says whether it
		/// took it); a message box is answered with its first button and its text kept.
		/// </summary>
		public static IDisposable OnForms(List<string> messages, Func<Form, bool> handler)
		{
			// Only forms that were handled go into seen. A form the handler declines is offered
			// again on every tick until the handler takes it.
			var seen = new HashSet<Form>();
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				// The snapshot is needed because clicking a button or closing a form inside the
				// loop changes OpenForms while it is being enumerated.
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (!f.Visible || seen.Contains(f))
						continue;
					// Message boxes are matched by their runtime type name alone and never reach
					// the handler.
					if (f.GetType().Name == "MessageForm")
					{
						seen.Add(f);
						messages.Add(string.Join(" ", All<Label>(f).Select(l => l.Text)));
						All<Button>(f).First().PerformClick();
					}
					else if (handler != null && handler(f))
						seen.Add(f);
				}
			};
			timer.Start();
			// Disposing the returned timer stops its ticks, which ends the answering at the close
			// of the caller's using block.
			return timer;
		}

		/// <summary>
		/// Searches depth first in Controls order, and also searches inside a match, so nested
		/// matches are yielded as well.
		/// </summary>
		public static IEnumerable<T> All<T>(Control c) where T : Control
		{
			foreach (Control x in c.Controls)
			{
				if (x is T)
					yield return (T)x;
				foreach (T y in All<T>(x))
					yield return y;
			}
		}

		/// <summary>
		/// Only fields declared on the runtime type itself are searched; a field declared on a base
		/// class is not found here.
		/// </summary>
		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(o);
		}

		/// <summary>
		/// Walks from the runtime type up through its base types. Because of DeclaredOnly, the most
		/// derived declaration of the non-public method wins, and args must match its parameters.
		/// </summary>
		public static void Call(object o, string name, params object[] args)
		{
			Type t = o.GetType();
			MethodInfo m = null;
			for (; m == null && t != null; t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			m.Invoke(o, args);
		}
	}

	public class AlertsTests
	{
		static Lanralin.CoreServer.CoreServer Core
		{
			// Each read opens a new connection to the core server on this machine.
			get { return Lanralin.CoreServer.CoreServerHost.Open("localhost"); }
		}

		static Alert Find(string item, string template)
		{
			// Gives null when the item has no alert of that template and throws when it has more
			// than one.
			return CoreClient.Instance.GetAlerts(item, false).SingleOrDefault(a => a.TemplateInfo.Name == template);
		}

		static AlertEditor OpenEditor(string item, int id)
		{
			AlertActionPerformer.Instance.OpenEditor(item, id, null);
			// Single needs exactly one visible editor for the item, so an earlier editor for the
			// same item must be gone.
			return MziControlHelper.GetVisibleControls("AlertEditor").Cast<AlertEditor>().Single(e => e.ItemId == item);
		}

		/// <summary>
		/// Types into the editor's number parameter and leaves it, as the user does, then saves.
		/// </summary>
		static void EnterAndSave(AlertEditor ed, string text)
		{
			AceParamDecimalCtrl ctrl = AlertUi.All<AceParamDecimalCtrl>(ed).Single();
			// Setting Text alone does not commit the number. The validated handler called next is
			// what leaving the box would run, and it must happen before Save.
			AlertUi.Field<TextBox>(ctrl, "m_TextBox").Text = text;
			AlertUi.Call(ctrl, "OnValidated", EventArgs.Empty);
			AlertUi.Field<Button>(ed, "m_ButtonSave").PerformClick();
		}

		[Fact]
		public void AlertEditorCreatesAnAlertFromATemplateAndModifiesIt()
		{
			App.Start();
			var msgs = new List<string>();
			using (AlertUi.OnForms(msgs, f =>
			{
				// AlertAndAlert opens from the editor's And button; its first entry is checked and
				// its button is clicked.
				if (f is AlertAndAlert)
				{
					AlertUi.Field<CheckedListBox>(f, "m_CheckedListBox").SetItemChecked(0, true);
					AlertUi.Field<Button>(f, "button1").PerformClick();
					// If the button left no OK result, the form is closed so that the modal loop
					// still returns.
					if (f.DialogResult != DialogResult.OK)
						f.Close();
					return true;
				}
				if (!(f is AlertTemplatesDialog))
					return false;
				// The template dialog is answered with the "change" template, which sets the
				// parameters the editor shows.
				AlertUi.Field<ListBox>(f, "m_ListBox").SelectedValue = "change";
				AlertUi.Field<Button>(f, "m_BtnOk").PerformClick();
				return true;
			}))
			{
				// With id 0 the editor starts from the template dialog that the handler above
				// answers; later the stored id reopens the saved alert.
				AlertEditor ed = OpenEditor("604611", 0);
				Assert.True(AlertUi.Until(() => AlertUi.All<AceParamDecimalCtrl>(ed).Any()));
				Assert.Single(AlertUi.All<AceParamFieldCtrl>(ed));
				EnterAndSave(ed, "3");
				// Saving shows one message box, and its collected text is the first entry of msgs.
				Assert.True(AlertUi.Until(() => msgs.Count == 1));
				Assert.Contains("התראה חדשה", msgs[0]);
				Alert created = Find("604611", "change");
				// The value is read back from the core through Find, not from the editor.
				Assert.Equal(3.0, created.GetParam("pct").NumericValue);

				ed = OpenEditor("604611", created.Id);
				Assert.True(AlertUi.Until(() => AlertUi.All<AceParamDecimalCtrl>(ed).Any()));
				// The handler is called directly; the AlertAndAlert answer above checks one entry,
				// so exactly one linked id is added.
				AlertUi.Call(ed, "buttonAnd_Click", null, EventArgs.Empty);
				Assert.Single(AlertUi.Field<Alert>(ed, "m_CurrentAlert").AndAlertsIds);
				EnterAndSave(ed, "4");
				Assert.True(AlertUi.Until(() => msgs.Count == 2));
				Assert.Contains("התראה התעדכנה", msgs[1]);
				Assert.Equal(4.0, Find("604611", "change").GetParam("pct").NumericValue);
				// Null is the success result expected from DeleteAlert.
				Assert.Null(CoreClient.Instance.DeleteAlert(created.Id));
			}
		}

		/// <summary>
		/// AlertEditor opened from the main window's Controls menu with no item: cancelling its
		/// template dialog once closes the editor, and the program goes on.
		/// </summary>
		[Fact]
		public void ACancelledTemplateDialogClosesTheEditorFromTheMenuAndNotTheProgram()
		{
			XMziBar bar = App.Start();
			// The first top-level menu item is taken as the Controls menu.
			var controls = (ToolStripMenuItem)bar.MainMenuStrip.Items[0];
			string name = AceControlsManager.Instance.GetMziControlDescription(typeof(AlertEditor)).Name;
			var before = MziControlHelper.GetVisibleControls("AlertEditor");
			int asked = 0;
			using (AlertUi.OnForms(new List<string>(), f =>
			{
				if (!(f is AlertTemplatesDialog))
					return false;
				asked++;
				// Setting DialogResult on a modal form closes it, and the dialog returns Cancel.
				f.DialogResult = DialogResult.Cancel;
				return true;
			}))
			{
				controls.DropDownItems.Cast<ToolStripItem>().First(i => i.Text.EndsWith(": " + name)).PerformClick();
				// Passes once every visible alert editor is one that was open before the click.
				Assert.True(AlertUi.Until(() => MziControlHelper.GetVisibleControls("AlertEditor").All(before.Contains)));
			}
			// The template dialog was shown once and not offered again after the cancel.
			Assert.Equal(1, asked);
			Assert.False(bar.IsDisposed);
		}

		[Fact]
		public void ANumberParameterOutOfRangeOrEmptyIsRefusedWithItsMessage()
		{
			App.Start();
			Alert alert = CoreClient.Instance.CreateAlert("change", "604611");
			var ctrl = new AceParamDecimalCtrl(alert.GetParam("pct"));
			ctrl.SetAlertParam(alert.GetParam("pct"));
			TextBox box = AlertUi.Field<TextBox>(ctrl, "m_TextBox");
			var msgs = new List<string>();
			using (AlertUi.OnForms(msgs, null))
			{
				// "150" is out of range, while "" and "abc" are not numbers. Each of these three
				// sets e.Cancel and shows one message, and only "50" passes.
				foreach (string text in new[] { "150", "", "abc", "50" })
				{
					box.Text = text;
					var e = new CancelEventArgs();
					AlertUi.Call(ctrl, "m_TextBox_Validating", box, e);
					Assert.Equal(text != "50", e.Cancel);
				}
			}
			Assert.Equal(3, msgs.Count);
			Assert.Contains("לתחום המוגדר", msgs[0]);
			Assert.Contains("אינו מספר חוקי", msgs[1]);
			Assert.Contains("אינו מספר חוקי", msgs[2]);
			// Only the accepted text reaches the parameter.
			Assert.Equal(50.0, alert.GetParam("pct").NumericValue);
		}

		static Alert CreateLevelAlert(string item, double limit)
		{
			Alert al = CoreClient.Instance.CreateAlert("price_level", item);
			// UpdStatus.IsNew makes ModifyAlert store the alert, which is sent as its XML text.
			// The alert is then read back from the core so the caller gets the stored Id.
			al.GetParam("limit").Value = limit;
			al.UpdStatus = UpdStatus.IsNew;
			Assert.Null(CoreClient.Instance.ModifyAlert(al.GetAsXmlElement(new XmlDocument()).OuterXml));
			return Find(item, "price_level");
		}

		[Fact]
		public void AFiredAlertReachesThePerformerAndIsPausedFromItsDialog()
		{
			App.Start();
			Alert alert = CreateLevelAlert("662577", 3600);
			AlertsOccuredDailog shown = null;
			List<string> listed = null;
			var msgs = new List<string>();
			using (AlertUi.OnForms(msgs, f =>
			{
				if (!(f is AlertsOccuredDailog))
					return false;
				shown = (AlertsOccuredDailog)f;
				CheckedListBox list = AlertUi.Field<CheckedListBox>(f, "m_MainListBox");
				listed = list.Items.Cast<AlertToShow>().Select(a => a.Id + ":" + a.Message).ToList();
				// Index 1 picks the second pause length, and the button applies it.
				AlertUi.Field<ComboBox>(f, "m_PauseTimeComboBox").SelectedIndex = 1;
				AlertUi.Field<Button>(f, "m_BtnDoForMarked").PerformClick();
				return true;
			}))
			{
				// This moves 662577's last value to 3650, over the 3600 limit; the end of the test
				// sets it back to 3520.
				Assert.Null(Core.SetValue("662577", "last", 3650.0, null));
				Assert.True(AlertUi.Until(() => shown != null && !shown.Visible));
			}
			Assert.Contains(listed, s => s.StartsWith(alert.Id + ":"));
			// A positive remaining time means the alert is paused.
			Assert.True(AlertActionPerformer.Instance.GetTimeToDisplay(alert.Id) > TimeSpan.Zero);
			// The next polls bring nothing new; the pause stays.
			AlertUi.Pump(2500);
			Assert.True(AlertActionPerformer.Instance.GetTimeToDisplay(alert.Id) > TimeSpan.Zero);

			var log = (AlertsOccuredLogList)MziControlHelper.OpenFloating(typeof(AlertsOccuredLogList));
			ListBox logList = AlertUi.Field<ListBox>(log, "m_MainListBox");
			Assert.True(AlertUi.Until(() => logList.Items.Cast<AlertToShow>().Any(a => a.Id == alert.Id)));
			AlertUi.Pump(2500);
			// After two more seconds of pumping the log still lists the alert.
			Assert.Contains(logList.Items.Cast<AlertToShow>(), a => a.Id == alert.Id);
			log.FindForm().Close();

			// The pause, the alert and the changed value are undone, so later tests see the item
			// as it was.
			AlertActionPerformer.Instance.ClearPauseDisplay(null);
			Assert.Null(CoreClient.Instance.DeleteAlert(alert.Id));
			Core.SetValue("662577", "last", 3520.0, null);
		}

		[Fact]
		public void AlertsGridPausesResumesAndDeletesAnAlert()
		{
			App.Start();
			Alert alert = CreateLevelAlert("691212", 2500);
			var grid = (AlertsGrid)MziControlHelper.OpenFloating(typeof(AlertsGrid));
			var gridEx = AlertUi.Field<Janus.Windows.GridEX.GridEX>(grid, "m_GridEX");
			// The index is looked up again on each call because the grid rebuilds its rows; it is
			// -1 once the alert is gone.
			Func<int> row = () => Array.FindIndex(gridEx.GetRows(), r => ((Alert)r.DataRow).Id == alert.Id);
			Assert.True(AlertUi.Until(() => gridEx.GetRows() != null && row() >= 0));
			gridEx.MoveToRowIndex(row());

			// A right click in the grid opens the grid's own menu, not the control's as well.
			AlertUi.Call(gridEx, "OnMouseClick", new MouseEventArgs(MouseButtons.Right, 1, 5, 30, 0));
			AlertUi.Pump(300);
			ContextMenuStrip generic = AlertUi.Field<ContextMenuStrip>(LanralinMenuManager.Instance, "m_Opened");
			Assert.True(generic == null || !generic.Visible);
			// The menu's Opening handler is called directly; it sets which items are available for
			// the current row.
			AlertUi.Call(grid, "contextMenuStrip1_Opening", null, new CancelEventArgs());

			AlertUi.Field<ToolStripMenuItem>(grid, "tsMenuItemDelayChecked").DropDownItems[0].PerformClick();
			Assert.True(AlertActionPerformer.Instance.GetTimeToDisplay(alert.Id) > TimeSpan.Zero);
			// The row shows a wait time instead of the text for an immediate display.
			Assert.True(AlertUi.Until(() => row() >= 0 && (string)gridEx.GetRows()[row()].Cells["TimeToNextDisplay"].Value != "מיידי"));
			// Opened again on the paused alert, the menu offers the resume item.
			gridEx.MoveToRowIndex(row());
			AlertUi.Call(grid, "contextMenuStrip1_Opening", null, new CancelEventArgs());
			Assert.True(AlertUi.Field<ToolStripMenuItem>(grid, "tsMenuItemDelayRemove").Available);

			AlertUi.Field<ToolStripMenuItem>(grid, "tsMenuItemDelayRemove").PerformClick();
			Assert.Equal(TimeSpan.Zero, AlertActionPerformer.Instance.GetTimeToDisplay(alert.Id));

			var msgs = new List<string>();
			using (AlertUi.OnForms(msgs, null))
			{
				gridEx.MoveToRowIndex(row());
				// The confirmation box runs its own modal loop, where the timer clicks its first
				// button, so PerformClick returns once it is answered.
				AlertUi.Field<ToolStripMenuItem>(grid, "tsMenuItemDel").PerformClick();
			}
			Assert.Single(msgs);
			Assert.Null(CoreClient.Instance.GetAlert(alert.Id.ToString()));
			Assert.True(AlertUi.Until(() => row() < 0));
			grid.FindForm().Close();
		}
	}
}
