// Stand-in for the spreadsheet control Solvelin.Ace.UI.FRSpread, which the workstation host loads
// from another of its parts. It receives the exports (AceBase.ExcelExport) and writes what it
// receives to a CSV file in the user's data folder (Export); FieldChooser opens it on a user
// formula file, whose fields it shows in a plain grid.
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Lanralin;

namespace Solvelin.Ace.UI
{
	[MziControl("גיליון", "גיליון אלקטרוני", null, MziControlUsage.Floating, "כלים")]
	public class FRSpread : AceControlBase, IExcelExportControl
	{
		DataGridView m_Grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false };
		object m_Source;
		string m_Error;

		public FRSpread()
		{
			Controls.Add(m_Grid);
		}

		/// <summary>
		/// The sheet of a user formula file: a row per field of its metadata.
		/// </summary>
		public FRSpread(XmlElement userFormula)
			: this()
		{
			string[] names = { "Symbol", "Name", "Header", "Formula", "Format" };
			foreach (string n in names)
				m_Grid.Columns.Add(n, n);
			foreach (XmlElement f in userFormula.SelectNodes("Metadata/Field"))
				m_Grid.Rows.Add(Array.ConvertAll(names, n => (object)f.GetAttribute(n)));
		}

		public string ProcessDragDropError
		{
			get { return m_Error; }
		}

		public object DragDropSource
		{
			get { return m_Source; }
		}

		public void ResetDragDropData()
		{
			m_Source = null;
			m_Error = null;
		}

		public void PerformDragDrop(object sender, DragEventArgs e, ExportToExcelAction doAfterExport, string[] args)
		{
			m_Source = sender;
			Export(e);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			m_Source = e.Data.GetData(typeof(Control));
			Export(e);
		}

		/// <summary>
		/// Writes the rows of the page's export (a line per row, its cells by column, a blank line
		/// between tables), else the source control's cluster, then lets the host finish the export.
		/// </summary>
		void Export(DragEventArgs e)
		{
			string file = AceFile.Instance.GetFilePathForWrite(null, "Export", DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".csv");
			HtmlExportDragData html = e.Data.GetData(typeof(HtmlExportDragData)) as HtmlExportDragData;
			AceRTControlBase rt = m_Source as AceRTControlBase;
			try
			{
				bool written;
				if (html != null)
				{
					StringBuilder sb = new StringBuilder();
					foreach (JSTableObject t in html.Data.data)
					{
						foreach (JSRowObject r in t.table)
							sb.AppendLine(string.Join(",", r.rows.OrderBy(d => d.col).Select(d => AceBase.ToCsvValue(d.value))));
						sb.AppendLine();
					}
					written = AceBase.WriteTextFile(file, sb.ToString());
				}
				else
					written = rt != null && AceBase.SaveToCSVFile(file, rt.Cluster);
				if (!written)
					m_Error = "לא נכתב הקובץ " + file;
			}
			catch (Exception ex)
			{
				m_Error = ex.Message;
			}
			AceBase.DoAfterExportToSpread(this);
		}
	}
}
