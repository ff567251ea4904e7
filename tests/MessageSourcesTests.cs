/*
 * Tests message sources end to end against the messages manager. Sources are RSS files written to
 * the temp folder; the manager reads them on its poll and they appear in the messages control or
 * in the source chooser. Manager starts the app and waits up to 15 seconds for the manager to
 * become active. Private fields and handlers are reached by name through AlertUi.Field and
 * AlertUi.Call, and the tests clean up in finally blocks.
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
	public class MessageSourcesTests
	{
		static string Rss(params string[] titles)
		{
			// A title "x@n" is an item published n days ago.
			return "<rss version=\"2.0\"><channel><title>t</title>" + string.Concat(titles.Select(t =>
			{
				string[] p = t.Split('@');
				// One extra minute is subtracted so that even today's item is already in the past
				// when it is read. For example, "ב@0" is dated now minus one minute, and "ישנה@10"
				// ten days and one minute back.
				DateTime d = DateTime.Now.AddDays(-(p.Length > 1 ? int.Parse(p[1]) : 0)).AddMinutes(-1);
				// pubDate is written in UTC with the "r" format, which produces RFC 1123 dates.
				return "<item><guid>" + p[0] + "</guid><title>" + p[0] + "</title><description>גוף " + p[0] +
					"</description><pubDate>" + d.ToUniversalTime().ToString("r") + "</pubDate></item>";
			})) + "</channel></rss>";
		}

		static string NewFile(string rss)
		{
			// A GUID in the name keeps each test's source file separate.
			string file = Path.Combine(Path.GetTempPath(), "src-" + Guid.NewGuid().ToString("N") + ".rss");
			File.WriteAllText(file, rss);
			return file;
		}

		static AceMessagesManager Manager()
		{
			App.Start();
			Assert.True(AlertUi.Until(() => AceMessagesManager.Instance.State == AceMessagesManagerState.Active, 15000));
			return AceMessagesManager.Instance;
		}

		[Fact]
		public void ControlFiltersByTopDaysAndReadStateAndASelectedMessageStaysRead()
		{
			AceMessagesManager manager = Manager();
			string file = NewFile(Rss("ישנה@10", "א", "ב@0"));
			AceMessageSource source = manager.AddSource("מסננים", file);
			var ctrl = (AceMessagesControl)MziControlHelper.OpenFloating(typeof(AceMessagesControl));
			try
			{
				// shown joins the subjects the control holds, sorted and comma-separated, so each
				// filter result can be compared as one string.
				Func<string> shown = () => string.Join(",", AlertUi.Field<Dictionary<int, LanralinMessage>>(ctrl, "m_Messages")
					.Values.Select(m => m.Subject).OrderBy(s => s));
				ctrl.MPLayout = MessagePreviewLocation.Down;
				ctrl.FilterLastDays = LastDays.All;
				ctrl.Props.SourcesToShow.Add(source);
				// With all days allowed, all three items show. Today then drops the ten-day-old
				// one.
				Assert.True(AlertUi.Until(() => shown() == "א,ב,ישנה"), shown());
				ctrl.FilterLastDays = LastDays.Today;
				Assert.True(AlertUi.Until(() => shown() == "א,ב"), shown());
				ctrl.FilterTopN = TopMessages.OneMessage;
				// One message leaves exactly one subject shown, without fixing which one it is.
				Assert.True(AlertUi.Until(() => shown().Length == 1), shown());
				ctrl.FilterTopN = TopMessages.AllMessages;
				Assert.True(AlertUi.Until(() => shown() == "א,ב"), shown());

				// Selecting a message with the preview shown marks it read.
				AceMessagesGrid grid = AlertUi.Field<AceMessagesGrid>(ctrl, "m_MessagesGrid");
				LanralinMessage a = AlertUi.Field<Dictionary<int, LanralinMessage>>(ctrl, "m_Messages").Values.Single(m => m.Subject == "א");
				// Setting the grid row selects the message. With the preview placed below, the
				// message counts as read immediately.
				grid.Row = grid.GetMessageRow(a).Position;
				Assert.True(a.Read);

				// The service keeps the read mark (let reach it first: an old request's late batch
				// would be taken as the new request's whole list).
				Assert.True(AlertUi.Until(() => AlertUi.Field<Dictionary<int, bool>>(manager, "m_MessagesReadCache").Count == 0));
				// Pumps a further 1.5 s of message processing once the read cache has drained.
				AlertUi.Pump(1500);
				ctrl.ReadFilter = ReadFilter.Unread;
				Assert.True(AlertUi.Until(() => shown() == "ב"), shown());
				// A new message in the source comes on the next poll.
				File.WriteAllText(file, Rss("ישנה@10", "א", "ב@0", "ג"));
				Assert.True(AlertUi.Until(() => shown() == "ב,ג"), shown());
				ctrl.ReadFilter = ReadFilter.Read;
				Assert.True(AlertUi.Until(() => shown() == "א"), shown());
			}
			finally
			{
				ctrl.FindForm().Close();
				manager.DeleteSource(source);
				File.Delete(file);
			}
		}

		static TreeNode Node(TreeView tree, string text)
		{
			// Depth-first walk over all nodes; returns the first node whose text matches, or null.
			Func<TreeNodeCollection, IEnumerable<TreeNode>> all = null;
			all = c => c.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(all(n.Nodes)));
			return all(tree.Nodes).FirstOrDefault(n => n.Text == text);
		}

		/// <summary>
		/// A group added under parent from the chooser's menu and named as a user types the name.
		/// </summary>
		static TreeNode AddGroup(MessagesSourceChooser chooser, TreeNode parent, string name)
		{
			TreeView tree = parent.TreeView;
			tree.SelectedNode = parent;
			// The new group node comes back selected. Its pending edit is cancelled, the
			// after-edit handler is called by hand with the name, and the node text is set as
			// well.
			chooser.MenuClick("", "AddGroup", null);
			TreeNode group = tree.SelectedNode;
			group.EndEdit(true);
			AlertUi.Call(AlertUi.Field<MessagesSourcesTree>(chooser, "m_SourcesTree"), "HandleFeedsTreeAfterLabelEdit", tree, new NodeLabelEditEventArgs(group, name));
			group.Text = name;
			return group;
		}

		[Fact]
		public void ChooserAddsRenamesGroupsAndDeletesSourcesAndRestoresTheDefaults()
		{
			AceMessagesManager manager = Manager();
			string file = NewFile(Rss("א"));
			var chooser = (MessagesSourceChooser)MziControlHelper.OpenFloating(typeof(MessagesSourceChooser));
			try
			{
				MessagesSourcesTree sources = AlertUi.Field<MessagesSourcesTree>(chooser, "m_SourcesTree");
				TreeView tree = AlertUi.Field<TreeView>(sources, "m_Tree");
				LanralinMessageSourceEditor editor = AlertUi.Field<LanralinMessageSourceEditor>(chooser, "m_LanralinMessageSourceEditor");
				// The first child of the first root node is the parent of the new group.
				TreeNode rss = tree.Nodes[0].Nodes[0];
				// The source count before any change is checked again after the defaults are
				// restored.
				int defaults = manager.GetAvailableSources().Count;

				TreeNode group = AddGroup(chooser, rss, "כלכלה");
				// Adding the same file twice gives two separate sources in the group.
				for (int i = 0; i < 2; i++)
				{
					tree.SelectedNode = group;
					AlertUi.Field<TextBox>(editor, "m_LanralinMessageSourceTxt").Text = file;
					AlertUi.Field<Button>(editor, "m_AddBtn").PerformClick();
					System.Threading.Thread.Sleep(1100);
				}
				List<AceMessageSource> added = group.Nodes.Cast<TreeNode>().Select(n => (AceMessageSource)n.Tag).ToList();
				Assert.Equal(2, added.Count);
				Assert.All(added, s => Assert.NotNull(manager.GetMessageSource(s.Id.ToString())));
				AceMessagesSourcesGroup kept = manager.SourcesRootGroup.SubGroups.Single(g => g.Name == "כלכלה");
				// The manager's group keeps the sources in the order they were added in the tree.
				Assert.Equal(added.Select(s => s.Id), kept.Sources.Select(s => s.Id));

				// A source renamed in place.
				AlertUi.Call(sources, "HandleFeedsTreeAfterLabelEdit", tree, new NodeLabelEditEventArgs(group.Nodes[0], "שם חדש"));
				Assert.Equal("שם חדש", manager.GetMessageSource(added[0].Id.ToString()).Caption);

				// Deleting the group deletes every source in it.
				tree.SelectedNode = group;
				chooser.MenuClick("", "DeleteItem", null);
				Assert.Null(Node(tree, "כלכלה"));
				Assert.All(added, s => Assert.Null(manager.GetMessageSource(s.Id.ToString())));
				Assert.DoesNotContain(manager.SourcesRootGroup.SubGroups, g => g.Name == "כלכלה");

				// Restoring the defaults drops a source the user added.
				tree.SelectedNode = Node(tree, "חדשות");
				AlertUi.Field<TextBox>(editor, "m_LanralinMessageSourceTxt").Text = file;
				AlertUi.Field<Button>(editor, "m_AddBtn").PerformClick();
				AceMessageSource third = (AceMessageSource)tree.SelectedNode.Tag;
				using (AlertUi.OnForms(new List<string>(), null))
					chooser.MenuClick("", "ServerFeeds", null);
				Assert.Null(manager.GetMessageSource(third.Id.ToString()));
				Assert.Equal(defaults, manager.GetAvailableSources().Count);
				// The tree catches up after the restore: the added node disappears and the default
				// node is back.
				Assert.True(AlertUi.Until(() => Node(tree, third.Caption) == null && Node(tree, "חדשות") != null));
			}
			finally
			{
				chooser.FindForm().Close();
				File.Delete(file);
			}
		}

		[Fact]
		public void AGroupBesideANestedGroupStaysInPlaceAfterARestart()
		{
			AceMessagesManager manager = Manager();
			var chooser = (MessagesSourceChooser)MziControlHelper.OpenFloating(typeof(MessagesSourceChooser));
			MessagesSourceChooser again = null;
			try
			{
				TreeView tree = AlertUi.Field<TreeView>(AlertUi.Field<MessagesSourcesTree>(chooser, "m_SourcesTree"), "m_Tree");
				// One group is nested under a named node and another sits beside it under the
				// first root's first child. After a reload, each must come back under its own
				// parent.
				AddGroup(chooser, Node(tree, "חדשות"), "פנימית");
				AddGroup(chooser, tree.Nodes[0].Nodes[0], "חיצונית");

				// A restart reads the tree back from the service.
				AlertUi.Call(manager, "LoadSourcesTree", false);
				again = (MessagesSourceChooser)MziControlHelper.OpenFloating(typeof(MessagesSourceChooser));
				TreeView reread = AlertUi.Field<TreeView>(AlertUi.Field<MessagesSourcesTree>(again, "m_SourcesTree"), "m_Tree");
				Assert.Equal("חדשות", Node(reread, "פנימית").Parent.Text);
				Assert.Equal(reread.Nodes[0].Nodes[0], Node(reread, "חיצונית").Parent);
				Assert.NotEmpty(Node(reread, "חדשות").Nodes.Cast<TreeNode>().Where(n => n.Tag is AceMessageSource));
			}
			finally
			{
				// Cleanup uses the newest chooser and deletes only the groups that are still
				// present.
				MessagesSourceChooser last = again ?? chooser;
				TreeView t = AlertUi.Field<TreeView>(AlertUi.Field<MessagesSourcesTree>(last, "m_SourcesTree"), "m_Tree");
				foreach (string name in new[] { "פנימית", "חיצונית" }.Where(n => Node(t, n) != null))
				{
					t.SelectedNode = Node(t, name);
					last.MenuClick("", "DeleteItem", null);
				}
				chooser.FindForm().Close();
				again?.FindForm().Close();
			}
		}

		[Fact]
		public void AnEmptySourceAddressIsRefused()
		{
			AceMessagesManager manager = Manager();
			var chooser = (MessagesSourceChooser)MziControlHelper.OpenFloating(typeof(MessagesSourceChooser));
			var errors = new List<string>();
			// Every 50 ms, closes visible message boxes and records their captions. The timer
			// starts just before the click because the message box is modal and blocks that click.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.GetType().Name == "MessageBoxForm").ToArray())
				{
					errors.Add(f.Text);
					f.Close();
				}
			};
			try
			{
				TreeView tree = AlertUi.Field<TreeView>(AlertUi.Field<MessagesSourcesTree>(chooser, "m_SourcesTree"), "m_Tree");
				LanralinMessageSourceEditor editor = AlertUi.Field<LanralinMessageSourceEditor>(chooser, "m_LanralinMessageSourceEditor");
				TreeNode rss = Node(tree, "חדשות");
				int count = manager.GetAvailableSources().Count;
				tree.SelectedNode = rss;
				int nodes = rss.Nodes.Count;
				AlertUi.Field<TextBox>(editor, "m_LanralinMessageSourceTxt").Text = "  ";
				timer.Start();
				AlertUi.Field<Button>(editor, "m_AddBtn").PerformClick();
				// Whitespace counts as empty: exactly one message box with this caption appears,
				// and neither the manager nor the tree changes.
				Assert.Equal(new[] { "שרת הודעות" }, errors);
				Assert.Equal(count, manager.GetAvailableSources().Count);
				Assert.Equal(nodes, rss.Nodes.Count);
			}
			finally
			{
				timer.Dispose();
				chooser.FindForm().Close();
			}
		}
	}
}
