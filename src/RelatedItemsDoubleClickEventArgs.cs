/*
 * Carries a LanralinMessage and the controlClicked flag for a double-click notification, both set
 * once by the constructor and read-only afterwards.
 */
using System;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    public class RelatedItemsDoubleClickEventArgs : System.EventArgs
    {
        public RelatedItemsDoubleClickEventArgs(LanralinMessage message, bool controlClicked)
        {
            this.Message = message;
            this.ControlClicked = controlClicked;
        }

        public LanralinMessage Message
        {
            get;
            private set;
        }

        public bool ControlClicked
        {
            get;
            private set;
        }
    }
}
