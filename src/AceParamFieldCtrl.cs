/*
 * Displays a field-type alert parameter as a caption label beside a clickable link. Clicking the
 * link opens a field chooser, and the chooser hands the picked field back through SetChooserData.
 * The container pushes parameter changes through OnParameterChanged, which refreshes both the
 * caption and the link text. GetText turns the stored value into the text the link shows.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// <para>Represents a AceParamFieldCtrl.</para>
	/// </summary>
	public class AceParamFieldCtrl : AceParamLinkCtrl, IChoosableControl
	{
		#region Data Members

		#region Private Data Members

		#region non-public non-serializable members
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label m_LabelCap;
		private System.Windows.Forms.Panel m_Panel1;
		private System.Windows.Forms.LinkLabel fieldVal;
		#endregion non-public non-serializable members

		#endregion Private Data Members

		#endregion Data Members

		#region Constructors

		public AceParamFieldCtrl()
		{
			InitializeComponent();
		}

		public AceParamFieldCtrl(Lanralin.Core.AlertParameter param)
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
			m_LabelCap.Text = LabelText;
			fieldVal.Text = GetText();
		}
		#endregion Protected Methods

		public override void SetLinkDrawStyle(DrawStyle style)
		{
			// The style is applied only once the link exists and a style is given; otherwise the
			// call does nothing.
			if ((fieldVal != null) && (style != null))
			{
				fieldVal.LinkColor = style.ForeColor;
			}
		}

		#region Public Properties

		protected override object Value
		{
			// Passes straight through to the base value with no conversion, unlike the item
			// control, whose getter turns the value into text.
			get { return base.Value; }
			set { base.Value = value; }
		}

		#endregion Public Properties

		#region Private Methods

		/// <summary>
		/// Reads base.Value directly. Null gives null, so the link is left empty. A FieldInfo shows
		/// its Name, or its Symbol (reached through the CoreStringObject cast) when Name is null or
		/// empty; for example, Name "" and Symbol "ABC" show "ABC". Any other object shows its
		/// ToString().
		/// </summary>
		private string GetText()
		{
			object value = base.Value;

			if (value == null)
				return null;

			if (value is Lanralin.Core.FieldInfo)
			{
				Lanralin.Core.FieldInfo fi = (Lanralin.Core.FieldInfo)value;
				return (string.IsNullOrEmpty(fi.Name) ? ((Lanralin.Core.CoreStringObject)fi).Symbol : fi.Name);
			}

			return value.ToString();
		}

		#region Event Handlers
		private void val_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The chooser's answer arrives later through SetChooserData, not as a return value
			// here.
			OpenFieldChooser();
		}

		#endregion Event Handlers

		#endregion Private Methods

		#region Chooser

		/// <summary>
		/// Opens the chooser through MziControlHelper and registers this control as its origin,
		/// passing the current value as a Field (null if it is another type). Trace.Assert only
		/// reports a missing tool; it does not stop execution.
		/// </summary>
		public FieldChooser OpenFieldChooser()
		{
			FieldChooser tool = MziControlHelper.OpenTool(typeof(FieldChooser)) as FieldChooser;
			

			System.Diagnostics.Trace.Assert(tool != null);
			tool.OriginatingControl(this, Value as Lanralin.Core.Field);

			return tool;
		}

		/// <summary>
		/// Returns false and leaves the value alone when the new data equals the previous data,
		/// when the chooser is not a FieldChooser, or when the data is not a Field. Otherwise it
		/// stores the field, refreshes the link and returns true.
		/// </summary>
		public override bool SetChooserData(ChooserBase chooser, object previousData, object newData)
		{
			if (previousData != null && previousData.Equals(newData))
				return false;

			FieldChooser fieldChooser = (chooser as FieldChooser);
			if (fieldChooser == null)
				return false;

			Lanralin.Core.Field field = newData as Lanralin.Core.Field;
			if (field == null)
				return false;

			this.Value = field;
			fieldVal.Text = GetText();

			// Runs after both the value and the link text are updated, so listeners see the new
			// state.
			OnValueChanged();
			return true;
		}

		public override bool ExamineSetChooserData(ChooserBase chooser, object previousData, object newData)
		{
			// Accepts any data without checks; all filtering happens in SetChooserData.
			return true;
		}

		#endregion Chooser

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
			this.fieldVal = new System.Windows.Forms.LinkLabel();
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
			this.m_LabelCap.Location = new System.Drawing.Point(198, 0);
			this.m_LabelCap.Name = "m_LabelCap";
			this.m_LabelCap.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.m_LabelCap.Size = new System.Drawing.Size(82, 35);
			this.m_LabelCap.TabIndex = 5;
			this.m_LabelCap.Text = "בחר שדה";
			this.m_LabelCap.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_Panel1
			// 
			this.m_Panel1.Controls.Add(this.fieldVal);
			this.m_Panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_Panel1.Location = new System.Drawing.Point(0, 0);
			this.m_Panel1.Name = "m_Panel1";
			this.m_Panel1.Size = new System.Drawing.Size(192, 35);
			this.m_Panel1.TabIndex = 6;
			// 
			// fieldVal
			// 
			this.fieldVal.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fieldVal.Location = new System.Drawing.Point(0, 0);
			this.fieldVal.Name = "fieldVal";
			this.fieldVal.Padding = new System.Windows.Forms.Padding(0, 0, 8, 0);
			this.fieldVal.Size = new System.Drawing.Size(192, 35);
			this.fieldVal.TabIndex = 3;
			this.fieldVal.TabStop = true;
			this.fieldVal.Text = "מחזור";
			this.fieldVal.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.fieldVal.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.val_LinkClicked);
			// 
			// AceParamFieldCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "AceParamFieldCtrl";
			this.BorderPanel.ResumeLayout(false);
			this.ClientPanel.ResumeLayout(false);
			this.m_Panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code
	}
}
