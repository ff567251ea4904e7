/*
 * Keeps a saveable list of ColumnSettings and moves it to and from a DataGridView.
 * GetPropertiesFromDataGridView snapshots every column, and ApplyPropertiesToDataGridView writes
 * the saved values back onto columns matched by name.
 */
using System.Windows.Forms;


namespace Solvelin.Ace.UI
{
	[SaveAsElement()]
	public class DataGridViewColumnSettings : AceList<ColumnSettings>
	{
		public DataGridViewColumnSettings()
		{
		}

		public override string ToString()
		{
			return "עמודות";
		}

		public void ApplyPropertiesToDataGridView(DataGridView dgv)
		{
			if (dgv == null) return;
			dgv.SuspendLayout();
			foreach (ColumnSettings cs in this)
			{
				// Each saved Name must exist in the grid, because the name indexer yields no
				// column for an unknown name. Layout is suspended, so the five writes per column
				// cause one relayout.
				dgv.Columns[cs.Name].Frozen = cs.Frozen;
				dgv.Columns[cs.Name].Width = cs.Width;
				dgv.Columns[cs.Name].Visible = cs.Visible;
				dgv.Columns[cs.Name].HeaderText = cs.HeaderText;
				dgv.Columns[cs.Name].DisplayIndex = cs.DisplayIndex;
			}
			dgv.ResumeLayout(true);
		}

		/// <summary>
		/// Builds and returns a new list and leaves this one untouched, so callers must keep the
		/// returned object.
		/// </summary>
		public DataGridViewColumnSettings GetPropertiesFromDataGridView(DataGridView dgv)
		{
			DataGridViewColumnSettings dcs = new DataGridViewColumnSettings();

			foreach (DataGridViewColumn col in dgv.Columns)
			{
				dcs.Add(new ColumnSettings() {Name = col.Name, Frozen = col.Frozen, Width = col.Width, Visible = col.Visible, HeaderText = col.HeaderText, DisplayIndex = col.DisplayIndex});
			}
			return dcs;
		}
	}
}
