/*
 * A title button that stores the given ancestor control and passes "Sync" to the LTExButton base
 * constructor.
 */
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    using Lanralin;

    public class SyncTitleButton : LTExButton
    {
        private Control m_Ancestor;

        public SyncTitleButton(Control ancestor) : base("Sync")
        {
            this.m_Ancestor = ancestor;
        }
    }
}
