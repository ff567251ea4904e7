/*
 * Resolves fore colour, back colour and font for UI elements from a skin XML document, caches each
 * result, and builds CSS files from a template for each reference group. Setting XmlDoc or calling
 * LoadXml clears the cache, reloads the colour and font references and the style lines, then
 * reapplies the current font size index to the document. GetDrawStyle forms a cache key, may
 * inject a private style as a Control node, then tries looser and looser XPath lookups through
 * OneGetDrawStyle. DrawStyleAtElement then climbs from the found node to fill in missing
 * attributes. Font size changes rewrite SizeIndex and Font attributes inside the document, so
 * styles already cached stay as they were until the cache is cleared.
 */
using Solvelin.Ace.Util;
using Solvelin.Ace.Xml;
using Solvelin.Mzi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml;
using Lanralin.Misc;
using System.Windows.Media;
using System.ComponentModel;
using Solvelin.Ace.Collections;
using Lanralin;

namespace Solvelin.Ace.UI
{
	[AceObjectImage("Solvelin.Ace.UI.Resources.skin.png;Mzi")]
	[DisplayName("מגמה 20/20")]
	public class AceSkin : MziObjectNoId
	{
		string m_Name;
		string m_SkinPath;

        /// <summary>
        /// Colour and font references grouped by name, loaded from the skin XML. They turn colour
        /// values and FontKind names into concrete values and supply the groups for CSS generation.
        /// </summary>
        RefDictionary m_ColorRefs = new RefDictionary();
		XmlDocument xmlDoc;
        /// <summary>
        /// Keyed by GetStyleKey. Holds fallback and empty results too. It is emptied only by
        /// ClearCache, the XmlDoc setter and LoadXml.
        /// </summary>
        Dictionary<string, DrawStyle> m_CachedDrawStyles = new Dictionary<string, DrawStyle>();
        StyleGui m_StyleGuiLines = new StyleGui();

		public AceSkin() { }

		public AceSkin(string name)
		{
			this.Name = name;
		}

		/// <summary>
		/// Gets or sets a value indicating Name.
		/// </summary>
		[DisplayName("שם")]
		[Saveable]
		[GlobalizedCategory("Properties")]
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public override string ToString()
		{
			return Name;
		}

		public string SkinPath
		{
			get { return m_SkinPath; }
			internal set { m_SkinPath = value; }
		}

        /// <summary>
        /// Climbs from node through its ancestors, taking each attribute from the nearest DrawStyle
        /// that has it. A non-DrawStyle node contributes its child DrawStyle whose Name matches the
        /// starting node's Name, or else its unnamed child. Colours and FontKind are resolved
        /// through m_ColorRefs with privColorRef.
        /// </summary>
        public DrawStyle DrawStyleAtElement(XmlNode node, string privColorRef)
		{
			XmlNode el = null;
			XmlNode elfirst = node;
			XmlAttribute FgAttr = null;
			XmlAttribute BgAttr = null;
			XmlAttribute FontAttr = null;
            XmlAttribute FontIndexAttr = null;

			//try with name if exists
			string valname = null;
			XmlAttribute nameAttr;
			// The starting node's Name selects same-named DrawStyle children on ancestors.
			if (node != null && (nameAttr = node.Attributes["Name"]) != null)
				valname = nameAttr.Value;


			// here we go!!! for speed!
			while (node != null && 
				(FgAttr == null || BgAttr == null ||
				(FontAttr == null && FontIndexAttr == null)))
			{
				el = null;

				if (node.Name == "DrawStyle")
				{
					el = node;
				}
				else
				{
					//select child nodes!
					if (valname != null)
						el = node.SelectSingleNode("./DrawStyle[@Name='" + valname + "']");
					// A named lookup that finds nothing, or finds the starting node itself, falls
					// back to the unnamed DrawStyle child.
					if (el == null || el == elfirst)
						el = node.SelectSingleNode("./DrawStyle[not(@Name)]");
				}

				if (el != null)
				{
					FgAttr = FgAttr ?? el.Attributes["ForeColor"];
					BgAttr = BgAttr ?? el.Attributes["BackColor"];
					FontAttr = FontAttr ?? el.Attributes["Font"];
                    FontIndexAttr = FontIndexAttr ?? el.Attributes["FontKind"];
				}

				// At the root element, whose parent is the document, the name is dropped while
				// attributes are still missing. The same node is then examined again without
				// climbing, so the root's unnamed DrawStyle also gets a turn.
				if ((FgAttr == null || BgAttr == null || FontAttr == null) && valname != null && node.ParentNode is XmlDocument)
				{
					valname = null;// al honatlayet
					continue;
				}

				node = node.ParentNode;
			}

			// el reflects only the last node examined. A null start node also ends here, because
			// the loop never runs.
			if (el == null)
				return null;

			//make return value
			string fgColor = (FgAttr == null) ? null : FgAttr.Value;
			string bgColor = (BgAttr == null) ? null : BgAttr.Value;
			string fontName = (FontAttr == null) ? null : FontAttr.Value;
            string fontKind = (FontIndexAttr == null) ? null : FontIndexAttr.Value;

            string newFontName = null;
            // A FontKind that the references resolve to a font name overrides the literal Font
            // attribute.
            if (fontKind != null)
                newFontName = m_ColorRefs.GetFontName(fontKind, privColorRef);
            if (newFontName != null)
                fontName = newFontName;

			return new DrawStyle(
				m_ColorRefs.GetColorName(fgColor, privColorRef),
				m_ColorRefs.GetColorName(bgColor, privColorRef),
				fontName);
		}

		internal DrawStyle OneGetDrawStyle(string controlName, string element, string fieldId, string stance, string privColorRef)
		{
			string c = controlName;
            string xpath = "Control[@Name='" + c + "']";

			string els = "";
			if (element != null && element != "")
				els = element + (rx)@"([^/]+)(/|$)" / "Element[@Name='$1']$2";
			if (els != "")
				els = xpath + "/" + els;
			else
				els = xpath;

			if (fieldId != null && fieldId != "")
				els += "/Field[@Name='" + fieldId.ToLower() + "']";

			if (stance == null || stance == "")
				els += "/DrawStyle[not(@Name)]";
			else
				els += "/DrawStyle[@Name='" + stance + "']";

			XmlNode el = xmlDoc.DocumentElement.SelectSingleNode(els);
			return DrawStyleAtElement(el, privColorRef);
		}


		public void ClearCache()
		{
			m_CachedDrawStyles.Clear();
		}


		public StyleGui StyleGuiLines { get { return m_StyleGuiLines; } }
		
        /// <summary>
        /// Nulls become empty strings, so ("Grid", null, "Header", null, "Hot") gives
        /// "Grid!!Header!!Hot".
        /// </summary>
        static string GetStyleKey(string TypeName, string id, string elements, string field, string stance)
        {
            TypeName = TypeName ?? "";
            id = id ?? "";
            elements = elements ?? "";
            field = field ?? "";
            stance = stance ?? "";
            return TypeName + "!" + id + "!" + elements + "!" + field + "!" + stance;
        }
		public DrawStyle GetDrawStyle(object o)
		{
			return TypeGetDrawStyle(o.GetType(), (string)null);
		}

		public DrawStyle GetDrawStyle(object o, string elem)
		{
			return TypeGetDrawStyle(o.GetType(), elem);
		}

		public DrawStyle TypeGetDrawStyle(Type TypeName, string elementsPath)
		{
			// Uses the type name without its namespace. The path goes in as elementsPath with no
			// field or stance, so GetDrawStyle may split a stance off it.
			return GetDrawStyle(TypeName.ToString() - (rx)@".*\." / "", null, elementsPath, null, null);
		}
		public string PrivateStyleID(string privateStyle)
		{
			if (string.IsNullOrEmpty(privateStyle))
				return null;
			// Hex of the string hash, so the same text yields the same id within the process. The
			// id serves both in the cache key and as the Name of an injected Control.
			return "0x" + privateStyle.GetHashCode().ToString("x");
		}
        /// <summary>
        /// Fallback order: exact lookup, then field "generic", then the path with a trailing '2'
        /// removed, then the control's unnamed default, then an empty DrawStyle. Each outcome is
        /// cached under the original key.
        /// </summary>
        public DrawStyle GetDrawStyle(string typeName, AceControlBase acb, string elementsPath, string fieldId, string stance)
        {
			string pstyle = null, privColorRef = null;
			if (acb != null)
			{
				pstyle = acb.PrivateStyle;
				privColorRef = acb.PrivateColorRef;
			}

			// Built from private style plus private colour ref. When both are null or empty, the
			// id is null, so plain lookups share a key.
			string privateStyleID = PrivateStyleID((pstyle ?? "")  + (privColorRef ?? ""));
			string key = GetStyleKey(typeName, privateStyleID, elementsPath, fieldId, stance);

			DrawStyle dsCached;
			if (m_CachedDrawStyles.TryGetValue(key, out dsCached))
				return dsCached;

			// A private style is added once to the document as a Control named by its id. Lookups
			// then run against it instead of the type name.
			if (pstyle != null)
			{
				bool privateStyleExists = false;
				foreach (XmlNode el in xmlDoc.DocumentElement.ChildNodes)
				{
					// Assumes every Control child of the root has a Name attribute.
					if (el.Name == "Control" && el.Attributes["Name"].Value == privateStyleID)
					{
						privateStyleExists = true;
						break;
					}
				}

				if (privateStyleExists == false)
				{
					XmlElement newNode = xmlDoc.CreateElement("Control");
					// The private style text is parsed as the inner XML of the new Control.
					newNode.InnerXml = pstyle;
					newNode.SetAttributeNode(xmlDoc.CreateAttribute("Name"));
					newNode.Attributes["Name"].Value = privateStyleID;
					xmlDoc.DocumentElement.AppendChild(newNode);
				}

				typeName = privateStyleID;
			}

			string elp = elementsPath;
			// With only an elements path given, its tail becomes the stance on a match and the
			// captured prefix stays as the path. Otherwise the whole path becomes the stance and
			// the path is cleared.
			if (elp != null && stance == null && fieldId == null)
			{
				// ok, it maybe stance without call setting....
				if (elp == (rx)@"/([^/]*)$")
				{
					stance = rx.D1;
					elp = rx.Pre;
				}
				else
				{
					stance = elp;
					elp = null;
				}
			}

            DrawStyle ds;
			ds = OneGetDrawStyle(typeName, elp, fieldId, stance, privColorRef);
			if (ds == null && fieldId != null)
				ds = OneGetDrawStyle(typeName, elp, "generic", stance, privColorRef);

			if (ds == null && elp != null && elp.Length > 1)
			{
				// For example, "Header2" is retried as "Header", with the same field and generic
				// fallbacks.
				if (elp[elp.Length - 1] == '2')
				{
					elp = new string(elp.ToCharArray(), 0, elp.Length - 1);
					ds = OneGetDrawStyle(typeName, elp, fieldId, stance, privColorRef);
					if (ds == null && fieldId != null)
						ds = OneGetDrawStyle(typeName, elp, "generic", stance, privColorRef);
				}
			}


			if (ds == null)
			{
				// The miss is logged once per key, because the fallback result below is cached.
				Logger.WriteError("DrawStyle '{0}' not found in skin '{1}'", typeName + ":" + elementsPath, this.Name);
				ds = OneGetDrawStyle(typeName, null, null, null, privColorRef);
				if (ds == null)
					ds = new DrawStyle();
			}

			m_CachedDrawStyles[key] = ds;
			return ds;
		
		}

		public XmlDocument XmlDoc
		{
			get { return xmlDoc; }
			set
			{
				// Reloading in this order means the references and style lines match the new
				// document before ChangeFontSize(0) rewrites its fonts for the stored size index.
				xmlDoc = value;
				m_CachedDrawStyles.Clear();
				m_ColorRefs.LoadFromSkinXml(xmlDoc);
				m_StyleGuiLines.LoadFromSkinXml(xmlDoc);
				ChangeFontSize(0);
			}
		}

		public void LoadXml(string xml)
		{
			// Loads into the existing document, so XmlDoc must already be set. The same reload
			// steps as the setter follow.
			XmlDoc.LoadXml(xml);
			m_CachedDrawStyles.Clear();
			m_ColorRefs.LoadFromSkinXml(XmlDoc);
			m_StyleGuiLines.LoadFromSkinXml(xmlDoc);
			ChangeFontSize(0);
		}

		public void ReLoadColorRefs()
		{
			m_ColorRefs.LoadFromSkinXml(XmlDoc);
		}

		public ColorRef GetColorRef(string colorRefId, string group = null)
		{
			return m_ColorRefs.GetColorRef(colorRefId, group);
		}

		public bool SetColorRef(string colorRefId, string scolor, string group)
		{
			// Returns false when the reference is not updated. On success, it forces CSS
			// regeneration for the manager's current skin.
			if (!m_ColorRefs.UpdateColorRef(colorRefId, scolor, group))
				return false;

			AceSkinManager.Instance.CurrentSkin.CreateCssSkin(true);
			return true;
		}
		/// <summary>
		/// Gets a value indicating ColorRefs.
		/// </summary>
		public RefDictionary ColorRefs { get { return m_ColorRefs; } }

        /// <summary>
        /// Set while a font size change runs. A call made during one returns false at once.
        /// </summary>
        bool m_OnChangeFont;
        internal bool ChangeFontSize(int delta)
        {
            try
            {
                if (m_OnChangeFont)
                    return false;
                m_OnChangeFont = true;
                var root = XmlDoc.DocumentElement;

                // With references present, every RefGroup SizeIndex shifts and the references are
                // told of the delta; Font attributes are left alone. Without references, only the
                // root SizeIndex shifts, and Font attributes are rewritten for the new index.
                if (m_ColorRefs.Count > 0)
                {
                    var sizeIndexes = root.SelectNodes("//RefGroup/SizeIndex");
                    if (sizeIndexes == null)
                        return false;

                    foreach (XmlNode sizeIndex in sizeIndexes)
                    {
                        ChangeFontIndex(sizeIndex as XmlElement, delta);
                    }
                    m_ColorRefs.ChangeFontIndex(delta, null);
                }
                else
                {
                    var sizeIndex = root.SelectSingleNode("SizeIndex") as XmlElement;
                    int index = ChangeFontIndex(sizeIndex, delta);
                    if (index < 0)
                        return false;
                    ChangeFontSize(index, root);
                }
                return true;
            }
            finally
            {
                m_OnChangeFont = false;
            }
        }

        /// <summary>
        /// Shifts only the named group's SizeIndex and references. It returns false for an empty
        /// name, an unknown group or a missing SizeIndex.
        /// </summary>
        internal bool ChangeGroupFontSize(int delta, string refGroup)
        {
            if (string.IsNullOrEmpty(refGroup))
                return false;

            var root = XmlDoc.DocumentElement;
            var sizeIndex = root.SelectSingleNode(".//RefGroup[@Name='" + refGroup + "']/SizeIndex") as XmlElement;
            if (sizeIndex == null)
                return false;

            int index = ChangeFontIndex(sizeIndex, delta);
            if (index < 0)
                return false;
            m_ColorRefs.ChangeFontIndex(delta, refGroup);
            return true;
        }

        /// <summary>
        /// Requires a numeric Val attribute. The result is clamped to 0..9 and written back; for
        /// example, Val "8" with delta 3 stores and returns 9. Returns -1 only when the element is
        /// null.
        /// </summary>
        private static int ChangeFontIndex(XmlElement sizeIndex, int delta)
        {
            if (sizeIndex == null)
                return -1;
            string sindex = sizeIndex.Attributes["Val"].Value;
            int index = int.Parse(sindex);
            index += delta;
            if (index < 0)
                index = 0;
            if (index > 9)
                index = 9;
            sizeIndex.Attributes["Val"].Value = index.ToString();
            return index;
        }

		static string[] defaultFontsizes;
		static string defaultFontName;

		static AceSkin()
		{
			// Ten entries, matching the 0..9 index clamp. Split on ',' leaves a leading space on
			// every entry after the first.
			const string DefaultSysFontSizes = "8.25, 8.75, 9.25, 9.75, 10.25, 10.75, 11.25, 11.75, 12.25, 12.75";
			defaultFontsizes = DefaultSysFontSizes.Split(',');
			defaultFontName = "Tahoma";
		}

        /// <summary>
        /// Collects size lists and fonts per FontSizes group, keeping "default" for the built-in
        /// sizes. It then sets the size of every DrawStyle Font for the given index.
        /// </summary>
        public static bool ChangeFontSize(int index, XmlNode root, string select = null)
        {
            select = string.IsNullOrEmpty(select) ?
                   "//AceSkin/FontSizes" :
                   select;
            XmlNodeList fontSizes = root.SelectNodes(select);
            var sizes = new Dictionary<string, string[]>();
            var fonts = new Dictionary<string, string>();
            sizes.Add("default", defaultFontsizes);
            fonts.Add("default", defaultFontName);
            for (int i = 0; i < fontSizes.Count; i++)
            {
                var groupName = fontSizes[i].Attributes["Name"].Value;
                string[] usedSizes = fontSizes[i].Attributes["Sizes"].Value.Split(',');
                sizes[groupName] = usedSizes;
                // An index past the list uses its last entry; for example, Sizes "9,10" with index
                // 5 picks "10".
                int iuse = index < usedSizes.Length ? index : usedSizes.Length - 1;
                string fontName = "";
                if (fontSizes[i].Attributes["FontName"] != null)
                {
                    fontName = FontRef.AddSizeToFontName(fontSizes[i].Attributes["FontName"].Value, usedSizes[iuse]);
                    // The group's FontName attribute is rewritten in place to carry the chosen
                    // size.
                    fontSizes[i].Attributes["FontName"].Value = fontName;

                }
                fonts[groupName] = fontName;
            }

            var fontNodes = root.SelectNodes("//DrawStyle[@Font]");
            for (int i = 0; i < fontNodes.Count; i++)
            {
                var node = fontNodes[i] as XmlElement;
                var fontName = node.Attributes["Font"].Value;
                var styleKind = node.Attributes["FontKind"];
                var groupName = styleKind != null ? styleKind.Value : "default";
                // A FontKind naming no FontSizes group throws KeyNotFoundException from the
                // dictionary.
                var usedSizes = sizes[groupName];
                int iuse = index < usedSizes.Length ? index : usedSizes.Length - 1;

                var groupFont = fonts[groupName];
                // A group with a FontName supplies the font with its size replaced. Otherwise the
                // style's own Font gets the size added.
                if (groupFont != "")
                {
	                fontName =	 groupFont = groupFont + (rx)@", *[\d.]+ *(p[tx])" / (", " + usedSizes[iuse] + "$1");
				}
				else
				{
					if (fontName == null)
					{
						throw new Exception("internal font/skin err");
					}
					fontName = FontRef.AddSizeToFontName(fontName, usedSizes[iuse]);
				}
                node.SetAttribute("Font", fontName);
            }
            return true;
        }

        public string GetCssFname(string refname)
		{
            // With no references, returns the bare name from GetJackcssFname rather than a path
            // under the user folder.
            if (m_ColorRefs.Count == 0)
                return GetJackcssFname(Name);

			return Path.Combine(Lanralin.AceFile.Instance.UserAppData, @"Skins\css", GetCssName(refname) + ".css");
		}

        public string GetCssName(string refname)
        {
			string Key = Name;
            // The default group and names not in the references share the plain skin name.
            if (refname != null && refname != RefDictionary.DefaultGroupName && m_ColorRefs.ContainsKey(refname))
            {
                Key += "-" + refname;
            }
            return Key;
        }

        public void RemoveSkinCssFiles()
        {
            try
            {
                // Deletes every .css file in the folder whose name starts with the skin name.
                // Failures are only logged.
                string[] files = Directory.GetFiles(Path.Combine(Lanralin.AceFile.Instance.UserAppData, @"Skins\css"), Name + "*.css");
                foreach (string f in files)
	            {
		            File.Delete(f);
	            }
            }
			catch(Exception ex)
			{
				Logger.WriteException(ex, "fail to delete skin " + Name + " css files");
			}

		}

        public void CreateCssSkin(bool force = true)
        {
            // Unforced calls regenerate only when NeedCreateCssFiles reports a missing or stale
            // file. A missing template skips generation silently.
            if (!force && !NeedCreateCssFiles())
                return;

            string templateFile = Lanralin.AceFile.Instance.GetFile("", "Skins", "template.css");
            if (string.IsNullOrEmpty(templateFile))
                return;

            string templateContent = Lanralin.Misc.Misc.ReadTextFile(templateFile);
            var colorRefs = m_ColorRefs.Values.ToArray();
            for (int i = 0; i < colorRefs.Length; i++)
            {
                var refgroup = colorRefs[i];
                string CssFile = GetCssFname(refgroup.Name);
                CreateCssSkin(refgroup, CssFile, templateContent);
            
            }
        }

        public void CreateCssSkin(RefGroup colorRefs, string cssFile, string templateContent)
        {
            if (colorRefs == null || string.IsNullOrEmpty(cssFile))
                return;

            Lanralin.AceFile.Instance.CreateUserFolder("", @"Skins\css");
            // A group with no references gets a copy of the stock 2020.css, and only when the
            // target file does not exist yet.
            if (colorRefs.Count == 0)
            {
                Logger.WriteVerbose("{0} Skin Dont contain ColorRef's", Name);
                var src = Path.Combine(Lanralin.AceFile.Instance.AceAppData, @"web\themes", "2020.css");
                try
                {
                    if (!File.Exists(cssFile))
                        File.Copy(src, cssFile);
               }
                catch (Exception ex) { Logger.WriteException(ex, "fail to create css file"); } 
                return;
            }
            // Each ColorRef placeholder takes the HTML form of its colour. Each FontRef font
            // declaration takes its font at the group's FontIndex.
            foreach (var cr in colorRefs.Values)
            {
                var c = cr as ColorRef;
                var f = cr as FontRef;
                if (c != null)
                {
                    var from = "\\" + c.Id + @"([ ;])";
                    templateContent += (rx)from / (System.Drawing.ColorTranslator.ToHtml(c.RealColor) + "$1");
                }
                else if (f != null)
                {
                    var from = @"font\s*:\s*\$" + f.Id + @"([ ;])";
                    var to = "font : " + FontRef.FontToHtml(f.GetRealFont(colorRefs.FontIndex)) + "$1";
                    templateContent += (rx)from / to;
                }
            }
            Lanralin.Misc.Misc.WriteTextFile(cssFile, templateContent);
        }

        /// <summary>
        /// Returns false for an unknown group or a missing template; otherwise it rewrites that
        /// group's CSS file.
        /// </summary>
        public bool CreateRefGroupCssFile(string gname)
        {
            RefGroup cref;
            if (!this.ColorRefs.TryGetValue(gname, out cref))
                return false;

            string templateFile = Lanralin.AceFile.Instance.GetFile("", "Skins", "template.css");
            if (string.IsNullOrEmpty(templateFile))
                return false;

            string templateContent = Lanralin.Misc.Misc.ReadTextFile(templateFile);
            string CssFile = GetCssFname(gname);
            CreateCssSkin(cref, CssFile, templateContent);
            return true;

        }

        public bool NeedCreateCssFiles()
        {
			try
			{
				string templateFile = Lanralin.AceFile.Instance.GetFile("", "Skins", "template.css");
				if (string.IsNullOrEmpty(templateFile))
				{
					Logger.WriteError("Error on skin, css template file is missing");
					return false;
				}
				DateTime skin = File.GetLastWriteTime(SkinPath);
				DateTime template = File.GetLastWriteTime(templateFile);
				// The reference time is the later of the skin file and the template; for example,
				// a template edited after the skin makes any CSS file older than the template
				// stale.
				template = (skin > template) ? skin : template;
				var colorRefs = m_ColorRefs.Values.ToArray();
				for (int i = 0; i < colorRefs.Length; i++)
				{
					var refgroup = colorRefs[i];
					string CssFile = GetCssFname(refgroup.Name);
					if (!File.Exists(CssFile))
						return true;
					if (File.GetLastWriteTime(CssFile) < template)
						return true;
				}
	        }
			catch (Exception xex)
			{
				// A failed check logs and reports that no regeneration is needed.
				Logger.WriteVerbose("Faul to check css files : ex message: {0}", xex.Message);
			}

			return false;
        }


        /// <summary>
        /// Maps a skin display name to a stock CSS base name after trimming a " - " suffix. Unknown
        /// names pass through, and a null or empty name gives "2020".
        /// </summary>
        private static string GetJackcssFname(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "2020";

            name -= (rx)@"^(.*) - .*$" / "$1";
            switch (name)
            {
                case "2020": return "2020";
                case "אפור": return "gray";
                case "לילה": return "night";
                case "מגמה": return "m2k";
                case "אייס": return "ace";
                case "ירח": return "moon";
                case "מקרן": return "projector";
                case "פלזמה": return "plasma";
                case "2020 - ישן": return "ace";
                case "אפור - ישן": return "gray";
                case "לילה - ישן": return "night";
                case "מגמה - ישן": return "m2k";
                case "אייס - ישן": return "ace";
                case "ירח - ישן": return "moon";
                case "מקרן - ישן": return "projector";
                case "פלזמה - ישן": return "plasma";


                default: return name;
            }
        }
	}
}
