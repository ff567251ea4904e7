/*
 * Shows one pop-up message at a time and reports how the user closed it. On Load, AfterLoad fills
 * the text from MsgItem and picks either the clickable link label or the plain label. It then
 * starts a one-second timer that refreshes the queue counter from AcePopupManager. The OK button
 * or a followed link sets DialogResult through SetResultValue, which lets the two check boxes
 * override it. FormClosing then hands the dialog back to AcePopupManager.OnPopupDialogResult. Skin
 * changes re-apply colours and fonts and recompute the width.
 */
using System;
using System.Windows.Forms;
using Solvelin.Ace.Ctl;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
    public partial class AceMsgPopupDialog : System.Windows.Forms.Form
    {
        public AceMsgPopupDialog()
        {
            InitializeComponent();
            OnSkinChanged();
            // The form subscribes to the application-wide skin event here, and Dispose
            // unsubscribes it.
            MziGui.Application.CurrentSkinChanged += HandleCurrentSkinChanged;
            this.ContextMenuStrip = new ContextMenuStrip();
            this.ContextMenuStrip.RightToLeft = RightToLeft.Yes;
            var msi = new ToolStripMenuItem("סגנון", ImageLoader.Load("Solvelin.Ace.UI.Resources.skin.png;Mzi"));
            this.ContextMenuStrip.Items.Add(msi);
            msi.Click += HandleStyleMIClick;
        }

        private void HandleStyleMIClick(object sender, EventArgs e)
        {
            ICommand c = new ShowStyleEditorCommand(this);
            c.Execute();
        }

        void HandleCurrentSkinChanged(object sender, EventArgs e)
        {
            OnSkinChanged();
            SetWindowSize();
        }

        string m_styleID;
        string StyleID
        {
            get
            {
                // The style ID is computed on the first read and cached in m_styleID.
                if (m_styleID == null)
                    m_styleID = this.GetType().ToString() - (Lanralin.rx)@".*\." / "";
                return m_styleID;
            }
        }

        public DrawStyle GetDrawStyle(string elementsPath)
        {
            return AceSkinManager.Instance.CurrentSkin.GetDrawStyle(StyleID, null, elementsPath, null, null);
        }

        private void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }
        
        private void OnSkinChanged()
        {
            // The "General" style goes onto the form and each direct child first. The "MsgText"
            // style then overrides the three message labels, so swapping these two steps would
            // lose the message styling. Link colours take the general foreground colour.
            var ds = GetDrawStyle("General");
            ApplyDrawStyle(this, ds);
            foreach (Control c in this.Controls)
            {
                ApplyDrawStyle(c, ds);
            }
            var mds = GetDrawStyle("MsgText");
            ApplyDrawStyle(m_MsgLabel, mds);
            ApplyDrawStyle(m_MsgLink, mds);
            ApplyDrawStyle(m_HelpLabel, mds);
            m_MsgLink.LinkColor = ds.ForeColor;
            m_MsgLink.ActiveLinkColor = ds.ForeColor;
        }

        private void m_Close_Click(object sender, EventArgs e)
        {
            // No is only the base result. SetResultValue replaces it when either check box is
            // ticked.
            SetResultValue(DialogResult.No);
            this.Close();
        }

        internal Lanralin.Core.MsgGroupItem MsgItem { get; set; }

        private void AceMsgPopupDialog_Load(object sender, EventArgs e)
        {
            AfterLoad();
            timer1.Start();
        }

        private void AfterLoad()
        {
            // This clears any result left from an earlier showing of the same form.
            DialogResult = System.Windows.Forms.DialogResult.None;
            // A missing item is replaced by a placeholder message, so the code below never reads
            // from null.
            if (MsgItem == null)
                MsgItem = new Lanralin.Core.MsgGroupItem("אין הודעה להציג");
            string msg = MsgItem.Msg.Trim();
            // A time is prefixed only when its time of day is not midnight. For example, 14:05:09
            // gives "14:05:09 text", while 00:00:00 shows the bare text.
            if (MsgItem.Time.TimeOfDay.TotalSeconds != 0)
                msg = string.Format("{0} {1}", MsgItem.Time.ToString("HH:mm:ss"), msg);
            m_MsgLink.Text = msg;   
            m_MsgLabel.Text = msg;
            bool hasLink = !string.IsNullOrEmpty(MsgItem.Link);
            m_MsgLink.Visible = hasLink;
            m_MsgLabel.Visible = !hasLink;
            // Old links are cleared each load. The single new link carries the address in
            // LinkData, which m_MsgLink_LinkClicked reads back.
            m_MsgLink.Links.Clear();
            if (hasLink)
            {
                LinkLabel.Link l = new LinkLabel.Link();
                l.LinkData = MsgItem.Link;
                m_MsgLink.Links.Add(l);
            }
            SetMsgNoControlsVisible();
            // Both check boxes start unticked for every message, so a choice never carries over to
            // the next one.
            m_OkAllChk.Checked = false;
            m_NoShowPopupMsgsChk.Checked = false;
            SetWindowSize();
        }

        private void SetMsgNoControlsVisible()
        {
            var msgCount = AcePopupManager.Instance.MegsInQueue;
            // MegsInQueue counts messages waiting besides this one. With 2 queued, the label reads
            // "1 מתוך 3 הודעות" and "אשר הכל" is shown; with 0, both are hidden.
            m_MsgCountInfoLbl.Visible = m_OkAllChk.Visible = msgCount > 0;
            m_MsgCountInfoLbl.Text = string.Format("1 מתוך {0} הודעות", msgCount + 1);
        }

        private void SetWindowSize()
        {
            m_HelpLabel.Text = m_MsgLink.Text;
            // The width is the help label's width plus 40, never below 300. For example, a
            // 58-pixel label gives max(98, 300) = 300.
            this.Width = Math.Max(m_HelpLabel.Width + 40, 300);
        }

        private void m_MsgLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var addr = e.Link.LinkData as string;
            Uri uri;
            // The address opens only if it parses as an absolute http or https URI. Any other
            // address leaves the dialog open with no result set.
            if (!string.IsNullOrEmpty(addr)
                && Uri.TryCreate(addr.Trim(), UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
                SetResultValue(DialogResult.Yes);
                Close();
            }
        }

        private void AceMsgPopupDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer stops before the manager is notified, so no tick touches the counter
            // during or after the hand-off.
            timer1.Stop();
            AcePopupManager.Instance.OnPopupDialogResult(this);
        }

        /// <summary>
        /// Both boxes ticked gives Abort, only "אשר הכל" gives OK, and only the no-show box gives
        /// Ignore. Otherwise res is kept: No from the button, or Yes from a link.
        /// </summary>
        private void SetResultValue(DialogResult res)
        {
            DialogResult = res;
            if (m_OkAllChk.Checked && m_NoShowPopupMsgsChk.Checked)
                DialogResult = System.Windows.Forms.DialogResult.Abort;
            else if (m_OkAllChk.Checked)
                DialogResult = System.Windows.Forms.DialogResult.OK;
            else if (m_NoShowPopupMsgsChk.Checked)
                DialogResult = System.Windows.Forms.DialogResult.Ignore;
        }

        private void AceMsgPopupDialog_Shown(object sender, EventArgs e)
        {
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // This runs every 1000 ms, so the counter follows messages queued while the dialog is
            // open.
            SetMsgNoControlsVisible();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                if (timer1 != null)
                    timer1.Stop();
                timer1 = null;
                // Unsubscribing lets the application-level event stop referencing a disposed form.
                MziGui.Application.CurrentSkinChanged -= HandleCurrentSkinChanged;
            }
            base.Dispose(disposing);
        }
    }
}
