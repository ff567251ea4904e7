/*
 * Exercises the HTML-hosted controls end to end. Each test opens a control through Open, which
 * starts the app and waits up to two seconds for the hosted browser to appear. The test then
 * drives the control by raising page notifications with RaiseHTMLNotify and reads back either the
 * address the browser navigated to or the scripts it evaluated. Script finds the newest evaluated
 * script that carries a given message name, so an assertion sees the latest send. Tests undo what
 * they open in finally blocks so that windows do not carry over into the next test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lanralin.Core;
using Solvelin.AIEBrowser;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	/// <summary>
	/// The browser and HTML controls through the browser stand-in: the address each navigates to,
	/// the OnAceMessage scripts it sends the page and the page's notifications it handles.
	/// </summary>
	public class HtmlTests
	{
		/// <summary>
		/// App.Start runs first so a test can run on its own. The cast throws InvalidCastException
		/// if the opened control is not a T. The wait's result is not checked here; callers use the
		/// browser afterwards through Browser or c.Browser.
		/// </summary>
		static T Open<T>() where T : Control
		{
			App.Start();
			T c = (T)MziControlHelper.OpenFloating(typeof(T));
			AlertUi.Until(() => Browser(c) != null, 2000);
			return c;
		}

		/// <summary>
		/// Returns the control's own browser when it is a WebBrowserControl. Otherwise it returns
		/// the browser of the first WebBrowserControl among its direct children, not deeper ones,
		/// or null when there is none, which is the condition Open's wait polls.
		/// </summary>
		static aiebrowser Browser(Control c)
		{
			WebBrowserControl w = c as WebBrowserControl;
			return w != null ? w.Browser : c.Controls.OfType<WebBrowserControl>().Select(b => b.Browser).FirstOrDefault();
		}

		/// <summary>
		/// Matches the exact fragment "message":"name" with no spaces. LastOrDefault returns the
		/// most recent send, or null when none has been made yet, which is why callers poll it with
		/// Until.
		/// </summary>
		static string Script(aiebrowser b, string message)
		{
			return b.EvaluatedScripts.LastOrDefault(s => s.Contains("\"message\":\"" + message + "\""));
		}

		/// <summary>
		/// Closes the hosting form when the control has one, then pumps messages once so the close
		/// is processed before the test goes on.
		/// </summary>
		static void Close(Control c)
		{
			Form f = c.FindForm();
			if (f != null)
				f.Close();
			Application.DoEvents();
		}

		/// <summary>
		/// Covers two paths. First, a chosen item navigates to the item page and Home returns to
		/// the configured home page. Second, WebBrowserControl.Show writes a message body to a
		/// local page and captions the tab with the subject.
		/// </summary>
		[Fact]
		public void WebBrowserNavigatesToTheItemAddressAndHome()
		{
			WebBrowserControl c = Open<WebBrowserControl>();
			try
			{
				// The item picked in the item chooser into the control, as the chooser does it.
				using (ItemChooser chooser = new ItemChooser())
					c.SetChooserData(chooser, null, new Item("629014"));
				// The current Url is passed as the failure text, so a mismatch shows where the
				// browser actually went.
				Assert.True(AlertUi.Until(() => c.Browser.Url == "http://127.0.0.1:8080/item?symbol=629014"), c.Browser.Url);
				c.Home();
				// The expected value goes through Uri.AbsoluteUri so that normalisation does not
				// cause a false mismatch; for example, a bare host gains a trailing slash.
				Assert.Equal(new Uri(AceBase.ApplicationOptions.HomePage).AbsoluteUri, c.Browser.Url);
			}
			finally
			{
				Close(c);
			}
			// A message with a body and no link, as a desktop alert shows it: the body is written
			// to a page of the user's and the tab is captioned with the subject.
			Lanralin.Message.LanralinMessage m = new Lanralin.Message.LanralinMessage { SourceId = 1, Subject = "Dividend", MessageBody = "Paid <b>today</b>" };
			WebBrowserControl shown = WebBrowserControl.Show(m);
			try
			{
				Assert.True(AlertUi.Until(() => shown.Browser != null && shown.Browser.Url != null));
				// The Url is a file URI. LocalPath turns it back into a disk path so the written
				// body, markup included, can be compared exactly.
				Assert.Equal("Paid <b>today</b>", System.IO.File.ReadAllText(new Uri(shown.Browser.Url).LocalPath));
				// The caption belongs to the first view of the article that hosts the shown
				// control: a fixed prefix, a dash and the subject.
				Assert.Equal("הודעה - Dividend", MziArticle.GetArticle(shown).ControlViewCollection[0].Caption);
			}
			finally
			{
				Close(shown);
			}
		}

		/// <summary>
		/// Navigation is confirmed first, then the ready notification is raised. The test waits for
		/// cluster.newdata before checking ppd.load, which by then must already have been sent.
		/// </summary>
		[Fact]
		public void HtmlDetailsSendsTheItemsTemplateAndLiveFields()
		{
			HtmlDetails c = Open<HtmlDetails>();
			try
			{
				c.ReplaceActiveItem(new Item("629014"));
				Assert.True(AlertUi.Until(() => c.Browser.Url != null && c.Browser.Url.Contains("app.ace.details.htm?seccode=629014")), c.Browser.Url);
				c.Browser.RaiseHTMLNotify("ready");
				Assert.True(AlertUi.Until(() => Script(c.Browser, "cluster.newdata") != null), string.Join("\n", c.Browser.EvaluatedScripts));
				Assert.Contains("\"info\":\"details\"", Script(c.Browser, "ppd.load"));
				// There is a space after the colon here, unlike the ppd.load payload, so the two
				// patterns are not interchangeable.
				Assert.Contains("\"symbol\": \"629014\"", Script(c.Browser, "cluster.newdata"));
			}
			finally
			{
				Close(c);
			}
		}

		[Fact]
		public void HtmlDetailsExportsThePagesTableToTheSpreadsheet()
		{
			HtmlDetails c = Open<HtmlDetails>();
			// A new file is found by diffing the folder listing taken before each export with the
			// one taken after, so files left from earlier runs do not disturb the check.
			string folder = Lanralin.AceFile.Instance.CreateUserFolder(null, "Export");
			// The form count is taken up front so each round can assert that exporting opened no
			// extra window.
			int forms = Application.OpenForms.Count;
			try
			{
				c.ReplaceActiveItem(new Item("629014"));
				Assert.True(AlertUi.Until(() => c.Browser.Url != null && c.Browser.Url.Contains("seccode=629014")), c.Browser.Url);
				c.Browser.RaiseHTMLNotify("ready");
				// After setexcelcommands, the export command is taken as the last of the current
				// commands and must be visible.
				c.Browser.RaiseHTMLNotify("setexcelcommands");
				ICommand export = c.GetCurrentCommands(null).Last();
				Assert.True(export.Visible);
				// "תמונת מצב", then "תמונת מצב חיצוני": each asks the page, which answers with its table.
				foreach (string kind in new[] { "doexport", "doexportex" })
				{
					string[] before = Directory.GetFiles(folder);
					// Sub-command 0 serves doexport and 1 serves doexportex. The request sent to
					// the page carries the kind with "do" replaced by "db", so doexport becomes
					// dbexport.
					export.SubCommands[kind == "doexport" ? 0 : 1].Execute();
					Assert.NotNull(Script(c.Browser, kind.Replace("do", "db")));
					// The page answers with the kind followed by JSON: one named table whose rows
					// list their cells by col and row.
					c.Browser.RaiseHTMLNotify(kind + ":{\"data\":[{\"name\":\"629014\",\"table\":[{\"name\":\"last\",\"rows\":[{\"col\":0,\"row\":0,\"value\":\"שער\"},{\"col\":1,\"row\":0,\"value\":\"5,650.00\"}]}]}]}");
					// Single fails if the export wrote no file or more than one.
					string file = Directory.GetFiles(folder).Except(before).Single();
					// The first line holds row 0, with its two cells separated by a comma; the
					// value that itself contains a comma is quoted, as in CSV.
					Assert.Equal("שער,\"5,650.00\"", File.ReadAllLines(file)[0]);
					Assert.Equal(forms, Application.OpenForms.Count);
				}
			}
			finally
			{
				Close(c);
			}
		}

		[Fact]
		public void HeatmapSendsTheClusterTilesAndHandlesThePagesCommands()
		{
			HeatmapChartControl c = Open<HeatmapChartControl>();
			int forms = Application.OpenForms.Count;
			try
			{
				// SetCluster takes the query text, naming the columns and two items, and returns
				// true when the query is accepted.
				Assert.True(c.SetCluster("select name,symbol,market_value,last,percentchange from 629014+662577 headers none,nototal"));
				c.Browser.RaiseHTMLNotify("ready");
				Assert.True(AlertUi.Until(() => Script(c.Browser, "cluster.newdata") != null), string.Join("\n", c.Browser.EvaluatedScripts));
				Assert.Contains("\"Value\":\"63,500\"", Script(c.Browser, "cluster.newdata"));
				// The page sets a property by name with setpropertyvalue(name, value), and the
				// control reads MinValue back as a string.
				c.Browser.RaiseHTMLNotify("setpropertyvalue(MinValue, 50000)");
				Assert.Equal("50000", c.MinValue);
				// opendetails(symbol) makes the item active on the control and opens a new window.
				// The wait ends as soon as a form appears, and its outcome is asserted below.
				c.Browser.RaiseHTMLNotify("opendetails(662577)");
				AlertUi.Until(() => Application.OpenForms.Count > forms, 2000);
				Assert.Equal("662577", c.GetActiveItem().Symbol);
				Assert.True(Application.OpenForms.Count > forms);
			}
			finally
			{
				// Forms opened during the test are closed from the newest down, and the control is
				// closed last.
				while (Application.OpenForms.Count > forms)
					Application.OpenForms[Application.OpenForms.Count - 1].Close();
				Close(c);
			}
		}

		static void Drop(AceRTControlBase c, IDataObject data)
		{
			// Calls the control's drop handler directly, with Copy as the effect and all effects
			// allowed, in place of a real mouse drag.
			c.DropTheDrag(c, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy));
		}

		[Fact]
		public void ItemsAndFieldsDroppedReachThePage()
		{
			HeatmapChartControl map = Open<HeatmapChartControl>();
			HtmlJackGrid grid = Open<HtmlJackGrid>();
			try
			{
				// Two items dragged from the item chooser onto the heatmap come to its page as tiles
				// with their values.
				Assert.True(map.SetCluster("select name,symbol,market_value,last,percentchange headers none,nototal"));
				map.Browser.RaiseHTMLNotify("ready");
				// Each symbol is dropped separately as a one-item list.
				foreach (string symbol in new[] { "629014", "230011" })
					Drop(map, CommonDragArgs.MakeData(new Lanralin.CoreClient.ItemList { Lanralin.CoreClient.CoreClient.Instance.GetItemInfo(symbol) }));
				// Waits until the latest cluster.newdata contains Row 2, then checks the values of
				// both items in that same script.
				Assert.True(AlertUi.Until(() => Script(map.Browser, "cluster.newdata").Contains("\"Row\":2")), Script(map.Browser, "cluster.newdata"));
				Assert.Contains("\"Value\":\"5,650.00\"", Script(map.Browser, "cluster.newdata"));
				Assert.Contains("\"Value\":\"498.00\"", Script(map.Browser, "cluster.newdata"));

				// A field dragged from the field chooser onto the grid comes to its page as a column.
				grid.Browser.RaiseHTMLNotify("ready");
				var fields = new FieldInfoList { Lanralin.CoreClient.CoreClient.Instance.GetFieldInfo("volume") };
				// The drag data comes from the field chooser's private static GetDragData, called
				// by reflection with the field list and null. The grid therefore receives the same
				// data format the chooser produces.
				Drop(grid, (IDataObject)typeof(FieldChooser).GetMethod("GetDragData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { fields, null }));
				Assert.True(AlertUi.Until(() => Script(grid.Browser, "cluster.columns").Contains("volume")), Script(grid.Browser, "cluster.columns"));
			}
			finally
			{
				Close(map);
				Close(grid);
			}
		}

		[Fact]
		public void JackGridTakesItsSortFromThePage()
		{
			HtmlJackGrid c = Open<HtmlJackGrid>();
			try
			{
				c.Browser.RaiseHTMLNotify("ready");
				Assert.True(AlertUi.Until(() => Script(c.Browser, "cluster.newdata") != null), string.Join("\n", c.Browser.EvaluatedScripts));
				// The cluster id is kept so the test can show that sorting replaces the cluster
				// with a new one.
				string id = c.Cluster.ClusterId;
				// The page reports a sort as a JSON map of column to direction. Here "desc" on
				// last becomes the sort field "last-", with a trailing minus.
				c.Browser.RaiseHTMLNotify("columns.sorted={\"last\":\"desc\"}");
				Assert.Equal(new[] { "last-" }, c.Cluster.SortFields.ToArray());
				Assert.NotEqual(id, c.Cluster.ClusterId);
				// The next data sent to the page carries the new cluster id.
				Assert.True(AlertUi.Until(() => Script(c.Browser, "cluster.newdata").Contains(c.Cluster.ClusterId)));
			}
			finally
			{
				Close(c);
			}
		}

		[Fact]
		public void ChatKeepsTheUserThePageSaves()
		{
			XMziBar bar = App.Start();
			// The second top-level menu is taken by position, then its Chat item by text.
			ToolStripMenuItem tools = (ToolStripMenuItem)bar.MainMenuStrip.Items[1];
			tools.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Chat").PerformClick();
			// Last picks the most recently opened chat window.
			ChatControlWindow w = Application.OpenForms.OfType<ChatControlWindow>().Last();
			try
			{
				aiebrowser b = null;
				Assert.True(AlertUi.Until(() => (b = Browser(w)) != null && b.Url != null));
				// The chat page address has an empty seccode and carries the chat server address
				// as ip.
				Assert.Contains("app.ace.chat.htm?seccode=&ip=127.0.0.1:8095/chat", b.Url);
				b.RaiseHTMLNotify("ready");
				// A saveuser notification is a JSON object with a type and a data part. The user
				// is then read back from the chatusers.ace file that GetFile resolves.
				b.RaiseHTMLNotify("{\"type\":\"saveuser\",\"data\":{\"name\":\"dana\",\"nick\":\"dd\"}}");
				string file = Lanralin.AceFile.Instance.GetFile("", "chat", "chatusers.ace");
				Assert.Contains("\"dana\"", System.IO.File.ReadAllText(file));
				// getchatuser is answered with a chatuser script that carries the saved user.
				b.RaiseHTMLNotify("getchatuser");
				Assert.Contains("\"name\":\"dana\"", Script(b, "chatuser"));
			}
			finally
			{
				w.Hide();
			}
		}

		[Fact]
		public void PropertyDialogSetsAndResetsTheControlsProperty()
		{
			WebBrowserControl target = Open<WebBrowserControl>();
			// The dialog edits target's properties through the ctrprops page.
			PropertyControlDialog d = new PropertyControlDialog(target, "ctrprops");
			try
			{
				d.Show();
				// The page's browser lives in the first panel of the dialog's split container.
				aiebrowser b = Browser(d.Controls.OfType<SplitContainer>().First().Panel1);
				Assert.Contains("app.ace.ctrprops.htm", b.Url);
				b.RaiseHTMLNotify("ready");
				Assert.Contains("\"info\":\"ctrprops\"", Script(b, "ppd.load"));
				// getpropertyinfo(name) is answered by an ongetpropertyinfo script that holds the
				// current value as text, False here.
				b.RaiseHTMLNotify("getpropertyinfo(SyncToArticle)");
				Assert.Contains("\"val\":\"False\"", Script(b, "ongetpropertyinfo"));
				b.RaiseHTMLNotify("setpropertyvalue(SyncToArticle, True)");
				Assert.True(target.SyncToArticle);
				// Reset puts the property back to False and is answered with an onreset script.
				b.RaiseHTMLNotify("Reset");
				Assert.False(target.SyncToArticle);
				Assert.NotNull(Script(b, "onreset"));
			}
			finally
			{
				d.Close();
				Close(target);
			}
		}
	}
}
