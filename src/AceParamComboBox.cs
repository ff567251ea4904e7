/*
 * Shows one alert parameter as a drop-down list with a caption label. OnParameterChanged copies
 * the caption and selects the item equal to the parameter's value. A committed user selection
 * writes the chosen item back through the inherited Value setter.
 */
using System;
using System.Windows.Forms;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    public class AceParamComboBox : AceParamCtrlBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox listVal;
        private System.Windows.Forms.Label m_LabelCap;

        public AceParamComboBox()
        {
            InitializeComponent();
        }

        public AceParamComboBox(AlertParameter param)
            : base(param)
        {
            InitializeComponent();
        }

        protected override void OnParameterChanged()
        {
            m_LabelCap.Text = LabelText;
            listVal.SelectedItem = Value;
        }

        /// <summary>
        /// SelectionChangeCommitted fires for user choices and not for the programmatic
        /// SelectedItem assignment in OnParameterChanged, so a refresh does not write the value
        /// back.
        /// </summary>
        private void listVal_SelectionChangeCommitted(object sender, EventArgs e)
        {
            Value = listVal.SelectedItem;
        }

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
            this.listVal = new System.Windows.Forms.ComboBox();
            this.m_LabelCap = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // listVal
            // 
            this.listVal.FormattingEnabled = true;
            this.listVal.Location = new System.Drawing.Point(12, 7);
            this.listVal.Name = "listVal";
            this.listVal.Size = new System.Drawing.Size(175, 21);
            this.listVal.TabIndex = 4;
            this.listVal.SelectionChangeCommitted += new System.EventHandler(this.listVal_SelectionChangeCommitted);
            // 
            // m_LabelCap
            // 
            this.m_LabelCap.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_LabelCap.Location = new System.Drawing.Point(195, 0);
            this.m_LabelCap.Name = "m_LabelCap";
            this.m_LabelCap.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_LabelCap.Size = new System.Drawing.Size(85, 35);
            this.m_LabelCap.TabIndex = 8;
            this.m_LabelCap.Text = "בחר מרשימה";
            this.m_LabelCap.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // AceParamComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.m_LabelCap);
            this.Controls.Add(this.listVal);
            this.Name = "AceParamComboBox";
            this.ResumeLayout(false);
        }

    }
}
