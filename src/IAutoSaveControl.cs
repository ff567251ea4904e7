/*
 * Contract for controls that auto-save to CSV or XLSX files and prepare beforehand.
 */
using System.Windows.Forms;

namespace Solvelin.Ace.UI {
    public interface IAutoSaveControl {
        bool SaveToCSVFile(string fname);
        bool SaveToXLSXFile(string fname);
        void OnBeforeAutoSave();
    }
}
