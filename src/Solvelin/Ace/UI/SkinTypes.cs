using System;
using System.Collections.Generic;
using System.Xml;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// What changed in the current skin; listeners repaint only what they need.
    /// </summary>
    [Flags]
    public enum SkinChangeKind
    {
        Color = 1,
        Colors = Color,
        Font = 2,
        Image = 4,
        All = Color | Font | Image,
    }

    /// <summary>
    /// What listeners beyond repainting should do after a skin change.
    /// </summary>
    [Flags]
    public enum SkinChangeTypeEnum
    {
        None = 0,
        /// <summary>Tool bars rebuild their items, e.g. because the images changed.</summary>
        RefreshTools = 1,
    }

    public delegate void SkinEventHandler(object sender, SkinEventArgs e);

    public class SkinEventArgs : EventArgs
    {
        /// <summary>
        /// Everything changed and no colour group is named; used to paint a window for the first time.
        /// </summary>
        public static readonly SkinEventArgs All = new SkinEventArgs(SkinChangeKind.All, null);

        public SkinEventArgs(SkinChangeKind changeKind, object data)
        {
            ChangeKind = changeKind;
            Data = data;
        }

        public SkinChangeKind ChangeKind { get; private set; }

        /// <summary>
        /// A change of images also asks for the tool bars to be rebuilt.
        /// </summary>
        public SkinChangeTypeEnum ChangeType
        {
            get { return (ChangeKind & SkinChangeKind.Image) != 0 ? SkinChangeTypeEnum.RefreshTools : SkinChangeTypeEnum.None; }
        }

        /// <summary>
        /// The colour reference group that changed (a string), or null for the whole skin.
        /// </summary>
        public object Data { get; private set; }
    }

    /// <summary>
    /// One row of the colour editor: a description, the ids of the colour references
    /// (without "$") for its text and background, and a sample text; or a header row.
    /// </summary>
    public class GuiLine
    {
        public bool IsHeader { get; set; }
        public string Description { get; set; }
        public string ForeColor { get; set; }
        public string BackColor { get; set; }
        public string Example { get; set; }
    }

    /// <summary>
    /// The rows of the colour editor, read from the skin:
    /// &lt;StyleGui&gt;&lt;Header Description=".."/&gt;&lt;GuiLine Description=".." ForeColor="id"
    /// BackColor="id" Example=".."/&gt;...&lt;/StyleGui&gt;. A skin without them has none, and the
    /// editor then lists the colour references themselves.
    /// </summary>
    public class StyleGui : List<GuiLine>
    {
        public void LoadFromSkinXml(XmlDocument doc)
        {
            Clear();
            if (doc == null || doc.DocumentElement == null)
                return;

            XmlNodeList nodes = doc.DocumentElement.SelectNodes("StyleGui/*");
            foreach (XmlNode n in nodes)
            {
                XmlElement e = n as XmlElement;
                if (e == null || (e.Name != "GuiLine" && e.Name != "Header"))
                    continue;

                GuiLine line = new GuiLine();
                line.IsHeader = e.Name == "Header";
                line.Description = e.GetAttribute("Description");
                line.ForeColor = Attr(e, "ForeColor");
                line.BackColor = Attr(e, "BackColor");
                line.Example = Attr(e, "Example");
                Add(line);
            }
        }

        static string Attr(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : null;
        }
    }
}
