/*
 * Skins use these named resource values. ResourceRef keeps an id, a value and a description that
 * falls back to the value. ColorRef also keeps the parsed Color of its value. FontRef pairs a font
 * name with an ordered list of sizes picked by index and builds "name, size" strings for the
 * converters.
 */
using System;
using System.Drawing;
using System.Text;
using System.Globalization;
using Lanralin;

namespace Solvelin.Ace.UI
{
	public class ResourceRef
	{
		public ResourceRef(String id, String value, String disc)
		{
			Id = id;
			Value = value;
			// An empty or null description is replaced by the value given here.
			Dictription = string.IsNullOrEmpty(disc)?Value:disc;
		}

		public String Id { get; private set; }

        public String Dictription { get; set; }

		String m_Value;
		public virtual String Value
		{
			get
			{
				return m_Value;
			}

			set
			{
				if (m_Value == value) { return; }

				m_Value = value;
			}
		}
	}

    public class ColorRef : ResourceRef
    {
        public ColorRef(String id, String value, String disc) : base(id, value, disc)
        {}
		public ColorRef(String id, String color):base(id,color,string.Empty)
        {}
		/// <summary>
		/// The base constructor assigns Value, so this override runs during construction and parses
		/// RealColor then. An unchanged value, including null at construction, skips parsing and
		/// leaves RealColor at its previous or default value.
		/// </summary>
		public override String Value
		{
			get
			{
				return base.Value;
			}
			set
			{
				if (base.Value == value) { return; }

				base.Value = value;
				RealColor = Conv.str2color(base.Value);
			}
		}

		public Color RealColor { get; private set;}
	}

    public class FontRef : ResourceRef
    {
        /// <summary>
        /// Used when no sizes are given; the entries keep leading spaces, which ParseSizes trims.
        /// </summary>
        static string[] defaultFontsizes;
        static string defaultFontName;
        static FontRef()
        {
            string def = "8.25, 8.75, 9.25, 9.75, 10.25, 10.75, 11.25, 11.75, 12.25, 12.75";
            defaultFontsizes = def.Split(',');
            defaultFontName = "Tahoma";
        }
        public FontRef(string id, string value, string disc, string sizes)
            : base(id, value, disc)
        {
            Sizes = new System.Collections.Generic.List<float>();
            ParseSizes(sizes);
        }

        public System.Collections.Generic.List<float> Sizes { get; private set; }

        /// <summary>
        /// Parses comma-separated sizes with invariant culture and drops entries that fail, e.g.
        /// "9, x, 10.5" gives 9 and 10.5.
        /// </summary>
        private void ParseSizes(string sz)
        {
            Sizes.Clear();

            string[] sizes;
            if (string.IsNullOrEmpty(sz))
                sizes = defaultFontsizes;
            else
                sizes = sz.Split(',');
            for (int i = 0; i < sizes.Length; i++)
            {
                float fsize;
                if (float.TryParse(sizes[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out fsize))
                    Sizes.Add(fsize);
            }
        }

        /// <summary>
        /// Out-of-range indexes clamp to the ends, e.g. -3 picks the first size and 20 with ten
        /// sizes picks the last.
        /// </summary>
        public string GetFont (int idx)
        {
            int Idx = idx;
            if (Idx < 0) Idx = 0;
            if (Idx >= Sizes.Count) Idx = Sizes.Count - 1;
            return AddSizeToFontName(Value, Sizes[Idx]);
        }

        public System.Drawing.Font GetRealFont(int idx)
        {
            string name = Value == null ? defaultFontName : Value;
            int Idx = idx;
            if (Idx < 0) Idx = 0;
            if (Idx >= Sizes.Count) Idx = Sizes.Count - 1;
            return Conv.str2font(AddSizeToFontName(name, Sizes[Idx]));
        }

        /// <summary>
        /// Sets one size, then lowers larger sizes before it and raises smaller sizes after it, so
        /// the list stays non-decreasing. Example: 8.25, 8.75, 9.25 with 8.5 at index 2 gives 8.25,
        /// 8.5, 8.5. An index out of range returns false.
        /// </summary>
        public bool SetFontSize(float size, int idx)
        {
            if (idx < 0 || idx >= Sizes.Count)
                return false;
            Sizes[idx] = size;
            for (int i = idx - 1; i >= 0; --i)
            {
                if (Sizes[i] <= size)
                    break;
                Sizes[i] = size;
            }
            for (int i = idx + 1; i < Sizes.Count; ++i)
            {
                if (Sizes[i] >= size)
                    break;
                Sizes[i] = size;
            }
            return true;
        }

        /// <summary>
        /// An existing ", &lt;n&gt;pt" or px part gets the new number and keeps its unit; otherwise
        /// the size plus pt goes after the first comma or at the end. Example with 10.25: "Tahoma,
        /// 9pt" and "Tahoma" give "Tahoma, 10.25pt", and "Tahoma,bold" gives "Tahoma,
        /// 10.25pt,bold". Empty names return unchanged.
        /// </summary>
        public static string AddSizeToFontName(string fontname, string ssize = null)
        {
            if (string.IsNullOrEmpty(fontname))
                return fontname;
            bool addPt = true;
            if (ssize == null)
                ssize = defaultFontsizes[0];
            string Pxpt = (addPt ? "pt" : "px");
            if (fontname == (rx)(rx_i)@", *[\d.]+ *p[tx]")
            {
                return fontname = fontname + (rx)@", *[\d.]+ *(p[tx])" / (", " + ssize + @"$1");
            }
            else if (fontname == (rx)@",")
            {
                return fontname = fontname + (rx)"^(.*?)," / (@"$1, " + ssize + Pxpt + ",");
            }
            else
                return fontname + ", " + ssize + Pxpt;
        }

        public static string AddSizeToFontName(string fontname, float size)
        {
            return AddSizeToFontName(fontname, size.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Builds a CSS-style font string such as "bold 9pt Tahoma"; the size uses the current
        /// culture's number format.
        /// </summary>
        public static string FontToHtml(System.Drawing.Font f)
        {
            StringBuilder sNewValue1 = new StringBuilder();
            if (f.Italic)
                sNewValue1.Append("italic ");
            if (f.Bold)
                sNewValue1.Append("bold ");
            string szPxPt = "pt ";
            if (f.Unit == GraphicsUnit.Pixel)
				szPxPt = "px ";
            sNewValue1.Append(f.Size + szPxPt);
            sNewValue1.Append(f.Name);
            return sNewValue1.ToString();
        }
    }
}
