/*
 * Loads named groups of skin resources from XML and answers lookups against them. Each RefGroup
 * maps keys to color references (stored under a "$"-prefixed key) and font references, and keeps
 * one font size index for the whole group. RefDictionary scans a document for RefGroup elements,
 * builds a group from each, and keeps the valid ones by name; a group named "default" also becomes
 * DefaultGroup. The API methods pick a group by name and pass the call on to it. Reads fall back
 * to the default group when the name is unknown, while updates to an unknown name do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Controls;
using System.Xml;

using Solvelin.Ace;
using Solvelin.Ace.UI;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// ד-מ עבור פרטי ריפרנטים קבועים למערכת
    /// </summary>
    public class RefGroup : ConcurrentDictionary<String, ResourceRef>
    {
        /// <summary>
        /// Highest size index seen across all font entries loaded into this group. It is the upper
        /// bound for FontIndex, but LoadFromXml does not reset it.
        /// </summary>
        int m_MaxSizeIndex = 0;

        public RefGroup()
        {
            FontIndex = 0;
        }

        public string Name { get; private set; }
        public string Text { get; private set; }

        public int FontIndex { get; internal set; }

        /// <summary>
        /// Rebuilds the group from one RefGroup element. SizeIndex is read before the FontSizes
        /// entries because each font's chosen size depends on FontIndex.
        /// </summary>
        public void LoadFromXml(XmlNode gnode)
        {
            Clear();
            FontIndex = 0;

            if (null == gnode)
                return;

            if (gnode.Attributes["Name"] != null)
                this.Name = gnode.Attributes["Name"].Value;

            if (gnode.Attributes["Text"] != null)
                this.Text = gnode.Attributes["Text"].Value;

            // Text falls back to Name, so only Name matters to IsValid.
            if (Text == null)
                Text = Name;

            // font size
            XmlElement cnode = gnode.SelectSingleNode("SizeIndex") as XmlElement;
            if (cnode != null)
            {
                // Val must be present and parse as an integer, or the exception propagates.
                // Negative values become 0.
                string nsize = cnode.Attributes["Val"].Value;
                int size = int.Parse(nsize);
                if (size < 0)
                    size = 0;

                FontIndex = size;
            }

            // ColorRefs
            XmlNodeList cnodelist = gnode.SelectNodes("ColorRef");
            for (int i = 0; i < cnodelist.Count; i++)
            {
                var node = cnodelist[i];
                String id = null;
                String scolor = null;
                String desc = null;
                foreach (XmlAttribute atr in node.Attributes)
                {
                    if (atr.Name == "Id")
                        id = atr.Value;
                    else if (atr.Name == "Color")
                        scolor = atr.Value;
                    else if (atr.Name == "Description")
                        desc = atr.Value;
                }
                // An id that already holds "$" is rejected, because the stored key is built by
                // adding "$" in front. Entries with a missing id or color are logged and skipped.
                if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(scolor) ||
                            id.Contains("$"))
                {
                    Lanralin.Logger.WriteVerbose("fail to add ColorRef params {0}, {1}, {2}",
                                            id ?? "empty", scolor ?? "empty", desc ?? "empty");
                    continue;
                }

                // color ref complete
                ColorRef rc = new ColorRef("$" + id, scolor, desc);
                // When ids repeat, the first entry is kept and later ones are logged as errors.
                if (!TryAdd(rc.Id, rc))
                {
                    Lanralin.Logger.WriteError("fail to add color id {0}", rc.Id);
                    continue;
                }
            }

            // FontSizes
            XmlNodeList fnodelist = gnode.SelectNodes("FontSizes");
            for (int i = 0; i < fnodelist.Count; i++)
            {
                var node = fnodelist[i];
                String id = null;
                String fontName = null;
                String desc = null;
                String csizes = null;
                foreach (XmlAttribute atr in node.Attributes)
                {
                    if (atr.Name == "Name")
                        id = atr.Value;
                    else if (atr.Name == "Sizes")
                        csizes = atr.Value;
                    else if (atr.Name == "FontName")
                        fontName = atr.Value;
                    else if (atr.Name == "Description")
                        desc = atr.Value;
                }
                if (String.IsNullOrEmpty(id) || String.IsNullOrEmpty(fontName) || String.IsNullOrEmpty(csizes))
                {
                    Lanralin.Logger.WriteVerbose("fail to add ColorRef params {0}, {1}, {2}",
                                            id ?? "empty", fontName ?? "empty", desc ?? "empty");
                    continue;
                }

                // split sizes
                string[] sizes = csizes.Split(',');

                // Worked example: Sizes="10,12,14" with FontIndex 5 gives sizeidx 2, so size "14"
                // is used and m_MaxSizeIndex becomes at least 2.
                if (FontIndex < 0) FontIndex = 0;
                m_MaxSizeIndex = Math.Max(m_MaxSizeIndex, sizes.Length - 1);

                int sizeidx = FontIndex;
                if (FontIndex >= sizes.Length)
                    sizeidx = sizes.Length - 1;

                // בנייה של שם פונט עם הגודל הנבחר
                fontName = FontRef.AddSizeToFontName(fontName, sizes[sizeidx]);
                // Writes the sized font name back into the source XML node, so the caller's
                // document is changed by loading.
                node.Attributes["FontName"].Value = fontName;

                // Font
                FontRef fref = new FontRef(id, fontName, desc, csizes);
                if (!TryAdd(fref.Id, fref))
                {
                    Lanralin.Logger.WriteError("fail to add color id {0}", fref.Id);
                    continue;
                }
            }

            // check for correct index
            if (FontIndex > m_MaxSizeIndex)
                FontIndex = m_MaxSizeIndex;
        }

        /// <summary>
        /// Clamps the new index to 0..m_MaxSizeIndex. For example, index 1 with max 2: a delta of
        /// +3 gives 2 and a delta of -5 gives 0.
        /// </summary>
        public void ChangeFontIndex(int delta)
        {
            // change
            int setval = this.FontIndex + delta;
            if (setval < 0)
                setval = 0;
            if (setval > m_MaxSizeIndex)
                setval = m_MaxSizeIndex;

            // set
            this.FontIndex = setval;
        }

        /// <summary>
        /// A group counts only if it has a Name and at least one color or font entry.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !String.IsNullOrEmpty(Name) && Count > 0;
            }
        }

        /// <summary>
        /// Values without a leading "$" are returned unchanged, and so are unknown "$" keys. A
        /// known key such as "$Accent" returns its stored Value.
        /// </summary>
        public string GetColorName(string scolor)
        {
            // update case
            if (String.IsNullOrEmpty(scolor) || !scolor.StartsWith("$"))
                return scolor;

            string key = scolor;
            ResourceRef oref;
            if (!TryGetValue(key, out oref))
            {
                Lanralin.Logger.WriteVerbose("{0} color ref is missing", scolor);
                return scolor;
            }

            return oref.Value;
        }

        /// <summary>
        /// Takes the id with or without "$". It returns null if the key is missing or if the entry
        /// is not a ColorRef.
        /// </summary>
        public ColorRef GetColorRef(string colorRefId)
        {
            if (String.IsNullOrEmpty(colorRefId))
                return null;

            if (!colorRefId.StartsWith("$"))
                colorRefId = "$" + colorRefId;

            ResourceRef res;
            if (!TryGetValue(colorRefId, out res))
            {
                Lanralin.Logger.WriteVerbose("{0} color ref not found", colorRefId);
                return null;
            }

            return res as ColorRef;
        }

        /// <summary>
        /// Replaces the Value of an existing entry in place and returns true. It never adds a new
        /// key.
        /// </summary>
        public bool UpdateColorRef(string colorRefId, string scolor)
        {
            if (String.IsNullOrEmpty(colorRefId))
                return false;

            if (!colorRefId.StartsWith("$"))
                colorRefId = "$" + colorRefId;

            string key = colorRefId;
            ResourceRef oref;
            if (!TryGetValue(key, out oref))
            {
                Lanralin.Logger.WriteVerbose("{0} color ref is missing", colorRefId);
                return false;
            }

            // update value
            oref.Value = scolor;
            return true;
        }

        /// <summary>
        /// Font keys are used as given, without a "$" prefix. The group's current FontIndex is
        /// passed to FontRef.GetFont, so changing the index changes later results.
        /// </summary>
        public string GetFontName(string fontkind)
        {
            if (String.IsNullOrEmpty(fontkind))
                return null;

            string key = fontkind;
            ResourceRef oref;
            if (!TryGetValue(key, out oref))
            {
                Lanralin.Logger.WriteVerbose("{0} font kind is missing", fontkind);
                return null;
            }

            // to font ref
            FontRef font = oref as FontRef;
            if (font != null)
                return font.GetFont(this.FontIndex);

            return null;
        }

        /// <summary>
        /// A null or empty set counts as contained. Keys must match exactly, including any "$"
        /// prefix.
        /// </summary>
        public bool ContainsCssRefs(HashSet<string> crefs)
        {
            if (crefs == null || crefs.Count == 0)
                return true;

            foreach (var scref in crefs)
            {
                if (!ContainsKey(scref))
                    return false;
            }

            return true;
        }
    }// RefGroup

    /// <summary>
    /// ד-מ עבור פרטי ריפרנטים קבועים למערכת
    /// </summary>
    public class RefDictionary : ConcurrentDictionary<String, RefGroup>
    {
        public RefDictionary()
        {
        }

        /// <summary>
        /// Groups that are invalid or whose name is already present are skipped, so the first group
        /// with a given name wins. Clear does not reset DefaultGroup, so a default set by an
        /// earlier load stays unless this load finds a new one.
        /// </summary>
        public void LoadFromSkinXml(XmlDocument doc)
        {
            Clear();
            if (doc == null)
                return;

            XmlNodeList groups = doc.GetElementsByTagName("RefGroup");
            for (int i = 0; i < groups.Count; i++)
            {
                var node = groups[i];

                // load
                RefGroup rg = new RefGroup();
                rg.LoadFromXml(node);

                // add
                if (!rg.IsValid)
                    continue;

                // name check - duplicates
                if (ContainsKey(rg.Name))
                {
                    Lanralin.Logger.WriteVerbose("CoreRef group already {0} exist - ignore", rg.Name);
                    continue;
                }

                if (rg.Name == DefaultGroupName)
                    this.DefaultGroup = rg;

                // add valid groups
                if (!TryAdd(rg.Name, rg))
                {
                    Lanralin.Logger.WriteError("fail to add color id {0}", rg.Name);
                    continue;
                }
            }
        }

        // default group
        private RefGroup m_DefaultGroup = null;
        /// <summary>
        /// If no default group was loaded, the getter creates an empty RefGroup on first read.
        /// Lookups against it then miss.
        /// </summary>
        public RefGroup DefaultGroup
        {
            get
            {
                if (m_DefaultGroup == null)
                    m_DefaultGroup = new RefGroup();

                return m_DefaultGroup;
            }

            set
            {
                m_DefaultGroup = value;
            }
        }

        public static string DefaultGroupName
        {
            get { return "default"; }
        }

        /// <summary>
        /// An empty name returns DefaultGroup in both modes. An unknown name returns DefaultGroup
        /// when noUpdate is true and null when it is false. Otherwise the named group is returned.
        /// </summary>
        private RefGroup GetGroup(string group, bool noUpdate = true)
        {
            // default group
            RefGroup rg = null;

            // check by name
            if (String.IsNullOrEmpty(group) || (!TryGetValue(group, out rg) && noUpdate != false))
                return DefaultGroup;

            // exist
            if (TryGetValue(group, out rg))
                return rg;

            // update requested and there is no such value
            // we don't update default group!
            return null;
        }

        #region API
        // change the font size
        public void ChangeFontIndex(int delta, string group = null)
        {
            // A null group name applies the delta to every loaded group, working on a snapshot
            // array of the values. An empty string instead goes through GetGroup, which returns
            // the default group.
            if (group == null)
            {
                var arr = this.Values.ToArray();
                for (int i = 0; i < arr.Length; i++)
                {
                    var g = arr[i];
                    g.ChangeFontIndex(delta);
                }

                // done
                return;
            }

            // change group font
            InternalChangeFontIndex(delta, group);
        }

        /// <summary>
        /// Uses update mode, so an unknown group name changes nothing.
        /// </summary>
        public void InternalChangeFontIndex(int delta, string group)
        {
            var rgroup = GetGroup(group, false);
            if (rgroup == null)
                return;

            // change the group font
            rgroup.ChangeFontIndex(delta);
        }

        // update string by color ref string
        public string GetColorName(string scolor, string group = null)
        {
            // Read mode: an unknown name resolves against the default group, and GetGroup never
            // returns null here.
            var rgroup = GetGroup(group);
            if (rgroup == null)
                return scolor;

            return rgroup.GetColorName(scolor);
        }

        // get value by key
        public ColorRef GetColorRef(string colorRefId, string group = null)
        {
            var rgroup = GetGroup(group);
            if (rgroup == null)
                return null;

            return rgroup.GetColorRef(colorRefId);
        }

        public bool UpdateColorRef(string colorRefId, string scolor, string group = null)
        {
            // Update mode: an unknown group name returns false without touching the default group.
            var rgroup = GetGroup(group, false);
            if (rgroup == null)
                return false;

            return rgroup.UpdateColorRef(colorRefId, scolor);
        }

        // get font by group name
        public string GetFontName(string fontkind, string group = null)
        {
            var rgroup = GetGroup(group);
            if (rgroup == null)
                return null;

            return rgroup.GetFontName(fontkind);
        }

        /// <summary>
        /// Read mode, so an unknown group name checks the default group's keys.
        /// </summary>
        public bool ContainsCssRefs(HashSet<string> crefs, string group = null)
        {
            var rgroup = GetGroup(group);
            if (rgroup == null)
                return false;

            return rgroup.ContainsCssRefs(crefs);
        }
        #endregion

        #region sys defualts
        public static string NamePrefex { get { return "rgroup"; } }
        public static string TextPrefex { get { return "פרטי"; } }

        /// <summary>
        /// Matching "default" ignores case. Null or empty names are never system groups.
        /// </summary>
        public static bool IsSysRGroup(string group)
        {
            if (String.IsNullOrEmpty(group))
                return false;

            if (String.Compare(group, RefDictionary.DefaultGroupName, true) == 0)
                return true;

            if (group == (Lanralin.rx)(Lanralin.rx_i)"^sys_")
                return true;

            return false;
        }
        #endregion

        #region helper idx values
        /// <summary>
        /// Static, so the counter is shared by all RefDictionary instances and only ever grows.
        /// </summary>
        static int NextIdx = 1;
        /// <summary>
        /// Advances NextIdx until "rgroup" plus the number is not a key, then returns that number
        /// without reserving it. For example, with keys rgroup1 and rgroup2 and NextIdx 1, it
        /// returns 3, and keeps returning 3 until such a group is added.
        /// </summary>
        public int GetNextNewGroupIndex()
        {
            string result = NamePrefex + NextIdx;
            while (this.ContainsKey(result))
            {
                NextIdx++;
                result = NamePrefex + NextIdx;
            }

            // result value
            return NextIdx;
        }
        #endregion helper idx values

    }// RefGroups
}
