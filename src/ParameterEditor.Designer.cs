namespace Solvelin.Ace.UI
{
    partial class ParameterEditor
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterEditor));
            this.m_ParameterName = new System.Windows.Forms.TextBox();
            this.m_ParameterNameLabel = new System.Windows.Forms.Label();
            this.m_ParameterSymbol = new System.Windows.Forms.TextBox();
            this.m_ParameterSymbolLabel = new System.Windows.Forms.Label();
            this.m_OK = new System.Windows.Forms.Button();
            this.m_Cancel = new System.Windows.Forms.Button();
            this.m_ParameterValue = new System.Windows.Forms.TextBox();
            this.m_ParameterValueLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_ParameterName
            // 
            this.m_ParameterName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ParameterName.Location = new System.Drawing.Point(12, 38);
            this.m_ParameterName.Name = "m_ParameterName";
            this.m_ParameterName.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_ParameterName.Size = new System.Drawing.Size(279, 20);
            this.m_ParameterName.TabIndex = 15;
            // 
            // m_ParameterNameLabel
            // 
            this.m_ParameterNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ParameterNameLabel.Location = new System.Drawing.Point(306, 38);
            this.m_ParameterNameLabel.Name = "m_ParameterNameLabel";
            this.m_ParameterNameLabel.Size = new System.Drawing.Size(71, 20);
            this.m_ParameterNameLabel.TabIndex = 17;
            this.m_ParameterNameLabel.Text = "שם (בעברית)";
            // 
            // m_ParameterSymbol
            // 
            this.m_ParameterSymbol.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ParameterSymbol.Location = new System.Drawing.Point(12, 12);
            this.m_ParameterSymbol.Name = "m_ParameterSymbol";
            this.m_ParameterSymbol.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_ParameterSymbol.Size = new System.Drawing.Size(279, 20);
            this.m_ParameterSymbol.TabIndex = 14;
            // 
            // m_ParameterSymbolLabel
            // 
            this.m_ParameterSymbolLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ParameterSymbolLabel.Location = new System.Drawing.Point(295, 12);
            this.m_ParameterSymbolLabel.Name = "m_ParameterSymbolLabel";
            this.m_ParameterSymbolLabel.Size = new System.Drawing.Size(82, 20);
            this.m_ParameterSymbolLabel.TabIndex = 16;
            this.m_ParameterSymbolLabel.Text = "סמל (באנגלית)";
            // 
            // m_OK
            // 
            this.m_OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_OK.Location = new System.Drawing.Point(12, 91);
            this.m_OK.Name = "m_OK";
            this.m_OK.Size = new System.Drawing.Size(75, 23);
            this.m_OK.TabIndex = 18;
            this.m_OK.Text = "הגדר";
            this.m_OK.UseVisualStyleBackColor = true;
            this.m_OK.Click += new System.EventHandler(this.HandleOKClick);
            // 
            // m_Cancel
            // 
            this.m_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_Cancel.Location = new System.Drawing.Point(216, 91);
            this.m_Cancel.Name = "m_Cancel";
            this.m_Cancel.Size = new System.Drawing.Size(75, 23);
            this.m_Cancel.TabIndex = 19;
            this.m_Cancel.Text = "בטל";
            this.m_Cancel.UseVisualStyleBackColor = true;
            this.m_Cancel.Click += new System.EventHandler(this.HandleCancelClick);
            // 
            // m_ParameterValue
            // 
            this.m_ParameterValue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ParameterValue.Location = new System.Drawing.Point(12, 64);
            this.m_ParameterValue.Name = "m_ParameterValue";
            this.m_ParameterValue.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.m_ParameterValue.Size = new System.Drawing.Size(279, 20);
            this.m_ParameterValue.TabIndex = 20;
            // 
            // m_ParameterValueLabel
            // 
            this.m_ParameterValueLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ParameterValueLabel.Location = new System.Drawing.Point(315, 64);
            this.m_ParameterValueLabel.Name = "m_ParameterValueLabel";
            this.m_ParameterValueLabel.Size = new System.Drawing.Size(62, 20);
            this.m_ParameterValueLabel.TabIndex = 21;
            this.m_ParameterValueLabel.Text = "ערך";
            // 
            // ParameterEditor
            // 
            this.AcceptButton = this.m_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_Cancel;
            this.ClientSize = new System.Drawing.Size(389, 121);
            this.Controls.Add(this.m_ParameterValue);
            this.Controls.Add(this.m_ParameterValueLabel);
            this.Controls.Add(this.m_Cancel);
            this.Controls.Add(this.m_OK);
            this.Controls.Add(this.m_ParameterName);
            this.Controls.Add(this.m_ParameterNameLabel);
            this.Controls.Add(this.m_ParameterSymbol);
            this.Controls.Add(this.m_ParameterSymbolLabel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(397, 159);
            this.MinimumSize = new System.Drawing.Size(397, 38);
            this.Name = "ParameterEditor";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "הגדרת פרמטר";
            this.Load += new System.EventHandler(this.HandleParameterEditorLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox m_ParameterName;
        private System.Windows.Forms.Label m_ParameterNameLabel;
        private System.Windows.Forms.TextBox m_ParameterSymbol;
        private System.Windows.Forms.Label m_ParameterSymbolLabel;
        private System.Windows.Forms.Button m_OK;
        private System.Windows.Forms.Button m_Cancel;
        private System.Windows.Forms.TextBox m_ParameterValue;
        private System.Windows.Forms.Label m_ParameterValueLabel;
    }
}
