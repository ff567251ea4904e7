/*
 * Shows every alert from the server as a checkbox list, with the alerts whose Ids appear in the
 * given alert's AndAlertsIds already checked. OK and Cancel buttons close the form with the
 * matching DialogResult. GetSelectedAlerts then maps the checked positions back to alert Ids
 * through the array fetched in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;   
using Lanralin.CoreClient;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    public class AlertAndAlert : MziForm
    {
        private Alert[] m_Alerts;

        public AlertAndAlert(Alert alert)
        {
            InitializeComponent();

            // Checkbox i corresponds to m_Alerts[i]; GetSelectedAlerts depends on that order.
            m_Alerts = CoreClient.Instance.GetAlerts( null , false);

            for (int i = 0; i < m_Alerts.Length; i++)
            {
                var al = m_Alerts[i];

                // A null AndAlertsIds leaves every box unchecked.
                bool chk = alert.AndAlertsIds != null && alert.AndAlertsIds.Contains(al.Id);

                this.m_CheckedListBox.Items.Add(al.ItemCaption, chk);
            }
            
        }

        public List<int> GetSelectedAlerts()
        {
            List<int> result = new List<int>();

            // CheckedIndices are list positions, so Ids are returned in list order.
            foreach (int ind in this.m_CheckedListBox.CheckedIndices)
            {
                result.Add( this.m_Alerts[ind].Id );
            }

            return result;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.CheckedListBox m_CheckedListBox;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Its DialogResult is set to OK in InitializeComponent, while button2 is set to Cancel, so
        /// showing the form modally returns the user's choice.
        /// </summary>
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.ComponentModel.IContainer components;
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_CheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_CheckedListBox
            // 
            this.m_CheckedListBox.FormattingEnabled = true;
            this.m_CheckedListBox.Location = new System.Drawing.Point(34, 53);
            this.m_CheckedListBox.Name = "m_CheckedListBox";
            this.m_CheckedListBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_CheckedListBox.Size = new System.Drawing.Size(194, 124);
            this.m_CheckedListBox.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(44, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(209, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "סמן את כל ההתראות אשר יפעלו רק יחד";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(167, 215);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Text = "בצע שינוי";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(34, 215);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(88, 23);
            this.button2.TabIndex = 3;
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Text = "צא ללא שינוי";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // andalerts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(265, 262);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_CheckedListBox);
            this.Name = "AlertAndAlert";
            this.Text = "andalerts";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
