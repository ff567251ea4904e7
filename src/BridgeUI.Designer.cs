namespace Solvelin.Ace.UI
{
    partial class BridgeUI
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.findBtn = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.delBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // findBtn
            // 
            this.findBtn.BackColor = System.Drawing.SystemColors.Control;
            this.findBtn.Location = new System.Drawing.Point(12, 27);
            this.findBtn.Name = "findBtn";
            this.findBtn.FlatAppearance.BorderSize = 0;
            this.findBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.findBtn.Padding = new System.Windows.Forms.Padding(0, 0, 2, 2);
            this.findBtn.Size = new System.Drawing.Size(25, 24);
            this.findBtn.TabIndex = 0;
            this.findBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.findBtn.UseVisualStyleBackColor = false;
            this.findBtn.Click += new System.EventHandler(this.findBtn_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoEllipsis = true;
            this.label1.BackColor = System.Drawing.SystemColors.Info;
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(149, 24);
            this.label1.TabIndex = 2;
            this.label1.Text = "Very long and silly text";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // delBtn
            // 
            this.delBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.delBtn.BackColor = System.Drawing.SystemColors.Control;
            this.delBtn.Location = new System.Drawing.Point(113, 27);
            this.delBtn.Name = "delBtn";
            this.delBtn.FlatAppearance.BorderSize = 0;
            this.delBtn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.delBtn.Padding = new System.Windows.Forms.Padding(0, 0, 2, 2);
            this.delBtn.Size = new System.Drawing.Size(25, 24);
            this.delBtn.TabIndex = 3;
            this.delBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.delBtn.UseVisualStyleBackColor = false;
            this.delBtn.Click += new System.EventHandler(this.delBtn_Click);
            // 
            // BridgeUI
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Info;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.delBtn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.findBtn);
            this.MinimumSize = new System.Drawing.Size(149, 56);
            this.Name = "BridgeUI";
            this.Size = new System.Drawing.Size(152, 56);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button findBtn;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button delBtn;
    }
}
