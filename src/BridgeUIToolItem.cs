/*
 * Hosts a new BridgeUI inside a ToolStrip item and pairs it with an arbitrary bridge object given
 * by the creator. Clicks from the hosted control are re-raised with the item as sender, so a
 * handler can read Bridge to tell which link was clicked. Text reads and writes the hosted label.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Solvelin.Ace.UI
{
    using Lanralin;

    class BridgeUIToolItem : ToolStripControlHost
    {
        private object m_Bridge;

        internal BridgeUIToolItem(object b) : base(new BridgeUI())
        {
            this.m_Bridge = b;
            this.BridgeUIControl.FindButtonClicked += new EventHandler(BridgeUIControl_FindButtonClicked);
            this.BridgeUIControl.DelButtonClicked += new EventHandler(BridgeUIControl_DelButtonClicked);
        }

        public object Bridge
        {
            get
            {
                return this.m_Bridge;
            }
        }

        public event EventHandler DelButtonClicked;
        void BridgeUIControl_DelButtonClicked(object sender, EventArgs e)
        {
            if (this.DelButtonClicked != null)
                this.DelButtonClicked(this, e);
        }

        public event EventHandler FindButtonClicked;
        void BridgeUIControl_FindButtonClicked(object sender, EventArgs e)
        {
            if (this.FindButtonClicked != null)
                this.FindButtonClicked(this, e);
        }

        internal BridgeUI BridgeUIControl
        {
            get
            {
                return this.Control as BridgeUI;
            }
        }

        public override string Text
        {
            get
            {
                return this.BridgeUIControl.Text;
            }
            set
            {
                this.BridgeUIControl.Text = value;
            }
        }

        /// <summary>
        /// Keeps the base height but forces the width to the hosted control's current width; for
        /// example, a BridgeUI that is 152 pixels wide yields 152 whatever constraint is passed.
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            var prefSize = base.GetPreferredSize(constrainingSize);
            prefSize.Width = this.Control.Width;
            return prefSize;
        }
    }
}
