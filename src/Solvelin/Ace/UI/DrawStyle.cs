using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// The colours and font a skin gives one control, element, field or stance. It is built from
    /// the skin's attribute strings (colour names or resolved colour references, and a font string
    /// such as "Tahoma, 8.25pt"); a part the skin does not set falls back to the system default,
    /// so callers can always paint with it.
    /// </summary>
    public class DrawStyle
    {
        readonly Color m_ForeColor = SystemColors.ControlText;
        readonly Color m_BackColor = SystemColors.Window;
        readonly Font m_Font = Control.DefaultFont;

        public DrawStyle()
        {
        }

        public DrawStyle(string foreColor, string backColor, string font)
        {
            m_ForeColor = ParseColor(foreColor, m_ForeColor);
            m_BackColor = ParseColor(backColor, m_BackColor);

            // A font text that cannot be read gives the default font.
            if (!string.IsNullOrEmpty(font))
                m_Font = Conv.str2font(font) ?? m_Font;
        }

        public Color ForeColor
        {
            get { return m_ForeColor; }
        }

        public Color BackColor
        {
            get { return m_BackColor; }
        }

        public Font Font
        {
            get { return m_Font; }
        }

        /// <summary>
        /// Gives the control the style's colours and font (not its children).
        /// </summary>
        public static void ApplyDrawStyle(Control c, DrawStyle ds)
        {
            if (c == null || ds == null)
                return;

            c.ForeColor = ds.ForeColor;
            c.BackColor = ds.BackColor;
            c.Font = ds.Font;
        }

        static Color ParseColor(string s, Color fallback)
        {
            // An unresolved colour reference ("$id") has no colour of its own.
            if (string.IsNullOrEmpty(s) || s.StartsWith("$"))
                return fallback;

            Color c = Conv.str2color(s);
            return c.IsEmpty ? fallback : c;
        }
    }
}
