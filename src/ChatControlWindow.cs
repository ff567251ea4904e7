/*
 * A top-most tool window that hosts one AceChatControl filling its client area and starts the chat
 * page only while the core client is connected. Navigation is tried on first activation and again
 * on each OnConnected callback, and m_NeedNavigate limits it to one success. A user close only
 * hides the window, and only after ForceClose does a close go through and unregister from the core
 * client. The window follows skin changes until it is disposed.
 */
using System.Windows.Forms;
using System.Drawing;
using Solvelin.Ace;
using System;
using System.ComponentModel;
using Lanralin.DGui;
using Win = System.Windows.Forms;
using Gui = System.Drawing;
using Lanralin.CoreClient;

namespace Solvelin.Ace.UI
{
    [DisplayName("חלון צ'אט")]
    public class ChatControlWindow : ExtraWindow, ICoreClientBase
    {
        /// <summary>
        /// Set only by ForceClose; it is the one flag that lets OnClosing allow a real close.
        /// </summary>
        private bool m_ForeClose;
        private AceChatControl m_ChatControl;

        /// <summary>
        /// Cleared after the first successful navigation, so later activations or connections don't
        /// reload the page.
        /// </summary>
        private bool m_NeedNavigate = true;

        public ChatControlWindow()
        {
            ControlName = "חלון צ'אט";
            InitializeChatControl();
            OnSkinChanged();
            AceSkinManager.Instance.CurrentSkinChanged += Instance_CurrentSkinChanged;

            // Registration is what brings OnConnected calls; OnClosed undoes it.
            CoreClient.Instance.RegisterCoreClientUser(this);
        }

        protected override void OnControlActivate(bool firstTime)
        {
            // Only the first activation tries to navigate; if the client isn't connected yet,
            // OnConnected starts it later.
            if (firstTime)
            {
                StartNavigate();
            }
        }

        void StartNavigate()
        {
            // Returns without clearing m_NeedNavigate when not connected, so a later call can
            // still navigate.
            if (!m_NeedNavigate || Lanralin.CoreClient.CoreClient.Instance.GetConnectionStatus() != ConnectionStatus.Connected)
                return;

            WindowStatus = Status.Active;
            m_ChatControl.StartNavigate();

            m_ChatControl.ActiveStatus = true;
            m_NeedNavigate = false;
        }

        #region ICoreClientBase Members

        public void OnConnected()
        {
            // The callback may arrive off the UI thread, so navigation is posted without waiting
            // onto the thread that owns the main AceBar.
            if (MziGui.Application.AceBar.InvokeRequired)
            {
                Action a = () => { StartNavigate(); };
                MziGui.Application.AceBar.BeginInvoke(a);
                return;
            }

            StartNavigate();
        }

        public void OnPermissions()
        {
        }

        #endregion

        public override void ForceClose()
        {
            m_ForeClose = true;
            base.ForceClose();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (m_ForeClose)
                return;

            // Cancels the close and hides the window instead, keeping the chat page loaded; Active
            // drops to Ready, and any other status is kept.
            e.Cancel = true;
            Visible = false;

            if (WindowStatus == Status.Active)
                WindowStatus = Status.Ready;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Reached only when the close was not cancelled, which OnClosing allows only after
            // ForceClose.
            CoreClient.Instance.UnRegisterCoreClientUser(this);
            WindowStatus = Status.Closed;
            Visible = false;
        }

        private void Instance_CurrentSkinChanged(object sender, SkinEventArgs e)
        {
            this.OnSkinChanged();
        }

        private void OnSkinChanged()
        {
            var ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);

            AceSkinManager.SimpleApplyDrawStyle(this, ds);
        }

        public override object Clone()
        {
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (disposing)
                {
                    // Detaches from the singleton skin manager so its event no longer holds a
                    // reference to this window.
                    AceSkinManager.Instance.CurrentSkinChanged -= Instance_CurrentSkinChanged;
                }
                
            }

            base.Dispose(disposing);
        }

        private void InitializeChatControl()
        {
            // AceChatControl's constructor reads the saved chat files here, when the window is
            // built.
            m_ChatControl = new AceChatControl();
            m_ChatControl.Location = new Point(0, 0);
            m_ChatControl.Name = "ChatControl";
            m_ChatControl.Size = new Size(300, 400);
            // Fill docking overrides the fixed size and location set above.
            m_ChatControl.Dock = DockStyle.Fill;
            Controls.Add(m_ChatControl);
        }

        protected override void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChatControlWindow));
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(749, 512);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(436, 539);
            this.Name = "ChatControlWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "צ\'אט";
            this.TopMost = true;
            this.WindowLocation = new System.Drawing.Point(0, 0);
            this.WindowSize = new System.Drawing.Size(765, 550);
            this.ResumeLayout(false);
        }
    }
}
