/*
 * Tests the options file and control layouts through the real windows. OnModal has to be armed
 * before the call that shows a dialog, because that call blocks inside the dialog's loop while the
 * helper's timer fires. Check is called afterwards to rethrow whatever the dialog action threw.
 * The option tests read values back through a fresh AceApplicationOptions, which shows what
 * reached the disk. The layout test compares saved XML after removing the parts that differ
 * between instances.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Lanralin;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	/// <summary>
	/// Drives the program's windows: acts on a dialog once the code under test shows it (inside
	/// that dialog's modal loop), within a bounded wait.
	/// </summary>
	static class Ui
	{
		/// <summary>
		/// Holds the exception from the latest OnModal action and is reset each time OnModal is
		/// armed. It is shared by all callers, so only one dialog can be watched at a time.
		/// </summary>
		static Exception s_Error;

		public static void OnModal<T>(Func<T, bool> match, Action<T> act) where T : Form
		{
			s_Error = null;
			// A Windows Forms timer ticks on the UI thread, so it keeps running while the code
			// under test sits in a modal loop.
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 100 };
			int ticks = 0;
			t.Tick += (s, e) =>
			{
				T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible && match(x));
				// Polls every 100 ms for up to 100 ticks, about ten seconds. After that the timer
				// stops and the action never runs, so a dialog that did not appear shows up only
				// through the test's own asserts.
				if (f == null && ++ticks < 100)
					return;
				t.Stop();
				t.Dispose();
				if (f == null)
					return;
				// An exception from the action is kept for Check instead of escaping the timer
				// handler.
				try { act(f); }
				catch (Exception ex) { s_Error = ex; }
				// If the action left the dialog visible without a result, the dialog is closed so
				// the blocked call can return.
				if (f.Visible && f.DialogResult == DialogResult.None)
					f.Close();
			};
			t.Start();
		}

		/// <summary>Rethrows what failed inside the dialog.</summary>
		public static void Check()
		{
			if (s_Error != null)
				throw new Exception("in dialog: " + s_Error.Message, s_Error);
		}

		public static bool Pump(Func<bool> until)
		{
			// Waits up to 2000 ms for the condition and returns whether it came true.
			return AlertUi.Until(until, 2000);
		}

		public static T Find<T>(Control c, string name) where T : Control
		{
			// Searches all descendants by name and takes the first match; throws
			// IndexOutOfRangeException when there is none.
			return (T)c.Controls.Find(name, true)[0];
		}

		/// <summary>A private handler of the form (a mouse gesture the test cannot make).</summary>
		public static object Call(object o, string method, params object[] args)
		{
			// Looks up a non-public instance method by name. An unknown name makes GetMethod
			// return null, and the Invoke call then throws NullReferenceException.
			return o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		public static IMziControl OpenFromMainMenu(Type type)
		{
			XMziBar bar = App.Start();
			// The menu item is found by the suffix ": " plus the control's description name. The
			// control is then looked up by exact type inside the newest MziFrameWin form.
			ToolStripMenuItem controls = bar.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Controls");
			string name = AceControlsManager.Instance.GetMziControlDescription(type).Name;
			controls.DropDownItems.Cast<ToolStripItem>().First(i => i.Text.EndsWith(": " + name)).PerformClick();
			Application.DoEvents();
			Form f = Application.OpenForms.Cast<Form>().Last(x => x is MziFrameWin);
			IMziControl c = Within(f, type);
			Assert.NotNull(c);
			return c;
		}

		static IMziControl Within(Control c, Type type)
		{
			// Compares exact types, so a subclass of type does not match. The search is
			// depth-first and returns the first hit.
			if (c.GetType() == type)
				return (IMziControl)c;
			foreach (Control child in c.Controls)
			{
				IMziControl found = Within(child, type);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>A designer field of the form that is not among its controls.</summary>
		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}
	}

	public class LayoutTests
	{
		/// <summary>
		/// The Options dialog is edited inside its modal loop. The assertion reads a new options
		/// object from disk, and the finally block restores and saves the old value.
		/// </summary>
		[Fact]
		public void OptionsEditedFromMainWindowAreSavedAndReadOnNextStart()
		{
			XMziBar bar = App.Start();
			AceApplicationOptions options = AceBase.ApplicationOptions;
			double old = options.HighlightTime;
			ToolStripMenuItem tools = bar.MainMenuStrip.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Tools");
			Ui.OnModal<Form>(f => f.Text == "Options", f =>
			{
				PropertyGrid grid = f.Controls.OfType<PropertyGrid>().Single();
				Assert.Same(options, grid.SelectedObject);
				// What the grid does when a value is typed in: set it, then raise PropertyValueChanged.
				PropertyDescriptor pd = TypeDescriptor.GetProperties(options)["HighlightTime"];
				// Adding 1.75 guarantees the new value differs from the old one, whatever that is.
				pd.SetValue(options, old + 1.75);
				// The event is raised by hand because setting the value through the descriptor
				// does not raise the grid's PropertyValueChanged. The old value is passed along as
				// the event's previous value.
				Ui.Call(grid, "OnPropertyValueChanged", new PropertyValueChangedEventArgs(grid.SelectedGridItem, old));
			});
			try
			{
				tools.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Options").PerformClick();
				Ui.Check();
				AceApplicationOptions next = new AceApplicationOptions();
				// LoadOptions returns true when the file was read.
				Assert.True(next.LoadOptions());
				Assert.Equal(old + 1.75, next.HighlightTime);
			}
			finally
			{
				options.HighlightTime = old;
				options.SaveOptions();
			}
		}

		[Fact]
		public void MissingOrBrokenOptionsFileGivesTheDefaults()
		{
			App.Start();
			string user = AceFile.Instance.UserAppData;
			// A new folder with a unique name becomes the user data folder, so no options file
			// exists there.
			string empty = Path.Combine(Path.GetTempPath(), "workstation-tests-empty-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(empty);
			AceFile.Instance.UserAppData = empty;
			try
			{
				AceApplicationOptions defaults = new AceApplicationOptions();
				AceApplicationOptions options = new AceApplicationOptions();
				// With no file, LoadOptions returns false and the defaults remain, compared
				// against a freshly constructed object.
				Assert.False(options.LoadOptions());
				Assert.Equal(defaults.HighlightTime, options.HighlightTime);
				Assert.Equal(defaults.HomePage, options.HomePage);

				// The XML stops before its element closes, so it cannot be parsed. Loading again
				// returns false and keeps the defaults.
				File.WriteAllText(Path.Combine(empty, "options.ace"), "<AceApplicationOptions HighlightTime=\"9\"");
				Assert.False(options.LoadOptions());
				Assert.Equal(defaults.HighlightTime, options.HighlightTime);
			}
			finally
			{
				AceFile.Instance.UserAppData = user;
			}
		}

		static string Layout(AceControlBase c, bool asClone)
		{
			// Serialises the control and strips what differs between instances, so two layouts can
			// be compared as plain strings.
			XmlElement el = c.GetXmlElement(new XmlDocument(), SaveableOption.Default);
			// A clone is another control with the same content: its own id, no user title.
			if (asClone)
			{
				el.RemoveAttribute("Id");
				el.RemoveAttribute("UserCaption");
			}
			// Not part of the layout: the messages' own columns the control adds to its cluster once
			// it runs, and the id of its properties object (which loads only the sources to show).
			el.RemoveChild(el.SelectSingleNode("Cluster"));
			((XmlElement)el.SelectSingleNode("Props/*")).RemoveAttribute("Id");
			return el.OuterXml;
		}

		[Fact]
		public void ControlLayoutIsSavedRestoredClonedAndSavedAsImage()
		{
			AceMessagesControl ctl = (AceMessagesControl)Ui.OpenFromMainMenu(typeof(AceMessagesControl));
			ctl.FilterTopN = TopMessages.TwentyMessages;
			ctl.FilterByString = "bond";
			ctl.SubjectColumnWidth = 321;
			ctl.GroupBySource = !ctl.GroupBySource;
			ctl.UserCaption = "my messages";

			// The saved layout is taken before loading so the round trip can be compared against
			// it.
			string saved = Layout(ctl, false);
			XmlElement el = ctl.GetXmlElement(new XmlDocument(), SaveableOption.Default);
			// A new control is created by type name and filled from the element. It is then opened
			// so it runs like the original before its layout is read back.
			AceMessagesControl loaded = (AceMessagesControl)AceControlsManager.Instance.CreateControl(typeof(AceMessagesControl).FullName);
			loaded.LoadFromElement(el);
			MziControlHelper.OpenFloatingControl(loaded);
			Assert.Equal(TopMessages.TwentyMessages, loaded.FilterTopN);
			Assert.Equal("bond", loaded.FilterByString);
			Assert.Equal(321, loaded.SubjectColumnWidth);
			Assert.Equal(ctl.GroupBySource, loaded.GroupBySource);
			Assert.Equal(saved, Layout(loaded, false));

			AceMessagesControl clone = (AceMessagesControl)ctl.Clone();
			// A clone gets a new id, so its layout is compared with asClone set, which drops the
			// id and the user caption on both sides.
			Assert.NotEqual(ctl.Id, clone.Id);
			Assert.Equal(Layout(ctl, true), Layout(clone, true));

			string png = Path.Combine(AceFile.Instance.UserAppData, "SavedImages", "messages.png");
			// The save dialog is matched by a type name that starts with the common dialog prefix.
			// The file name box is the plain ComboBox that is not a drop-down list.
			Ui.OnModal<Form>(f => f.GetType().FullName.StartsWith("System.Windows.Forms.CommonDialog"), f =>
			{
				ComboBox name = f.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList);
				name.Text = png;
				f.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
			});
			// SaveAsImage shows the dialog modally, which is why OnModal was armed first.
			ctl.MenuClick(null, "SaveAsImage", null);
			Ui.Check();
			Assert.True(File.Exists(png));
			using (Image img = Image.FromFile(png))
			{
				Assert.Equal(ImageFormat.Png.Guid, img.RawFormat.Guid);
				// The image has the size of the hosting article, so the whole article is captured,
				// not only the control.
				Assert.Equal(MziArticle.GetArticle(ctl).Size, img.Size);
			}
		}
	}
}
