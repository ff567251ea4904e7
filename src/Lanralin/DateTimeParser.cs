/*
 * Parses date and time text against one fixed list of exact formats in the invariant culture,
 * built once into s_Formats; TryParseExact is the way in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanralin
{
    /// <summary>
    /// Parses the date and time texts the program writes and reads: day first ("dd-MM-yy HH:mm:ss",
    /// "d/M/yyyy", ...), ISO ("yyyy-MM-ddTHH:mm:ss", "yyyyMMdd") and bare times ("HH:mm:ss").
    /// </summary>
    public static class DateTimeParser
    {
        static readonly string[] s_Formats = BuildFormats();

        /// <summary>
        /// Each separator and year width gives three formats (with seconds, with minutes, date
        /// only), so 3 × 2 × 3 = 18 day-first formats come before the 9 fixed ones; single d, M and
        /// H also take two digits, so "05-03-26 9:30" matches "d-M-yy H:mm".
        /// </summary>
        static string[] BuildFormats()
        {
            var res = new List<string>();
            foreach (string sep in new[] { "-", "/", "." })
            {
                foreach (string year in new[] { "yyyy", "yy" })
                {
                    string date = "d" + sep + "M" + sep + year;
                    res.Add(date + " H:mm:ss");
                    res.Add(date + " H:mm");
                    res.Add(date);
                }
            }
            res.AddRange(new[]
            {
                "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
                "yyyyMMdd HH:mm:ss", "yyyyMMddHHmmss", "yyyyMMdd", "H:mm:ss", "H:mm"
            });
            return res.ToArray();
        }

        public static bool TryParseExact(string s, out DateTime result)
        {
            if (string.IsNullOrEmpty(s))
            {
                result = DateTime.MinValue;
                return false;
            }
            // Outer blanks are trimmed, and AllowInnerWhite lets extra inner spaces still match;
            // on failure result is DateTime.MinValue.
            return DateTime.TryParseExact(s.Trim(), s_Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite, out result);
        }
    }
}
