/*
 * Edits a date or time parameter with a DateTimePicker placed beside a caption label. The
 * two-argument constructor picks the picker's mode, and OnParameterChanged loads the parameter
 * into the picker. Each picker change is written back through the inherited Value setter.
 * AceParamDateCtrl fixes the mode to date only.
 */
using System;
using System.Windows.Forms;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Solvelin.Ace.UI
{
    public class AceParamDateTime : AceParamCtrlBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_LabelCap;
        private System.Windows.Forms.Panel m_Panel1;
        private System.Windows.Forms.DateTimePicker m_Picker;

        public AceParamDateTime()
        {
            InitializeComponent();
        }

        public AceParamDateTime(AlertParameter param, bool isTime)
            : base(param)
        {
            InitializeComponent();

            // Time mode uses a spinner instead of the drop-down calendar. Date mode uses the short
            // date format with the calendar.
            if (isTime)
            {
                m_Picker.Format = DateTimePickerFormat.Time;
                m_Picker.ShowUpDown = true;
            }
            else
            {
                m_Picker.Format = DateTimePickerFormat.Short;
                m_Picker.ShowUpDown = false;
            }
        }

        protected override void OnParameterChanged()
        {
            m_LabelCap.Text = LabelText;
            // A parameter value that is not a DateTime, including null, is shown as the current
            // time. Setting the picker can raise ValueChanged, so the shown value may then be
            // written back into the parameter.
            if (Value is DateTime)
            {
                m_Picker.Value = (DateTime)Value;
            }
            else
            {
                m_Picker.Value = DateTime.Now;
            }
        }

        private void m_Picker_ValueChanged(object sender, EventArgs e)
        {
            Value = m_Picker.Value;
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
            this.m_LabelCap = new System.Windows.Forms.Label();
            this.m_Panel1 = new System.Windows.Forms.Panel();
            this.m_Picker = new System.Windows.Forms.DateTimePicker();
            this.BorderPanel.SuspendLayout();
            this.ClientPanel.SuspendLayout();
            this.m_Panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // ClientPanel
            // 
            this.ClientPanel.Controls.Add(this.m_LabelCap);
            this.ClientPanel.Controls.Add(this.m_Panel1);
            // 
            // m_LabelCap
            // 
            this.m_LabelCap.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_LabelCap.Location = new System.Drawing.Point(195, 0);
            this.m_LabelCap.Name = "m_LabelCap";
            this.m_LabelCap.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_LabelCap.Size = new System.Drawing.Size(85, 33);
            this.m_LabelCap.TabIndex = 6;
            this.m_LabelCap.Text = "בחר ערך";
            this.m_LabelCap.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_Panel1
            // 
            this.m_Panel1.Controls.Add(this.m_Picker);
            this.m_Panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_Panel1.Location = new System.Drawing.Point(0, 0);
            this.m_Panel1.Name = "m_Panel1";
            this.m_Panel1.Size = new System.Drawing.Size(192, 33);
            this.m_Panel1.TabIndex = 9;
            // 
            // m_Picker
            // 
            this.m_Picker.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.m_Picker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_Picker.Location = new System.Drawing.Point(9, 7);
            this.m_Picker.Name = "m_Picker";
            this.m_Picker.Size = new System.Drawing.Size(175, 20);
            this.m_Picker.ValueChanged += new System.EventHandler(this.m_Picker_ValueChanged);
            // 
            // AceParamDateTime
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "AceParamTextBox";
            this.BorderPanel.ResumeLayout(false);
            this.ClientPanel.ResumeLayout(false);
            this.m_Panel1.ResumeLayout(false);
            this.m_Panel1.PerformLayout();
            this.ResumeLayout(false);
        }

    }

    internal class AceParamDateCtrl : AceParamDateTime
    {
        public AceParamDateCtrl()
            : base()
        {
        }

        public AceParamDateCtrl(AlertParameter param)
            : base(param, false)
        {
        }

    }
}
