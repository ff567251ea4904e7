namespace Solvelin.Ace.UI
{
	partial class AlertsOccuredLogList
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListBox m_MainListBox;

		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
				components.Dispose ();

			if (disposing)
				AceSkinManager.Instance.CurrentSkinChanged -= Instance_CurrentSkinChanged;

			base.Dispose (disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent ()
		{
			this.m_MainListBox = new System.Windows.Forms.ListBox ();
			this.SuspendLayout ();
			// 
			// m_MainListBox
			// 
			this.m_MainListBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_MainListBox.DisplayMember = "FullMessage";
			this.m_MainListBox.FormattingEnabled = true;
			this.m_MainListBox.Location = new System.Drawing.Point (9, 11);
			this.m_MainListBox.Name = "m_MainListBox";
			this.m_MainListBox.Size = new System.Drawing.Size (412, 472);
			this.m_MainListBox.TabIndex = 11;
			this.m_MainListBox.ValueMember = "Id";
			this.m_MainListBox.DoubleClick += new System.EventHandler (this.m_MainListBox_DoubleClick);
			// 
			// AlertsOccuredLogList
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add (this.m_MainListBox);
			this.MinimumSize = new System.Drawing.Size (250, 180);
			this.Name = "AlertsOccuredLogList";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Size = new System.Drawing.Size (430, 495);
			this.ResumeLayout (false);
		}

		#endregion
	}
}
