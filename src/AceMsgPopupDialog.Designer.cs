namespace Solvelin.Ace.UI
{
    partial class AceMsgPopupDialog
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_MsgLink = new System.Windows.Forms.LinkLabel();
            this.m_Ok = new System.Windows.Forms.Button();
            this.m_OkAllChk = new System.Windows.Forms.CheckBox();
            this.m_MsgLabel = new System.Windows.Forms.Label();
            this.m_NoShowPopupMsgsChk = new System.Windows.Forms.CheckBox();
            this.m_HelpLabel = new System.Windows.Forms.Label();
            this.m_MsgCountInfoLbl = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // m_MsgLink
            // 
            this.m_MsgLink.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_MsgLink.Location = new System.Drawing.Point(12, 4);
            this.m_MsgLink.Name = "m_MsgLink";
            this.m_MsgLink.Size = new System.Drawing.Size(425, 63);
            this.m_MsgLink.TabIndex = 0;
            this.m_MsgLink.TabStop = true;
            this.m_MsgLink.Text = "Link msg";
            this.m_MsgLink.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.m_MsgLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_MsgLink_LinkClicked);
            // 
            // m_Ok
            // 
            this.m_Ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Ok.Location = new System.Drawing.Point(362, 92);
            this.m_Ok.Name = "m_Ok";
            this.m_Ok.Size = new System.Drawing.Size(75, 23);
            this.m_Ok.TabIndex = 1;
            this.m_Ok.Text = "אישור";
            this.m_Ok.UseVisualStyleBackColor = true;
            this.m_Ok.Click += new System.EventHandler(this.m_Close_Click);
            // 
            // m_OkAllChk
            // 
            this.m_OkAllChk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_OkAllChk.AutoSize = true;
            this.m_OkAllChk.Location = new System.Drawing.Point(364, 72);
            this.m_OkAllChk.Name = "m_OkAllChk";
            this.m_OkAllChk.Size = new System.Drawing.Size(73, 17);
            this.m_OkAllChk.TabIndex = 2;
            this.m_OkAllChk.Text = "אשר הכל";
            this.m_OkAllChk.UseVisualStyleBackColor = true;
            // 
            // m_MsgLabel
            // 
            this.m_MsgLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_MsgLabel.Location = new System.Drawing.Point(12, 4);
            this.m_MsgLabel.Name = "m_MsgLabel";
            this.m_MsgLabel.Size = new System.Drawing.Size(425, 63);
            this.m_MsgLabel.TabIndex = 3;
            this.m_MsgLabel.Text = "Label msg";
            this.m_MsgLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_NoShowPopupMsgsChk
            // 
            this.m_NoShowPopupMsgsChk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_NoShowPopupMsgsChk.AutoSize = true;
            this.m_NoShowPopupMsgsChk.Location = new System.Drawing.Point(12, 96);
            this.m_NoShowPopupMsgsChk.Name = "m_NoShowPopupMsgsChk";
            this.m_NoShowPopupMsgsChk.Size = new System.Drawing.Size(159, 17);
            this.m_NoShowPopupMsgsChk.TabIndex = 4;
            this.m_NoShowPopupMsgsChk.Text = "אל תציג הודעות מתפרצות";
            this.m_NoShowPopupMsgsChk.UseVisualStyleBackColor = true;
            // 
            // m_HelpLabel
            // 
            this.m_HelpLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_HelpLabel.Location = new System.Drawing.Point(177, 95);
            this.m_HelpLabel.Name = "m_HelpLabel";
            this.m_HelpLabel.Size = new System.Drawing.Size(58, 17);
            this.m_HelpLabel.TabIndex = 5;
            this.m_HelpLabel.Text = "Help Label";
            this.m_HelpLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_HelpLabel.Visible = false;
            // 
            // m_MsgCountInfoLbl
            // 
            this.m_MsgCountInfoLbl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_MsgCountInfoLbl.AutoSize = true;
            this.m_MsgCountInfoLbl.Location = new System.Drawing.Point(12, 73);
            this.m_MsgCountInfoLbl.Margin = new System.Windows.Forms.Padding(3);
            this.m_MsgCountInfoLbl.Name = "m_MsgCountInfoLbl";
            this.m_MsgCountInfoLbl.Size = new System.Drawing.Size(93, 13);
            this.m_MsgCountInfoLbl.TabIndex = 6;
            this.m_MsgCountInfoLbl.Text = "1 מתוך X הודעות";
            this.m_MsgCountInfoLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // AceMsgPopupDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(449, 119);
            this.Controls.Add(this.m_MsgCountInfoLbl);
            this.Controls.Add(this.m_HelpLabel);
            this.Controls.Add(this.m_NoShowPopupMsgsChk);
            this.Controls.Add(this.m_MsgLabel);
            this.Controls.Add(this.m_OkAllChk);
            this.Controls.Add(this.m_Ok);
            this.Controls.Add(this.m_MsgLink);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(350, 158);
            this.Name = "AceMsgPopupDialog";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "הודעה מתפרצת";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AceMsgPopupDialog_FormClosing);
            this.Load += new System.EventHandler(this.AceMsgPopupDialog_Load);
            this.Shown += new System.EventHandler(this.AceMsgPopupDialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.LinkLabel m_MsgLink;
        private System.Windows.Forms.Button m_Ok;
        private System.Windows.Forms.CheckBox m_OkAllChk;
        private System.Windows.Forms.Label m_MsgLabel;
        private System.Windows.Forms.CheckBox m_NoShowPopupMsgsChk;
        private System.Windows.Forms.Label m_HelpLabel;
        private System.Windows.Forms.Label m_MsgCountInfoLbl;
        private System.Windows.Forms.Timer timer1;
    }
}
