namespace Lanralin
{
    public static class StringExtensions
    {
        /// <summary>The pattern as an rx: <c>s == "p".Rx(true)</c> is <c>s == (rx)(rx_i)"p"</c>.</summary>
        public static rx Rx(this string pattern, bool ignoreCase)
        {
            return ignoreCase ? (rx)(rx_i)pattern : (rx)pattern;
        }

        /// <summary>The text in lower case, culture-independent; null stays null.</summary>
        public static string FastToLower(this string s)
        {
            return s == null ? null : s.ToLowerInvariant();
        }
    }
}
