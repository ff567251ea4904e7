/*
 * A connection-dialog page that edits one connection property, "Data Source", through a text box
 * and a Browse button. Initialize hands it the property set, and LoadProperties then fills the box
 * from it. After that, every change to the box is written back by HandleFileTextChanged, whether
 * typed, browsed or set through FileName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.ConnectionUI;

namespace Lanralin.Data.ConnectionUI
{
	/// <summary>
	/// The connection dialog's page for SQLite: the database file goes into the "Data Source"
	/// property, typed or chosen with Browse.
	/// </summary>
	public class SQLiteConnectionUIControl : UserControl, IDataConnectionUIControl
	{
		private readonly TextBox m_File = new TextBox();
		private readonly Button m_Browse = new Button();
		private IDataConnectionProperties m_Properties;
		/// <summary>
		/// Set while LoadProperties fills the box, so that the TextChanged it raises is not written
		/// back into the properties just read.
		/// </summary>
		private bool m_Loading;

		public SQLiteConnectionUIControl()
		{
			var lbl = new Label { Text = "Database file:", AutoSize = true, Location = new Point(3, 6) };
			m_File.Location = new Point(3, 24);
			m_File.Width = 300;
			m_File.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			m_Browse.Text = "Browse...";
			m_Browse.Location = new Point(310, 22);
			m_Browse.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			Size = new Size(390, 60);
			Controls.AddRange(new Control[] { lbl, m_File, m_Browse });
			m_File.TextChanged += HandleFileTextChanged;
			m_Browse.Click += HandleBrowseClick;
		}

		public void Initialize(IDataConnectionProperties connectionProperties)
		{
			m_Properties = connectionProperties;
		}

		public void LoadProperties()
		{
			m_Loading = true;
			try
			{
				// Before Initialize, this only clears the box.
				m_File.Text = m_Properties == null ? string.Empty : Convert.ToString(m_Properties["Data Source"]);
			}
			finally
			{
				m_Loading = false;
			}
		}

		public string FileName
		{
			get { return m_File.Text; }
			set { m_File.Text = value; }
		}

		void HandleFileTextChanged(object sender, EventArgs e)
		{
			if (m_Loading || m_Properties == null)
				return;
			// An empty box stores null rather than an empty string; other text is stored trimmed,
			// while the box keeps it as typed.
			m_Properties["Data Source"] = string.IsNullOrEmpty(m_File.Text) ? null : m_File.Text.Trim();
		}

		void HandleBrowseClick(object sender, EventArgs e)
		{
			using (var dlg = new OpenFileDialog())
			{
				dlg.Filter = "SQLite database (*.db;*.db3;*.sqlite)|*.db;*.db3;*.sqlite|All files (*.*)|*.*";
				// Off so that a file that does not exist yet can be named; the assignment below
				// raises TextChanged, which stores the choice.
				dlg.CheckFileExists = false;
				dlg.FileName = m_File.Text;
				if (dlg.ShowDialog(this) == DialogResult.OK)
					m_File.Text = dlg.FileName;
			}
		}
	}
}
