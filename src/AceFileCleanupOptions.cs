/*
 * Two persistable option objects whose Saveable properties carry DefaultValue attributes.
 * AceFileCleanupOptions holds a file pattern, a subdirectory flag and a day count.
 * AceSearchOptions holds three column visibility flags with localized category and display names.
 * It reports its localized title as both ToString and Caption.
 */
using System.Text;
using System.ComponentModel;

namespace Solvelin.Ace.UI
{
    [AceObjectImage("Solvelin.Ace.UI.Resources.log.png;Mzi")]
    [SaveAsElement]
    public class AceFileCleanupOptions : MziObjectNoId
    {
        private string m_Files = "*.log";
        private bool m_IncludeSubDirectories = true;
        private int m_MaxDays = 30;

        /// <summary>
        /// DefaultValue only declares the default to designers and serializers, while the field
        /// initializer sets the actual value, so the two must be changed together.
        /// </summary>
        [DefaultValue("*.log")]
        [Saveable]
        public string Files
        {
            get { return m_Files; }
            set { m_Files = value; }
        }

        [DefaultValue(true)]
        [Saveable]
        public bool IncludeSubDirectories
        {
            get { return m_IncludeSubDirectories; }
            set { m_IncludeSubDirectories = value; }
        }

        [DefaultValue(30)]
        [Saveable]
        public int MaxDays
        {
            get { return m_MaxDays; }
            set { m_MaxDays = value; }
        }

    }

    [AceObjectImage("Solvelin.Ace.UI.Resources.log.png;Mzi")]
    [SaveAsElement]
    public class AceSearchOptions : MziObjectNoId
    {
        private bool m_DisplayTypeColumn = false;
        [GlobalizedCategory("Properties")]
        [GlobalizedDisplayName("הצג עמודת סוג נייר")]
        [DefaultValue(false)]
        [Saveable]
        public bool DisplayTypeColumn
        {
            get { return m_DisplayTypeColumn; }
            set { m_DisplayTypeColumn = value; }
        }

        private bool m_DisplayLastColumn = true;
        [GlobalizedCategory("Properties")]
        [GlobalizedDisplayName("הצג עמודת שער")]
        [DefaultValue(true)]
        [Saveable]
        public bool DisplayLastColumn
        {
            get { return m_DisplayLastColumn; }
            set { m_DisplayLastColumn = value; }
        }

        private bool m_DisplayPercentColumn = true;
        [GlobalizedCategory("Properties")]
        [GlobalizedDisplayName("הצג עמודת שינוי ב-%")]
        [DefaultValue(true)]
        [Saveable]
        public bool DisplayPercentColumn
        {
            get { return m_DisplayPercentColumn; }
            set { m_DisplayPercentColumn = value; }
        }

        public override string ToString()
        {
            return Util.Locale.GetString("אפשרויות חיפוש");
        }

        /// <summary>
        /// Caption always mirrors the localized ToString text, and assigned values are discarded.
        /// </summary>
        public override string Caption
        {
            get
            {
                return ToString();
            }
            set
            {
            }
        }
    }

}
