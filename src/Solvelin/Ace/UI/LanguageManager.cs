using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// A keyboard input language chosen by culture name, e.g. "he-IL" or "en-US".
    /// </summary>
    public class LanguageSelection
    {
        public LanguageSelection(string cultureName)
        {
            CultureName = cultureName;
        }

        public string CultureName { get; private set; }

        /// <summary>
        /// The installed input language for the culture, or null when there is none.
        /// </summary>
        public InputLanguage GetInputLanguage()
        {
            try
            {
                return InputLanguage.FromCulture(new CultureInfo(CultureName));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Gives text boxes their own keyboard language: while a registered control has the focus
    /// the input language is its selection, and on leaving the language the user had before is
    /// restored.
    /// </summary>
    public class LanguageManager
    {
        readonly Dictionary<Control, LanguageSelection> m_Selections = new Dictionary<Control, LanguageSelection>();
        InputLanguage m_Previous;

        public void SetLanguage(Control control, LanguageSelection language)
        {
            if (control == null || language == null)
                return;

            if (!m_Selections.ContainsKey(control))
            {
                control.Enter += HandleEnter;
                control.Leave += HandleLeave;
                control.Disposed += HandleDisposed;
            }
            m_Selections[control] = language;

            if (control.Focused)
                Apply(language);
        }

        void HandleEnter(object sender, EventArgs e)
        {
            LanguageSelection sel;
            if (!m_Selections.TryGetValue((Control)sender, out sel))
                return;

            m_Previous = InputLanguage.CurrentInputLanguage;
            Apply(sel);
        }

        void HandleLeave(object sender, EventArgs e)
        {
            if (m_Previous == null)
                return;

            InputLanguage prev = m_Previous;
            m_Previous = null;
            try
            {
                InputLanguage.CurrentInputLanguage = prev;
            }
            catch (ArgumentException)
            {
                // The language was removed meanwhile; the current one stays.
            }
        }

        void HandleDisposed(object sender, EventArgs e)
        {
            Control c = (Control)sender;
            c.Enter -= HandleEnter;
            c.Leave -= HandleLeave;
            c.Disposed -= HandleDisposed;
            m_Selections.Remove(c);
        }

        static void Apply(LanguageSelection sel)
        {
            InputLanguage lang = sel.GetInputLanguage();
            if (lang == null || lang.Equals(InputLanguage.CurrentInputLanguage))
                return;

            try
            {
                InputLanguage.CurrentInputLanguage = lang;
            }
            catch (ArgumentException)
            {
                // Not installed on this machine; typing stays in the current language.
            }
        }
    }
}
