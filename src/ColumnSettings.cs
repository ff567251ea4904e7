/*
 * Describes one grid column's saved layout: its name, header text, width, frozen and visible flags
 * and display position. Every property is saveable, and DataGridViewColumnSettings copies these
 * values to and from real DataGridView columns.
 */
using System.Windows.Forms;
using Solvelin.Ace.Messages;
using System.ComponentModel;

namespace Solvelin.Ace.UI
{
	[SaveAsElement()]
	[AceObject()]
	public class ColumnSettings : MziObject
	{

		[Saveable(), ReadOnly(true), DisplayName("שם עמודה"), GlobalizedCategory("מאפיינים")]
		public string Name { get; set;}

		[Saveable(), DependsOn("DataGridView"), DisplayName("כותרת"), GlobalizedCategory("מאפיינים")]
		public string HeaderText { get; set; }

		[Saveable(), DisplayName("רוחב עמודה"), GlobalizedCategory("מאפיינים")]
		public int Width { get; set; }

		[Saveable(), DisplayName("מקובע"), GlobalizedCategory("מאפיינים")]
		public bool Frozen { get; set; }

		[Saveable(), DisplayName("מוצג\\מוסתר"), GlobalizedCategory("מאפיינים")]
		public bool Visible { get; set; }

		[Saveable(), DisplayName("סדר תצוגה"), GlobalizedCategory("מאפיינים")]
		public int DisplayIndex { get; set; }

		/// <summary>
		/// Shows the header text in lists and property grids; it is null until HeaderText is set.
		/// </summary>
		public override string ToString()
		{
			return HeaderText;
		}
	}
}
