namespace Solvelin.Ace.UI
{
	partial class AlertsOccuredDailog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckedListBox m_MainListBox;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button m_BtnDoForMarked;
		private System.Windows.Forms.Button m_BtnStatusGird;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.CheckBox m_SelectAllCheckBox;
		private System.Windows.Forms.ComboBox m_PauseTimeComboBox;
		private System.Windows.Forms.Button m_BtnExit;
		private System.Windows.Forms.ToolTip m_ToolTip;
		private System.Windows.Forms.Button m_BtnEdit;
		private System.Windows.Forms.CheckBox m_ShowOccurredInIdle;
		private System.Windows.Forms.Button m_BtnPauseAll;
		private System.Windows.Forms.Button m_BtnAlertsLog;
		private System.Windows.Forms.Button m_BtnDel;

		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
				components.Dispose ();

			if (disposing)
				AceSkinManager.Instance.CurrentSkinChanged -= Instance_CurrentSkinChanged;

			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			this.panel1 = new System.Windows.Forms.Panel ();
			this.m_PauseTimeComboBox = new System.Windows.Forms.ComboBox ();
			this.m_BtnDel = new System.Windows.Forms.Button ();
			this.m_BtnExit = new System.Windows.Forms.Button ();
			this.m_BtnEdit = new System.Windows.Forms.Button ();
			this.m_BtnDoForMarked = new System.Windows.Forms.Button ();
			this.m_BtnPauseAll = new System.Windows.Forms.Button ();
			this.m_BtnStatusGird = new System.Windows.Forms.Button ();
			this.panel2 = new System.Windows.Forms.Panel ();
			this.m_BtnAlertsLog = new System.Windows.Forms.Button ();
			this.m_SelectAllCheckBox = new System.Windows.Forms.CheckBox ();
			this.m_ShowOccurredInIdle = new System.Windows.Forms.CheckBox ();
			this.m_ToolTip = new System.Windows.Forms.ToolTip (this.components);
			this.m_MainListBox = new System.Windows.Forms.CheckedListBox ();
			this.panel1.SuspendLayout ();
			this.panel2.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.Add (this.m_PauseTimeComboBox);
			this.panel1.Controls.Add (this.m_BtnDel);
			this.panel1.Controls.Add (this.m_BtnExit);
			this.panel1.Controls.Add (this.m_BtnEdit);
			this.panel1.Controls.Add (this.m_BtnDoForMarked);
			this.panel1.Controls.Add (this.m_BtnPauseAll);
			this.panel1.Location = new System.Drawing.Point (7, 219);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size (416, 38);
			this.panel1.TabIndex = 15;
			// 
			// m_PauseTimeComboBox
			// 
			this.m_PauseTimeComboBox.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_PauseTimeComboBox.DropDownHeight = 200;
			this.m_PauseTimeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_PauseTimeComboBox.DropDownWidth = 115;
			this.m_PauseTimeComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.m_PauseTimeComboBox.FormattingEnabled = true;
			this.m_PauseTimeComboBox.ItemHeight = 13;
			this.m_PauseTimeComboBox.Items.AddRange (new object[] {
				"אל תציק ...",
				"אל תציק 1 דקות",
				"אל תציק  2 דקות",
				"אל תציק 5 דקות",
				"אל תציק 10 דקות",
				"אל תציק 20 דקות",
				"אל תציק 60 דקות",
				"אל תציק לי עד מחר"});
			this.m_PauseTimeComboBox.Location = new System.Drawing.Point (189, 6);
			this.m_PauseTimeComboBox.Name = "m_PauseTimeComboBox";
			this.m_PauseTimeComboBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.m_PauseTimeComboBox.Size = new System.Drawing.Size (115, 21);
			this.m_PauseTimeComboBox.TabIndex = 17;
			this.m_PauseTimeComboBox.SelectedIndexChanged += new System.EventHandler (this.m_PauseTimeComboBox_SelectedIndexChanged);
			// 
			// m_BtnDel
			// 
			this.m_BtnDel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_BtnDel.Location = new System.Drawing.Point (310, 4);
			this.m_BtnDel.MinimumSize = new System.Drawing.Size (30, 23);
			this.m_BtnDel.Name = "m_BtnDel";
			this.m_BtnDel.Size = new System.Drawing.Size (50, 23);
			this.m_BtnDel.TabIndex = 21;
			this.m_BtnDel.Text = "מחק";
			this.m_BtnDel.UseVisualStyleBackColor = true;
			this.m_BtnDel.Click += new System.EventHandler (this.m_BtnDel_Click);
			// 
			// m_BtnExit
			// 
			this.m_BtnExit.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.m_BtnExit.Location = new System.Drawing.Point (0, 4);
			this.m_BtnExit.MinimumSize = new System.Drawing.Size (60, 23);
			this.m_BtnExit.Name = "m_BtnExit";
			this.m_BtnExit.Size = new System.Drawing.Size (102, 23);
			this.m_BtnExit.TabIndex = 15;
			this.m_BtnExit.Text = "סגור";
			this.m_BtnExit.UseVisualStyleBackColor = true;
			this.m_BtnExit.Click += new System.EventHandler (this.m_BtnExit_Click_1);
			// 
			// m_BtnEdit
			// 
			this.m_BtnEdit.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.m_BtnEdit.Location = new System.Drawing.Point (366, 4);
			this.m_BtnEdit.MinimumSize = new System.Drawing.Size (30, 23);
			this.m_BtnEdit.Name = "m_BtnEdit";
			this.m_BtnEdit.Size = new System.Drawing.Size (50, 23);
			this.m_BtnEdit.TabIndex = 16;
			this.m_BtnEdit.Text = "ערוך";
			this.m_BtnEdit.UseVisualStyleBackColor = true;
			this.m_BtnEdit.Click += new System.EventHandler (this.m_EditBtn_Click);
			// 
			// m_BtnDoForMarked
			// 
			this.m_BtnDoForMarked.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.m_BtnDoForMarked.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (177)));
			this.m_BtnDoForMarked.Location = new System.Drawing.Point (310, 0);
			this.m_BtnDoForMarked.MinimumSize = new System.Drawing.Size (60, 23);
			this.m_BtnDoForMarked.Name = "m_BtnDoForMarked";
			this.m_BtnDoForMarked.Size = new System.Drawing.Size (106, 30);
			this.m_BtnDoForMarked.TabIndex = 16;
			this.m_BtnDoForMarked.Text = "בצע להתראות המסומנות";
			this.m_BtnDoForMarked.UseCompatibleTextRendering = true;
			this.m_BtnDoForMarked.UseVisualStyleBackColor = true;
			this.m_BtnDoForMarked.Visible = false;
			this.m_BtnDoForMarked.Click += new System.EventHandler (this.m_BtnDoMarked_Click);
			// 
			// m_BtnPauseAll
			// 
			this.m_BtnPauseAll.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.m_BtnPauseAll.AutoSize = true;
			this.m_BtnPauseAll.Font = new System.Drawing.Font ("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (177)));
			this.m_BtnPauseAll.Location = new System.Drawing.Point (0, 0);
			this.m_BtnPauseAll.MinimumSize = new System.Drawing.Size (60, 23);
			this.m_BtnPauseAll.Name = "m_BtnPauseAll";
			this.m_BtnPauseAll.Size = new System.Drawing.Size (156, 30);
			this.m_BtnPauseAll.TabIndex = 20;
			this.m_BtnPauseAll.Text = "בצע לכל (!) ההתראות במערכת";
			this.m_BtnPauseAll.UseCompatibleTextRendering = true;
			this.m_BtnPauseAll.UseVisualStyleBackColor = true;
			this.m_BtnPauseAll.Visible = false;
			this.m_BtnPauseAll.Click += new System.EventHandler (this.m_BtnPauseAll_Click);
			// 
			// m_BtnStatusGird
			// 
			this.m_BtnStatusGird.Location = new System.Drawing.Point (5, 3);
			this.m_BtnStatusGird.MinimumSize = new System.Drawing.Size (60, 23);
			this.m_BtnStatusGird.Name = "m_BtnStatusGird";
			this.m_BtnStatusGird.Size = new System.Drawing.Size (64, 23);
			this.m_BtnStatusGird.TabIndex = 14;
			this.m_BtnStatusGird.Text = "סטטוס";
			this.m_BtnStatusGird.UseCompatibleTextRendering = true;
			this.m_BtnStatusGird.UseVisualStyleBackColor = true;
			this.m_BtnStatusGird.Click += new System.EventHandler (this.m_BtnStatusGird_Click);
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel2.Controls.Add (this.m_BtnAlertsLog);
			this.panel2.Controls.Add (this.m_BtnStatusGird);
			this.panel2.Controls.Add (this.m_SelectAllCheckBox);
			this.panel2.Controls.Add (this.m_ShowOccurredInIdle);
			this.panel2.Location = new System.Drawing.Point (7, 1);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size (416, 29);
			this.panel2.TabIndex = 17;
			// 
			// m_BtnAlertsLog
			// 
			this.m_BtnAlertsLog.Location = new System.Drawing.Point (75, 3);
			this.m_BtnAlertsLog.MinimumSize = new System.Drawing.Size (60, 23);
			this.m_BtnAlertsLog.Name = "m_BtnAlertsLog";
			this.m_BtnAlertsLog.Size = new System.Drawing.Size (64, 23);
			this.m_BtnAlertsLog.TabIndex = 20;
			this.m_BtnAlertsLog.Text = "לוג";
			this.m_BtnAlertsLog.UseCompatibleTextRendering = true;
			this.m_BtnAlertsLog.UseVisualStyleBackColor = true;
			this.m_BtnAlertsLog.Click += new System.EventHandler (this.m_BtnAlertsLog_Click);
			// 
			// m_SelectAllCheckBox
			// 
			this.m_SelectAllCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_SelectAllCheckBox.Location = new System.Drawing.Point (336, 6);
			this.m_SelectAllCheckBox.Name = "m_SelectAllCheckBox";
			this.m_SelectAllCheckBox.Size = new System.Drawing.Size (78, 19);
			this.m_SelectAllCheckBox.TabIndex = 18;
			this.m_SelectAllCheckBox.Text = "סמן הכל";
			this.m_SelectAllCheckBox.UseVisualStyleBackColor = true;
			this.m_SelectAllCheckBox.CheckedChanged += new System.EventHandler (this.m_SelectAllCheckBox_CheckedChanged);
			// 
			// m_ShowOccurredInIdle
			// 
			this.m_ShowOccurredInIdle.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_ShowOccurredInIdle.Location = new System.Drawing.Point (336, 7);
			this.m_ShowOccurredInIdle.Name = "m_ShowOccurredInIdle";
			this.m_ShowOccurredInIdle.Size = new System.Drawing.Size (75, 17);
			this.m_ShowOccurredInIdle.TabIndex = 19;
			this.m_ShowOccurredInIdle.Text = "הצג כולל בהשהייה";
			this.m_ShowOccurredInIdle.UseVisualStyleBackColor = true;
			this.m_ShowOccurredInIdle.Visible = false;
			this.m_ShowOccurredInIdle.CheckedChanged += new System.EventHandler (this.m_ShowOccurredInIdle_CheckedChanged);
			// 
			// m_MainListBox
			// 
			this.m_MainListBox.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_MainListBox.FormattingEnabled = true;
			this.m_MainListBox.Location = new System.Drawing.Point (7, 32);
			this.m_MainListBox.Name = "m_MainListBox";
			this.m_MainListBox.Size = new System.Drawing.Size (416, 184);
			this.m_MainListBox.TabIndex = 11;
			this.m_MainListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler (this.m_MainListBox_ItemCheck);
			this.m_MainListBox.SelectedIndexChanged += new System.EventHandler (this.m_MainListBox_SelectedIndexChanged);
			this.m_MainListBox.DoubleClick += new System.EventHandler (this.m_MainListBox_DoubleClick);
			// 
			// AlertsOccuredDailog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (430, 259);
			this.Controls.Add (this.panel2);
			this.Controls.Add (this.panel1);
			this.Controls.Add (this.m_MainListBox);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size (250, 180);
			this.Name = "AlertsOccuredDailog";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "התראות שהתרחשו";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler (this.AlertsOccurDisplay_FormClosing);
			this.Load += new System.EventHandler (this.AlertsOccuredDailog_Load);
			this.panel1.ResumeLayout (false);
			this.panel1.PerformLayout ();
			this.panel2.ResumeLayout (false);
			this.ResumeLayout (false);
		}

		#endregion
	}
}
