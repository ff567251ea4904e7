/*
 * A small bordered panel that shows a text label with find and delete buttons, and re-raises their
 * clicks as FindButtonClicked and DelButtonClicked. The button images are loaded only after
 * InitializeComponent, because the button fields are null until it runs.
 */
using System;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    using Lanralin;
    using Util;

    internal partial class BridgeUI : UserControl
    {
        internal BridgeUI()
        {
            this.InitializeComponent();

            this.findBtn.Image = ImageLoader.Load("Solvelin.Ace.UI.Resources.viewWin.png;Mzi");
            this.delBtn.Image = ImageLoader.Load("Solvelin.Ace.UI.Resources.deleteLink.png;Mzi");
        }

        /// <summary>
        /// Declared without override, so it hides the inherited Text: only code holding a BridgeUI
        /// reference reaches the label.
        /// </summary>
        public string Text
        {
            get
            {
                return this.label1.Text;
            }
            set
            {
                this.label1.Text = value;
            }
        }

        internal event EventHandler FindButtonClicked;
        private void findBtn_Click(object sender, EventArgs e)
        {
            if (this.FindButtonClicked != null)
                this.FindButtonClicked(sender, e); 
        }

        internal event EventHandler DelButtonClicked;
        private void delBtn_Click(object sender, EventArgs e)
        {
            if (this.DelButtonClicked != null)
                this.DelButtonClicked(sender, e);
        }
    }
}
