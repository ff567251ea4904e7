/*
 * Shows a text parameter as a caption beside an editable text box. OnParameterChanged copies the
 * stored value into the box, and every TextChanged event writes the box's text back into Value. As
 * a result, each keystroke updates the parameter, not just leaving the box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// <para>Represents a AceParamTextBox.</para>
	/// </summary>
	public class AceParamTextBox : AceParamCtrlBase
	{
		#region non-public non-serializable members
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label m_LabelCap;
		private System.Windows.Forms.Panel m_Panel1;
		private System.Windows.Forms.TextBox textVal;
		#endregion non-public non-serializable members

		#region Constructors

		public AceParamTextBox()
		{
			InitializeComponent();
		}

		public AceParamTextBox(Lanralin.Core.AlertParameter param)
			: base(param)
		{
			InitializeComponent();
		}

		#endregion Constructors

		#region Protected Methods

		/// <summary>
		/// A parameter has been changed (by the container) - update display.
		/// </summary>
		protected override void OnParameterChanged()
		{
			// Debug.Assert is compiled only into debug builds, so a mismatched control type passes
			// silently in release.
			System.Diagnostics.Debug.Assert(AlertParam.ControlType == AlertParamControlType.TextBox);

			m_LabelCap.Text = LabelText;
			// Convert.ToString turns null into an empty string. When this changes the box's text,
			// TextChanged fires and writes that string back into Value, so a non-string value is
			// replaced by its string form.
			textVal.Text = Convert.ToString(Value);
		}

		private void val_TextChanged(object sender, System.EventArgs e)
		{
			// Runs on every edit, including programmatic changes to Text.
			Value = textVal.Text;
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
			this.textVal = new System.Windows.Forms.TextBox();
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
			this.m_Panel1.Controls.Add(this.textVal);
			this.m_Panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_Panel1.Location = new System.Drawing.Point(0, 0);
			this.m_Panel1.Name = "m_Panel1";
			this.m_Panel1.Size = new System.Drawing.Size(192, 33);
			this.m_Panel1.TabIndex = 9;
			// 
			// textVal
			// 
			this.textVal.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.textVal.Location = new System.Drawing.Point(9, 7);
			this.textVal.Name = "textVal";
			this.textVal.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.textVal.Size = new System.Drawing.Size(175, 20);
			this.textVal.TabIndex = 8;
			this.textVal.TextChanged += new System.EventHandler(this.val_TextChanged);
			// 
			// AceParamTextBox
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
		#endregion Component Designer generated code
	}
}
