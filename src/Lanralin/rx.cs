using System;
using System.Text.RegularExpressions;

namespace Lanralin
{
    /// <summary>
    /// Perl-like regular expression operand:
    /// <c>s == (rx)p</c> is true when p matches s and keeps the match in D0..D2, Pre and Post;
    /// <c>s != (rx)p</c> is its negation (the match is kept all the same);
    /// <c>(rx)p / r</c> pairs the pattern with the replacement r ($1.. refer to groups);
    /// <c>s - (rx)p / r</c> replaces the first match, <c>s + (rx)p / r</c> replaces every match;
    /// <c>(rx)(rx_i)p</c> ignores case. The kept match is per thread.
    /// </summary>
    public sealed class rx
    {
        readonly string m_Pattern;
        readonly RegexOptions m_Options;
        readonly string m_Replacement;

        [ThreadStatic] static string s_Pre;
        [ThreadStatic] static string s_Post;
        [ThreadStatic] static GroupCollection s_Groups;

        rx(string pattern, RegexOptions options, string replacement)
        {
            if (pattern == null) throw new ArgumentNullException("pattern");
            m_Pattern = pattern;
            m_Options = options;
            m_Replacement = replacement;
        }

        /// <summary>The whole text of the last match.</summary>
        public static string D0 { get { return Group(0); } }

        /// <summary>Group 1 of the last match ("" when it did not take part).</summary>
        public static string D1 { get { return Group(1); } }

        /// <summary>Group 2 of the last match.</summary>
        public static string D2 { get { return Group(2); } }

        /// <summary>The text before the last match.</summary>
        public static string Pre { get { return s_Pre ?? ""; } }

        /// <summary>The text after the last match.</summary>
        public static string Post { get { return s_Post ?? ""; } }

        static string Group(int i)
        {
            return s_Groups == null || i >= s_Groups.Count ? "" : s_Groups[i].Value;
        }

        public static explicit operator rx(string pattern)
        {
            return new rx(pattern, RegexOptions.None, null);
        }

        public static explicit operator rx(rx_i pattern)
        {
            return new rx(pattern.Pattern, RegexOptions.IgnoreCase, null);
        }

        public static rx operator /(rx r, string replacement)
        {
            return new rx(r.m_Pattern, r.m_Options, replacement ?? "");
        }

        public static bool operator ==(string s, rx r)
        {
            return r.IsMatch(s);
        }

        public static bool operator !=(string s, rx r)
        {
            return !r.IsMatch(s);
        }

        /// <summary>Replaces the first match of r in s.</summary>
        public static string operator -(string s, rx r)
        {
            if (s == null) return null;
            Match m = Regex.Match(s, r.m_Pattern, r.m_Options);
            if (!m.Success) return s;
            return s.Substring(0, m.Index) + m.Result(r.m_Replacement ?? "") + s.Substring(m.Index + m.Length);
        }

        /// <summary>Replaces every match of r in s.</summary>
        public static string operator +(string s, rx r)
        {
            if (s == null) return null;
            return Regex.Replace(s, r.m_Pattern, r.m_Replacement ?? "", r.m_Options);
        }

        bool IsMatch(string s)
        {
            Match m = s == null ? Match.Empty : Regex.Match(s, m_Pattern, m_Options);
            if (!m.Success)
            {
                s_Groups = null;
                s_Pre = s_Post = null;
                return false;
            }
            s_Groups = m.Groups;
            s_Pre = s.Substring(0, m.Index);
            s_Post = s.Substring(m.Index + m.Length);
            return true;
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return m_Pattern.GetHashCode();
        }

        public override string ToString()
        {
            return m_Pattern;
        }
    }

    /// <summary>
    /// A case-insensitive pattern; used as <c>(rx)(rx_i)"pattern"</c>.
    /// </summary>
    public sealed class rx_i
    {
        internal readonly string Pattern;

        rx_i(string pattern)
        {
            Pattern = pattern;
        }

        public static explicit operator rx_i(string pattern)
        {
            return new rx_i(pattern);
        }
    }
}
