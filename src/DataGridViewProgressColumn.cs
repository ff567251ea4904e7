using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Solvelin.Ace.UI
{
    /// <summary>
    ///  Represent a DataGrid column that host DataGridProgressCell
    /// </summary>
    public class DataGridViewProgressColumn : DataGridViewImageColumn
    {
        /// <summary>
        /// A column whose cells draw a progress bar instead of an image.
        /// </summary>
        public DataGridViewProgressColumn()
        {
            this.CellTemplate = new DataGridViewProgressCell();
        }
    }
}
