using System;
using System.ComponentModel;
using System.Drawing;

namespace Solvelin
{
	/// <summary>
	/// Text forms of fonts and colors as the skin files hold them: a font as
	/// "Tahoma, 9.25pt, style=Bold", a color as a name ("Red"), "#RRGGBB" or "R, G, B".
	/// </summary>
	public static class Conv
	{
		public static string font2str(Font font)
		{
			return Solvelin.Ace.SaveableHelper.ToText(font);
		}

		/// <summary>
		/// The font of the text, or the default font when the text is not a font.
		/// </summary>
		public static Font str2font(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				try
				{
					Font font = TypeDescriptor.GetConverter(typeof(Font)).ConvertFromInvariantString(text) as Font;
					if (font != null)
						return font;
				}
				catch (Exception)
				{
				}
			}
			return SystemFonts.DefaultFont;
		}

		/// <summary>
		/// The color of the text, or Color.Empty when the text is not a color.
		/// </summary>
		public static Color str2color(string text)
		{
			if (string.IsNullOrEmpty(text))
				return Color.Empty;
			text = text.Trim();
			try
			{
				if (text.StartsWith("#") || text.IndexOf(',') < 0)
					return ColorTranslator.FromHtml(text);
				object color = TypeDescriptor.GetConverter(typeof(Color)).ConvertFromInvariantString(text);
				if (color is Color)
					return (Color)color;
			}
			catch (Exception)
			{
			}
			return Color.Empty;
		}
	}
}
