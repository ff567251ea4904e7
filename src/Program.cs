using System;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// The start: creates the application and shows the main window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form { Text = "Workstation" });
        }
    }
}
