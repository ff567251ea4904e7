using System.ComponentModel;
using Solvelin.Ace.Util;
using System.Windows.Forms;
using Lanralin;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Options of the log file, shown and saved under the application options; they are applied
    /// to the Logger as they are set (also when the options are loaded).
    /// </summary>
    [SaveAsElement]
    public class AceLoggerOptions : MziObject
    {
        bool m_Verbose;

        public override string ToString()
        {
            return Locale.GetString("כתיבה ללוג");
        }

        /// <summary>
        /// Also write the detailed (verbose) lines, not only information, warnings and errors.
        /// </summary>
        [GlobalizedDisplayName("כתיבה מפורטת")]
        [GlobalizedCategory("Properties")]
        [DefaultValue(false)]
        [Saveable]
        public bool Verbose
        {
            get { return m_Verbose; }
            set
            {
                if (m_Verbose == value)
                    return;
                m_Verbose = value;
                Logger.Verbose = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Options of the panel that an empty splitter panel shows to offer new controls: whether it
    /// is shown, and where in the empty panel it sits.
    /// </summary>
    public class NewControlsPanel : MziObject
    {
        bool m_Visible = true;
        DockStyle m_Position = DockStyle.Fill;

        public override string ToString()
        {
            return Locale.GetString("אפשרויות פאנל ריק");
        }

        [GlobalizedDisplayName("הצג רשימת פקדים בפאנל ריק")]
        [GlobalizedCategory("Properties")]
        [DefaultValue(true)]
        public bool Visible
        {
            get { return m_Visible; }
            set
            {
                if (m_Visible == value)
                    return;
                m_Visible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The edge of the empty panel the list is docked to; Fill centres it in the panel.
        /// </summary>
        [GlobalizedDisplayName("מיקום")]
        [GlobalizedCategory("Properties")]
        [DefaultValue(DockStyle.Fill)]
        public DockStyle Position
        {
            get { return m_Position; }
            set
            {
                if (m_Position == value)
                    return;
                m_Position = value == DockStyle.None ? DockStyle.Fill : value;
                OnPropertyChanged();
            }
        }
    }
}
