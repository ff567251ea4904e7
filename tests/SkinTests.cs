/*
 * Tests the skin system against the user's 2020.skin file. Draw styles should resolve by control,
 * element, field and state, and fall back to the control's own style. Changes made in StyleEdit
 * and ColorRefsEditor should reach open controls and be written to the user skin and to a
 * per-group CSS file. Confirming both dialogs with no change should leave the file as it was. Each
 * modal dialog is driven by a handler registered with Ui.OnModal before the menu click that opens
 * it, and Ui.Check is called after that click.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lanralin;
using Lanralin.Core;
using Lanralin.UI;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	public class SkinTests
	{
		static string UserSkin
		{
			// This is the user copy of the skin, which the saving tests read back.
			get { return Path.Combine(AceFile.Instance.UserAppData, "Skins", "2020.skin"); }
		}

		static string SkinState()
		{
			// The fingerprint joins the last-write ticks to the file text, or gives "none" if
			// there is no file. Any rewrite moves the timestamp, so it changes the result even
			// when the text is identical.
			return File.Exists(UserSkin) ? File.GetLastWriteTimeUtc(UserSkin).Ticks + File.ReadAllText(UserSkin) : "none";
		}

		[Fact]
		public void DrawStyleComesFromTheSkinByControlElementFieldAndState()
		{
			AlertsGrid grid = (AlertsGrid)Ui.OpenFromMainMenu(typeof(AlertsGrid));
			DrawStyle header = grid.GetDrawStyle("ColumnHeader");
			Assert.Equal(Color.White.ToArgb(), header.ForeColor.ToArgb());
			Assert.Equal(ColorTranslator.FromHtml("#1F4E79").ToArgb(), header.BackColor.ToArgb());
			Assert.Equal(8.25f, header.Font.Size);
			// A state the skin lacks falls back to the control's own style.
			DrawStyle missing = grid.GetDrawStyle("NoSuchState");
			// The fallback's back colour is white while the header's is #1F4E79, which tells the
			// two lookups apart.
			Assert.Equal(Color.White.ToArgb(), missing.BackColor.ToArgb());

			AceMessagesControl messages = (AceMessagesControl)Ui.OpenFromMainMenu(typeof(AceMessagesControl));
			// The read and unread styles are told apart only by boldness.
			Assert.True(messages.GetDrawStyle("UnreadMessage").Font.Bold);
			Assert.False(messages.GetDrawStyle("ReadMessage").Font.Bold);

			ItemChooser chooser = (ItemChooser)Ui.OpenFromMainMenu(typeof(ItemChooser));
			// A path-like name carries the element and the state together.
			Assert.Equal(ColorTranslator.FromHtml("#CCE4F7").ToArgb(), chooser.GetDrawStyle("AutoComplete/Selected/").BackColor.ToArgb());
			// This overload adds a field and a state: the same element and field give green for
			// "Up" and red for "Down".
			DrawStyle up = chooser.GetDrawStyle("AutoComplete/", new Field("last"), "Up");
			Assert.Equal(Color.Green.ToArgb(), up.ForeColor.ToArgb());
			Assert.Equal(Color.Red.ToArgb(), chooser.GetDrawStyle("AutoComplete/", new Field("last"), "Down").ForeColor.ToArgb());
		}

		[Fact]
		public void StyleEditChangeIsAppliedToOpenControlsAndSaved()
		{
			AlertsGrid grid = (AlertsGrid)Ui.OpenFromMainMenu(typeof(AlertsGrid));
			// In decimal 0x80, 0x10, 0x20 are 128, 16, 32, which is how the skin file writes the
			// colour.
			Color chosen = Color.FromArgb(0x80, 0x10, 0x20);
			// The handler is registered before the Style menu click below, which opens the modal
			// editor.
			Ui.OnModal<StyleEdit>(f => true, f =>
			{
				TreeView tree = Ui.Find<TreeView>(f, "tree");
				tree.SelectedNode = tree.Nodes[0];
				ListBox styles = Ui.Find<ListBox>(f, "styles");
				// The control's own style (no name) sorts first; its colour comes from the skin's root.
				styles.SelectedIndex = 0;
				Ui.Find<CheckBox>(f, "cbAdvanced").Checked = true;
				WebColorPicker picker = Ui.Field<WebColorPicker>(f, "webColorPicker1");
				// The private handler is called by name in place of a real double-click, and the
				// picker's Choose then supplies the colour as if it were picked.
				Ui.Call(f, "styles_DoubleClick", styles, EventArgs.Empty);
				Ui.Call(picker, "Choose", chosen);
				Ui.Find<Button>(f, "buttonOK").PerformClick();
			});
			grid.MenuClick(null, "Style", null);
			Ui.Check();

			// The colour is polled with Ui.Pump rather than read once, so it may reach the open
			// grid after the dialog closes.
			Assert.True(Ui.Pump(() => grid.ForeColor.ToArgb() == chosen.ToArgb()));
			// With every key but the control name null, the lookup returns the control's root
			// style, which is the one edited.
			Assert.Equal(chosen.ToArgb(), AceSkinManager.Instance.CurrentSkin.GetDrawStyle("AlertsGrid", null, null, null, null).ForeColor.ToArgb());
			Assert.Contains("ForeColor=\"128, 16, 32\"", File.ReadAllText(UserSkin));
		}

		static object ColorRefItem(ListBox list, string description)
		{
			// Items are matched through reflection on their GuiLine property. Items without that
			// property are skipped, and null is returned when nothing matches.
			foreach (object o in list.Items)
			{
				PropertyInfo line = o.GetType().GetProperty("GuiLine");
				if (line != null && ((GuiLine)line.GetValue(o, null)).Description == description)
					return o;
			}
			return null;
		}

		[Fact]
		public void ColorRefChangeIsAppliedAndItsGroupCssWritten()
		{
			AlertsGrid grid = (AlertsGrid)Ui.OpenFromMainMenu(typeof(AlertsGrid));
			Color chosen = Color.FromArgb(0x12, 0x34, 0x56);
			Ui.OnModal<ColorRefsEditor>(f => true, f =>
			{
				// The main group belongs to the whole skin: the control gets a new group of its own.
				ComboBox groups = Ui.Find<ComboBox>(f, "m_ColorRefGroupsList");
				groups.SelectedIndex = groups.Items.Count - 1;
				ListBox list = Ui.Find<ListBox>(f, "m_ColorRefs");
				object header = ColorRefItem(list, "כותרת");
				list.SelectedItem = header;
				PropertyInfo bounds = header.GetType().GetProperty("BackColorBounds");
				// The item's back-colour bounds stay empty until it is laid out, so the test pumps
				// until they are set. It then puts the cursor on their centre for the double-click
				// handler that is called directly.
				Assert.True(Ui.Pump(() => !((Rectangle)bounds.GetValue(header, null)).IsEmpty));
				Rectangle r = list.RectangleToScreen((Rectangle)bounds.GetValue(header, null));
				Cursor.Position = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
				WebColorPicker picker = Ui.Field<WebColorPicker>(f, "webColorPicker1");
				Ui.Call(f, "m_ColorRefs_DoubleClick", list, EventArgs.Empty);
				Ui.Call(picker, "Choose", chosen);
				Ui.Find<Button>(f, "m_OkBtn").PerformClick();
			});
			grid.MenuClick(null, "StyleCR", null);
			Ui.Check();

			// PrivateColorRef names the group that was created for this control.
			string group = grid.PrivateColorRef;
			Assert.StartsWith(RefDictionary.NamePrefex, group);
			AceSkin skin = AceSkinManager.Instance.CurrentSkin;
			Assert.Equal(chosen.ToArgb(), grid.GetDrawStyle("ColumnHeader").BackColor.ToArgb());
			// The skin-wide $HeaderBack keeps #1F4E79, because only the grid's own group changed.
			Assert.Equal(ColorTranslator.FromHtml("#1F4E79").ToArgb(), skin.GetColorRef("$HeaderBack").RealColor.ToArgb());
			string css = skin.GetCssFname(group);
			// Each group gets its own CSS file named after the skin and the group. The main
			// group's file, from GetCssFname(null), must not pick up #123456, the hex form of the
			// chosen colour.
			Assert.EndsWith("2020-" + group + ".css", css);
			Assert.Contains("background-color: #123456;", File.ReadAllText(css));
			Assert.DoesNotContain("#123456", File.ReadAllText(skin.GetCssFname(null)));
			Assert.Contains("Name=\"" + group + "\"", File.ReadAllText(UserSkin));
		}

		[Fact]
		public void UnchangedSkinIsNotSavedAgain()
		{
			AlertsGrid grid = (AlertsGrid)Ui.OpenFromMainMenu(typeof(AlertsGrid));
			// Taken before both dialogs are confirmed without edits. Because the fingerprint
			// includes the timestamp, an equal state later shows that the file was not rewritten
			// at all.
			string before = SkinState();
			Ui.OnModal<StyleEdit>(f => true, f => Ui.Find<Button>(f, "buttonOK").PerformClick());
			grid.MenuClick(null, "Style", null);
			Ui.Check();
			Ui.OnModal<ColorRefsEditor>(f => true, f => Ui.Find<Button>(f, "m_OkBtn").PerformClick());
			grid.MenuClick(null, "StyleCR", null);
			Ui.Check();
			Assert.Equal(before, SkinState());
			// The main group's CSS file must still exist after the no-change run.
			Assert.True(File.Exists(AceSkinManager.Instance.CurrentSkin.GetCssFname(null)));
		}
	}
}
