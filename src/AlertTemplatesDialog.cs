/*
 * Holds a modal template picker and the shared pieces of the parameter editors.
 * AlertTemplatesDialog lists alert templates from the client, shows the selected template's
 * description and exposes its Name through Selected. AceParamCtrlBase wraps an AlertParameter:
 * derived controls refresh in OnParameterChanged and write edits through Value, and the base
 * raises ValueChanged on validation once a real change is recorded. LabelWithBorder and
 * PanelForTabs paint border lines in a settable color.
 */
using System;
using System.Windows.Forms;
using Lanralin.CoreClient;
using Lanralin.Core;
using System.Drawing;

namespace Solvelin.Ace.UI
{
    public class AlertTemplatesDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_BtnOk;
        private System.Windows.Forms.Button m_BtnCancel;
        public System.Windows.Forms.ListBox m_ListBox;
        public LabelWithBorder m_DescpLabel;

        public AlertTemplatesDialog(string itemId)
        {
            InitializeComponent();

            // Templates are fetched once, when the dialog is built, and the list is not refreshed
            // afterward.
            AlertTemplateInfo[] templates = Lanralin.CoreClient.CoreClient.Instance.GetAlertsTemplates(null);

            m_ListBox.DataSource = templates;
            m_ListBox.DisplayMember = "Caption";
            m_ListBox.ValueMember = "Name";

            OnSkinChanged();
        }


        private void OnSkinChanged()
        {
            // The style is looked up for this form and applied to it. The description label's
            // border then follows the style's text color.
            DrawStyle ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);
            // apply draw style
            AceSkinManager.SimpleApplyDrawStyle(this, ds);

            // draw border
            m_DescpLabel.BorderColor = ds.ForeColor;
        }

        private void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }

        public string Selected
        {
            // Returns the selected template's Name, as bound through ValueMember. With no
            // selection, SelectedValue is null and this throws.
            get { return m_ListBox.SelectedValue.ToString(); }
        }

        private void m_ListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            AlertTemplateInfo item = m_ListBox.SelectedItem as AlertTemplateInfo;
            if (item != null)
            {
                m_DescpLabel.Text = item.Description;
            }
        }

        private void m_ListBox_DoubleClick(object sender, EventArgs e)
        {
            // A double-click accepts like the OK button, but only when a template is selected.
            AlertTemplateInfo item = m_ListBox.SelectedItem as AlertTemplateInfo;
            if (item != null)
            {
                DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void m_BtnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The designer sets this button's DialogResult to OK and the cancel button's to Cancel.
        /// Close therefore only ends the dialog, and the result comes from the button that was
        /// clicked.
        /// </summary>
        private void m_BtnOk_Click(object sender, EventArgs e)
        {
            this.Close();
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
            this.m_BtnOk = new System.Windows.Forms.Button();
            this.m_BtnCancel = new System.Windows.Forms.Button();
            this.m_ListBox = new System.Windows.Forms.ListBox();
            this.m_DescpLabel = new LabelWithBorder();
            this.SuspendLayout();
            // 
            // m_BtnOk
            // 
            this.m_BtnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_BtnOk.Location = new System.Drawing.Point(362, 221);
            this.m_BtnOk.Name = "m_BtnOk";
            this.m_BtnOk.Size = new System.Drawing.Size(93, 23);
            this.m_BtnOk.TabIndex = 0;
            this.m_BtnOk.Text = "בחר";
            this.m_BtnOk.UseVisualStyleBackColor = true;
            this.m_BtnOk.Click += new System.EventHandler(this.m_BtnOk_Click);
            // 
            // m_BtnCancel
            // 
            this.m_BtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_BtnCancel.Location = new System.Drawing.Point(263, 221);
            this.m_BtnCancel.Name = "m_BtnCancel";
            this.m_BtnCancel.Size = new System.Drawing.Size(93, 23);
            this.m_BtnCancel.TabIndex = 1;
            this.m_BtnCancel.Text = "בטל";
            this.m_BtnCancel.UseVisualStyleBackColor = true;
            this.m_BtnCancel.Click += new System.EventHandler(this.m_BtnCancel_Click);
            // 
            // m_ListBox
            // 
            this.m_ListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ListBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_ListBox.FormattingEnabled = true;
            this.m_ListBox.Location = new System.Drawing.Point(235, 13);
            this.m_ListBox.Name = "m_ListBox";
            this.m_ListBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_ListBox.Size = new System.Drawing.Size(220, 197);
            this.m_ListBox.TabIndex = 10;
            this.m_ListBox.SelectedIndexChanged += new System.EventHandler(this.m_ListBox_SelectedIndexChanged);
            this.m_ListBox.DoubleClick += new System.EventHandler(this.m_ListBox_DoubleClick);
            // 
            // m_DescpLabel
            // 
            this.m_DescpLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_DescpLabel.BorderColor = System.Drawing.SystemColors.ControlDark;
            this.m_DescpLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_DescpLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.m_DescpLabel.Location = new System.Drawing.Point(13, 13);
            this.m_DescpLabel.Name = "m_DescpLabel";
            this.m_DescpLabel.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_DescpLabel.Size = new System.Drawing.Size(220, 197);
            this.m_DescpLabel.TabIndex = 9;
            this.m_DescpLabel.Text = "תאור";
            // 
            // AlertTemplatesDialog
            // 
            this.AcceptButton = this.m_BtnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_BtnCancel;
            this.ClientSize = new System.Drawing.Size(467, 251);
            this.Controls.Add(this.m_ListBox);
            this.Controls.Add(this.m_DescpLabel);
            this.Controls.Add(this.m_BtnCancel);
            this.Controls.Add(this.m_BtnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "AlertTemplatesDialog";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "רשימת תבניות";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }



    /// <summary>
    /// A Label that paints a line in BorderColor on top of its normal drawing. Setting BorderColor
    /// repaints it.
    /// </summary>
    public class LabelWithBorder : Label
    {
        private Color m_BorderColor = SystemColors.ControlDark;

        //get and set border color
        public Color BorderColor
        {
            get { return m_BorderColor; }
            set
            {
                m_BorderColor = value;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen p = new Pen(m_BorderColor))
            {
                e.Graphics.DrawRectangle(p, 0, 0, this.Width + 1, this.Height + 1);
            }
        }


    }

    public class PanelForTabs : Panel
    {
        private int m_TabHeight;
        private Color m_BorderColor = SystemColors.ControlDark;

        public PanelForTabs()
        {
        }

        public int TabHeight
        {
            set
            {
                m_TabHeight = value;
                this.Invalidate();
            }
        }

        public Color BorderColor
        {
            get { return m_BorderColor; }
            set
            {
                m_BorderColor = value;
                this.Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Pen p = new Pen(m_BorderColor))
            {
                // For example, TabHeight 20 on a 200 by 100 panel draws from (0,20) down to
                // (0,99), across to (199,99) and up to (199,20). The top edge is left open for the
                // tabs.
                e.Graphics.DrawLines(p, new Point[] {
                        new Point(0, m_TabHeight),
                        new Point(0, this.Height-1),
                        new Point(this.Width - 1, this.Height - 1),
                        new Point(this.Width - 1, m_TabHeight)
                    });
            }
        }

    }

    /// <summary>
    /// Gives each parameter editor a BorderPanel that fills the control and a ClientPanel inset one
    /// pixel on every side: 282 by 35 outside, 280 by 33 inside. BorderPanel's back color therefore
    /// shows as a one-pixel frame.
    /// </summary>
    public abstract class AceParamCtrlBase : UserControl
    {
        protected System.Windows.Forms.Panel BorderPanel;
        protected System.Windows.Forms.Panel ClientPanel;

        public AceParamCtrlBase()
        {
            // This must run before a derived constructor's own InitializeComponent, because
            // derived controls add themselves to ClientPanel.
            InitializeComponent();
            this.RightToLeft = RightToLeft.No;
            m_ValChgOnValidate = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the panels exist and
        /// m_ValChgOnValidate is true before the parameter is stored. A derived constructor can
        /// then change that flag.
        /// </summary>
        public AceParamCtrlBase(AlertParameter param)
            : this()
        {
            m_AlertParam = param;
            if (!string.IsNullOrEmpty(m_AlertParam.Caption))
            {
                this.LabelText = m_AlertParam.Caption;
            }
        }

        public AlertParameter AlertParam
        {
            get { return m_AlertParam; }
        }

        private Color m_BorderColor = SystemColors.ControlDark;

        public Color BorderColor    // draws a strip around the control
        {
            get { return m_BorderColor; }
            set
            {
                m_BorderColor = value;
                this.BorderPanel.BackColor = m_BorderColor;
            }
        }


        public event EventHandler ValueChanged;

        protected virtual object Value
        {
            get
            {
                return m_AlertParam.Value;
            }
            set
            {
                // Only a real change is stored and flagged: null to non-null, or a value that
                // Equals rejects. Writing the same value again, as a refresh can do through a
                // control's change event, leaves m_ValChg untouched.
                if (m_AlertParam.Value == null && value != null || m_AlertParam.Value != null && !m_AlertParam.Value.Equals(value))
                {
                    m_AlertParam.Value = value;
                    m_ValChg = true;
                }
            }

        }


        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Controls refresh from the parameter once they are loaded, while SetAlertParam
            // refreshes them immediately.
            OnParameterChanged();
        }

        public void SetAlertParam(AlertParameter alertParam)
        {
            m_AlertParam = alertParam;
            if (!String.IsNullOrEmpty(m_AlertParam.Caption))
            {
                this.LabelText = m_AlertParam.Caption;
            }
            OnParameterChanged();
        }

        /// <summary>
        /// When the current AlertParameter data is changed, update the control
        /// </summary>
        protected abstract void OnParameterChanged();

        private bool m_ValChg;
        // if true, Value change will be flagged on Control validated. otherwise, either raise event manually in derived class, or in some other appropriate event

        protected bool m_ValChgOnValidate;

        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            // A subclass that turned m_ValChgOnValidate off gets no event here and must call
            // OnValueChanged itself.
            if (m_ValChgOnValidate && m_ValChg)
            {
                m_ValChg = false;
                OnValueChanged();
            }
        }

        protected void OnValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        private AlertParameter m_AlertParam;
        public string LabelText
        {
            protected get; set;
        }

        /// <summary>
        /// A null style leaves the colors and font unchanged, but the border color is still
        /// applied.
        /// </summary>
        public virtual void SetDrawStyle(DrawStyle mainStyle, Color borderColor)
        {
            ApplyDrawStyle(this, mainStyle);
            ApplyDrawStyle(this.ClientPanel, mainStyle);
            BorderColor = borderColor;
        }

        private void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            if (ds == null)
            {
                return;
            }
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }

        private void InitializeComponent()
        {
            this.BorderPanel = new System.Windows.Forms.Panel();
            this.ClientPanel = new System.Windows.Forms.Panel();
            this.BorderPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // BorderPanel
            // 
            this.BorderPanel.BackColor = System.Drawing.Color.Red;
            this.BorderPanel.Controls.Add(this.ClientPanel);
            this.BorderPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BorderPanel.Location = new System.Drawing.Point(0, 0);
            this.BorderPanel.Name = "BorderPanel";
            this.BorderPanel.Size = new System.Drawing.Size(282, 35);
            this.BorderPanel.TabIndex = 0;
            // 
            // ClientPanel
            // 
            this.ClientPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ClientPanel.BackColor = System.Drawing.SystemColors.Control;
            this.ClientPanel.Location = new System.Drawing.Point(1, 1);
            this.ClientPanel.Name = "ClientPanel";
            this.ClientPanel.Size = new System.Drawing.Size(280, 33);
            this.ClientPanel.TabIndex = 1;
            // 
            // AceParamCtrlBase
            // 
            this.Controls.Add(this.BorderPanel);
            this.Name = "AceParamCtrlBase";
            this.Size = new System.Drawing.Size(282, 35);
            this.BorderPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }

    public class AceParamCombokBox : AceParamCtrlBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_LabelCap;
        private System.Windows.Forms.Panel m_Panel1;
        private System.Windows.Forms.CheckBox boolVal;

        public AceParamCombokBox()
        {
            InitializeComponent();
        }

        public AceParamCombokBox(AlertParameter param)
            : base(param)
        {
            InitializeComponent();
        }

        protected override void OnParameterChanged()
        {
            m_LabelCap.Text = LabelText;
            // Value must hold a boxed bool, because null or any other type makes this cast throw.
            // Setting Checked can raise CheckedChanged, but writing the same value back is not
            // flagged as a change.
            this.boolVal.Checked = (bool)Value;
        }

        private void boolVal_CheckedChanged(object sender, EventArgs e)
        {
            Value = this.boolVal.Checked;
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
            this.boolVal = new System.Windows.Forms.CheckBox();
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
            this.m_LabelCap.Location = new System.Drawing.Point(195, 0);
            this.m_LabelCap.Name = "m_LabelCap";
            this.m_LabelCap.Padding = new System.Windows.Forms.Padding(0, 0, 2, 0);
            this.m_LabelCap.Size = new System.Drawing.Size(82, 32);
            this.m_LabelCap.TabIndex = 9;
            this.m_LabelCap.Text = "סמן כן\\לא";
            this.m_LabelCap.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // m_Panel1
            // 
            this.m_Panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.m_Panel1.Controls.Add(this.boolVal);
            this.m_Panel1.Location = new System.Drawing.Point(0, 0);
            this.m_Panel1.Name = "m_Panel1";
            this.m_Panel1.Size = new System.Drawing.Size(189, 35);
            this.m_Panel1.TabIndex = 11;
            // 
            // boolVal
            // 
            this.boolVal.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.boolVal.Location = new System.Drawing.Point(86, 2);
            this.boolVal.Name = "boolVal";
            this.boolVal.Padding = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.boolVal.Size = new System.Drawing.Size(32, 26);
            this.boolVal.TabIndex = 3;
            this.boolVal.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.boolVal.UseVisualStyleBackColor = true;
            this.boolVal.CheckedChanged += new System.EventHandler(this.boolVal_CheckedChanged);
            // 
            // AceParamCombokBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "AceParamCombokBox";
            this.BorderPanel.ResumeLayout(false);
            this.ClientPanel.ResumeLayout(false);
            this.m_Panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }


}
