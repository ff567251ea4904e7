/*
 * Shows an operator parameter as a caption beside a drop-down list. The constructor that takes a
 * parameter binds the list to a copy of AceOperator.List. The parameterless constructor keeps only
 * the fixed text items added by InitializeComponent. OnParameterChanged selects the entry matching
 * the stored value, and a committed user selection writes the chosen AceOperator object back into
 * Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lanralin.Core;


namespace Solvelin.Ace.UI
{
    /// <summary>
    /// <para>Represents a AceParamOperatorCtrl.</para>
    /// </summary>
    public class AceParamOperatorCtrl : AceParamCtrlBase
    {
        #region non-public non-serializable members

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_LabelCap;
        private System.Windows.Forms.Panel m_Panel1;

        #endregion non-public non-serializable members

        private System.Windows.Forms.ComboBox operVal;

        #region Constructors

        public AceParamOperatorCtrl()
        {
            InitializeComponent();
        }

        public AceParamOperatorCtrl(Lanralin.Core.AlertParameter param)
            : base(param)
        {
            InitializeComponent();

            // A new List is built from AceOperator.List, so the combo box binds to its own list
            // instance. HebName supplies the display text and Val the value member.
            operVal.DataSource = new List<Lanralin.Core.AceOperator>(Lanralin.Core.AceOperator.List);
            operVal.DisplayMember = "HebName";
            operVal.ValueMember = "Val";
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// A parameter has been changed (by the container) - update display.
        /// </summary>
        protected override void OnParameterChanged()
        {
            m_LabelCap.Text = LabelText;
            // SelectedItem is matched against the bound AceOperator objects, so Value has to hold
            // one of those entries to show as selected.
            operVal.SelectedItem = Value;
        }

        /// <summary>
        /// SelectionChangeCommitted fires only for user choices, not for the SelectedItem
        /// assignment in OnParameterChanged, so refreshing the display never writes Value back.
        /// </summary>
        private void operVal_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            // Stores the whole AceOperator object, not its Val member.
            Value = operVal.SelectedItem;
        }

        #endregion Protected Methods

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_LabelCap = new System.Windows.Forms.Label();
            this.m_Panel1 = new System.Windows.Forms.Panel();
            this.operVal = new System.Windows.Forms.ComboBox();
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
            this.m_LabelCap.Size = new System.Drawing.Size(85, 35);
            this.m_LabelCap.TabIndex = 7;
            this.m_LabelCap.Text = "בחר אופרטור";
            this.m_LabelCap.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_Panel1
            // 
            this.m_Panel1.Controls.Add(this.operVal);
            this.m_Panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_Panel1.Location = new System.Drawing.Point(0, 0);
            this.m_Panel1.Name = "m_Panel1";
            this.m_Panel1.Size = new System.Drawing.Size(192, 35);
            this.m_Panel1.TabIndex = 8;
            // 
            // operVal
            // 
            this.operVal.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left
                | System.Windows.Forms.AnchorStyles.Right;
            this.operVal.ForeColor = System.Drawing.SystemColors.WindowText;
            this.operVal.FormattingEnabled = true;
            this.operVal.Items.AddRange(new object[] {
            "גדול מ",
            "קטן מ",
            "שווה",
            "שונה",
            "גדול שווה",
            "קטן שווה",
            "בתחום",
            "מחוץ לתחום"});
            this.operVal.Location = new System.Drawing.Point(9, 7);
            this.operVal.Name = "operVal";
            this.operVal.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.operVal.Size = new System.Drawing.Size(175, 21);
            this.operVal.TabIndex = 5;
            this.operVal.SelectionChangeCommitted += new System.EventHandler(this.operVal_SelectionChangeCommitted);
            // 
            // AceParamOperatorCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "AceParamOperatorCtrl";
            this.BorderPanel.ResumeLayout(false);
            this.ClientPanel.ResumeLayout(false);
            this.m_Panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion Component Designer generated code
    }
}
