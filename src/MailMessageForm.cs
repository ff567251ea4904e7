/*
 * Hosts a MailMessageControl in a small, always-on-top window centred on screen and sized to fit
 * the control. The window's icon is built from an embedded image, and pressing Escape closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
    public class MailMessageForm : Form
    {
        MailMessageControl m_mailControl;

        public MailMessageForm()
        {
            m_mailControl = new MailMessageControl();
            SetControl();
        }

        public MailMessageForm(string attachedFilePath)
        {
            m_mailControl = new MailMessageControl(attachedFilePath);
            SetControl();
        }

        private void SetControl()
        {
            Text = "שליחת תצורה";
            // This is the non-client height (title bar and borders) plus 4 pixels. For example, a
            // Height of 300 with a 261-pixel client area gives 43, so the 212x39 control yields a
            // 212x82 form.
            int chtH = (Height - ClientRectangle.Height) + 4;
            Size = new Size(m_mailControl.Size.Width, m_mailControl.Size.Height + chtH);
            Bitmap img = ImageLoader.Load("Solvelin.Ace.UI.Resources.sendEmail.png;Mzi") as Bitmap;
            IntPtr iconHandle = img.GetHicon();
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(iconHandle);
            this.Icon = icon;
            this.Controls.Add(m_mailControl);
            m_mailControl.Dock = DockStyle.Fill;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.CenterScreen;

        }
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // ProcessCmdKey sees Escape before the child controls do, so the form closes even
            // while the combo box has focus.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
