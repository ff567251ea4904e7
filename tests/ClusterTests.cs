/*
 * Drives a ClusterControl editor that is opened as a tool for another control, and checks the
 * owner's Cluster.Query after each edit. Drops go straight through DropTheDrag, and Delete key
 * presses through the protected OnKeyUp. After each drop the message loop is pumped so queued UI
 * work has finished before the assertions run. One test covers editing, saving and loading a
 * cluster. A second covers replacing an item picked through a title link. A third checks that
 * SyncToArticle carries an ItemChooser pick from one control into another control in the same
 * article.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lanralin.Core;
using Lanralin.CoreClient;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	/// <summary>
	/// J6: a control's cluster edited in ClusterControl, saved and loaded; controls linked by SyncManager.
	/// </summary>
	public class ClusterTests
	{
		static void Drop(AceRTControlBase target, IDataObject data)
		{
			// The event arguments carry point (0,0), so any position-dependent drop handling
			// relies on where the cursor is, not on these coordinates.
			target.DropTheDrag(target, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy));
			Application.DoEvents();
		}

		static void SelectRow(DataGridView grid, int row)
		{
			// Clearing first leaves exactly one row selected; a multi-row delete marks the extra
			// rows after this call.
			grid.ClearSelection();
			grid.Rows[row].Selected = true;
		}

		static DataObject ItemData(string symbol)
		{
			var data = new DataObject();
			// A single Item is keyed by its own type, unlike the ItemList that
			// CommonDragArgs.MakeData wraps.
			data.SetData(typeof(Item), new Item(symbol));
			return data;
		}

		static void Delete(DataGridView grid)
		{
			// OnKeyUp is protected, so it is invoked by reflection; no focus or real keystroke is
			// needed.
			typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });
		}

		[Fact]
		public void ClusterEditedSavedAndLoaded()
		{
			App.Start();
			var messages = (AceRTControlBase)MziControlHelper.OpenFloating(typeof(AceMessagesControl));
			// The editor type is fetched by name from the assembly holding AceRTControlBase, then
			// turned into a tool description by AceControlsManager.
			Type type = typeof(AceRTControlBase).Assembly.GetType("Solvelin.Ace.UI.ClusterControl");
			// Passing messages as the owner binds the editor to that control, so edits appear in
			// messages.Cluster.
			var editor = (AceRTControlBase)MziControlHelper.OpenTool(messages, AceControlsManager.Instance.GetMziControlDescription(type));
			Application.DoEvents();
			DataGridView rows = ChooserTests.Get<DataGridView>(editor, "m_ItemsList");

			// Items dropped on the control join its cluster, and the editor shows them.
			Drop(messages, CommonDragArgs.MakeData(new ItemList { new Item("629014"), new Item("273011") }));
			Drop(messages, CommonDragArgs.MakeData(new ItemList { new Item("banks") }));
			// The query starts with "select issuer_num ", which is stripped; the two drops give
			// "629014+273011" and then "+banks".
			Assert.Equal("from 629014+273011+banks", messages.Cluster.Query.Replace("select issuer_num ", ""));
			// Cell 1 holds each row's symbol; cell 0 holds its operator word.
			Assert.Equal(new[] { "629014", "273011", "banks" }, rows.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value));

			// Delete removes a row with its operator; an operator is changed from the control's menu.
			SelectRow(rows, 1);
			Delete(rows);
			// After 273011 is deleted the rows are 629014 and banks, so row 1 is now banks.
			SelectRow(rows, 1);
			editor.ShowMenu("", Point.Empty);
			var menu = ChooserTests.Get<ContextMenuStrip>(LanralinMenuManager.Instance, "m_Opened");
			// The second entry of the operator submenu turns "+banks" into "-banks", as the next
			// assertion checks.
			menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "שנה אופרטור").DropDownItems[1].PerformClick();
			// The strip is read from LanralinMenuManager's m_Opened field, and it is closed here
			// so it does not stay open during later steps.
			menu.Close();
			Application.DoEvents();
			Assert.EndsWith("from 629014-banks", messages.Cluster.Query);
			Assert.Equal("פחות", rows.Rows[1].Cells[0].Value);

			// The raw cluster string is edited in its dialog.
			var timer = new Timer { Interval = 50 };
			// The edit dialog blocks PerformClick, so a 50 ms UI-thread timer waits for the
			// ClusterInputForm to appear, stops itself, fills in the text and accepts it.
			timer.Tick += delegate
			{
				var form = Application.OpenForms.OfType<ClusterInputForm>().FirstOrDefault();
				// Ticks that fire before the dialog is shown just wait for the next one.
				if (form == null)
					return;
				timer.Stop();
				// The spaces typed here are gone from the resulting query: "629014 & ta25" becomes
				// "629014&ta25".
				form.Text = "from 629014 & ta25";
				form.DialogResult = DialogResult.OK;
			};
			timer.Start();
			ChooserTests.Get<Button>(editor, "m_EditClusterbutton").PerformClick();
			Assert.EndsWith("from 629014&ta25", messages.Cluster.Query);

			// An item dropped on the editor's first row goes in front with a "+"; rows deleted together go together.
			Cursor.Position = rows.PointToScreen(rows.GetCellDisplayRectangle(1, 0, false).Location + new Size(5, 5));
			// The cursor sits 5 pixels inside the first row's symbol cell, so 273011 goes in
			// front: "273011+629014&ta25".
			Drop(editor, ItemData("273011"));
			Assert.EndsWith("from 273011+629014&ta25", messages.Cluster.Query);
			// The rows are now 273011, 629014 and ta25; selecting rows 2 and 1 deletes both in one
			// key press, which leaves "from 273011".
			SelectRow(rows, 2);
			rows.Rows[1].Selected = true;
			Delete(rows);
			Assert.EndsWith("from 273011", messages.Cluster.Query);

			// Saved to a file, the cluster loads back the same.
			string file = Path.Combine(Environment.GetEnvironmentVariable("ACE_USERDATA"), "Clusters", "edited.ace");
			// The Clusters folder under ACE_USERDATA may not exist yet.
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			editor.ClusterFileName = file;
			editor.MenuClick("", "SaveCluster", "");
			string saved = messages.Cluster.Query;
			// Emptying the cluster after saving means the later drop proves that the file, not
			// leftover state, brings the query back.
			editor.MenuClick("", "DeleteCluster", "");
			Assert.Empty(messages.Cluster.Elements);
			var loaded = new Cluster(CoreClient.Instance);
			string err = null;
			// LoadFromFile reports failure through the ref string, which becomes the assertion
			// message.
			Assert.True(loaded.LoadFromFile(file, ref err), err);
			Assert.Equal(saved, loaded.Query);
			var data = new DataObject();
			// The loaded query is dropped back as text under the "Cluster" format.
			data.SetData("Cluster", loaded.Query);
			Drop(messages, data);
			Assert.EndsWith(saved, messages.Cluster.Query);

			// A single-item view takes an item dropped on the editor in place of its own; once the view
			// is closed, an edit is kept by the editor alone.
			var web = (AceRTControlBase)MziControlHelper.OpenFloating(typeof(WebBrowserControl));
			editor = (AceRTControlBase)MziControlHelper.OpenTool(web, AceControlsManager.Instance.GetMziControlDescription(type));
			Application.DoEvents();
			Drop(editor, ItemData("230011"));
			// The single-item view ends up with 230011 alone instead of adding it to what it had.
			Assert.EndsWith("from 230011", web.Cluster.Query);
			web.FindForm().Close();
			Application.DoEvents();
			editor.MenuClick("", "DeleteCluster", "");
			Assert.Empty(rows.Rows);
		}

		[Fact]
		public void ItemPickedThroughTheTitleLinkReplacesItsItem()
		{
			App.Start();
			var messages = (AceRTControlBase)MziControlHelper.OpenFloating(typeof(AceMessagesControl));
			Drop(messages, CommonDragArgs.MakeData(new ItemList { new Item("629014"), new Item("273011") }));
			Type type = typeof(AceRTControlBase).Assembly.GetType("Solvelin.Ace.UI.ClusterControl");
			var editor = (AceRTControlBase)MziControlHelper.OpenTool(messages, AceControlsManager.Instance.GetMziControlDescription(type));
			DataGridView rows = ChooserTests.Get<DataGridView>(editor, "m_ItemsList");

			// Teva's link in the title opens the item chooser on Teva; Bezeq is picked in its place.
			messages.NotifyEvent(new AceApplicationEventArgs(AceApplicationEventType.TooltipLinkClicked, new TitleBarCaptionEventArgs("Item-629014", "טבע")));
			var chooser = (ItemChooser)MziControlHelper.OpenTool(typeof(ItemChooser));
			ChooserTests.Get<TextBoxBase>(chooser, "m_SearchBox").Text = "Bezeq";
			ChooserTests.DoubleClick(ChooserTests.Get<DataGridView>(chooser, "m_SearchResultsGrid"), 3, 0);
			Assert.EndsWith("from 230011+273011", messages.Cluster.Query);
			Assert.Equal(new[] { "230011", "273011" }, rows.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value));
			Assert.Equal("230011", messages.GetActiveItem().Symbol);
			messages.FindForm().Close();
		}

		[Fact]
		public void ControlsSyncedToTheArticleFollowThePickedItem()
		{
			App.Start();
			var first = (WebBrowserControl)MziControlHelper.OpenFloating(typeof(WebBrowserControl));
			var second = new WebBrowserControl();
			// The second control joins the first one's article without being opened itself, and
			// both then opt in to SyncToArticle.
			MziArticle.GetArticle(first).InternalAddMziControl(second, -1, false);
			first.SyncToArticle = true;
			second.SyncToArticle = true;

			first.OpenItemChooser(null);
			var chooser = (ItemChooser)MziControlHelper.OpenTool(typeof(ItemChooser));
			ChooserTests.Get<TextBoxBase>(chooser, "m_SearchBox").Text = "NICE";
			ChooserTests.DoubleClick(ChooserTests.Get<DataGridView>(chooser, "m_SearchResultsGrid"), 3, 0);
			Assert.Equal("273011", first.GetActiveItem().Symbol);
			Assert.Equal("273011", second.GetActiveItem().Symbol);

			// Unlinked, the second control keeps its item.
			second.SyncToArticle = false;
			// The same chooser instance stays open; reopening it from the first control points the
			// next pick at that control again.
			first.OpenItemChooser(null);
			ChooserTests.Get<TextBoxBase>(chooser, "m_SearchBox").Text = "Bezeq";
			ChooserTests.DoubleClick(ChooserTests.Get<DataGridView>(chooser, "m_SearchResultsGrid"), 3, 0);
			Assert.Equal("230011", first.GetActiveItem().Symbol);
			Assert.Equal("273011", second.GetActiveItem().Symbol);
		}
	}
}
