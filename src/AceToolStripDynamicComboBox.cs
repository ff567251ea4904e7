/*
 * Binds a drop-down tool strip combo to a SelectionList<T> property of a control, reading and
 * writing that property through reflection. The combo fills from the list's display strings at
 * construction, and again whenever the control raises PropertyChanged. A user selection writes the
 * new index into the list and assigns the list back to the property. Refills run synchronously on
 * the main bar's thread via Invoke and restore the last remembered index, clamped to the item
 * count.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Solvelin.Ace;
using System.Reflection;

namespace Solvelin.Ace.UI
{
    public class AceToolStripDynamicComboBox<T> : ToolStripComboBox
    {
        public AceToolStripDynamicComboBox(IMziControl c, PropertyInfo pi)
        {
            m_AceControl = c;
            m_PropertyInfo = pi;
            this.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.ComboBox.SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
            SetCurrentValue();
            (m_AceControl as IMziObject).PropertyChanged += new EventHandler(m_AceControl_PropertiesChanged);
        }

        void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is remembered before the comparison, so a later refill restores it even
            // when the list already holds that index.
            m_SelectedIndex = this.SelectedIndex;
            SelectionList<T> val0 = m_PropertyInfo.GetValue(m_AceControl, null) as SelectionList<T>;
            // No write happens when the list already has this index, so a refill that re-selects
            // the same index does not assign the property again.
            if (val0.SelectedItem == this.SelectedIndex)
                return;
            val0.SelectedItem = this.SelectedIndex;
            m_PropertyInfo.SetValue(m_AceControl, val0, null);
        }
        void m_AceControl_PropertiesChanged(object sender, EventArgs e)
        {
            SetCurrentValue();
        }

        #region private members

        private IMziControl m_AceControl;
        private PropertyInfo m_PropertyInfo;
        public int m_SelectedIndex;

        private void SetCurrentValue()
        {
            if (this.ComboBox == null)
                return;
            SelectionList<T> currentValue = m_PropertyInfo.GetValue(m_AceControl, null) as SelectionList<T>;
            if (currentValue == null)
                return;

            MziGui.Application.AceBar.Invoke(new System.Action(() =>
            {
                this.Items.Clear();
                if (currentValue.Count > 0)
                {
                    try
                    {
                        this.Items.AddRange(currentValue.DisplayElements.ToArray());
                    }
                    catch (NullReferenceException)
                    {
                    }
                }
                if (this.Items.Count == 0)
                {
                    this.SelectedIndex = -1;
                    return;
                }
                // Falls back to 0 when the remembered index is -1, and clamps to the last item.
                // For example, a remembered 5 with 3 items selects 2.
                this.SelectedIndex =
                    Math.Min(this.Items.Count - 1, this.m_SelectedIndex == -1 ? 0 : this.m_SelectedIndex);
            }));
        }
        #endregion
    }
}
