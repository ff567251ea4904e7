/*
 * View choices numbered 1 to 4; no member has value 0.
 */
namespace Solvelin.Ace.UI
{
    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;

    public enum ViewMode
    {
        Recent = 1,
        Percent = 2,
        Yield = 3,
        Calc = 4
    }

}
