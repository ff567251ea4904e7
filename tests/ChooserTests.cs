using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Lanralin.Core;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	/// <summary>
	/// J3 ItemChooser and J5 AccountChooser, each opened for a control as the control opens it.
	/// </summary>
	public class ChooserTests
	{
		internal static T Get<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (f != null)
					return (T)f.GetValue(o);
			}
			throw new MissingFieldException(name);
		}

		internal static void DoubleClick(DataGridView grid, int column, int row)
		{
			typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(grid, new object[] { new DataGridViewCellEventArgs(column, row) });
			Application.DoEvents();
		}

		[Fact]
		public void ItemSearchPicksIntoTheControlAndOpensDetails()
		{
			App.Start();
			var web = (WebBrowserControl)MziControlHelper.OpenFloating(typeof(WebBrowserControl));
			web.OpenItemChooser(null);
			var chooser = (ItemChooser)MziControlHelper.OpenTool(typeof(ItemChooser));
			Application.DoEvents();

			// The market tree: its root chain, whose chains expand to their items.
			TreeView tree = Get<TreeView>(chooser, "m_ItemsTreeView");
			TreeNode stocks = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "מניות");
			stocks.Expand();
			TreeNode ta25 = stocks.Nodes.Cast<TreeNode>().First(n => n.Text == "ת\"א 25");
			ta25.Expand();
			Assert.Contains(ta25.Nodes.Cast<TreeNode>(), n => n.Text.Contains("טבע"));

			// A typed search lists the matches with their live last price and percent change.
			TextBoxBase box = Get<TextBoxBase>(chooser, "m_SearchBox");
			DataGridView grid = Get<DataGridView>(chooser, "m_SearchResultsGrid");
			box.Text = "Teva";
			Assert.True(grid.Visible);
			Assert.Equal(1, grid.Rows.Count);
			Assert.Equal("5,650.00", grid.Rows[0].Cells[1].FormattedValue);
			Assert.Equal("+0.89%", grid.Rows[0].Cells[2].FormattedValue);

			// Picking the row gives the item to the control that opened the chooser.
			DoubleClick(grid, 3, 0);
			Assert.Equal("629014", web.GetActiveItem().Symbol);

			// A search matching nothing hides the list; it raises no error.
			box.Text = "qqqzzz";
			Assert.False(grid.Visible);

			// Details open the item's template in a details window.
			int frames = Application.OpenForms.Count;
			Assert.True(DetailsWindow.Instance.Show(chooser, new Item("273011"), DetailsWindowType.Tabbed));
			Form details = Application.OpenForms.Cast<Form>().Last();
			Assert.Equal(frames + 1, Application.OpenForms.Count);
			Assert.Contains("נייס", details.Text);
		}

		[Fact]
		public void AccountSearchPicksIntoTheContext()
		{
			App.Start();
			var web = (WebBrowserControl)MziControlHelper.OpenFloating(typeof(WebBrowserControl));
			AccountChooser chooser = web.OpenAccountChooser(null);
			Application.DoEvents();

			// The broker's accounts are listed (id - name) when the chooser opens.
			ListBox list = Get<ListBox>(chooser, "m_AccountsListBox");
			Assert.Contains(list.Items.Cast<string>(), s => s.StartsWith("1001 - "));

			TextBoxBase box = Get<TextBoxBase>(chooser, "m_SearchBox");
			DataGridView grid = Get<DataGridView>(chooser, "m_SearchResultsGrid");
			box.Text = "100";
			Assert.Equal(2, grid.Rows.Count);
			DoubleClick(grid, 0, 1);
			Assert.Equal("1002", web.Context["account"]);

			// A newer account stamp drops the list of an inactive chooser; typing then reloads it.
			chooser.ActiveStatus = false;
			chooser.ProcessResult(XElement.Parse("<CoreInfo><Account Update=\"" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss") + "\"/></CoreInfo>"));
			Assert.Null(Get<object>(chooser, "m_AccountsList"));
			box.Text = "Client";
			Assert.Equal(1, grid.Rows.Count);

			// On an active chooser, a newer stamp from the core's thread keeps the list until the UI thread reloads it.
			chooser.ActiveStatus = true;
			var core = new System.Threading.Thread(() => chooser.ProcessResult(XElement.Parse("<CoreInfo><Account Update=\"" +
				DateTime.Now.AddDays(2).ToString("yyyy-MM-dd HH:mm:ss") + "\"/></CoreInfo>")));
			core.Start();
			core.Join();
			Assert.NotNull(Get<object>(chooser, "m_AccountsList"));
			Application.DoEvents();
		}
	}
}
