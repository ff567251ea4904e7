namespace Solvelin.Ace.UI
{
	partial class StorageForm
	{
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_CreateField = new System.Windows.Forms.Button();
			this.m_Cancel = new System.Windows.Forms.Button();
			this.m_SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.m_FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.m_OpneDataFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.m_StorageInfoGrp = new AceGroupBox();
			this.m_StorageNameSpace = new System.Windows.Forms.TextBox();
			this.m_StorageNSLabel = new System.Windows.Forms.Label();
			this.m_AccountLabel = new System.Windows.Forms.Label();
			this.m_AccountCheckBox = new System.Windows.Forms.CheckBox();
			this.m_StorageSymbolLabel = new System.Windows.Forms.Label();
			this.m_IsLocalPanel = new AceGroupBox();
			this.m_SharedStoragelabel = new System.Windows.Forms.Label();
			this.m_LocalStoragelabel = new System.Windows.Forms.Label();
			this.m_LocalStorage = new System.Windows.Forms.RadioButton();
			this.m_SharedStorage = new System.Windows.Forms.RadioButton();
			this.m_UserFileType = new System.Windows.Forms.Label();
			this.m_UserFileTypeLabel = new System.Windows.Forms.Label();
			this.m_StorageSymbol = new System.Windows.Forms.TextBox();
			this.m_FieldBox = new AceGroupBox();
			this.m_FieldSymbol = new System.Windows.Forms.TextBox();
			this.m_FieldSymbolLabel = new System.Windows.Forms.Label();
			this.m_FieldFormatter = new System.Windows.Forms.ComboBox();
			this.m_FieldFormatterLabel = new System.Windows.Forms.Label();
			this.m_FieldHeader = new System.Windows.Forms.TextBox();
			this.m_FieldHeaderLabel = new System.Windows.Forms.Label();
			this.m_FieldCaption = new System.Windows.Forms.TextBox();
			this.m_FieldCaptionLabel = new System.Windows.Forms.Label();
			this.m_StorageInfoGrp.SuspendLayout();
			this.m_IsLocalPanel.SuspendLayout();
			this.m_FieldBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_CreateField
			// 
			this.m_CreateField.Location = new System.Drawing.Point(322, 239);
			this.m_CreateField.Name = "m_CreateField";
			this.m_CreateField.Size = new System.Drawing.Size(135, 23);
			this.m_CreateField.TabIndex = 0;
			this.m_CreateField.Text = "צור שדה";
			this.m_CreateField.UseVisualStyleBackColor = true;
			this.m_CreateField.Click += new System.EventHandler(this.HandleCreateFieldClick);
			// 
			// m_Cancel
			// 
			this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_Cancel.Location = new System.Drawing.Point(6, 239);
			this.m_Cancel.Name = "m_Cancel";
			this.m_Cancel.Size = new System.Drawing.Size(75, 23);
			this.m_Cancel.TabIndex = 1;
			this.m_Cancel.Text = "בטל";
			this.m_Cancel.UseVisualStyleBackColor = true;
			this.m_Cancel.Click += new System.EventHandler(this.HandleCancelClick);
			// 
			// m_StorageInfoGrp
			// 
			this.m_StorageInfoGrp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_StorageInfoGrp.Controls.Add(this.m_StorageNameSpace);
			this.m_StorageInfoGrp.Controls.Add(this.m_StorageNSLabel);
			this.m_StorageInfoGrp.Controls.Add(this.m_AccountLabel);
			this.m_StorageInfoGrp.Controls.Add(this.m_AccountCheckBox);
			this.m_StorageInfoGrp.Controls.Add(this.m_StorageSymbolLabel);
			this.m_StorageInfoGrp.Controls.Add(this.m_IsLocalPanel);
			this.m_StorageInfoGrp.Controls.Add(this.m_UserFileType);
			this.m_StorageInfoGrp.Controls.Add(this.m_UserFileTypeLabel);
			this.m_StorageInfoGrp.Controls.Add(this.m_StorageSymbol);
			this.m_StorageInfoGrp.Location = new System.Drawing.Point(6, 7);
			this.m_StorageInfoGrp.Name = "m_StorageInfoGrp";
			this.m_StorageInfoGrp.Size = new System.Drawing.Size(451, 99);
			this.m_StorageInfoGrp.TabIndex = 3;
			this.m_StorageInfoGrp.Text = null;
			// 
			// m_StorageNameSpace
			// 
			this.m_StorageNameSpace.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_StorageNameSpace.Location = new System.Drawing.Point(14, 67);
			this.m_StorageNameSpace.Name = "m_StorageNameSpace";
			this.m_StorageNameSpace.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_StorageNameSpace.Size = new System.Drawing.Size(127, 20);
			this.m_StorageNameSpace.TabIndex = 19;
			// 
			// m_StorageNSLabel
			// 
			this.m_StorageNSLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_StorageNSLabel.Location = new System.Drawing.Point(147, 70);
			this.m_StorageNSLabel.Name = "m_StorageNSLabel";
			this.m_StorageNSLabel.Size = new System.Drawing.Size(40, 15);
			this.m_StorageNSLabel.TabIndex = 20;
			this.m_StorageNSLabel.Text = "קבוצה";
			this.m_StorageNSLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_AccountLabel
			// 
			this.m_AccountLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_AccountLabel.Location = new System.Drawing.Point(14, 36);
			this.m_AccountLabel.Name = "m_AccountLabel";
			this.m_AccountLabel.Size = new System.Drawing.Size(111, 13);
			this.m_AccountLabel.TabIndex = 18;
			this.m_AccountLabel.Text = "שדות תלויי חשבון";
			this.m_AccountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_AccountCheckBox
			// 
			this.m_AccountCheckBox.AutoSize = true;
			this.m_AccountCheckBox.Location = new System.Drawing.Point(126, 36);
			this.m_AccountCheckBox.Name = "m_AccountCheckBox";
			this.m_AccountCheckBox.Size = new System.Drawing.Size(15, 14);
			this.m_AccountCheckBox.TabIndex = 17;
			this.m_AccountCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.m_AccountCheckBox.UseVisualStyleBackColor = true;
			// 
			// m_StorageSymbolLabel
			// 
			this.m_StorageSymbolLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_StorageSymbolLabel.Location = new System.Drawing.Point(331, 70);
			this.m_StorageSymbolLabel.Name = "m_StorageSymbolLabel";
			this.m_StorageSymbolLabel.Size = new System.Drawing.Size(102, 18);
			this.m_StorageSymbolLabel.TabIndex = 11;
			this.m_StorageSymbolLabel.Text = "שם קובץ";
			// 
			// m_IsLocalPanel
			// 
			this.m_IsLocalPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_IsLocalPanel.Controls.Add(this.m_SharedStoragelabel);
			this.m_IsLocalPanel.Controls.Add(this.m_LocalStoragelabel);
			this.m_IsLocalPanel.Controls.Add(this.m_LocalStorage);
			this.m_IsLocalPanel.Controls.Add(this.m_SharedStorage);
			this.m_IsLocalPanel.Location = new System.Drawing.Point(202, 10);
			this.m_IsLocalPanel.Name = "m_IsLocalPanel";
			this.m_IsLocalPanel.Size = new System.Drawing.Size(123, 47);
			this.m_IsLocalPanel.TabIndex = 1;
			this.m_IsLocalPanel.Text = null;
			// 
			// m_SharedStoragelabel
			// 
			this.m_SharedStoragelabel.Location = new System.Drawing.Point(38, 25);
			this.m_SharedStoragelabel.Name = "m_SharedStoragelabel";
			this.m_SharedStoragelabel.Size = new System.Drawing.Size(48, 13);
			this.m_SharedStoragelabel.TabIndex = 4;
			this.m_SharedStoragelabel.Text = "משותף";
			this.m_SharedStoragelabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_LocalStoragelabel
			// 
			this.m_LocalStoragelabel.Location = new System.Drawing.Point(38, 7);
			this.m_LocalStoragelabel.Name = "m_LocalStoragelabel";
			this.m_LocalStoragelabel.Size = new System.Drawing.Size(48, 13);
			this.m_LocalStoragelabel.TabIndex = 2;
			this.m_LocalStoragelabel.Text = "מקומי";
			this.m_LocalStoragelabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_LocalStorage
			// 
			this.m_LocalStorage.AutoSize = true;
			this.m_LocalStorage.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_LocalStorage.Location = new System.Drawing.Point(92, 7);
			this.m_LocalStorage.Name = "m_LocalStorage";
			this.m_LocalStorage.Size = new System.Drawing.Size(14, 13);
			this.m_LocalStorage.TabIndex = 0;
			this.m_LocalStorage.TabStop = true;
			this.m_LocalStorage.UseVisualStyleBackColor = false;
			this.m_LocalStorage.CheckedChanged += new System.EventHandler(this.HandleLocalStorageCheckedChanged);
			// 
			// m_SharedStorage
			// 
			this.m_SharedStorage.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.m_SharedStorage.Location = new System.Drawing.Point(92, 23);
			this.m_SharedStorage.Name = "m_SharedStorage";
			this.m_SharedStorage.Size = new System.Drawing.Size(14, 16);
			this.m_SharedStorage.TabIndex = 1;
			this.m_SharedStorage.TabStop = true;
			this.m_SharedStorage.UseVisualStyleBackColor = false;
			this.m_SharedStorage.CheckedChanged += new System.EventHandler(this.HandleSharedStorageCheckedChanged);
			// 
			// m_UserFileType
			// 
			this.m_UserFileType.Location = new System.Drawing.Point(52, 10);
			this.m_UserFileType.Name = "m_UserFileType";
			this.m_UserFileType.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.m_UserFileType.Size = new System.Drawing.Size(73, 21);
			this.m_UserFileType.TabIndex = 0;
			this.m_UserFileType.Text = "מסמך XML";
			this.m_UserFileType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// m_UserFileTypeLabel
			// 
			this.m_UserFileTypeLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_UserFileTypeLabel.Location = new System.Drawing.Point(331, 13);
			this.m_UserFileTypeLabel.Name = "m_UserFileTypeLabel";
			this.m_UserFileTypeLabel.Size = new System.Drawing.Size(102, 18);
			this.m_UserFileTypeLabel.TabIndex = 8;
			this.m_UserFileTypeLabel.Text = "סוג איחסון";
			// 
			// m_StorageSymbol
			// 
			this.m_StorageSymbol.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_StorageSymbol.Location = new System.Drawing.Point(202, 67);
			this.m_StorageSymbol.Name = "m_StorageSymbol";
			this.m_StorageSymbol.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_StorageSymbol.Size = new System.Drawing.Size(123, 20);
			this.m_StorageSymbol.TabIndex = 2;
			this.m_StorageSymbol.Validating += new System.ComponentModel.CancelEventHandler(this.HandleStorageSymbolValidating);
			// 
			// m_FieldBox
			// 
			this.m_FieldBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_FieldBox.Controls.Add(this.m_FieldSymbol);
			this.m_FieldBox.Controls.Add(this.m_FieldSymbolLabel);
			this.m_FieldBox.Controls.Add(this.m_FieldFormatter);
			this.m_FieldBox.Controls.Add(this.m_FieldFormatterLabel);
			this.m_FieldBox.Controls.Add(this.m_FieldHeader);
			this.m_FieldBox.Controls.Add(this.m_FieldHeaderLabel);
			this.m_FieldBox.Controls.Add(this.m_FieldCaption);
			this.m_FieldBox.Controls.Add(this.m_FieldCaptionLabel);
			this.m_FieldBox.Location = new System.Drawing.Point(6, 114);
			this.m_FieldBox.Name = "m_FieldBox";
			this.m_FieldBox.Size = new System.Drawing.Size(451, 119);
			this.m_FieldBox.TabIndex = 2;
			this.m_FieldBox.Text = null;
			// 
			// m_FieldSymbol
			// 
			this.m_FieldSymbol.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldSymbol.Location = new System.Drawing.Point(14, 9);
			this.m_FieldSymbol.Name = "m_FieldSymbol";
			this.m_FieldSymbol.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_FieldSymbol.Size = new System.Drawing.Size(311, 20);
			this.m_FieldSymbol.TabIndex = 0;
			this.m_FieldSymbol.Validating += new System.ComponentModel.CancelEventHandler(this.HandleFieldSymbolValidating);
			// 
			// m_FieldSymbolLabel
			// 
			this.m_FieldSymbolLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldSymbolLabel.Location = new System.Drawing.Point(331, 12);
			this.m_FieldSymbolLabel.Name = "m_FieldSymbolLabel";
			this.m_FieldSymbolLabel.Size = new System.Drawing.Size(103, 18);
			this.m_FieldSymbolLabel.TabIndex = 8;
			this.m_FieldSymbolLabel.Text = "סמל (באנגלית)";
			// 
			// m_FieldFormatter
			// 
			this.m_FieldFormatter.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldFormatter.FormattingEnabled = true;
			this.m_FieldFormatter.Location = new System.Drawing.Point(202, 87);
			this.m_FieldFormatter.Name = "m_FieldFormatter";
			this.m_FieldFormatter.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.m_FieldFormatter.Size = new System.Drawing.Size(123, 21);
			this.m_FieldFormatter.TabIndex = 3;
			// 
			// m_FieldFormatterLabel
			// 
			this.m_FieldFormatterLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldFormatterLabel.Location = new System.Drawing.Point(330, 90);
			this.m_FieldFormatterLabel.Name = "m_FieldFormatterLabel";
			this.m_FieldFormatterLabel.Size = new System.Drawing.Size(103, 18);
			this.m_FieldFormatterLabel.TabIndex = 6;
			this.m_FieldFormatterLabel.Text = "פורמט";
			// 
			// m_FieldHeader
			// 
			this.m_FieldHeader.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldHeader.Location = new System.Drawing.Point(14, 61);
			this.m_FieldHeader.Name = "m_FieldHeader";
			this.m_FieldHeader.Size = new System.Drawing.Size(312, 20);
			this.m_FieldHeader.TabIndex = 2;
			// 
			// m_FieldHeaderLabel
			// 
			this.m_FieldHeaderLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldHeaderLabel.Location = new System.Drawing.Point(330, 64);
			this.m_FieldHeaderLabel.Name = "m_FieldHeaderLabel";
			this.m_FieldHeaderLabel.Size = new System.Drawing.Size(103, 18);
			this.m_FieldHeaderLabel.TabIndex = 4;
			this.m_FieldHeaderLabel.Text = "כותרת בגריד";
			// 
			// m_FieldCaption
			// 
			this.m_FieldCaption.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldCaption.Location = new System.Drawing.Point(14, 35);
			this.m_FieldCaption.Name = "m_FieldCaption";
			this.m_FieldCaption.Size = new System.Drawing.Size(311, 20);
			this.m_FieldCaption.TabIndex = 1;
			this.m_FieldCaption.Validating += new System.ComponentModel.CancelEventHandler(this.HandleFieldCaptionChanged);
			// 
			// m_FieldCaptionLabel
			// 
			this.m_FieldCaptionLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.m_FieldCaptionLabel.Location = new System.Drawing.Point(330, 38);
			this.m_FieldCaptionLabel.Name = "m_FieldCaptionLabel";
			this.m_FieldCaptionLabel.Size = new System.Drawing.Size(103, 18);
			this.m_FieldCaptionLabel.TabIndex = 2;
			this.m_FieldCaptionLabel.Text = "שם ( בחלון שדות)";
			// 
			// StorageForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_Cancel;
			this.ClientSize = new System.Drawing.Size(464, 267);
			this.Controls.Add(this.m_CreateField);
			this.Controls.Add(this.m_Cancel);
			this.Controls.Add(this.m_StorageInfoGrp);
			this.Controls.Add(this.m_FieldBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StorageForm";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "הגדרת שדה ניתן לעריכה";
			this.TopMost = true;
			this.Load += new System.EventHandler(this.HandleStorageFormLoad);
			this.m_StorageInfoGrp.ResumeLayout(false);
			this.m_StorageInfoGrp.PerformLayout();
			this.m_IsLocalPanel.ResumeLayout(false);
			this.m_IsLocalPanel.PerformLayout();
			this.m_FieldBox.ResumeLayout(false);
			this.m_FieldBox.PerformLayout();
			this.ResumeLayout(false);
		}

		private AceGroupBox m_FieldBox;
		private AceGroupBox m_StorageInfoGrp;
		private System.Windows.Forms.Label m_FieldFormatterLabel;
		private System.Windows.Forms.TextBox m_FieldHeader;
		private System.Windows.Forms.Label m_FieldHeaderLabel;
		private System.Windows.Forms.TextBox m_FieldCaption;
		private System.Windows.Forms.Label m_FieldCaptionLabel;
		private System.Windows.Forms.ComboBox m_FieldFormatter;
		private System.Windows.Forms.Label m_UserFileType;
		private System.Windows.Forms.Label m_UserFileTypeLabel;
		private System.Windows.Forms.Label m_SharedStoragelabel;
		private System.Windows.Forms.Label m_LocalStoragelabel;
		private AceGroupBox m_IsLocalPanel;
		private System.Windows.Forms.RadioButton m_LocalStorage;
		private System.Windows.Forms.RadioButton m_SharedStorage;
		private System.Windows.Forms.Button m_CreateField;
		private System.Windows.Forms.Button m_Cancel;
		private System.Windows.Forms.Label m_StorageSymbolLabel;
		private System.Windows.Forms.TextBox m_FieldSymbol;
		private System.Windows.Forms.Label m_FieldSymbolLabel;
		private System.Windows.Forms.CheckBox m_AccountCheckBox;
		private System.Windows.Forms.Label m_AccountLabel;
		private System.Windows.Forms.TextBox m_StorageNameSpace;
		private System.Windows.Forms.Label m_StorageNSLabel;
		private System.Windows.Forms.SaveFileDialog m_SaveFileDialog;
		private System.Windows.Forms.FolderBrowserDialog m_FolderBrowserDialog;
		private System.Windows.Forms.ToolTip m_ToolTip;
		private System.Windows.Forms.OpenFileDialog m_OpneDataFileDialog;
		private System.Windows.Forms.TextBox m_StorageSymbol;
	}
}
