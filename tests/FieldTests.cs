using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Lanralin.Core;
using Lanralin.CoreClient;
using Solvelin.Ace;
using Solvelin.Ace.UI;
using Xunit;

namespace Workstation.Tests
{
	/// <summary>
	/// J4: FieldChooser search and pick; a storage created with StorageForm, then read back for edit;
	/// an Excel storage created with XlsStorageForm.
	/// </summary>
	public class FieldTests
	{
		/// <summary>
		/// Runs trigger, which shows modal forms; each step gets the top form in turn and returns true
		/// once it has dealt with it. Forms left open after 10 s are cancelled and the test fails.
		/// </summary>
		internal static void Modal(Action trigger, params Func<Form, bool>[] steps)
		{
			var left = new Queue<Func<Form, bool>>(steps);
			var clock = Stopwatch.StartNew();
			Exception failed = null;
			var timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (top == null)
					return;
				if (failed != null || clock.Elapsed.TotalSeconds > 10)
				{
					top.BeginInvoke((Action)top.Close);
					return;
				}
				try
				{
					if (left.Count > 0 && left.Peek()(top))
						left.Dequeue();
				}
				catch (Exception e)
				{
					failed = e;
				}
			};
			timer.Start();
			try
			{
				trigger();
			}
			finally
			{
				timer.Dispose();
			}
			Assert.Null(failed);
			Assert.Empty(left);
		}

		/// <summary>Posted, so that a message box it opens does not hold up the steps.</summary>
		static void Later(Control c, Action a)
		{
			c.BeginInvoke(a);
		}

		static T Control<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true).Single();
		}

		static string Texts(Control c)
		{
			return c.Text + " " + string.Join(" ", c.Controls.Cast<Control>().Select(Texts));
		}

		/// <summary>A message box with this text is closed.</summary>
		static Func<Form, bool> Message(string text, List<string> seen)
		{
			return f =>
			{
				string all = Texts(f);
				if (f is StorageForm || !all.Contains(text))
					return false;
				seen.Add(text);
				f.Close();
				return true;
			};
		}

		[Fact]
		public void FieldSearchPicksIntoTheControl()
		{
			App.Start();
			var web = (WebBrowserControl)MziControlHelper.OpenFloating(typeof(WebBrowserControl));
			FieldChooser chooser = web.OpenFieldChooser(null);
			Application.DoEvents();

			// The field tree by category.
			TreeView tree = ChooserTests.Get<TreeView>(chooser, "m_FieldsTreeView");
			Assert.Contains(tree.Nodes[0].Nodes.Cast<TreeNode>(), n => n.Text == "מחירים");

			TextBoxBase box = ChooserTests.Get<TextBoxBase>(chooser, "m_SearchBox");
			DataGridView grid = ChooserTests.Get<DataGridView>(chooser, "m_SearchResultsGrid");
			box.Text = "שינוי";
			Assert.Equal(new[] { "change", "percentchange" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].FormattedValue));
			ChooserTests.DoubleClick(grid, 1, 1);
			Assert.Equal("percentchange", web.Cluster.Columns.Last().Symbol);
			Assert.Equal("% שינוי, ", box.Text);
		}

		[Fact]
		public void StorageCreatedThenReadBackForEdit()
		{
			App.Start();
			var web = (WebBrowserControl)MziControlHelper.OpenFloating(typeof(WebBrowserControl));
			FieldChooser chooser = web.OpenFieldChooser(null);
			var seen = new List<string>();

			Modal(() => chooser.MenuClick("", "CreateXmlStorage", ""),
				f =>
				{
					// An emptied symbol is refused with its message, the dialog stays open.
					var form = f as StorageForm;
					if (form == null)
						return false;
					Control<TextBox>(form, "m_StorageSymbol").Text = " ";
					Later(form, Control<Button>(form, "m_CreateField").PerformClick);
					return true;
				},
				Message("סמל איחסון לא יכול להיות ריק", seen),
				f =>
				{
					// So is an illegal one, when the symbol box is left.
					Control<TextBox>(f, "m_StorageSymbol").Text = "אחסון";
					Later(f, () => f.ValidateChildren());
					return true;
				},
				Message(StorageForm.IllegalSymbolHebMessage, seen),
				f =>
				{
					Control<TextBox>(f, "m_StorageSymbol").Text = "alerts";
					Control<TextBox>(f, "m_FieldSymbol").Text = "stoploss";
					Control<TextBox>(f, "m_FieldCaption").Text = "סטופ לוס";
					// The formats offered are those of AceFormats.ace.
					ComboBox formats = Control<ComboBox>(f, "m_FieldFormatter");
					formats.SelectedItem = formats.Items.OfType<FormatItem>().Single(i => i.Format == "#,##0.00");
					Later(f, Control<Button>(f, "m_CreateField").PerformClick);
					return true;
				});
			Assert.Equal(2, seen.Count);

			// The new field is in the core's metadata, and the edit dialog shows it again.
			FieldInfo field = CoreClient.Instance.SearchField("סטופ לוס", FieldSearchOptions.Name).Single();
			Assert.Equal("Storage", field.Source);
			string symbol = null, caption = null, format = null;
			Modal(() => chooser.HandleStorageField(UserActionType.EditField, field),
				f =>
				{
					if (!(f is StorageForm))
						return false;
					symbol = Control<TextBox>(f, "m_FieldSymbol").Text;
					caption = Control<TextBox>(f, "m_FieldCaption").Text;
					format = Control<ComboBox>(f, "m_FieldFormatter").Text;
					Later(f, f.Close);
					return true;
				});
			Assert.Equal("stoploss", symbol);
			Assert.Equal("סטופ לוס", caption);
			Assert.Equal("2 ספרות עשרוניות", format);
		}

		/// <summary>A one-sheet workbook (Sheet1) of the given rows: inline text or numbers.</summary>
		static void WriteBook(string path, params object[][] rows)
		{
			string ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"";
			string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
			var files = new Dictionary<string, string>
			{
				["xl/workbook.xml"] = "<workbook " + ns + " xmlns:r=\"" + rel + "\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
				["xl/_rels/workbook.xml.rels"] = "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
					"<Relationship Id=\"rId1\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>",
				["xl/worksheets/sheet1.xml"] = "<worksheet " + ns + "><sheetData>" + string.Concat(rows.Select((r, i) => "<row r=\"" + (i + 1) + "\">" +
					string.Concat(r.Select(v => v is string ? "<c t=\"inlineStr\"><is><t>" + v + "</t></is></c>" : "<c><v>" + v + "</v></c>")) + "</row>")) + "</sheetData></worksheet>",
			};
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
				foreach (var f in files)
					using (var w = new StreamWriter(zip.CreateEntry(f.Key).Open()))
						w.Write(f.Value);
		}

		[Fact]
		public void XlsStorageFromRowTwoReadsTheSheet()
		{
			App.Start();
			string book = Path.Combine(Path.GetTempPath(), "targets-" + Guid.NewGuid().ToString("N") + ".xlsx");
			WriteBook(book, new object[] { "נייר", "יעד" }, new object[] { 629014, 5800 }, new object[] { 273011, 71000 });
			var web = (WebBrowserControl)MziControlHelper.OpenFloating(typeof(WebBrowserControl));
			FieldChooser chooser = web.OpenFieldChooser(null);

			Modal(() => chooser.MenuClick("", "CreateXlsStorage", ""),
				f =>
				{
					// The sheet's values start at row 2, under a header row.
					var form = f as XlsStorageForm;
					if (form == null)
						return false;
					Control<TextBox>(form, "m_OpneDataFileTextBox").Text = book;
					Control<TextBox>(form, "m_StorageSymbol").Text = "targets";
					Control<TextBox>(form, "m_FieldSymbol").Text = "xlstarget";
					Control<TextBox>(form, "m_FieldCaption").Text = "יעד מאקסל";
					Control<TextBox>(form, "m_RowStart").Text = "2";
					Later(form, Control<Button>(form, "m_CreateField").PerformClick);
					return true;
				});
			File.Delete(book);

			string err;
			CellArrayResponse values = AceBase.GetClusterData("select xlstarget from 273011+629014 headers none,nototal", out err);
			// The header row, then each item's name and the value in its row of the sheet.
			Assert.Equal(new object[] { "יעד מאקסל", "נייס", "71000", "טבע", "5800" }, values.Cells.Select(c => c.Value));
		}
	}
}
