/*
 * Holds the numeric, date-time and extra format lists offered to users, each as caption/format
 * pairs. The static constructor loads them once from the user file "AceFormats.ace" and falls back
 * to built-in lists when the file or its required sections are missing. GetAvailableFormats picks
 * a list by value type, and GetFormatCaption maps a format string back to its caption.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Solvelin.Ace.Ctl;

namespace Solvelin.Ace.UI
{
    public static class FormatsManager
    {
        /// <summary>
        /// These are the fallback lists, in which each caption equals its format string.
        /// </summary>
        static string[] m_DefaultNumericFormatItems = {"#.####", "#,#.####", "#.00", "#.0", "+0.00%;-0.00%;0", "+#.#;-#.#;#", "#.#;(#.#);#", "#,#," };
        static string[] m_DefaultDtFormatItems = { "dd-MM-yyyy", "dd/MM/yyyy", "dd/MM/yy", "d/M/y", "HH:mm:ss", "HH:mm", "HHmm", "Hmm" };

        static List<FormatItem> m_NumericFormatItems;
        static List<FormatItem> m_DtFormatItems;
        static List<FormatItem> m_ExtFormatItems;
        /// <summary>
        /// The static constructor runs before the first member access, so every lookup sees loaded
        /// lists.
        /// </summary>
        static FormatsManager()
        {
            LoadFormats();
        }

        /// <summary>
        /// This returns false when the file cannot be read or the numeric or date-time section is
        /// empty. A missing extra section is not a failure: only that list falls back to its
        /// defaults.
        /// </summary>
        private static bool LoadFormats(string fileName)
        {
            Lanralin.Logger.WriteInfo("Loading formats from file {0}", fileName);
            var doc = new System.Xml.XmlDocument();
            if (!Lanralin.AceFile.Instance.TryReadUserXmlFile(null, doc, fileName))
            {
                Lanralin.Logger.WriteWarning("cant find formats file {0}. Using defaults", fileName);
                return false;
            }
            var formatNodes = doc.SelectNodes("AceFormats/NumericFormats/Format");
            if (formatNodes == null || formatNodes.Count == 0)
            {
                Lanralin.Logger.WriteWarning("cant find numeric formats in file {0}. Using defaults", fileName);
                return false;
            }
            // A numeric list filled here can still be replaced by defaults if a later section
            // fails, because the caller rebuilds all three lists.
            SetFormats(formatNodes, out m_NumericFormatItems);
            formatNodes = doc.SelectNodes("AceFormats/DtFormats/Format");
            if (formatNodes == null || formatNodes.Count == 0)
            {
                Lanralin.Logger.WriteWarning("cant find dt formats in file {0}. Using defaults", fileName);
                return false;
            }
            SetFormats(formatNodes, out m_DtFormatItems);
            formatNodes = doc.SelectNodes("AceFormats/ExtFormats/Format");
            if (formatNodes == null || formatNodes.Count == 0)
            {
                Lanralin.Logger.WriteWarning("cant find ext formats in file {0}. Using defaults", fileName);
                m_ExtFormatItems = GetDefaultExtFormats();
            }
            else
                SetFormats(formatNodes, out m_ExtFormatItems);
            return true;
        }

        private static List<FormatItem> GetDefaultExtFormats()
        {
            return new List<FormatItem>(){new FormatItem("לינק", "url"), new FormatItem("לינק חיצוני", "exturl")};
        }

        private static void SetFormats(System.Xml.XmlNodeList nodes, out List<FormatItem> formats)
        {
            // Each call builds a new list and assigns it through the out parameter.
            formats = new List<FormatItem>();
            foreach (System.Xml.XmlNode f in nodes)
            {
                System.Xml.XmlElement e = f as System.Xml.XmlElement;
                if (e != null)
                {
                    string format = e.GetAttribute("Format");
                    string display = e.GetAttribute("Display");
                    // A format without a Display attribute uses the format string itself as its
                    // caption.
                    if (string.IsNullOrEmpty(display))
                        display = format;
                    formats.Add(new FormatItem(display, format));
                }
            }
        }

        private static void LoadFormats()
        {
            // On failure all three lists are rebuilt from defaults, so a partly read file never
            // mixes with defaults. On success only the counts are logged.
            if (!LoadFormats("AceFormats.ace"))
            {
                m_NumericFormatItems = new List<FormatItem>();
                foreach (var f in m_DefaultNumericFormatItems)
                {
                    m_NumericFormatItems.Add(new FormatItem(f, f));
                }
                m_DtFormatItems = new List<FormatItem>();
                foreach (var f in m_DefaultDtFormatItems)
                {
                    m_DtFormatItems.Add(new FormatItem(f, f));
                }
                m_ExtFormatItems = GetDefaultExtFormats();
            }
            else
                Lanralin.Logger.WriteInfo("Loaded {0} numeric formats and {1} dt formats", m_NumericFormatItems.Count, m_DtFormatItems.Count);
        }

        public static string GetFormatCaption(string format)
        {
            // Lists are searched numeric, then date-time, then extra, and the first match wins. A
            // format in two lists therefore gets the earlier caption. An unknown format such as
            // "0.000" comes back unchanged.
            foreach (var nf in m_NumericFormatItems)
            {
                if (nf.Format == format)
                    return nf.Caption;
            }
            foreach (var nf in m_DtFormatItems)
            {
                if (nf.Format == format)
                    return nf.Caption;
            }
            foreach (var nf in m_ExtFormatItems)
            {
                if (nf.Format == format)
                    return nf.Caption;
            }
            return format;
        }

        public static IEnumerable<FormatItem> GetAvailableFormats(Type t)
        {
            // Null and string get the extra list and DateTime gets the date-time list. Every other
            // type, numeric or not, gets the numeric list. The stored list itself is returned, not
            // a copy.
            if (t == null || t == typeof(string))
                return m_ExtFormatItems;
            if (t == typeof(DateTime))
                return m_DtFormatItems;
            return m_NumericFormatItems;
        }


    }

    public class FormatItem
    {
        public string Caption;
        public string Format;
        public FormatItem(string caption, string format)
        {
            this.Caption = caption;
            this.Format = format;
        }

        /// <summary>
        /// Returning the caption makes controls that show items through ToString display the
        /// caption, not the format.
        /// </summary>
        public override string ToString()
        {
            return Caption;
        }
    }
}
