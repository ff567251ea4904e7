/*
 * Displays an item-type alert parameter as a caption beside a clickable link. Clicking the link
 * opens an item chooser in select mode, and the chosen item comes back through SetChooserData.
 * Unlike the field control, the Value getter itself converts the stored object to display text.
 * OnParameterChanged and SetChooserData read that text back into the link.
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
	/// <para>Represents a AceParamItemCtrl.</para>
	/// </summary>
	public class AceParamItemCtrl : AceParamLinkCtrl, IChoosableControl
	{
		#region Data Members

		#region Private Data Members

		#region non-public non-serializable members
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label m_LabelCap;
		private System.Windows.Forms.Panel m_Panel1;
		private System.Windows.Forms.LinkLabel itemVal;
		#endregion non-public non-serializable members

		#endregion Private Data Members

		#endregion Data Members

		#region Constructors

		public AceParamItemCtrl()
		{
			InitializeComponent();
		}

		public AceParamItemCtrl(Lanralin.Core.AlertParameter param)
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
			// The Value getter already produces display text, so this cast keeps it rather than
			// discarding it.
			itemVal.Text = Value as string;
		}
		#endregion Protected Methods

		public override void SetLinkDrawStyle(DrawStyle style)
		{
			// Returns early when there is no style or the link does not exist yet.
			if ((style == null) || (itemVal == null))
				return;

			itemVal.LinkColor = style.ForeColor;
		}

		#region Public Properties

		protected override object Value
		{
			get
			{
				// An ItemInfo reads as its Name, or as its Symbol when Name is null or empty; for
				// example, Name "" and Symbol "ABC" read as "ABC". A null value reads as
				// string.Empty, and any other object reads as its ToString().
				if (base.Value is Lanralin.Core.ItemInfo)
				{
					Lanralin.Core.ItemInfo ii = (Lanralin.Core.ItemInfo)base.Value;
					return (string.IsNullOrEmpty(ii.Name) ? ((Lanralin.Core.CoreStringObject)ii).Symbol : ii.Name);
				}
				else
				{
					return (base.Value == null) ? string.Empty : base.Value.ToString();
				}
			}
			set
			{
				// Stores the raw object, so reading Value afterwards returns its text form, not
				// the object that was assigned.
				base.Value = value;
			}
		}

		#endregion Public Properties

		#region Private Methods

		#region Event Handlers
		private void val_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			OpenItemChooser(itemVal.Text);
		}

		#endregion Event Handlers

		/// <summary>
		/// Registers this control as the chooser's origin so the selection returns through
		/// SetChooserData, then switches the tool to select mode. Trace.Assert only reports a
		/// missing tool and does not stop execution.
		/// </summary>
		private void OpenItemChooser(string search_string)
		{
			ItemChooser tool = MziControlHelper.OpenTool(typeof(ItemChooser)) as ItemChooser;
			
			System.Diagnostics.Trace.Assert(tool != null);
			tool.OriginatingControl(this, Value as Lanralin.Core.Item);

			tool.CurrentMode = Solvelin.Ace.UI.ItemChooserMode.SelectMode;
		}
		#endregion Private Methods

		/// <summary>
		/// Rejects unchanged data, a chooser that is not an ItemChooser, and data that is not an
		/// Item, returning false without touching the value. On success it stores the item, shows
		/// its text form, raises OnValueChanged and returns true.
		/// </summary>
		public override bool SetChooserData(ChooserBase chooser, object previousData, object newData)
		{
			if (previousData != null && previousData.Equals(newData))
				return false;

			ItemChooser itemChooser = (chooser as ItemChooser);
			if (itemChooser == null)
				return false;

			Lanralin.Core.Item item = newData as Lanralin.Core.Item;
			if (item == null)
				return false;

			this.Value = item;
			// Reads the item back through the Value getter, so the link shows the converted text
			// rather than the object.
			itemVal.Text = Value as string;

			OnValueChanged();

			return true;
		}

		public override bool ExamineSetChooserData(ChooserBase chooser, object previousData, object newData)
		{
			// Accepts any data without checks; SetChooserData does the filtering.
			return true;
		}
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
			this.itemVal = new System.Windows.Forms.LinkLabel();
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
			this.m_LabelCap.Location = new System.Drawing.Point(197, 0);
			this.m_LabelCap.Name = "m_LabelCap";
			this.m_LabelCap.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.m_LabelCap.Size = new System.Drawing.Size(85, 37);
			this.m_LabelCap.TabIndex = 4;
			this.m_LabelCap.Text = "בחר נייר";
			this.m_LabelCap.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// m_Panel1
			// 
			this.m_Panel1.Controls.Add(this.itemVal);
			this.m_Panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_Panel1.Location = new System.Drawing.Point(0, 0);
			this.m_Panel1.Name = "m_Panel1";
			this.m_Panel1.Size = new System.Drawing.Size(192, 37);
			this.m_Panel1.TabIndex = 11;
			// 
			// itemVal
			// 
			this.itemVal.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemVal.Location = new System.Drawing.Point(0, 0);
			this.itemVal.Name = "itemVal";
			this.itemVal.Padding = new System.Windows.Forms.Padding(0, 0, 8, 0);
			this.itemVal.Size = new System.Drawing.Size(192, 37);
			this.itemVal.TabIndex = 3;
			this.itemVal.TabStop = true;
			this.itemVal.Text = "טבע";
			this.itemVal.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.itemVal.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.val_LinkClicked);
			// 
			// AceParamItemCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "AceParamItemCtrl";
			this.BorderPanel.ResumeLayout(false);
			this.ClientPanel.ResumeLayout(false);
			this.m_Panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion Component Designer generated code
	}
}
