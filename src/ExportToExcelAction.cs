/*
 * Excel export follow-up choices; ExportWithNoAction shares value 0 with Floating.
 */
using System.Windows.Forms;

namespace Solvelin.Ace.UI {
    public enum ExportToExcelAction {
        Floating,
        EditWithExcel, 
        AutoSaveToFile,
        ExportWithNoAction = Floating
    }
}   
