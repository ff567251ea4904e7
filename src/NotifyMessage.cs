/*
 * Shows one short message on every connected screen, each in its own small borderless window
 * centred on that screen, with " ..." appended to the text. The constructor builds and shows one
 * form per screen, storing them in an array sized from Screen.AllScreens. It then calls Refresh to
 * bring every window forward and repaint it. Refresh can be called again while work continues to
 * keep the windows on top and drawn, and Close closes each of them.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Notify message - for simple temporary displays.
    /// </summary>
    public class NotifyMessage
    {
        string m_BaseText;
        /// <summary>
        /// One notifier form per screen, in the order Screen.AllScreens returns the screens.
        /// </summary>
        Form[] m_Notifiers = new Form[Screen.AllScreens.Length];

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="text">Notification text.</param>
        public NotifyMessage(string text)
        {
            m_BaseText = text;
            int index = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                m_Notifiers[index] = new Form();
                Form notifier = m_Notifiers[index];
                notifier.FormBorderStyle = FormBorderStyle.None;
                notifier.Size = new System.Drawing.Size(180, 50);
                // Centres the 180x50 form on its screen: for a screen at Left 1920, Top 0, sized
                // 1920x1080, this gives X = 1920 + 960 - 90 = 2790 and Y = 0 + 540 - 25 = 515.
                notifier.Location =
                    new System.Drawing.Point(screen.Bounds.Left + screen.Bounds.Width / 2 - m_Notifiers[index].Width / 2,
                                            screen.Bounds.Top + screen.Bounds.Height / 2 - m_Notifiers[index].Height / 2);
                notifier.RightToLeft = RightToLeft.Yes;
                notifier.ShowInTaskbar = false;
                // Manual start position makes Show use the Location set above instead of a
                // system-chosen position.
                notifier.StartPosition = FormStartPosition.Manual;
                Label label = new Label();
                label.BorderStyle = BorderStyle.Fixed3D;
                label.BackColor = notifier.BackColor;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Dock = DockStyle.Fill;
                label.AutoSize = false;
                label.Text = m_BaseText + " ...";
                notifier.Controls.Add(label);
                // Show is modeless, so the constructor returns while all the windows stay open.
                notifier.Show();
                index++;
            }
            Refresh();
        }

        /// <summary>
        /// Close the notifier.
        /// </summary>
        public void Close()
        {
            foreach (Form notifier in m_Notifiers)
                notifier.Close();
        }

        /// <summary>
        /// Refresh the notifier - set it to stay in front of all other windows.
        /// </summary>
        public void Refresh()
        {
            foreach (Form notifier in m_Notifiers)
            {
                notifier.BringToFront();
                // Refresh repaints at once, so the label is drawn even if the caller then keeps
                // the UI thread busy.
                notifier.Refresh();
            }
        }
    }
}
