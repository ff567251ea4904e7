/*
 * A dialog that hosts a PropertyControl above a row of OK, Cancel, Reset and Advance buttons, each
 * forwarding to the matching PropertyControl method. The PropertyControl gets this form as
 * ParentForm so it can close the dialog itself. Any close that bypasses those paths makes the
 * dialog revert the edits. The dialog also restyles itself when the application's skin changes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    public partial class PropertyControlDialog : Form
    {
        private PropertyControl m_PropertyControl;
                
        public PropertyControlDialog(AceRTControlBase control, string propsTemplate)
        {
            InitializeComponent();
            MziGui.Application.CurrentSkinChanged += HandleCurrentSkinChanged;
            // Unsubscribing on Dispose stops the application-wide event from keeping this form
            // alive and calling it after it is disposed.
            Disposed += (s, e) => MziGui.Application.CurrentSkinChanged -= HandleCurrentSkinChanged;
            m_PropertyControl = new PropertyControl(control, propsTemplate);
            m_PropertyControl.ParentForm = this;
            m_PropertyControl.Dock = DockStyle.Fill;
            splitContainer1.Panel1.Controls.Add(m_PropertyControl);
            // Navigation starts only at run time, not in the designer.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime && !this.DesignMode)
            {
                m_PropertyControl.ActiveStatus = true;
                m_PropertyControl.StartNavigate();
            }
        }

        void HandleCurrentSkinChanged(object sender, EventArgs e)
        {
            OnSkinChanged();
        }
        private void OnSkinChanged()
        {
            DrawStyle ds = MziGui.Application.GetDrawStyle("MessageBox");
            // The Advance button is not restyled.
            ApplyDrawStyle(this, ds);
            ApplyDrawStyle(m_OkButton, ds);
            ApplyDrawStyle(m_CancelButton, ds);
            ApplyDrawStyle(m_ResetButton, ds);
        }

        private void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            c.BackColor = ds.BackColor;
            c.ForeColor = ds.ForeColor;
            c.Font = ds.Font;
        }

        private void m_OkButton_Click(object sender, EventArgs e)
        {
            if (m_PropertyControl == null)
                return;
            // Close() only notifies the page and returns true, so the dialog is closed later by
            // the page's Close reply.
            var handled = m_PropertyControl.Close();
            if (!handled)
                Close();
        }

        private void m_CancelButton_Click(object sender, EventArgs e)
        {
            if (m_PropertyControl == null)
                return;
            var handled = m_PropertyControl.Cancel();
            // Cancel returns false only when there is no ParentForm, in which case the dialog
            // closes itself.
            if (!handled)
                Close();
        }

        private void m_ResetButton_Click(object sender, EventArgs e)
        {
            if (m_PropertyControl == null)
                return;
            m_PropertyControl.Reset();
        }

        private void PropertyControlDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_PropertyControl == null)
                return; 
            // Any close not routed through Close(true) or Cancel, such as the title-bar close
            // button, leaves OrdenaryClose false, so the edits are reverted.
            if (!m_PropertyControl.OrdenaryClose)
                m_PropertyControl.Reset();
        }

        private void m_AdvanceButton_Click(object sender, EventArgs e)
        {
            if (m_PropertyControl == null)
                return;
            // Opens the full property view and then cancels, which undoes this dialog's edits and
            // closes it.
            m_PropertyControl.ShowAdvancePropertiesDialog();            
        }
    }
}
