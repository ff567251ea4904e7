/*
 * Contract for controls exporting via drag and drop, exposing the drag source, any error text and
 * a reset.
 */
using System.Windows.Forms;

namespace Solvelin.Ace.UI {
    public interface IExcelExportControl {
        string ProcessDragDropError{get;}
        void PerformDragDrop(object sender, DragEventArgs e, ExportToExcelAction doAfterExport, string[] args); 
        object DragDropSource { get; }
        void ResetDragDropData();

    }
}
