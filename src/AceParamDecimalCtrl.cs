/*
 * Edits a numeric parameter in two ways: as text in a box, and as a whole-number percent change
 * from the value loaded at refresh. OnParameterChanged reads optional minimum and maximum bounds,
 * records the starting value and fills the box. An edit in either control updates Value and the
 * other control, and a shared m_InChg flag keeps each handler from reacting to the other's write.
 * Validating rejects text that does not parse or that falls outside the bounds.
 */
using System;
using System.Windows.Forms;
using Lanralin.Core;
using Lanralin.CoreClient;
using System.ComponentModel;

namespace Solvelin.Ace.UI
{
    public class AceParamDecimalCtrl : AceParamCtrlBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_LabelCap;
        private System.Windows.Forms.Panel m_Panel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown m_Percent;
        private System.Windows.Forms.TextBox m_TextBox;

        public AceParamDecimalCtrl()
        {
            InitializeComponent();
        }

        public AceParamDecimalCtrl(AlertParameter param)
            : base(param)
        {
            InitializeComponent();
        }

        double m_Factor = 1.0;
        /// <summary>
        /// Each bound stays NaN unless the parameter's minimum or maximum property parses. A NaN
        /// bound never rejects a value, because any comparison with NaN is false.
        /// </summary>
        double m_MinVal = double.NaN, m_MaxVal = double.NaN;

        /// <summary>
        /// Holds the value at the last refresh, which the percent box measures change against.
        /// </summary>
        double m_ValBegin;
        /// <summary>
        /// True while the refresh or one of the handlers is writing to the controls, so the
        /// handlers ignore the change events that those writes raise.
        /// </summary>
        bool m_InChg;

        protected override void OnParameterChanged()
        {
            m_InChg = true;

            AlertParameter ap = this.AlertParam;
            double d;
            if(double.TryParse(ap.GetProperty("minimum"), out d))
            {
                m_MinVal = d;
            }
            if (double.TryParse(ap.GetProperty("maximum"), out d))
            {
                m_MaxVal = d;
            }

            try
            {
                this.m_ValBegin = Convert.ToDouble(Value);
                this.m_TextBox.Text = FormatValue(m_ValBegin);
                this.m_LabelCap.Text = LabelText;
            }
            catch (Exception ex)
            {
                Lanralin.Logger.WriteException(ex, "Number control - Failed to set min/max value " );
            }
            finally
            {
                m_InChg = false;
            }
        }

        /// <summary>
        /// Empty text gives NaN. Text that neither the Formatter nor double.TryParse accepts also
        /// gives NaN.
        /// </summary>
        private double ParseValue(string sval)
        {
            if (string.IsNullOrEmpty(sval))
            {
                return double.NaN;
            }
            double ret;
            // The parameter's Formatter gets the first try, so text it produced can be read back.
            // Plain double.TryParse is the fallback.
            if (this.AlertParam.Formatter != null)
            {
                if (this.AlertParam.Formatter.TryParse(sval, out ret))
                {
                    return ret;
                }
            }
            // backeup
            if (double.TryParse(sval, out ret))
            {
                return ret; 
            }
            return double.NaN;
        }

        private string FormatValue(double f)
        {
            int width = m_TextBox.Width;
            if (this.AlertParam.Formatter != null)
            {
                return this.AlertParam.Formatter.ToString(f, typeof(double), width);
            }
            return f.ToString();
        }

        private void m_TextBox_TextChanged(object sender, EventArgs e)
        {
            if (m_InChg) return;
            try
            {
                m_InChg = true;
                this.Value = ParseValue(m_TextBox.Text);
                // For example, a starting value of 200 and typed text of 250 give (250 / 200 − 1)
                // × 100 = 25 percent. With a starting value of zero no percent is computed. A
                // percent outside the up-down range throws, and the empty catch swallows it.
                if (m_ValBegin != 0.0 && !double.IsNaN((double)Value))
                {
                    m_Percent.Value = Math.Round((Convert.ToDecimal((Convert.ToDouble(Value) / m_ValBegin) - 1.0) * 100), 0);
                }
            }
            catch
            {
            }
            finally
            {
                m_InChg = false;
            }
        }

        private void percentUpDown_ValueChanged(object sender, EventArgs e)
        {
            if (m_InChg) return;
            try
            {
                this.m_InChg = true;
                // This reverses the text handler: a starting value of 200 and a percent of 25 give
                // 200 × 1.25 = 250, which is then formatted into the box.
                this.Value = m_ValBegin * (1 + (Convert.ToDouble(m_Percent.Value) / 100));
                this.m_TextBox.Text = FormatValue((double)Value);
            }
            catch
            {
            }
            finally
            {
                m_InChg = false;
            }
        }
        
        private void m_TextBox_Validating(object sender, CancelEventArgs e)
        {
            string errMsg = null;
            double val = ParseValue(m_TextBox.Text);

            if(double.IsNaN(val))
            {
                errMsg = "ערך אינו מספר חוקי";
            }
            else if((m_MaxVal != double.NaN && val > m_MaxVal) || (m_MinVal != double.NaN && val < m_MinVal))
            {
                errMsg = "המספר לתחום המוגדר בתבנית ההתראה";            
            }

            if(errMsg != null)
            {
                AceMessageBox.Show("ערך לא חוקי", errMsg);
                // Cancelling keeps focus in the box until the text is valid. Empty text parses to
                // NaN, so an empty box cannot pass.
                e.Cancel = true;
            }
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
            this.m_TextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.m_Percent = new System.Windows.Forms.NumericUpDown();
            this.BorderPanel.SuspendLayout();
            this.ClientPanel.SuspendLayout();
            this.m_Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_Percent)).BeginInit();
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
            this.m_LabelCap.Text = "הזן מספר";
            this.m_LabelCap.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_Panel1
            // 
            this.m_Panel1.Controls.Add(this.m_TextBox);
            this.m_Panel1.Controls.Add(this.label2);
            this.m_Panel1.Controls.Add(this.m_Percent);
            this.m_Panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_Panel1.Location = new System.Drawing.Point(0, 0);
            this.m_Panel1.Name = "m_Panel1";
            this.m_Panel1.Size = new System.Drawing.Size(192, 33);
            this.m_Panel1.TabIndex = 7;
            // 
            // m_TextBox
            // 
            this.m_TextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_TextBox.Location = new System.Drawing.Point(67, 7);
            this.m_TextBox.Name = "m_TextBox";
            this.m_TextBox.Size = new System.Drawing.Size(122, 20);
            this.m_TextBox.TabIndex = 9;
            this.m_TextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_TextBox.TextChanged += new System.EventHandler(this.m_TextBox_TextChanged);
            this.m_TextBox.Validating += new System.ComponentModel.CancelEventHandler(this.m_TextBox_Validating);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(52, 9);
            this.label2.Name = "label2";
            this.label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label2.Size = new System.Drawing.Size(8, 17);
            this.label2.TabIndex = 8;
            this.label2.Text = "%";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_Percent
            // 
            this.m_Percent.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.m_Percent.Location = new System.Drawing.Point(9, 7);
            this.m_Percent.Maximum = new decimal(new int[] {
            1000000000,
            0,
            0,
            0});
            this.m_Percent.Minimum = new decimal(new int[] {
            1000000000,
            0,
            0,
            -2147483648});
            this.m_Percent.Name = "m_Percent";
            this.m_Percent.Size = new System.Drawing.Size(41, 20);
            this.m_Percent.TabIndex = 7;
            this.m_Percent.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_Percent.UpDownAlign = System.Windows.Forms.LeftRightAlignment.Left;
            this.m_Percent.ValueChanged += new System.EventHandler(this.percentUpDown_ValueChanged);
            // 
            // AceParamDecimalCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Name = "AceParamDecimalCtrl";
            this.BorderPanel.ResumeLayout(false);
            this.ClientPanel.ResumeLayout(false);
            this.m_Panel1.ResumeLayout(false);
            this.m_Panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_Percent)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
