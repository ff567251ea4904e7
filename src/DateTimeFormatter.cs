/*
 * Maps a date/time format string to a row and position in a fixed table of known formats. Any
 * unmatched string is kept as a user-defined format instead. Parse produces a formatter, and
 * GetFormatString turns it back into a format string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Solvelin.Ace.UI
{
    class DateTimeFormatter
    {
        public DateTimeFormatter()
        {
            // The index starts at -1, and GetFormatString clamps it to 0, so a formatter that was
            // not parsed yields the first entry of its row.
            this.Index = -1;
        }

        DateTimeFormatMode m_Mode;
        internal DateTimeFormatMode Mode
        {
            get { return m_Mode; }
            set 
            {
                m_Mode = value;
            }
        }

        string m_UserFormat;
        internal string UserFormat
        {
            get { return m_UserFormat; }
            set 
            {
                m_UserFormat = value; 
            }
        }

        /// <summary>
        /// There are three rows, and mode values map to row + 1 (time, date, then combined).
        /// </summary>
        private static string[][] DateTimeFmt =  
        {
            new string[]{ "HH:mm:ss", "HH:mm", "hh:mm\\ tt", "hh:mm:ss\\ tt", "mm:ss"},
            new string[]{"dd/MM/yyyy", "dd/MM/yy" , "dd.MM.yy", "dd.MM.yyyy"},
            new string[]{"G", "F", "dd/MM/yyyy\\ hh:mm\\ tt", "dd/MM/yyyy\\ HH:mm","dd/MM/yyyy\\ hh:mm:ss\\ tt"}
        };

        private int Index
        {
            get;
            set;
        }

        internal string GetFormatString()
        {
            // NonDefine has no format and throws. UserDefine returns the stored string as given.
            if (this.m_Mode == DateTimeFormatMode.NonDefine)
                throw new ArgumentException();
            if (this.m_Mode == DateTimeFormatMode.UserDefine)
                return UserFormat;
            // Modes past the table use the last row, and the index is clamped into that row and
            // written back. For example, index 7 in the four-entry date row becomes 3.
            int modeIndex = (int)m_Mode - 1;
            if (modeIndex >= DateTimeFmt.Length)
                modeIndex = DateTimeFmt.Length - 1;
            string[] formats = DateTimeFmt[modeIndex];

            if (this.Index >= formats.Length)
                this.Index = formats.Length - 1;
            if (this.Index < 0)
                this.Index = 0;
            return formats[this.Index];
        }

        internal static DateTimeFormatter Parse(string format)
        {
            if (string.IsNullOrEmpty(format))
                return null;
            DateTimeFormatter ret = new DateTimeFormatter();
            // The input and each table entry go through the same expression, so they are compared
            // in the same form.
            string nserlizedFormat = format + (Lanralin.rx)@"\s+" / "";
            for (int mode = 0; mode < DateTimeFmt.Length; mode++)
            {
                DateTimeFormatMode dfMode = (DateTimeFormatMode)(mode + 1);
                for (int i = 0; i < DateTimeFmt[mode].Length; i++)
                {
                    string fmt = DateTimeFmt[mode][i] + (Lanralin.rx)@"\s+" / "";
                    if (fmt.Equals(nserlizedFormat))
                    {
                        ret.Mode = dfMode;
                        ret.Index = i;
                        return ret;
                    }
                }
            }

            // When nothing matches, the original unprocessed string is kept.
            ret.Mode = DateTimeFormatMode.UserDefine;
            ret.UserFormat = format;
            return ret;
        }

        internal static string[] GetAvailableFormatString(string kind)
        {
            int ind = 0;
            // Only this exact literal selects the date row; any other kind gets the time row. The
            // combined row is always appended: a date gives 4 + 5 = 9 entries, anything else 5 + 5
            // = 10.
            if (kind == "תאריך")
                ind = 1;
            var ret = new string[DateTimeFmt[ind].Length + DateTimeFmt[2].Length];
            DateTimeFmt[ind].CopyTo(ret, 0);
            DateTimeFmt[2].CopyTo(ret, DateTimeFmt[ind].Length);
            return ret;
        }
    }
}
