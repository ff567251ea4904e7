using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Lanralin
{
	/// <summary>
	/// A display format: a .NET custom numeric pattern ("#,##0.00;-#,##0.00", "0.00%",
	/// "#,##0,," for thousands), a date/time pattern ("dd/MM/yyyy"), or "[hHms]" for a time of
	/// day. Empty means general formatting.
	/// </summary>
	public class LanralinFormat
	{
		public const string TimeOfDay = "[hHms]";
		static readonly Regex s_DecimalsRx = new Regex(@"\.([0#]+)");

		readonly string m_Format;
		readonly string[] m_Sections;

		public LanralinFormat(string format)
		{
			m_Format = format ?? string.Empty;
			m_Sections = SplitSections(m_Format);
			Analyse(m_Sections.Length > 0 ? m_Sections[0] : string.Empty);
			UseParenthesisForNegative = m_Sections.Length > 1 && m_Sections[1].TrimStart().StartsWith("(");
		}

		public bool IsEmpty { get { return m_Format.Trim().Length == 0; } }
		public bool IsNumeric { get; private set; }
		public bool IsDateTime { get; private set; }
		public bool IsPercent { get; private set; }
		public bool GroupThousands { get; private set; }
		public int DecimalPlaces { get; private set; }
		public bool ShowPlus { get; private set; }
		public bool TruncateZeroes { get; private set; }
		public bool UseParenthesisForNegative { get; private set; }
		/// <summary>
		/// 1, or a power of 1000 when trailing commas scale the value down.
		/// </summary>
		public double DivideBy { get; private set; }

		public override string ToString()
		{
			return m_Format;
		}

		/// <summary>
		/// Formats value for a cell width in pixels (0 or less: no limit). Numeric text in a string
		/// is formatted as a number; decimals are dropped while the text does not fit.
		/// </summary>
		public string ApplyTo(int width, object value)
		{
			if (value == null)
				return string.Empty;
			if (IsEmpty)
				return Convert.ToString(value, CultureInfo.InvariantCulture);

			if (IsDateTime)
			{
				DateTime dt;
				if (value is DateTime)
					dt = (DateTime)value;
				else if (value is double)
					dt = DateTime.FromOADate((double)value);
				else if (!DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
					return Convert.ToString(value, CultureInfo.InvariantCulture);
				return dt.ToString(m_Format == TimeOfDay ? "HH:mm:ss" : m_Format, CultureInfo.InvariantCulture);
			}

			double d;
			if (!ToDouble(value, out d))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (double.IsNaN(d) || double.IsInfinity(d))
				return d.ToString(CultureInfo.InvariantCulture);

			string fmt = m_Format;
			string text = d.ToString(fmt, CultureInfo.InvariantCulture);
			// about 7 pixels a character in the grid font
			while (width > 0 && text.Length * 7 > width && s_DecimalsRx.IsMatch(fmt))
			{
				fmt = s_DecimalsRx.Replace(fmt, m => m.Groups[1].Value.Length > 1 ? "." + m.Groups[1].Value.Substring(1) : string.Empty);
				text = d.ToString(fmt, CultureInfo.InvariantCulture);
			}
			return text;
		}

		/// <summary>
		/// Reads text written with this format back into a number (dates as OLE dates).
		/// </summary>
		public bool TryParse(string text, out double value)
		{
			value = double.NaN;
			if (text == null)
				return false;
			string s = text.Trim();
			if (s.Length == 0)
				return false;

			if (IsDateTime)
			{
				DateTime dt;
				string fmt = m_Format == TimeOfDay ? "HH:mm:ss" : m_Format;
				if (!DateTime.TryParseExact(s, fmt, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
					&& !DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
					return false;
				value = dt.ToOADate();
				return true;
			}

			bool negative = false;
			if (s.StartsWith("(") && s.EndsWith(")"))
			{
				negative = true;
				s = s.Substring(1, s.Length - 2).Trim();
			}
			bool percent = s.EndsWith("%");
			s = s.TrimEnd('%').Trim();
			if (s.StartsWith("+"))
				s = s.Substring(1);
			if (!double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
				return false;
			if (negative)
				value = -value;
			if (percent && IsPercent)
				value /= 100;
			if (IsNumeric)
				value *= DivideBy;
			return true;
		}

		static bool ToDouble(object value, out double d)
		{
			if (value is double || value is float || value is decimal || value is int || value is long || value is short)
			{
				d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return true;
			}
			return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands,
				CultureInfo.InvariantCulture, out d);
		}

		static string[] SplitSections(string format)
		{
			var parts = new System.Collections.Generic.List<string>();
			var sb = new StringBuilder();
			bool quote = false;
			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				if (c == '\\' && i + 1 < format.Length)
				{
					sb.Append(c).Append(format[++i]);
					continue;
				}
				if (c == '"' || c == '\'')
					quote = !quote;
				if (c == ';' && !quote)
				{
					parts.Add(sb.ToString());
					sb.Length = 0;
					continue;
				}
				sb.Append(c);
			}
			parts.Add(sb.ToString());
			return parts.ToArray();
		}

		/// <summary>
		/// Reads the options from the positive section, skipping escaped and quoted text.
		/// </summary>
		void Analyse(string section)
		{
			DivideBy = 1;
			if (m_Format == TimeOfDay)
			{
				IsDateTime = true;
				return;
			}
			var plain = new StringBuilder();
			bool quote = false;
			for (int i = 0; i < section.Length; i++)
			{
				char c = section[i];
				if (c == '\\')
				{
					i++;
					plain.Append(' ');
					continue;
				}
				if (c == '"' || c == '\'')
				{
					quote = !quote;
					continue;
				}
				plain.Append(quote ? ' ' : c);
			}
			string p = plain.ToString();
			IsNumeric = p.IndexOfAny(new[] { '0', '#' }) >= 0;
			IsDateTime = !IsNumeric && Regex.IsMatch(p, "[dMyHhmst]");
			if (!IsNumeric)
				return;

			ShowPlus = p.TrimStart().StartsWith("+");
			IsPercent = p.IndexOf('%') >= 0;
			int dot = p.IndexOf('.');
			string intPart = dot >= 0 ? p.Substring(0, dot) : p;
			string decPart = dot >= 0 ? p.Substring(dot + 1) : string.Empty;

			int lastDigit = intPart.LastIndexOfAny(new[] { '0', '#' });
			int firstDigit = intPart.IndexOfAny(new[] { '0', '#' });
			if (lastDigit >= 0)
			{
				GroupThousands = intPart.Substring(firstDigit, lastDigit - firstDigit + 1).IndexOf(',') >= 0;
				int commas = 0;
				for (int i = lastDigit + 1; i < intPart.Length && intPart[i] == ','; i++)
					commas++;
				DivideBy = Math.Pow(1000, commas);
			}

			int decimals = 0;
			bool allHash = true;
			foreach (char c in decPart)
			{
				if (c != '0' && c != '#')
					break;
				decimals++;
				if (c == '0')
					allHash = false;
			}
			DecimalPlaces = decimals;
			TruncateZeroes = decimals > 0 && allHash;
		}
	}
}

namespace Lanralin.Core
{
	/// <summary>
	/// The format a field or alert parameter is shown with.
	/// </summary>
	[Serializable]
	public class Formatter
	{
		[NonSerialized]
		LanralinFormat m_Format;
		readonly string m_FormatString;

		public Formatter(string formatString)
		{
			m_FormatString = formatString ?? string.Empty;
		}

		public string FormatString
		{
			get { return m_FormatString; }
		}

		LanralinFormat Format
		{
			get
			{
				if (m_Format == null)
					m_Format = new LanralinFormat(m_FormatString);
				return m_Format;
			}
		}

		/// <summary>
		/// Formats val for a cell of the given width; type is the value's type (a string holding a
		/// number is shown as a number when the format is numeric).
		/// </summary>
		public string ToString(object val, Type type, int width)
		{
			if (val == null)
				return string.Empty;
			if (CoreResult.IsCoreError(val))
				return val.ToString();
			if (type == typeof(string) && !Format.IsNumeric && !Format.IsDateTime)
				return (string)val;
			return Format.ApplyTo(width, val);
		}

		public bool TryParse(string text, out double value)
		{
			return Format.TryParse(text, out value);
		}

		public Type GetDataType()
		{
			if (Format.IsDateTime)
				return typeof(DateTime);
			if (Format.IsNumeric)
				return typeof(double);
			return typeof(string);
		}

		public override string ToString()
		{
			return m_FormatString;
		}
	}
}
