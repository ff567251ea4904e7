using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Ties a tool bar item to a property of a control: reads and writes the value, and calls
    /// back on the UI thread whenever the control reports a property change.
    /// </summary>
    internal sealed class ToolPropertyBinding
    {
        readonly object m_Control;
        readonly PropertyInfo m_Property;
        readonly ToolStripItem m_Item;
        readonly Action m_Refresh;

        public ToolPropertyBinding(ToolStripItem item, object control, PropertyInfo property, Action refresh)
        {
            m_Item = item;
            m_Control = control;
            m_Property = property;
            m_Refresh = refresh;

            Attribute = (MziPropertyAttribute)System.Attribute.GetCustomAttribute(property, typeof(MziPropertyAttribute));
            DisplayNameAttribute dn = (DisplayNameAttribute)System.Attribute.GetCustomAttribute(property, typeof(DisplayNameAttribute));
            Caption = dn != null && !string.IsNullOrEmpty(dn.DisplayName) ? dn.DisplayName : property.Name;

            IMziObject o = control as IMziObject;
            if (o != null)
                o.PropertyChanged += HandlePropertyChanged;
        }

        public MziPropertyAttribute Attribute { get; private set; }

        public string Caption { get; private set; }

        public Type PropertyType
        {
            get { return m_Property.PropertyType; }
        }

        public object Value
        {
            get { return m_Property.GetValue(m_Control, null); }
            set
            {
                if (!m_Property.CanWrite || Equals(Value, value))
                    return;
                m_Property.SetValue(m_Control, value, null);
            }
        }

        /// <summary>
        /// A "name=value" entry of the attribute's parameters (entries separated by ','), or null.
        /// </summary>
        public string GetParameter(string name)
        {
            if (Attribute == null || string.IsNullOrEmpty(Attribute.Parameters))
                return null;

            foreach (string p in Attribute.Parameters.Split(','))
            {
                int eq = p.IndexOf('=');
                if (eq > 0 && string.Equals(p.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return p.Substring(eq + 1).Trim();
            }
            return null;
        }

        public void Detach()
        {
            IMziObject o = m_Control as IMziObject;
            if (o != null)
                o.PropertyChanged -= HandlePropertyChanged;
        }

        void HandlePropertyChanged(object sender, EventArgs e)
        {
            ToolStrip owner = m_Item.Owner;
            if (owner != null && owner.IsHandleCreated && owner.InvokeRequired)
            {
                owner.BeginInvoke(m_Refresh);
                return;
            }
            m_Refresh();
        }
    }

    /// <summary>
    /// A tool bar button for a bool property: pressed while the value is true. It shows the
    /// attribute's image, or the "FalseImage" parameter's image while the value is false.
    /// </summary>
    public class AceToolStripCheckBox : ToolStripButton
    {
        readonly ToolPropertyBinding m_Binding;
        readonly Image m_TrueImage;
        readonly Image m_FalseImage;

        public AceToolStripCheckBox(IMziControl control, PropertyInfo property)
        {
            m_Binding = new ToolPropertyBinding(this, control, property, RefreshValue);

            if (m_Binding.Attribute != null)
                m_TrueImage = ImageLoader.LoadOrNull(m_Binding.Attribute.Image, false);
            m_FalseImage = ImageLoader.LoadOrNull(m_Binding.GetParameter("FalseImage"), false) ?? m_TrueImage;

            Text = m_Binding.Caption;
            ToolTipText = m_Binding.Caption;
            DisplayStyle = m_TrueImage != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
            RefreshValue();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            m_Binding.Value = !Checked;
            RefreshValue();
        }

        void RefreshValue()
        {
            object v = m_Binding.Value;
            Checked = v is bool && (bool)v;
            Image = Checked ? m_TrueImage : m_FalseImage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Binding.Detach();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A drop-down button for an enum property. It lists the enum's values by their display
    /// names and images (values without a display name are not offered when others have one),
    /// checks the current value and shows it on the button.
    /// </summary>
    public class AceToolStripEnumDropDownButton : ToolStripDropDownButton
    {
        readonly ToolPropertyBinding m_Binding;

        public AceToolStripEnumDropDownButton(IMziControl control, PropertyInfo property)
        {
            m_Binding = new ToolPropertyBinding(this, control, property, RefreshValue);
            ToolTipText = m_Binding.Caption;

            Type type = m_Binding.PropertyType;
            if (type.IsEnum)
            {
                bool anyNamed = false;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    anyNamed |= f.IsDefined(typeof(EnumDisplayNameAttribute), false);

                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (anyNamed && !f.IsDefined(typeof(EnumDisplayNameAttribute), false))
                        continue;

                    object value = f.GetValue(null);
                    ToolStripMenuItem mi = new ToolStripMenuItem(
                        Reflection.GetEnumValueDisplayName(value), Reflection.GetEnumValueImage(value));
                    mi.Tag = value;
                    mi.Click += HandleItemClick;
                    DropDownItems.Add(mi);
                }
            }
            RefreshValue();
        }

        void HandleItemClick(object sender, EventArgs e)
        {
            m_Binding.Value = ((ToolStripItem)sender).Tag;
            RefreshValue();
        }

        void RefreshValue()
        {
            object v = m_Binding.Value;
            foreach (ToolStripItem i in DropDownItems)
            {
                ToolStripMenuItem mi = i as ToolStripMenuItem;
                if (mi != null)
                    mi.Checked = Equals(mi.Tag, v);
            }

            Text = v == null ? m_Binding.Caption : Reflection.GetEnumValueDisplayName(v);
            Image = v == null ? null : Reflection.GetEnumValueImage(v);
            DisplayStyle = Image != null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Binding.Detach();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A text box for a string property. The text is applied when Enter is pressed or the user
    /// stops typing for a moment; Escape clears it.
    /// </summary>
    public class AceToolStripSearchItem : ToolStripTextBox
    {
        const int ApplyDelay = 600;

        readonly ToolPropertyBinding m_Binding;
        readonly Timer m_Timer = new Timer();

        public AceToolStripSearchItem(IMziControl control, PropertyInfo property)
        {
            m_Binding = new ToolPropertyBinding(this, control, property, RefreshValue);
            ToolTipText = m_Binding.Caption;
            m_Timer.Interval = ApplyDelay;
            m_Timer.Tick += HandleTimerTick;
            TextBox.MinimumSize = new Size(100, 0); // Mono gives a tool bar's text box no width of its own
            RefreshValue();
            GC.SuppressFinalize(this); // Dispose(false) on the finalizer thread would dispose the UI thread's text box
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!Focused)
                return;
            m_Timer.Stop();
            m_Timer.Start();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                Apply();
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                Text = string.Empty;
                Apply();
                e.SuppressKeyPress = true;
            }
        }

        void HandleTimerTick(object sender, EventArgs e)
        {
            Apply();
        }

        void Apply()
        {
            m_Timer.Stop();
            m_Binding.Value = Text;
        }

        void RefreshValue()
        {
            // While the user types, the box keeps the text being typed.
            if (Focused && m_Timer.Enabled)
                return;
            string v = m_Binding.Value as string ?? string.Empty;
            if (Text != v)
                Text = v;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Binding.Detach();
                m_Timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The address box of a browser control: shows the current address and navigates to the
    /// typed one when Enter is pressed.
    /// </summary>
    public class AceToolStripWebAddress : ToolStripTextBox
    {
        readonly ToolPropertyBinding m_Binding;

        public AceToolStripWebAddress(IMziControl control, PropertyInfo property)
        {
            m_Binding = new ToolPropertyBinding(this, control, property, RefreshValue);
            ToolTipText = m_Binding.Caption;
            GC.SuppressFinalize(this); // Dispose(false) on the finalizer thread would dispose the UI thread's text box
            TextBox.MinimumSize = new Size(300, 0);
            RefreshValue();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                string address = Text.Trim();
                if (address.Length > 0)
                    m_Binding.Value = address;
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                RefreshValue();
                e.SuppressKeyPress = true;
            }
        }

        void RefreshValue()
        {
            string v = m_Binding.Value as string ?? string.Empty;
            if (Text != v)
                Text = v;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_Binding.Detach();
            base.Dispose(disposing);
        }
    }
}
