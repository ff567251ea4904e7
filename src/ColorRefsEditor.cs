/*
 * Dialog for editing the colour references of a skin's reference groups, either for one
 * AceControlBase or for the whole skin. The constructor with arguments captures the saved skin
 * XML, the root node and the target object. Load then calls LoadAll, which fills the group combo
 * box through InitGroupsListControl and the owner-drawn list through SetColorRefGroupItems. Edits
 * from the colour picker, paste and font buttons write into the live XML nodes and the current
 * skin at once and raise skin-change notifications, so the target redraws while the dialog is
 * open. Choosing the new-group combo entry reloads the saved skin and clones a group, and the
 * shared m_ColorRefName field names the group every handler acts on.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Security;
using Lanralin;
using Lanralin.UI;
using Solvelin;
using Solvelin.UI;
#endregion

namespace Solvelin.Ace.UI
{
    public partial class ColorRefsEditor : MziForm
    {
        #region # class ComboGroupItem
        /// <summary>
        /// Combo box entry: Name is the RefGroup key used for lookups and comparisons, and Text is
        /// what the list shows through ToString.
        /// </summary>
        private class ComboGroupItem
        {
            public string Name;
            public string Text;
            public ComboGroupItem(string name, string text)
            {
                Name = name;
                Text = text;
            }
            public override string ToString()
            {
                return Text;
            }
        }
        #endregion

        #region # class HeaderGuiItem
        /// <summary>
        /// List row for headers. The first row built by FillGuiLineItems fills Column2 to Column4
        /// with column captions, while section headers set only Column1; DrawHeaderItem skips any
        /// column left null.
        /// </summary>
        private class HeaderGuiItem
        {
            public string Column1 { get; set; }
            public string Column2 { get; set; }
            public string Column3 { get; set; }
            public string Column4 { get; set; }

        }
        #endregion

        #region # class ColorGuiItem
        /// <summary>
        /// List row pairing one GuiLine with the ColorRef elements it names in the current group,
        /// for its fore and back colour. Either element may be null when the group lacks that id.
        /// </summary>
        private class ColorGuiItem
        {
            public ColorGuiItem()
            {
            }
            public ColorGuiItem(GuiLine gline, XmlElement fcE, XmlElement bcE)
            {
                GuiLine = gline;
                FCXmlElement = fcE;
                BCXmlElement = bcE;
            }
            public GuiLine GuiLine { get; set; }
            public XmlElement FCXmlElement { get; set; }
            public XmlElement BCXmlElement { get; set; }
            /// <summary>
            /// Set by DrawGuiLineItem each time the row is painted, and read by the double-click
            /// and context-menu handlers to tell which swatch the pointer is over. A row never
            /// painted keeps an empty rectangle, which contains no point.
            /// </summary>
            public Rectangle ForeColorBounds { get; set; }
            public Rectangle BackColorBounds { get; set; }
            //
            public ColorRef GetBackColorRef()
            {
                return GetXmlElementColorRef(BCXmlElement);
            }

            public ColorRef GetForeColorRef()
            {
                return GetXmlElementColorRef(FCXmlElement);
            }

            /// <summary>
            /// Reads the Id, Color and Description attributes into a new ColorRef, and any
            /// attribute that is missing stays null. A null node gives null rather than a ColorRef,
            /// which DrawGuiLineItem relies on to fall back to the other colour.
            /// </summary>
            public ColorRef GetXmlElementColorRef(XmlElement node)
            {
                if (node == null)
                    return null;
                string id = null;
                string val = null;
                string desc = null;
                foreach (XmlAttribute a in node.Attributes)
                {
                    if (a.Name == "Id")
                        id = a.Value;
                    else
                        if (a.Name == "Color")
                        val = a.Value;
                    else
                        if (a.Name == "Description")
                        desc = a.Value;
                }
                return new ColorRef(id, val, desc);
            }
        }
        #endregion

        #region # fields
        /// <summary>
        /// Sentinel combo entry. When it is selected, the group-change handler clones a new group
        /// instead of switching, and it is matched by its Name.
        /// </summary>
        private ComboGroupItem m_NewGroupItem = new ComboGroupItem("newgroup", "חדש...");
        private object m_ObjectControl;
        /// <summary>
        /// Non-null only when the edited object is an AceControlBase. Group selection, new groups
        /// and write protection of system groups all depend on this being set.
        /// </summary>
        private AceControlBase m_AceControl;
        private string m_OrgRefName;
        /// <summary>
        /// Skin XML captured by the caller. ReSetToOriginalValues reloads the current skin from it,
        /// dropping every edit made since.
        /// </summary>
        private string SavedSkin;
        private XmlNode m_SkinRoot;
        /// <summary>
        /// Name of the group the list shows and every edit writes to. LoadAll replaces an empty
        /// value with the default group name.
        /// </summary>
        private string m_ColorRefName;
        /// <summary>
        /// Set while LoadAll rebuilds the controls, so that the SelectedIndexChanged raised by
        /// assigning the combo's selection does not start loading again.
        /// </summary>
        private volatile bool onReload;
        /// <summary>
        /// ColorRef element the open colour picker targets. The double-click handler sets it, and
        /// it is read when the picker reports a new colour.
        /// </summary>
        private XmlElement doubleClickNode;
        #endregion

        #region # ctor
        //
        public ColorRefsEditor()
        {
            // InitializeComponent must run first because the handlers below attach to controls it
            // creates. ApplySkin runs after the menu exists, so the menu's colours are set as
            // well.
            InitializeComponent();
            webColorPicker1.SelectedColorChanged += new EventHandler(HandleSelectedColorChanged);
            m_ColorRefs.KeyDown += new KeyEventHandler(HandleKeyDown);
            m_ColorRefGroupsList.KeyDown += new KeyEventHandler(HandleKeyDown);
            CreateContextMenu();
            ApplySkin();
        }
        //
        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Alt+S in the list or in the group combo writes every non-default group out as
            // its own skin file.
            if (e.Control && e.Alt)
                if (e.KeyCode == Keys.S)
                {
                    // המרה אוטומטית של כל הסגנונות החדשים לקבצי סגנון
                    CreateAllSkins();
                }
        }

        /// <summary>
        /// For each RefGroup in the current skin document, passes its Name and Text, together with
        /// the root's Name attribute and the current skin's name, to CreateSkinFromRefGroup.
        /// </summary>
        private void CreateAllSkins()
        {
            XmlDocument doc = AceSkinManager.Instance.CurrentSkin.XmlDoc;
            XmlNodeList nodes = doc.SelectNodes("AceSkin/RefGroups/RefGroup");
            foreach (XmlNode n in nodes)
            {
                var ne = n as XmlElement;
                CreateSkinFromRefGroup(doc, ne.GetAttribute("Name"), ne.GetAttribute("Text"), (doc.SelectSingleNode("AceSkin") as XmlElement).GetAttribute("Name"), AceSkinManager.Instance.CurrentSkin.Name);
            }
        }

        /// <summary>
        /// Writes a copy of the document in which the chosen group becomes the default group and
        /// the old default takes the root's former name, so the file opens with that group as its
        /// main style. For example, a group with Name g2 and Text Blue is written under Skins as
        /// Blue.skin, and its root Name becomes g2. Only the clone is changed, so the source
        /// document stays as it was.
        /// </summary>
        private void CreateSkinFromRefGroup(XmlDocument doc, string name, string fileName, string defname, string defFileName)
        {
            // The default group is already the main style of the source skin, so no file is made
            // for it.
            if (name == "default")
            {
                return;
            }

            XmlDocument doc2 = doc.Clone() as XmlDocument;
            XmlElement r = doc2.SelectSingleNode("AceSkin") as XmlElement;
            XmlElement d = doc2.SelectSingleNode("AceSkin/RefGroups/RefGroup[@Name='default']") as XmlElement;
            XmlElement s = doc2.SelectSingleNode(string.Format("AceSkin/RefGroups/RefGroup[@Name='{0}']", name)) as XmlElement;
            r.SetAttribute("Name", name);
            s.SetAttribute("Name", "default");
            s.SetAttribute("Text", "ראשי");
            d.SetAttribute("Name", defname);
            d.SetAttribute("Text", defFileName);
            AceFile.Instance.TryWriteUserXmlFile(null, doc2, "Skins", fileName + ".skin");
        }
        #endregion

        #region # props
        /// <summary>
        /// Upper bound on the number of entries in the skin's ColorRefs. Once this is reached,
        /// InitGroupsListControl stops offering the new-group entry.
        /// </summary>
        public static int MaxRefGroups
        {
            get
            {
                return 100;
            }
        }
        #endregion

        #region # command line
        /// <summary>
        /// Captures the inputs and normalises the control's private group before Load runs, so
        /// m_OrgRefName holds what ReloadAll and ReSetToOriginalValues later restore.
        /// </summary>
        public ColorRefsEditor(XmlNode root, string savedSkin, object obj)
            : this()
        {
            SavedSkin = savedSkin;
            m_SkinRoot = root;
            m_ObjectControl = obj;
            m_AceControl = m_ObjectControl as AceControlBase;
            m_AllControlsChk.Visible = false;
            if (m_AceControl != null)
            {
                // A private group that no longer exists in the current skin is dropped, so the
                // control falls back to the default group.
                if (m_AceControl.PrivateColorRef != null)
                    if (!AceSkinManager.Instance.CurrentSkin.ColorRefs.ContainsKey(m_AceControl.PrivateColorRef))
                        m_AceControl.PrivateColorRef = null;
                // при обработке в SetColorRefGroupItems - иначе при переключиении в другую группу она одна останется
                if (m_AceControl.PrivateColorRef == RefDictionary.DefaultGroupName)
                    m_AceControl.PrivateColorRef = null;
                // Taken after the two resets above. A null value here means the control uses the
                // default group.
                m_OrgRefName = m_AceControl.PrivateColorRef;
                string s = m_AceControl.GetType().ToString() - (rx)".*\\." / "";
                // Shows the apply-to-all-windows check box only for control types in a fixed list.
                SetControlAllWindows(s);
            }
        }
        //
        private void SetControlAllWindows(string styleId)
        {
            // Uses a substring test on the comma-separated text, so the check box appears for any
            // styleId found anywhere inside it.
            string sAllWindowStyles = "Chart, FieldsGraphControl, YieldCurveControl";
            m_AllControlsChk.Visible = sAllWindowStyles.Contains(styleId);
        }
        //
        private void ApplySkin()
        {
            // Styles the dialog from the StyleEdit draw styles. The base style goes to the form
            // and the info label, the Styles sub-style to the list, and the Buttons sub-style to
            // all five buttons.
            string styleName = typeof(StyleEdit).Name;
            AceSkin Skin = AceSkinManager.Instance.CurrentSkin;
            //
            DrawStyle ds = Skin.GetDrawStyle(styleName);
            SizeF strHeight = this.CreateGraphics().MeasureString("W", ds.Font);
            // Row height follows the height of a measured W in the base font but never drops below
            // 15 pixels. For example, a font whose W measures 18 pixels high gives rows of 18.
            m_ColorRefs.ItemHeight = Math.Max((int)strHeight.Height, 15);
            ApplySkin(this, ds);
            ApplySkin(m_InfoLabel, ds);
            //
            ds = Skin.GetDrawStyle(styleName, null, null, null, "Styles");
            ApplySkin(m_ColorRefs, ds);
            //
            ds = Skin.GetDrawStyle(styleName, null, null, null, "Buttons");
            m_CancelBtn.ForeColor =
                m_OkBtn.ForeColor =
                m_AdvanceBtn.ForeColor =
                m_FontInc.ForeColor =
                m_FontDis.ForeColor =
                ds.ForeColor;
            m_CancelBtn.BackColor =
                m_OkBtn.BackColor =
                m_AdvanceBtn.BackColor =
                m_FontInc.BackColor =
                m_FontDis.BackColor =
                ds.BackColor;
            m_CancelBtn.Font =
                m_OkBtn.Font =
                m_AdvanceBtn.Font =
                m_FontInc.Font =
                m_FontDis.Font =
                ds.Font;
            // Called again on every re-skin, so the context menu follows colour changes in the
            // menu manager.
            SetMenuColors();
        }
        //
        private void ApplySkin(Control c, DrawStyle ds)
        {
            c.ForeColor = ds.ForeColor;
            c.BackColor = ds.BackColor;
            c.Font = ds.Font;
        }
        #endregion

        #region # Form events

        private void ColorRefsEditor_Load(object sender, EventArgs e)
        {
            LoadAll(m_OrgRefName, false);
        }

        //
        private void LoadAll(string baseRefName, bool cloneNew)
        {
            // Rebuilds both the group combo and the item list. When cloneNew is true, the group
            // shown until now, or baseRefName if none was shown, is cloned into a new group before
            // the combo is filled. The guard returns at once if a load is already running.
            if (onReload)
                return;
            try
            {
                onReload = true;
                m_ColorRefs.Items.Clear();
                if (m_SkinRoot == null)
                    return;
                //
                string currentColorRefName = m_ColorRefName;
                if (string.IsNullOrEmpty(currentColorRefName))
                    currentColorRefName = baseRefName;
                m_ColorRefName = baseRefName;
                if (string.IsNullOrEmpty(m_ColorRefName))
                    m_ColorRefName = RefDictionary.DefaultGroupName;
                bool bReApplySkin = false;
                XmlNode newXmlGroup = null;
                if (cloneNew)
                {
                    newXmlGroup = CreateNewColorRefGroup(currentColorRefName);
                }
                InitGroupsListControl(newXmlGroup);
                SetColorRefGroupItems(m_ColorRefName);

                if (bReApplySkin && m_AceControl != null)
                    m_AceControl.ApplySkin();
            }
            finally
            {
                // Cleared in finally, so that an early return such as a missing skin root does not
                // leave later selection changes ignored.
                onReload = false;
            }
        }

        /// <summary>
        /// Always reloads the saved skin first, so unsaved edits in any group are dropped before
        /// the new group is cloned from the reloaded XML. If the group being cloned exists only in
        /// the dropped edits, CloneGroup finds nothing and no group is added.
        /// </summary>
        private void ReloadAll(bool newGroup)
        {
            string groupName = m_OrgRefName;
            ReSetToOriginalValues();
            LoadAll(groupName, newGroup);
        }

        #endregion

        #region # ReSetToOriginalValues

        /// <summary>
        /// Replaces the live skin with the saved XML and re-reads the root from the new document,
        /// since nodes held from the old document no longer belong to the skin. The control goes
        /// back to its original private group.
        /// </summary>
        private void ReSetToOriginalValues()
        {
            AceSkinManager.Instance.CurrentSkin.LoadXml(this.SavedSkin);
            m_SkinRoot = AceSkinManager.Instance.CurrentSkin.XmlDoc.DocumentElement;
            if (m_AceControl != null)
                m_AceControl.PrivateColorRef = m_OrgRefName;
        }
        #endregion

        #region # group list

        /// <summary>
        /// Fills the group combo from every RefGroup in the document and selects the current group.
        /// When newXmlGroup is set, the new group itself is left out of the list and the sentinel
        /// entry is selected instead, with the name box showing the group's text for editing.
        /// </summary>
        private void InitGroupsListControl(XmlNode newXmlGroup)
        {
            bool bNewGroup = newXmlGroup != null;
            m_ColorRefGroupsList.Items.Clear();
            if (m_SkinRoot == null)
                return;
            //
            m_NewGroupText.Visible = m_NewGroupLabel.Visible = false;
            // Clears the link to a previous clone, so the name box cannot rename it after this
            // reload.
            m_NewGroupText.Tag = null;

            // The path starts from the root's parent, so it finds RefGroup elements anywhere in
            // the document.
            XmlNodeList nodes = m_SkinRoot.SelectNodes("..//RefGroup");
            //
            ComboGroupItem itFound = null;
            ComboGroupItem defaultFound = null;

            foreach (XmlNode n in nodes)
            {
                string _name = null;
                string _text = null;
                if (n.Attributes["Name"] != null)
                    _name = n.Attributes["Name"].Value;
                if (n.Attributes["Text"] != null)
                    _text = n.Attributes["Text"].Value;
                else
                    _text = _name;

                if (_name != null)
                {
                    bool bVisible = true;
                    //
                    if (n.Attributes["Visible"] == null || !bool.TryParse(n.Attributes["Visible"].Value, out bVisible) || bVisible)
                    {
                        ComboGroupItem item = new ComboGroupItem(_name, _text);
                        if (item.Name == RefDictionary.DefaultGroupName)
                            defaultFound = item;
                        if (item.Name == m_ColorRefName)
                        {
                            itFound = item;
                            if (!bNewGroup)
                                AddGroupItem(item);
                        }
                        else
                            AddGroupItem(item);
                    }
                }
            }
            // With no listed group there is nothing to edit, so the dialog shows a message and
            // closes.
            if (m_ColorRefGroupsList.Items.Count == 0)
            {
                AceMessageBox.Show(this.Text, "לא ניתן לערוך סגנון ישן");
                this.Close();
                return;
            }

            // The new-group entry is offered only for a single control, and only while fewer than
            // MaxRefGroups colour references exist.
            if (m_AceControl != null)
                if (AceSkinManager.Instance.CurrentSkin.ColorRefs.Count < MaxRefGroups)
                    AddGroupItem(m_NewGroupItem);
            //
            if (itFound == null)
            {
                if (defaultFound != null)
                    itFound = defaultFound;
                else
                    itFound = m_ColorRefGroupsList.Items[0] as ComboGroupItem;
                if (m_AceControl != null)
                    m_AceControl.PrivateColorRef = itFound.Name;
                m_ColorRefName = itFound.Name;
            }

            else
                if (bNewGroup)
                {
                    m_NewGroupText.Text = itFound.Text;
                    m_NewGroupText.Tag = newXmlGroup;
                    itFound = m_NewGroupItem;
                    m_NewGroupText.Visible = m_NewGroupLabel.Visible = true;
                }

            // Assigning the selection raises SelectedIndexChanged, which the guard in LoadAll
            // suppresses. The group combo and its label are hidden when the whole skin is being
            // edited.
            m_ColorRefGroupsList.SelectedItem = itFound;
            label1.Visible = m_ColorRefGroupsList.Visible = m_AceControl != null;
        }
        //
        private void AddGroupItem(ComboGroupItem item)
        {
            // The default group is always put first, whatever its position in the XML.
            if (item.Name == "default")
            {
                m_ColorRefGroupsList.Items.Insert(0, item);
            }
            else
            {
                m_ColorRefGroupsList.Items.Add(item);
            }
        }
        #endregion

        #region # item list

        /// <summary>
        /// Looks up the ColorRef elements with the line's fore and back ids among the group's
        /// direct children. An id with no match leaves that element null.
        /// </summary>
        private ColorGuiItem CreateColorGuiItem(XmlNode gnode, GuiLine gline)
        {
            ColorGuiItem ci = new ColorGuiItem();
            ci.GuiLine = gline;
            if (gline.BackColor != null)
                ci.BCXmlElement = gnode.SelectSingleNode("./ColorRef[@Id='" + gline.BackColor + "']") as XmlElement;
            if (gline.ForeColor != null)
                ci.FCXmlElement = gnode.SelectSingleNode("./ColorRef[@Id='" + gline.ForeColor + "']") as XmlElement;
            return ci;
        }

        /// <summary>
        /// For a single control, keeps only rows whose back or fore id appears as $id in the
        /// control's style XML. A section header is kept only if at least one kept row follows it
        /// before the next header. For example, H1, A (used), B (unused), H2, C (unused) gives H1,
        /// A. Without a control every row is returned, and when neither the control's style nor the
        /// FastGrid style is found the result is empty.
        /// </summary>
        private List<object> CleanGuiLineItems(List<object> all)
        {
            List<object> res = new List<object>();
            if (all == null || all.Count == 0)
                return res;
            if (m_AceControl == null)
                return all;
            // отсечь общие элементы группы которые не используются в элементе управления

            // по m_AceControl определить стиль окна
            string styleId = m_AceControl.GetType().ToString() - (rx)".*\\." / "";
            XmlNode styleControl = AceSkinManager.Instance.CurrentSkin.XmlDoc.SelectSingleNode("//Control[@Name='" + styleId + "']");
            if (styleControl == null)
            {
                styleId = "FastGrid";
                styleControl = AceSkinManager.Instance.CurrentSkin.XmlDoc.SelectSingleNode("//Control[@Name='" + styleId + "']");
                if (styleControl == null)
                    return res;
            }
            // если идентификатор элемента находиться в СтильКонтрола ($имяид), значит, он исп
            string styleControlString = styleControl.OuterXml;
            //
            // добавляем только заголовки записей которые нужны
            object temphGli = null;
            //
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i] is HeaderGuiItem)
                {
                    temphGli = all[i];
                    continue;
                }
                ColorGuiItem cgli = all[i] as ColorGuiItem;
                if (cgli == null)
                    continue;
                // Rows with no colour elements in this group have nothing to show or edit.
                if (cgli.FCXmlElement == null && cgli.BCXmlElement == null)
                    continue;

                bool check = false;
                check = !string.IsNullOrEmpty(cgli.GuiLine.BackColor) && styleControlString.Contains("$" + cgli.GuiLine.BackColor);
                check = check || (!string.IsNullOrEmpty(cgli.GuiLine.ForeColor) && styleControlString.Contains("$" + cgli.GuiLine.ForeColor));
                if (!check)
                    continue;

                // если есть временный заголовок - добавим его
                if (temphGli != null)
                {
                    res.Add(temphGli);
                    temphGli = null;
                }
                res.Add(cgli);
            }
            return res;
        }

        /// <summary>
        /// Builds the column-style list. The caption header is always added at index 0, which
        /// DrawHeaderItem draws in the plain style, and the filtered section headers and rows
        /// follow it.
        /// </summary>
        private void FillGuiLineItems(XmlNode gnode)
        {
            m_ColorRefs.Items.Clear();
            StyleGui stg = AceSkinManager.Instance.CurrentSkin.StyleGuiLines;
            List<object> allItems = new List<object>();
            for (int i = 0; i < stg.Count; i++)
            {
                if (stg[i].IsHeader)
                {
                    HeaderGuiItem h = new HeaderGuiItem();
                    h.Column1 = stg[i].Description;
                    allItems.Add(h);
                    continue;
                }
                ColorGuiItem ci = CreateColorGuiItem(gnode, stg[i]);
                if (ci != null)
                    allItems.Add(ci);
            }
            //
            HeaderGuiItem hh = new HeaderGuiItem();
            hh.Column1 = "";
            hh.Column2 = "גופן";
            hh.Column3 = "רקע";
            hh.Column4 = "דוגמא";
            m_ColorRefs.Items.Add(hh);

            allItems = CleanGuiLineItems(allItems);
            m_ColorRefs.Items.AddRange(allItems.ToArray());
        }

        /// <summary>
        /// Fallback list used when the skin defines no GUI lines: every ColorRef child of the group
        /// is shown as a raw XmlElement row.
        /// </summary>
        private void FillColRefItems(XmlNode gnode)
        {
            m_ColorRefs.Items.Clear();
            XmlNodeList nodes = gnode.SelectNodes("ColorRef");
            if (nodes.Count == 0)
                return;
            //
            List<XmlElement> elements = new List<XmlElement>();
            foreach (XmlNode n in nodes)
            {
                XmlElement en = n as XmlElement;
                if (en.Name != "ColorRef")
                    continue;
                if (en == null)
                    continue;
                elements.Add(en);
            }
            m_ColorRefs.Items.AddRange(elements.ToArray());
        }
        //
        private void SetColorRefGroupItems(string groupName)
        {
            // Chooses the column layout when the skin has GUI lines and the plain ColorRef list
            // otherwise. It then updates the hint and font controls for whether this group may be
            // edited. If the group isn't in the XML, the list stays empty.
            m_ColorRefs.Items.Clear();
            string s = ".//RefGroup[@Name='" + groupName + "']";
            XmlNode gnode = m_SkinRoot.SelectSingleNode(s);
            if (gnode == null)
                return;
            //
            if (AceSkinManager.Instance.CurrentSkin.StyleGuiLines.Count > 0)
                FillGuiLineItems(gnode);
            else
                FillColRefItems(gnode);
            SetInfoLabelText();
            SetFontControlsState();
        }
        //
        private void SetInfoLabelText()
        {
            // The double-click hint is replaced by instructions for editing the main style when
            // the group is write-protected.
            string text = @"לחץ דאבל קליק לשינוי צבע";
            if (!AllowChangeGroup(m_ColorRefName))
            {
                text = "לשינוי הסגנון הראשי פתח תפריט -> סגנון -> עריכה";
            }
            m_InfoLabel.Text = text;
        }
        //
        private void SetFontControlsState()
        {
            // The font size controls are shown only for groups that may be changed.
            m_FontSize.Visible = label2.Visible = m_FontDis.Visible = m_FontInc.Visible = AllowChangeGroup(m_ColorRefName);
            SetFontSizeLabel();
        }
        //
        private void SetFontSizeLabel()
        {
            // Reads the font stored under the default key in the current group. With no font
            // stored, the system default font's size is shown in place of the designer's
            // placeholder.
            string fname = AceSkinManager.Instance.CurrentSkin.ColorRefs.GetFontName("default", m_ColorRefName);
            Font f = fname == null ? SystemFonts.DefaultFont : Conv.str2font(fname);
            m_FontSize.Text = string.Format("{0}", f.Size);
        }
        #endregion

        #region # group list event
        /// <summary>
        /// Ignored during LoadAll. Selecting the sentinel starts ReloadAll(true); any other entry
        /// points the control at that group, re-skins it at once and refills the list.
        /// </summary>
        private void m_ColorRefGroupsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (onReload)
                return;
            ComboGroupItem item = m_ColorRefGroupsList.SelectedItem as ComboGroupItem;
            if (item == null)
                return;
            // The name box belongs only to a freshly cloned group, so it is hidden whatever is
            // chosen.
            m_NewGroupText.Visible = m_NewGroupLabel.Visible = false;
            if (item.Name == m_NewGroupItem.Name)
            {
                ReloadAll(true);
                return;
            }
            //
            m_ColorRefName = item.Name;
            if (m_AceControl != null)
            {
                m_AceControl.PrivateColorRef = m_ColorRefName;
                m_AceControl.ApplySkin();
            }
            SetColorRefGroupItems(m_ColorRefName);
        }
        #endregion

        #region # CreateNewColorRefGroup
        /// <summary>
        /// Returns a deep copy of the named group, not yet attached, with a fresh Name built from
        /// the skin's next new-group index. Its Text is the text prefix, a space and the index (for
        /// example 7), unless the name box holds text. Returns null if the source group is missing,
        /// and a null name means the default group.
        /// </summary>
        private XmlNode CloneGroup(string groupName)
        {
            if (groupName == null)
                groupName = RefDictionary.DefaultGroupName;
            string s = ".//RefGroup[@Name='" + groupName + "']";
            XmlNode gnode = m_SkinRoot.SelectSingleNode(s);
            if (gnode == null)
                return null;
            int nextGroupIndex = AceSkinManager.Instance.CurrentSkin.ColorRefs.GetNextNewGroupIndex();
            string newRefGroupName = RefDictionary.NamePrefex + nextGroupIndex.ToString();
            string newRefGroupText = RefDictionary.TextPrefex + " " + nextGroupIndex.ToString();
            if (!string.IsNullOrEmpty(m_NewGroupText.Text))
                newRefGroupText = m_NewGroupText.Text;
            XmlNode cloned = gnode.CloneNode(true);
            // The source was found by its Name attribute, so the copy always has one to overwrite.
            cloned.Attributes["Name"].Value = newRefGroupName;
            if (cloned.Attributes["Text"] == null)
                (cloned as XmlElement).SetAttribute("Text", newRefGroupText);
            else
                cloned.Attributes["Text"].Value = newRefGroupText;
            return cloned;
        }
        //
        private XmlNode CreateNewColorRefGroup(string baseRefName)
        {
            // New groups are made only for a single control. The clone is appended under RefGroups
            // and the control is switched to it. After that, the skin's reference data is reloaded
            // and the CSS for the group is created, in that order.
            if (m_AceControl == null)
                return null;
            string baseGroupName = baseRefName == null ? RefDictionary.DefaultGroupName : baseRefName;
            XmlNode newXmlGroup = CloneGroup(baseGroupName);
            if (newXmlGroup != null)
            {
                XmlNode n = m_SkinRoot.SelectSingleNode("RefGroups");
                if (n != null)
                    n.AppendChild(newXmlGroup);
                m_ColorRefName = newXmlGroup.Attributes["Name"].Value;
                m_AceControl.PrivateColorRef = m_ColorRefName;
                AceSkinManager.Instance.CurrentSkin.ReLoadColorRefs();
                AceSkinManager.Instance.CurrentSkin.CreateRefGroupCssFile(m_ColorRefName);
                return newXmlGroup;
            }

            return null;
        }
        #endregion

        #region # ok, cancel
        /// <summary>
        /// Only sets the result and closes. No skin state is restored here.
        /// </summary>
        private void m_CancelBtn_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        //
        private void m_OkBtn_Click(object sender, EventArgs e)
        {
            // Copies colours into the default group only when the check box is both offered for
            // this control type and ticked.
            if (m_AllControlsChk.Visible && m_AllControlsChk.Checked)
            {
                SetGroupColorToDefaultGroup();
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        #endregion

        #region # рисование

        /// <summary>
        /// Plain-list row: the right half shows the description right-to-left with 10 pixels
        /// trimmed, and the left half shows a swatch of the colour. With a 340-pixel row, w is 170,
        /// the text goes in X 170 to 330 and the swatch spans X 0 to 170. The swatch's outer frame
        /// is gray for a write-protected group and black otherwise, with a white frame 1 pixel
        /// inside it.
        /// </summary>
        private void DrawColorRefItem(XmlElement node, DrawItemEventArgs e)
        {
            if (node == null)
                return;
            string id = null;
            string val = null;
            string desc = null;
            foreach (XmlAttribute a in node.Attributes)
            {
                if (a.Name == "Id")
                    id = a.Value;
                else
                    if (a.Name == "Color")
                    val = a.Value;
                else
                    if (a.Name == "Description")
                    desc = a.Value;
            }

            ColorRef cr = new ColorRef(id, val, desc);
            string colorDescriptionText = cr.Dictription;
            StringFormat strformat = new StringFormat(StringFormatFlags.DirectionRightToLeft);

            Rectangle rect = e.Bounds;
            int w = e.Bounds.Width / 2;
            // One pixel less height keeps the frame off the next row.
            rect.Height--;
            rect.X += w;
            rect.Width -= w;
            e.Graphics.FillRectangle(new SolidBrush(e.BackColor), e.Bounds);
            e.Graphics.DrawString(colorDescriptionText, e.Font, new SolidBrush(e.ForeColor), new Rectangle(rect.X, rect.Y, rect.Width - 10, rect.Height), strformat);
            //
            DrawStyle ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);
            rect.Width = w;
            rect.X -= w;
            Brush cb = new SolidBrush(cr.RealColor);
            e.Graphics.FillRectangle(cb, rect);
            if (!AllowChangeGroup(m_ColorRefName))
                e.Graphics.DrawRectangle(new Pen(Color.Gray), rect);
            else
                e.Graphics.DrawRectangle(new Pen(Color.Black), rect);
            rect.X += 1;
            rect.Y += 1;
            rect.Width -= 2;
            rect.Height -= 2;
            e.Graphics.DrawRectangle(new Pen(Color.White), rect);
        }

        //
        private Rectangle GetGuiLineDrawRectangle(DrawItemEventArgs e, int index)
        {
            // Splits a row into four columns. Index 0 is the right half, used for the description,
            // and the left half holds the fore swatch, back swatch and example from right to left
            // with 1-pixel gaps. For a 340-pixel row, w is 170 and kw is (170 - 3) / 4 = 41, so
            // fore spans X 128 to 169, back X 86 to 127 and the example X 0 to 85. Indexes 1 to 3
            // set X from 0 rather than from the row's X, and any other index returns the whole
            // row.
            Rectangle r = e.Bounds;
            int w = e.Bounds.Width / 2; // половина ширины строки
            int dx = 1; // дельта
            int kw = (w - 3 * dx) / 4; // ширина одной из 4х колонок (в правой половине)
            switch (index)
            {
                case 0: // описание - 1я колонка
                    r.X += w;
                    r.Width -= w;
                    return r;
                case 1: // цвет фонта - 2я колонка
                    r.Width = kw;
                    r.X = w - (dx + r.Width);
                    return r;
                case 2: // цвет фона - 3я колонка
                    r.Width = kw;
                    r.X = w - 2 * (dx + r.Width);
                    return r;
                case 3: // пример в оставшейся (4я) колонке
                    r.X = 0;
                    r.Width = w - dx - 2 * (kw + dx) - r.X;
                    return r;
            }
            return e.Bounds;
        }
        //
        private void DrawGuiLineItem(ColorGuiItem guiitem, DrawItemEventArgs e)
        {
            // строка с описанием
            string colorDescriptionText = guiitem.GuiLine.Description;
            // Paints a column row and records the swatch rectangles in the item for hit testing. A
            // missing fore or back ColorRef borrows the other, so a row with only a back colour
            // shows that colour in both swatches. With neither present, only the description is
            // drawn.
            StringFormat strformat = new StringFormat(StringFormatFlags.DirectionRightToLeft);

            Rectangle rect = e.Bounds;
            rect.Height--;
            rect.Y++;
            using (Brush bg = new SolidBrush(e.BackColor))
                e.Graphics.FillRectangle(bg, e.Bounds);
            rect = GetGuiLineDrawRectangle(e, 0);
            using (Brush fg = new SolidBrush(e.ForeColor))
                e.Graphics.DrawString(colorDescriptionText, e.Font, fg, new Rectangle(rect.X, rect.Y, rect.Width - 10, rect.Height), strformat);
            //
            DrawStyle ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(this);
            ColorRef crBack = guiitem.GetBackColorRef();
            ColorRef crFore = guiitem.GetForeColorRef();
            if (crBack == null)
                crBack = crFore;
            if (crFore == null)
                crFore = crBack;
            if (crFore == null && crBack == null)
                return;
            Color gray = Color.Gray;
            Pen grayPen = new Pen(gray);
            // ColorFore
            rect = GetGuiLineDrawRectangle(e, 1);
            // Stored bounds are in list-client coordinates. The handlers convert them to screen
            // coordinates before comparing them with the pointer.
            guiitem.ForeColorBounds = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            Brush b = new SolidBrush(crFore.RealColor);
            e.Graphics.FillRectangle(b, rect);
            b.Dispose();
            e.Graphics.DrawLine(grayPen, rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height - 1); // правая граница
            // ColorBack
            rect = GetGuiLineDrawRectangle(e, 2);
            guiitem.BackColorBounds = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
            b = new SolidBrush(crBack.RealColor);
            e.Graphics.FillRectangle(b, rect);
            b.Dispose();
            e.Graphics.DrawLine(grayPen, rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height - 1); // правая граница
            // Example
            rect = GetGuiLineDrawRectangle(e, 3);
            // The example cell shows the line's sample text in the fore colour over the back
            // colour.
            b = new SolidBrush(crBack.RealColor);
            e.Graphics.FillRectangle(b, rect);
            b.Dispose();
            using (Brush exampleBrush = new SolidBrush(crFore.RealColor))
                e.Graphics.DrawString(guiitem.GuiLine.Example, e.Font, exampleBrush, rect, strformat);
            e.Graphics.DrawLine(grayPen, rect.X + rect.Width, rect.Y, rect.X + rect.Width, rect.Y + rect.Height - 1); // правая граница
            // нижняя граница
            rect = e.Bounds;
            rect = new Rectangle(rect.X, e.Bounds.Y, e.Bounds.Width / 2, e.Bounds.Height);
            e.Graphics.DrawLine(grayPen, e.Bounds.X, e.Bounds.Y + e.Bounds.Height - 1, e.Bounds.X + e.Bounds.Width, e.Bounds.Y + e.Bounds.Height - 1);
            grayPen.Dispose();
        }
        //
        private void DrawHeaderItem(HeaderGuiItem hgi, DrawItemEventArgs e)
        {
            // Index 0 is the caption row from FillGuiLineItems: it uses the StyleEdit type style
            // with the list's font and draws no frames. Later headers use the Header sub-style and
            // its font, and frame each non-null caption cell.
            bool first = e.Index == 0;
            Type tyStyleEdit = typeof(StyleEdit);
            DrawStyle ds;
            Font ft = e.Font;
            if (first)
            {
                ds = AceSkinManager.Instance.CurrentSkin.TypeGetDrawStyle(tyStyleEdit, null);
            }
            else
            {
                ds = AceSkinManager.Instance.CurrentSkin.GetDrawStyle(tyStyleEdit.Name, null, null, null, "Header");
                ft = ds.Font;
            }
            //
            StringFormat strformat = new StringFormat(StringFormatFlags.DirectionRightToLeft);
            Rectangle rect = e.Bounds;
            rect.Height--;
            rect = GetGuiLineDrawRectangle(e, 0);
            using (Brush bg = new SolidBrush(ds.BackColor))
                e.Graphics.FillRectangle(bg, e.Bounds);
            Brush fore = new SolidBrush(ds.ForeColor);
            Pen framePen = new Pen(ds.ForeColor);
            e.Graphics.DrawString(hgi.Column1, ft, fore, new Rectangle(rect.X, rect.Y, rect.Width - 10, rect.Height),
                strformat);
            //
            StringFormat strformatC = new StringFormat();
            strformatC.Alignment = StringAlignment.Center;
            if (hgi.Column2 != null)
            {
                rect = GetGuiLineDrawRectangle(e, 1);
                e.Graphics.DrawString(hgi.Column2, ft, fore, rect, strformatC);
                if (!first)
                    e.Graphics.DrawRectangle(framePen, rect);
            }
            if (hgi.Column3 != null)
            {
                rect = GetGuiLineDrawRectangle(e, 2);
                e.Graphics.DrawString(hgi.Column3, ft, fore, rect, strformatC);
                if (!first)
                    e.Graphics.DrawRectangle(framePen, rect);
            }
            if (hgi.Column4 != null)
            {
                rect = GetGuiLineDrawRectangle(e, 3);
                e.Graphics.DrawString(hgi.Column4, ft, fore, rect, strformatC);
                if (!first)
                    e.Graphics.DrawRectangle(framePen, rect);
            }
            // нижняя граница
            using (Pen grayPen = new Pen(Color.Gray))
                e.Graphics.DrawLine(grayPen, e.Bounds.X, e.Bounds.Y + e.Bounds.Height - 1, e.Bounds.X + e.Bounds.Width, e.Bounds.Y + e.Bounds.Height - 1);
            fore.Dispose();
            framePen.Dispose();
        }
        //
        private void m_ColorRefs_DrawItem(object sender, DrawItemEventArgs e)
        {
            // A negative index comes when there is nothing to draw. Otherwise the row's type picks
            // the painter: a header, a GUI-line row or a raw ColorRef element from the plain list.
            if (e.Index < 0)
                return;

            //
            if (m_ColorRefs.Items[e.Index] is HeaderGuiItem)
            {
                DrawHeaderItem(m_ColorRefs.Items[e.Index] as HeaderGuiItem, e);
                return;
            }

            //
            ColorGuiItem guiitem = m_ColorRefs.Items[e.Index] as ColorGuiItem;
            if (guiitem != null)
            {
                DrawGuiLineItem(guiitem, e);
                return;
            }
            //
            XmlElement node = m_ColorRefs.Items[e.Index] as XmlElement;
            if (node != null)
            {
                DrawColorRefItem(node, e);
                return;
            }
        }

        //
        private void ColorRefsEditor_Resize(object sender, EventArgs e)
        {
            // Rows are laid out in halves of the list's width, so a resize needs every row
            // repainted.
            m_ColorRefs.Refresh();
        }

        //
        private bool AllowChangeGroup(string group)
        {
            // Editing is allowed for the whole skin, or, for a control, only when
            // RefDictionary.IsSysRGroup does not mark the group as a system group.
            return m_AceControl == null || !RefDictionary.IsSysRGroup(group);
        }

        //
        private void m_ColorRefs_MouseDown(object sender, MouseEventArgs e)
        {
            // Right-click first selects the row under the pointer, because OnBeforShowMenu reads
            // the selected index to find its target.
            if (e.Button != MouseButtons.Right)
                return;
            int i = m_ColorRefs.IndexFromPoint(e.Location);
            if (i < 0 || i >= m_ColorRefs.Items.Count)
                return;
            m_ColorRefs.SelectedIndex = i;
            if (m_Menu != null)
            {
                OnBeforShowMenu();
                Point pos = Control.MousePosition;
                // The menu is positioned relative to the form, so the screen position is converted
                // to form coordinates.
                pos = PointToClient(pos);
                m_Menu.Show(this, pos);
            }
        }

        //
        private void m_ColorRefs_DoubleClick(object sender, EventArgs e)
        {
            // Header rows carry no colour and are ignored.
            if (m_ColorRefs.SelectedIndex == -1)
                return;
            // заголовок
            if (m_ColorRefs.Items[m_ColorRefs.SelectedIndex] is HeaderGuiItem)
                return;

            if (!AllowChangeGroup(m_ColorRefName))
            {
                string s = "החלון שייך לסגנון הראשי. \r\nלשינוי הסגנון הראשי פתח תפריט ראשי -> סגנון -> עריכה" +
                    "\r\nלשינוי סגנון לחלון זה בחר בתת-סגנון \"חדש\"";
                AceMessageBox.Show("סגנון", s);
                return;
            }
            doubleClickNode = null;
            // в этом случае настройкы берем из колонок а не из узлов XML
            ColorGuiItem guiitem = m_ColorRefs.Items[m_ColorRefs.SelectedIndex] as ColorGuiItem;
            // For a column row, the target depends on which swatch the pointer is over, and the
            // fore swatch is checked last. A double-click outside both swatches leaves no target,
            // so nothing opens.
            if (guiitem != null)
            {
                Rectangle bounds = guiitem.BackColorBounds;
                Rectangle screen = m_ColorRefs.RectangleToScreen(guiitem.BackColorBounds);
                if (screen.Contains(Cursor.Position))
                    doubleClickNode = guiitem.BCXmlElement;
                bounds = guiitem.ForeColorBounds;
                screen = m_ColorRefs.RectangleToScreen(guiitem.ForeColorBounds);
                if (screen.Contains(Cursor.Position))
                    doubleClickNode = guiitem.FCXmlElement;
            }
            else
            {
                doubleClickNode = m_ColorRefs.Items[m_ColorRefs.SelectedIndex] as XmlElement;
            }
            if (doubleClickNode == null)
                return;
            if (doubleClickNode.Name != "ColorRef")
                return;
            // Reads the colour through the skin by id and group rather than from the element. If
            // the skin has no such reference, it logs and stops.
            ColorRef cr = AceSkinManager.Instance.CurrentSkin.GetColorRef(doubleClickNode.Attributes["Id"].Value, m_ColorRefName);
            if (cr == null)
            {
                Logger.WriteError("Fail to get ColorRef {0}", doubleClickNode.Attributes["Id"].Value);
                return;
            }
            webColorPicker1.Color = cr.RealColor;
            // The picker opens centred horizontally on the pointer, using its preferred width, and
            // 8 pixels above it.
            webColorPicker1.Show(Cursor.Position.X - WebColorPicker.PreferredWidth / 2, Cursor.Position.Y - 8);
            // иначе не фокусируется
            Form f = ((ContainerControl)webColorPicker1).ParentForm;
            f.TopMost = true;
        }

        //
        void HandleSelectedColorChanged(object sender, EventArgs e)
        {
            // Writes the picked colour, in its TypeConverter text form, to both the XML element
            // and the skin's reference. It then announces a colour change, naming the group or
            // null for the default group, and re-skins the dialog. A prior double-click must have
            // set the target.
            if (doubleClickNode == null)
            {
                Logger.WriteError("Color Picker HandleSelectedColorChanged: node is null");
                return;
            }
            Color c = webColorPicker1.Color;
            TypeConverter conv = TypeDescriptor.GetConverter(typeof(Color));
            string val = conv.ConvertToString(c);
            doubleClickNode.Attributes["Color"].Value = val;
            AceSkinManager.Instance.CurrentSkin.SetColorRef(doubleClickNode.Attributes["Id"].Value, val, m_ColorRefName);
            AceSkinManager.Instance.OnCurrentSkinChanged(SkinChangeKind.Color, m_ColorRefName == RefDictionary.DefaultGroupName ? null : m_ColorRefName);
            ApplySkin();
        }
        #endregion

        #region # cancel all, advance dialog and scalling
        private void m_AdvanceBtn_Click(object sender, EventArgs e)
        {
            // Moves the dialog off-screen so it is hidden while the style dialog is open. The
            // dialog then closes, with an OK result only if the style dialog reports true.
            this.Location = new Point(-10000, -10000);
            if (AceSkinManager.Instance.ShowStyleDialog(m_ObjectControl, null))
                this.DialogResult = DialogResult.OK;
            this.Close();
        }
        //
        private DateTime m_LastChangeSize = DateTime.MinValue;
        //
        private void ChangeSkinSize(int delta)
        {
            // Changes the current group's font size by delta. Write-protected groups are ignored,
            // and so are requests within 200 milliseconds of the previous one.
            if (!AllowChangeGroup(m_ColorRefName))
                return;
            try
            {
                // The time is stamped in finally even when a request is dropped, so rapid clicks
                // keep extending the wait. For example, clicks at 0, 150 and 300 ms apply only the
                // first, since the third comes 150 ms after the dropped second.
                if (m_LastChangeSize != DateTime.MinValue)
                    if ((DateTime.Now - m_LastChangeSize).TotalMilliseconds < 200)
                        return;

                //
                bool b = false;
                b = AceSkinManager.Instance.CurrentSkin.ChangeGroupFontSize(delta, m_ColorRefName);
                // The label and the CSS skin are refreshed even when ChangeGroupFontSize reports
                // false. Only the change notification and the re-skin depend on its result.
                SetFontSizeLabel();
                AceSkinManager.Instance.CurrentSkin.CreateCssSkin(true);
                if (!b)
                    return;
                AceSkinManager.Instance.OnCurrentSkinChanged(SkinChangeKind.Font, m_ColorRefName == RefDictionary.DefaultGroupName ? null : m_ColorRefName);
                ApplySkin();
            }
            finally
            {
                m_LastChangeSize = DateTime.Now;
            }
        }
        //
        private void m_FontInc_Click(object sender, EventArgs e)
        {
            ChangeSkinSize(1);
        }
        //
        private void m_FontDis_Click(object sender, EventArgs e)
        {
            ChangeSkinSize(-1);
        }

        //
        private void m_NewGroupText_TextChanged(object sender, EventArgs e)
        {
            // Renames the cloned group's Text live while its name box is shown.
            // InitGroupsListControl assigns its text before making the box visible, so that first
            // assignment is not written back here.
            if (!m_NewGroupText.Visible)
                return;
            XmlNode cloned = m_NewGroupText.Tag as XmlNode;
            if (cloned == null)
                return;
            if (cloned.Attributes["Text"] == null)
                return;
            cloned.Attributes["Text"].Value = m_NewGroupText.Text;
        }
        #endregion

        #region # menu
        // меню
        private void CreateContextMenu()
        {
            // Built once; later calls return at once.
            if (m_Menu != null)
                return;
            m_Menu = new ContextMenuStrip();
            SetMenuColors();
            m_CopyItem = new ToolStripMenuItem("העתק");
            m_PasteItem = new ToolStripMenuItem("הדבק");
            m_Menu.Items.Add(m_CopyItem);
            m_Menu.Items.Add(m_PasteItem);
            //
            m_CopyItem.Click += new EventHandler(M_CopyItem_Click);
            m_PasteItem.Click += new EventHandler(M_PasteItem_Click);
        }
        //
        private void SetMenuColors()
        {
            if (m_Menu == null)
                return;
            m_Menu.BackColor = LanralinMenuManager.Instance.DrawStyle.BackColor;
            m_Menu.ForeColor = LanralinMenuManager.Instance.DrawStyle.ForeColor;
            m_Menu.Font = LanralinMenuManager.Instance.DrawStyle.Font;
            // A new renderer is created on each call from the menu manager's current checked,
            // selected, normal and border styles.
            m_Menu.Renderer = new MenuToolStripRenderer(
                    LanralinMenuManager.Instance.CheckedDrawStyle,
                    LanralinMenuManager.Instance.SelectedDrawStyle,
                    LanralinMenuManager.Instance.DrawStyle,
                    LanralinMenuManager.Instance.BorderStyle);
        }
        //
        private ToolStripMenuItem m_CopyItem;
        private ToolStripMenuItem m_PasteItem;
        private ContextMenuStrip m_Menu;
        //
        private XmlElement menuClickNode;
        //
        private void OnBeforShowMenu()
        {
            // Both items are disabled in a write-protected group. Otherwise the target is the
            // swatch under the pointer. For a column row clicked outside both swatches, it is the
            // back element if present and the fore element otherwise.
            if (!AllowChangeGroup(m_ColorRefName))
            {
                m_PasteItem.Enabled = m_CopyItem.Enabled = false;
                return;
            }
            menuClickNode = null;
            // в этом случае настройкы берем из колонок а не из узлов XML 
            ColorGuiItem guiitem = m_ColorRefs.Items[m_ColorRefs.SelectedIndex] as ColorGuiItem;
            if (guiitem != null)
            {
                Rectangle bounds = guiitem.BackColorBounds;
                Rectangle screen = m_ColorRefs.RectangleToScreen(guiitem.BackColorBounds);
                if (screen.Contains(Cursor.Position))
                    menuClickNode = guiitem.BCXmlElement;
                bounds = guiitem.ForeColorBounds;
                screen = m_ColorRefs.RectangleToScreen(guiitem.ForeColorBounds);
                if (screen.Contains(Cursor.Position))
                    menuClickNode = guiitem.FCXmlElement;
                if (menuClickNode == null)
                    menuClickNode = guiitem.BCXmlElement != null ? guiitem.BCXmlElement : guiitem.FCXmlElement;
            }
            else
            {
                menuClickNode = m_ColorRefs.Items[m_ColorRefs.SelectedIndex] as XmlElement;
            }
            // Copy is disabled for no node, a non-ColorRef node, or an id the skin cannot resolve.
            bool copyDisabled = false;
            if (menuClickNode == null)
                copyDisabled = true;
            else if (menuClickNode.Name != "ColorRef")
                copyDisabled = true;
            if (!copyDisabled)
            {
                ColorRef cr = AceSkinManager.Instance.CurrentSkin.GetColorRef(menuClickNode.Attributes["Id"].Value, m_ColorRefName);
                if (cr == null)
                {
                    Logger.WriteError("Fail to get ColorRef {0}", menuClickNode.Attributes["Id"].Value);
                    copyDisabled = true;
                }
            }
            m_CopyItem.Enabled = !copyDisabled;
            // Paste is enabled for any clipboard text. Whether that text is a colour is checked
            // only when Paste is clicked.
            string s = Clipboard.GetText();
            m_PasteItem.Enabled = !string.IsNullOrEmpty(s);
        }
        //
        void M_PasteItem_Click(object sender, EventArgs e)
        {
            // Accepts the clipboard text only if Conv.str2color gives a non-empty colour. It then
            // stores the text unchanged in the element and the skin, and repaints the list so the
            // swatches show it.
            string s = Clipboard.GetText();
            if (string.IsNullOrEmpty(s))
                return;
            Color c = Conv.str2color(s);
            if (c == Color.Empty)
                return;
            if (menuClickNode == null)
                return;
            if (menuClickNode.Name != "ColorRef")
                return;
            menuClickNode.Attributes["Color"].Value = s;
            AceSkinManager.Instance.CurrentSkin.SetColorRef(menuClickNode.Attributes["Id"].Value, s, m_ColorRefName);
            AceSkinManager.Instance.OnCurrentSkinChanged(SkinChangeKind.Color, m_ColorRefName == RefDictionary.DefaultGroupName ? null : m_ColorRefName);
            ApplySkin();
            m_ColorRefs.Refresh();
        }
        //
        void M_CopyItem_Click(object sender, EventArgs e)
        {
            if (menuClickNode == null)
                return;
            if (menuClickNode.Name != "ColorRef")
                return;
            ColorRef cr = AceSkinManager.Instance.CurrentSkin.GetColorRef(menuClickNode.Attributes["Id"].Value, m_ColorRefName);
            if (cr == null)
            {
                Logger.WriteError("Fail to get ColorRef {0}", menuClickNode.Attributes["Id"].Value);
                return;
            }
            // Copies the value the skin resolves for this id in the current group as plain text,
            // which Paste can read back.
            Clipboard.SetData(DataFormats.Text, cr.Value);
        }
        #endregion

        #region # SetGroupColorToDefaultGroup
        // копируем цвета группы в группу по умолчанию
        private void AddXmlColotRefToDic(Dictionary<string, string> dic, XmlElement el)
        {
            // Adds one id-to-colour pair. Non-ColorRef elements and any element with a missing or
            // empty Id or Color are skipped, and a later element with the same id overwrites an
            // earlier one.
            if (el == null)
                return;
            if (el.Name != "ColorRef")
                return;
            XmlAttribute id = el.Attributes["Id"];
            XmlAttribute val = el.Attributes["Color"];
            string did = null;
            string dval = null;
            if (id != null)
                did = id.Value;
            if (val != null)
                dval = val.Value;
            if (string.IsNullOrEmpty(did) || string.IsNullOrEmpty(dval))
                return;
            dic[did] = dval;
        }

        /// <summary>
        /// Copies the colours of the rows now listed into the default group's ColorRef elements
        /// with matching ids, in both the XML and the skin. Ids the default group lacks are
        /// ignored. Nothing happens when the current group is the default group or no group is set.
        /// </summary>
        private void SetGroupColorToDefaultGroup()
        {
            if (string.IsNullOrEmpty(m_ColorRefName) || m_ColorRefName == "default")
                return;
            string s = ".//RefGroup[@Name='default']";
            XmlNode gnodeDef = m_SkinRoot.SelectSingleNode(s);
            if (gnodeDef == null)
                return;
            // сначала делаем Id - значение Color в Dic
            Dictionary<string, string> testDic = new Dictionary<string, string>();
            // Only rows in the list count, so in column mode ids filtered out by CleanGuiLineItems
            // are not copied.
            for (int i = 0; i < m_ColorRefs.Items.Count; i++)
            {
                object o = m_ColorRefs.Items[i];
                if (o is XmlElement)
                {
                    AddXmlColotRefToDic(testDic, o as XmlElement);
                    continue;
                }
                ColorGuiItem cgli = o as ColorGuiItem;
                if (cgli == null)
                    continue;
                AddXmlColotRefToDic(testDic, cgli.BCXmlElement);
                AddXmlColotRefToDic(testDic, cgli.FCXmlElement);
            }
            XmlNodeList nodes = gnodeDef.SelectNodes("ColorRef");
            if (nodes.Count == 0)
                return;
            //
            foreach (XmlNode n in nodes)
            {
                XmlElement en = n as XmlElement;
                if (en.Name != "ColorRef")
                    continue;
                XmlAttribute id = en.Attributes["Id"];
                string did = null;
                if (id != null)
                    did = id.Value;
                string val;
                if (string.IsNullOrEmpty(did) || !testDic.TryGetValue(did, out val))
                    continue;
                en.Attributes["Color"].Value = val;
                AceSkinManager.Instance.CurrentSkin.SetColorRef(did, val, null);
            }
        }
        #endregion

    }
}
