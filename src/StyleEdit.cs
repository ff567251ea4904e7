/*
 * Lets the user edit the colors and fonts of DrawStyle elements inside an XML style tree, writing
 * every change straight into the XmlNode passed to the constructor. On load, AddXml walks that
 * tree recursively into the TreeView, tagging each tree node with its XmlNode. Selecting a tree
 * node makes fillList put that node's DrawStyle children into the owner-drawn list, which
 * styles_DrawItem paints. A double-click opens a color picker, and mouse-down decides whether the
 * back or fore color is edited. The font controls and the font dialog write the Font attribute,
 * and each edit then raises a skin-change notification. Handlers share the fields doubleClickNode,
 * doubleClickBackground and fontApplyNode, each set by one handler and read by a later one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.ComponentModel;
using Solvelin.Ace.Util;
using Lanralin;
using Lanralin.UI;

namespace Solvelin.Ace.UI
{
  public partial class StyleEdit : MziForm
  {
    /// <summary>
    /// Root of the style tree being edited; edits change this node's document in place, not a copy
    /// made here.
    /// </summary>
    XmlNode styleRoot;
    /// <summary>
    /// Filled in StyleEdit_Load; elem2hebrew looks names up under its root element and returns
    /// their Description attribute.
    /// </summary>
    XmlDocument xml2hebrew = new XmlDocument();
    /// <summary>
    /// Set by styles_MouseDown on every press, so by the time the double-click fires it says which
    /// half of the pair (BackColor when true, ForeColor when false) is being edited.
    /// </summary>
    bool doubleClickBackground;
    /// <summary>
    /// Element being recolored, set in styles_DoubleClick and read later when the picker reports a
    /// new color.
    /// </summary>
    XmlElement doubleClickNode;
    /// <summary>
    /// Element that the font dialog's Apply button writes to; ChangeFont_Click sets it before
    /// showing the dialog.
    /// </summary>
    XmlElement fontApplyNode;
    /// <summary>
    /// Index 0 is the folder icon and index 1 the new-field icon, both added in StyleEdit_Load;
    /// every later entry is a swatch made by GetImage.
    /// </summary>
    ImageList imageList = new ImageList();
    /// <summary>
    /// Maps a foreground/background pair to the index of its swatch in imageList, so each color
    /// combination is drawn and added once.
    /// </summary>
    Dictionary<Pair<Color, Color>, int> fgbg2index = new Dictionary<Pair<Color, Color>, int>();
    public bool ApplyGlobal { get; set; }
    /// <summary>
    /// When not null, the tree shows only Field elements with this Name and the containers holding
    /// such a field, and StyleEdit_Load preselects the match.
    /// </summary>
    string dispOnly;
    /// <summary>
    /// Passed to every DrawStyleAtElement call so colors resolve against the same reference.
    /// </summary>
    string ColorRef;

    /// <summary>
    /// A private style starts with the global checkbox cleared and is the only case where the reset
    /// button is enabled.
    /// </summary>
    public StyleEdit(XmlNode styleRoot, bool isPrivate, string dispOnly, string colorRef)
    {
      InitializeComponent();
      TopMost = true;

      this.styleRoot = styleRoot;
      applyGlobal.Checked = !isPrivate;
      button1.Enabled = isPrivate;
      this.dispOnly = dispOnly;
      this.ColorRef = colorRef;

      webColorPicker1.SelectedColorChanged += new EventHandler(HandleSelectedColorChanged);

      SetSkin();
    }
    private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
    {
      // A null tag or null node gives fillList null, which just empties the list.
      TreeNode treeNode = e.Node;
      XmlElement node = null;
      if (treeNode != null)
        node = treeNode.Tag as XmlElement;
      fillList(node);
    }

    /// <summary>
    /// Returns the Description of the element found by using the name as a path under the
    /// description document's root, or the name unchanged when it is null, empty, rejected by the
    /// guard, not found, or lacks a Description.
    /// </summary>
    private string elem2hebrew(string elem)
    {
      if (elem == null || elem == "" ||  elem == (rx)@"(^\d)|[^\w\d.]")
        return elem;

      XmlElement e = xml2hebrew.DocumentElement.SelectSingleNode(elem) as XmlElement;
      if (e == null)
        return elem;
      XmlAttribute desc = e.Attributes["Description"];
      if (desc == null)
        return elem;
      return desc.Value;
    }
    private void StyleEdit_Load(object sender, EventArgs e)
    {
      // Must run before AddXml, because AddXml labels nodes through elem2hebrew, which reads this
      // document.
      AceFile.Instance.TryReadUserXmlFile(null, xml2hebrew, "Skins", "nameddrawstyledescription.ace");

      TreeNode node = new TreeNode();

      // The two icons are added in this order because AddXml uses indices 0 and 1 for them.
      Image root = ImageLoader.Load("Solvelin.Ace.UI.Resources.AceFolder.png;Mzi");
      imageList.Images.Add(root);
      Image newForm = ImageLoader.Load("Solvelin.Ace.UI.Resources.new.png;Mzi");
      imageList.Images.Add(newForm);
      tree.Nodes.Add(node);
      AddXml(node, styleRoot);
      // Assigned after AddXml, which may already have added color swatches to imageList.
      tree.ImageList = imageList;
      node.Expand();

      // Without a display filter the tree is left with only the root expanded and nothing
      // selected.
      if (dispOnly == null)
        return;

      if (node.Nodes.Count == 0)
        return;
      
      // Only the root's last child is searched; setting SelectedNode raises AfterSelect, which
      // fills the list. If several children match, the last one stays selected.
      TreeNode node2 = node.Nodes[node.Nodes.Count - 1];
      if (node2 == null)
        return;

      node2.Expand();

      foreach (TreeNode node3 in node2.Nodes )
      {
        XmlNode xmlNode = node3.Tag as XmlNode;
        if (xmlNode == null)
          continue;
        string name  = xmlNode.Attributes["Name"].Value;
        if (name == dispOnly)
          tree.SelectedNode = node3;
      }
    }

    /// <summary>
    /// Builds a 16x16 swatch: the bitmap is cleared to bg and an "8" is drawn centered in fg. For
    /// example, the first call with (Black, White) after the two icons adds the swatch at index 2,
    /// and a later call with an equal pair returns 2 from the cache.
    /// </summary>
    private int GetImage(Color fg, Color bg)
    {
      StringFormat sf = new StringFormat();
      sf.Alignment = StringAlignment.Center;
      sf.LineAlignment = StringAlignment.Center;

      Pair<Color, Color> pair = new Pair<Color, Color>(fg, bg);
      if (fgbg2index.ContainsKey(pair))
        return fgbg2index[pair];

      Image img = new System.Drawing.Bitmap(16, 16);
      Graphics g = Graphics.FromImage(img);
      g.Clear(bg);
      g.DrawString("8", SystemFonts.DefaultFont, new SolidBrush(fg),
        new RectangleF(0, 0, img.Width, img.Height), sf);

      int res = imageList.Images.Count;
      imageList.Images.Add(img);
      fgbg2index.Add(pair, res);

      return res;
    }

    /// <summary>
    /// Resetting FontSize to 0 means FontSize_ValueChanged ignores this change and writes nothing.
    /// </summary>
    private void fillList(XmlElement parent)
    {
      styles.Items.Clear();
      FontSize.Value = 0;

      if (parent == null)
        return;

      // Only direct DrawStyle children are listed; the XmlElements themselves become the items
      // that styles_DrawItem renders.
      List<XmlElement> l = new List<XmlElement>();
      foreach (XmlNode e in parent.ChildNodes)
      {
        XmlElement elem = e as XmlElement;
        if (elem != null && elem.Name == "DrawStyle")
        {
          l.Add(elem);
        }
      }
      // Orders by Name, with unnamed elements first. a == b compares attribute references, so it
      // is true only when both are null.
      l.Sort(delegate(XmlElement xa, XmlElement xb)
      {
        XmlAttribute a = xa.Attributes["Name"];
        XmlAttribute b = xb.Attributes["Name"];
        if (a == b)
          return 0;
        if (a == null)
          return -1;
        if (b == null)
          return 1;
        return a.Value.CompareTo(b.Value);
      });
      styles.Items.AddRange(l.ToArray());
    }
    /// <summary>
    /// Recursively fills one tree node from one XmlNode. DrawStyle children never become tree
    /// nodes, but the unnamed one is kept to color this node's icon.
    /// </summary>
    private void AddXml(TreeNode tree, XmlNode node)
    {
      XmlNode nullNode = null;
      List<XmlNode> drawStyleList = new List<XmlNode>();
      foreach (XmlNode x in node.ChildNodes)
      {
        if (x.NodeType == XmlNodeType.Text || x.NodeType == XmlNodeType.Comment)
          continue;
        if (x.Name == "DrawStyle")
        {
          if (x.Attributes["Name"] == null)
            nullNode = x;
          continue;
        }
        // With a filter, a Field must carry the filtered Name itself, and any other element must
        // contain such a Field somewhere below it; anything else is dropped together with its
        // subtree.
        if (dispOnly != null)
        {
          if (x.Name == "Field")
          {
            if (x.Attributes["Name"].Value != dispOnly)
              continue;
          }
          else
          {
            bool found = false;
            foreach (XmlNode field in x.SelectNodes(".//Field"))
            {
              XmlAttribute fieldName = field.Attributes["Name"];
              if (fieldName != null && fieldName.Value == dispOnly)
              {
                found = true;
                break;
              }
            }
            if (!found)
              continue;
          }
        }
        drawStyleList.Add(x);
      }

      // Groups by element name first, then puts unnamed and "generic" first and "RTData" last,
      // with the rest alphabetical. For example, Field children named Price, RTData and generic
      // sort as generic, Price, RTData.
      drawStyleList.Sort(delegate(XmlNode xa, XmlNode xb)
      {
        if (xa.Name != xb.Name)
          return xa.Name.CompareTo(xb.Name);
        XmlAttribute a = xa.Attributes["Name"];
        XmlAttribute b = xb.Attributes["Name"];
        if (a == b)
          return 0;
        if (a == null || a.Value == "generic")
          return -1;
        if (b == null || b.Value == "generic")
          return 1;
        if (a.Value == "RTData")
          return 1;
        if (b.Value == "RTData")
          return -1;
        return a.Value.CompareTo(b.Value);
      });
      foreach (XmlNode x in drawStyleList)
      {
        TreeNode newtree = new TreeNode();
        tree.Nodes.Add(newtree);
        AddXml(newtree, x);
      }

      // Every node reached here, the root included, is read for its Name attribute.
      string name = node.Attributes["Name"].Value;
      if (name == (rx)"^0x")
        name = "פרטי";
      string desc = elem2hebrew(name);
      if (node.Name == "Field")
      {
        if (name == "generic")
          desc = "שדה: כללי";
        else
        {
          name += (rx)@"^solvelin:(.*)$" / "$1";
          // If no field info is found, desc keeps the elem2hebrew result.
          Lanralin.Core.FieldInfo fieldInfo = Lanralin.CoreClient.CoreClient.Instance.GetFieldInfo(name, "");
          if (fieldInfo != null)
            desc = "שדה: " + fieldInfo.Name;
        }
      }
      else if (node.Name != "Element")
        desc = elem2hebrew(node.Name) + ": " + desc;

      tree.Text = desc;
      tree.ImageIndex = 0;

      // A Field marked New="yes" gets the new icon. Otherwise the unnamed DrawStyle's resolved
      // colors pick a swatch, and the folder icon is used when there is none.
      if (node.Name == "Field" && node.Attributes["New"] != null && node.Attributes["New"].Value == "yes")
      {
        tree.ImageIndex = 1;
      }
      else if (nullNode != null)
      {
        DrawStyle ds = AceSkinManager.Instance.CurrentSkin.DrawStyleAtElement(nullNode, ColorRef);
        if (ds != null)
        {
          tree.ImageIndex = GetImage(ds.ForeColor, ds.BackColor);
        }
      }

      // Kept equal to ImageIndex so the icon does not change when the node is selected.
      tree.SelectedImageIndex = tree.ImageIndex;
      tree.Tag = node;
    }

    /// <summary>
    /// Each row is split in half. The right half shows the description right-to-left plus the
    /// markers f, b and T for colors or font set on this element itself. The left half is filled
    /// with the resolved back color and a sample in the resolved fore color. With a 260-pixel row,
    /// hw is 130: the text goes in X 130..259, then the rect shifts to X 0..129.
    /// </summary>
    private void styles_DrawItem(object sender, DrawItemEventArgs e)
    {
      if (e.Index == -1)
        return;
      XmlElement elem = styles.Items[e.Index] as XmlElement;
      if (elem == null)
        return;

      if (elem.Name != "DrawStyle")
        return;

      DrawStyle ds = AceSkinManager.Instance.CurrentSkin.DrawStyleAtElement(elem, ColorRef);
      if (ds == null)
        return;
      XmlAttribute xa = elem.Attributes["Name"];
      string styleName;
      if (xa == null)
        styleName = "generic";
      else
        styleName = xa.Value;
      string desc = elem2hebrew(styleName);

      StringFormat fmt = new StringFormat(StringFormatFlags.DirectionRightToLeft);
      Rectangle rect = e.Bounds;
      int hw = e.Bounds.Width / 2;
      rect.Height -= 1;
      rect.X += hw;
      rect.Width -= hw;
      e.Graphics.FillRectangle(new SolidBrush(e.BackColor), e.Bounds);
      e.Graphics.DrawString(desc, e.Font, new SolidBrush(e.ForeColor),
        rect, fmt);

      string notations = "";
      if (elem.Attributes["ForeColor"] != null)
        notations += " f";
      if (elem.Attributes["BackColor"] != null)
        notations += " b";
      if (elem.Attributes["Font"] != null)
        notations += " T";
      e.Graphics.DrawString(notations, e.Font, new SolidBrush(e.ForeColor),
        rect);
      rect.X -= hw;

      Brush bg = new SolidBrush(ds.BackColor);
      Brush fg = new SolidBrush(ds.ForeColor);
      e.Graphics.FillRectangle(bg, rect);
      string sample = "דוגמא";
      // Trend styles get signed percentage samples so their colors are shown in context.
      if (styleName == "Up")
        sample = "+2.34%";
      if (styleName == "Down")
        sample = "-2.34%";
      if (styleName == "StrongUp")
        sample = "+7.89%";
      if (styleName == "StrongDown")
        sample = "-7.89%";

      e.Graphics.DrawString(sample, e.Font, fg, rect, fmt);
      e.DrawFocusRectangle();
    }

    private void styles_DoubleClick(object sender, EventArgs e)
    {
      if (styles.SelectedIndex == -1)
        return;
      doubleClickNode = styles.Items[styles.SelectedIndex] as XmlElement;
      if (doubleClickNode == null || doubleClickNode.Name != "DrawStyle")
        return;
      DrawStyle ds = AceSkinManager.Instance.CurrentSkin.DrawStyleAtElement(doubleClickNode, ColorRef);
      if (ds == null)
        return;
      // The second if is the body of the first. Unless Advanced is checked or the parent has a New
      // attribute, only a color set on this element itself may be changed, and an inherited one
      // shows a message instead.
      if ( !cbAdvanced.Checked && doubleClickNode.ParentNode.Attributes["New"] == null )
      if ( (doubleClickNode.Attributes[doubleClickBackground ? "BackColor" : "ForeColor"] == null) )
      {
        AceMessageBox.Show("לא ניתן לשנות צבע זה", "לא ניתן לשנות צבע זה מאחר והוא נלקח מלמעלה בעץ הסגנונות\nסמן את הקופסא 'מתקדם' בכדי לשנות בכל זאת - (לא מומלץ)");
        return;
      }
      Color c = ds.ForeColor;
      if (doubleClickBackground)
        c = ds.BackColor;
      webColorPicker1.Color = c;
      // Centers the picker horizontally on the cursor, slightly above it.
      webColorPicker1.Show(Cursor.Position.X - WebColorPicker.PreferredWidth / 2, Cursor.Position.Y - 8);
      Form f = webColorPicker1.ParentForm;
      f.TopMost = true;
    }

    /// <summary>
    /// Removes the attribute first so DrawStyleAtElement resolves the inherited color, then writes
    /// the picked color only if it differs. For example, if ForeColor inherits Black and Black is
    /// picked, the attribute stays removed and the element keeps inheriting.
    /// </summary>
    void HandleSelectedColorChanged(object sender, EventArgs e)
    {
      if (doubleClickNode == null)
      {
        Logger.WriteError("Color Picker HandleSelectedColorChanged: node is null");
        return;
      }
      Color tmpColor = webColorPicker1.Color;
      System.ComponentModel.TypeConverter cvt = System.ComponentModel.TypeDescriptor.GetConverter(typeof(Color));
      string str = cvt.ConvertToString(tmpColor);
      String AttrName = (doubleClickBackground ? "BackColor" : "ForeColor");
      if (doubleClickNode.Attributes[AttrName] != null)
        doubleClickNode.Attributes.RemoveNamedItem(AttrName);
      DrawStyle ds = AceSkinManager.Instance.CurrentSkin.DrawStyleAtElement(doubleClickNode, ColorRef);
      Color existingColor = (doubleClickBackground ?  ds.BackColor : ds.ForeColor);
      string existingColorStr = cvt.ConvertToString(existingColor);
      Boolean colorChanged = existingColorStr != str;
      if (colorChanged)
      {
        doubleClickNode.SetAttributeNode(doubleClickNode.OwnerDocument.CreateAttribute(AttrName));
        doubleClickNode.SetAttribute(AttrName, str);
      }
      XmlNode parentNode = doubleClickNode.ParentNode;
      // Any edit clears a new field's New flag, which switches off its new icon and its exemption
      // from the inherited-color check.
      if (parentNode.Name == "Field" && parentNode.Attributes["New"] != null)
      {
        parentNode.Attributes["New"].Value = "no";
      }
      AceSkinManager.Instance.OnCurrentSkinChanged(SkinChangeKind.Colors, null);
    }

    private void styles_MouseDown(object sender, MouseEventArgs e)
    {
      // A press in the left quarter of the list, inside the sample half, selects background
      // editing.
      doubleClickBackground = e.X <= styles.Width / 4;
    }

    /// <summary>
    /// Font controls appear only for a DrawStyle that has its own Font, or for any DrawStyle when
    /// Advanced is checked. Setting Value raises FontSize_ValueChanged.
    /// </summary>
    private void styles_SelectedIndexChanged(object sender, EventArgs e)
    {
      FontSize.Hide();
      ChangeFont.Hide();
      if (styles.SelectedIndex >= 0)
      {
        XmlElement elem = styles.Items[styles.SelectedIndex] as XmlElement;
        if (elem != null && elem.Name == "DrawStyle")
        {
          if (!cbAdvanced.Checked && elem.Attributes["Font"] == null)
            return;
          DrawStyle ds = AceSkinManager.Instance.CurrentSkin.DrawStyleAtElement(elem, ColorRef);
          if (ds != null)
          {
            FontSize.Value = (decimal)ds.Font.Size;
            FontSize.Show();
            ChangeFont.Show();
            return;
          }
        }
      }
      FontSize.Value = 0;
    }

    private void FontSize_ValueChanged(object sender, EventArgs e)
    {
      // Zero is the reset value used by fillList and here, so it is never written as a size.
      if (FontSize.Value == 0)
        return;
      if (styles.SelectedIndex == -1)
        return;
      XmlElement elem = styles.Items[styles.SelectedIndex] as XmlElement;
      if (elem == null || elem.Name != "DrawStyle")
        return;
      DrawStyle ds = AceSkinManager.Instance.CurrentSkin.DrawStyleAtElement(elem, ColorRef);
      if (ds == null)
        return;
      string oldFont = Solvelin.Conv.font2str(ds.Font);
      string newFont = oldFont + (rx)@"\s[\d.]+" / (" " + FontSize.Value);

      // Nothing is written or announced when the rebuilt font string equals the current one.
      if (oldFont == newFont)
        return;
      if (elem.Attributes["Font"] == null)
        elem.SetAttributeNode(elem.OwnerDocument.CreateAttribute("Font"));
      elem.SetAttribute("Font", newFont);
      XmlNode parentNode = elem.ParentNode;
      if (parentNode.Name == "Field" && parentNode.Attributes["New"] != null)
      {
        parentNode.Attributes["New"].Value = "no";
      }
      AceSkinManager.Instance.OnCurrentSkinChanged(SkinChangeKind.Font, null);
    }

    private void ChangeFont_Click(object sender, EventArgs e)
    {
      if (styles.SelectedIndex == -1)
        return;
      XmlElement elem = styles.Items[styles.SelectedIndex] as XmlElement;
      if (elem == null || elem.Name != "DrawStyle")
        return;
      DrawStyle ds = AceSkinManager.Instance.CurrentSkin.DrawStyleAtElement(elem, ColorRef);
      if (ds == null)
        return;
      // Stored before the dialog opens so Apply, which fires while it is open, writes to this same
      // element.
      fontApplyNode = elem;
      fontDialog1.Font = ds.Font;
      try
      {

        if (fontDialog1.ShowDialog() != DialogResult.OK)
          return;
      }
      catch ( Exception x)
      {
        Logger.WriteException(x, "StyleEditor: Exception in showing font dialog");
      }

      if (elem.Attributes["Font"] == null)
        elem.SetAttributeNode(elem.OwnerDocument.CreateAttribute("Font"));
      elem.SetAttribute("Font", Conv.font2str(fontDialog1.Font));
      XmlNode parentNode = elem.ParentNode;
      if (parentNode.Name == "Field" && parentNode.Attributes["New"] != null)
      {
        parentNode.Attributes["New"].Value = "no";
      }
      // Keeps the size box in step with the chosen font; the resulting ValueChanged is handled by
      // FontSize_ValueChanged.
      FontSize.Value = (decimal)fontDialog1.Font.Size;
      AceSkinManager.Instance.OnCurrentSkinChanged(SkinChangeKind.Font, null);
    }

    /// <summary>
    /// Does the same writes as the OK path of ChangeFont_Click, but on fontApplyNode while the
    /// dialog is still open.
    /// </summary>
    private void fontDialog1_Apply(object sender, EventArgs e)
    {
      XmlElement elem = fontApplyNode;
      if (elem.Attributes["Font"] == null)
        elem.SetAttributeNode(elem.OwnerDocument.CreateAttribute("Font"));
      elem.SetAttribute("Font", Conv.font2str(fontDialog1.Font));
      XmlNode parentNode = elem.ParentNode;
      if (parentNode.Name == "Field" && parentNode.Attributes["New"] != null)
      {
        parentNode.Attributes["New"].Value = "no";
      }
      FontSize.Value = (decimal)fontDialog1.Font.Size;
      AceSkinManager.Instance.OnCurrentSkinChanged(SkinChangeKind.Font, null);
    }

    private void tree_KeyDown(object sender, KeyEventArgs e)
    {
      // Delete removes the selected Field from both the XML and the tree; the generic field and
      // nodes other than Field are kept.
      if (e.KeyData == Keys.Delete)
      {
        e.Handled = true;
        XmlElement node = null;
        if (tree.SelectedNode != null)
        {
          node = tree.SelectedNode.Tag as XmlElement;
        }
        if (node == null || node.Name != "Field" || node.Attributes["Name"].Value == "generic")
          return;
        node.ParentNode.RemoveChild(node);
        tree.SelectedNode.Remove();
      }
    }

    void StyleEdit_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Copied on close so the checkbox state is still available after the form is gone.
      ApplyGlobal = applyGlobal.Checked;
    }

    private void button1_Click(object sender, EventArgs e)
    {
      // Closes with Abort, distinct from the OK and Cancel results of the other two buttons.
      DialogResult = DialogResult.Abort;
      Close();
    }

    /// <summary>
    /// Removing a local attribute makes the element fall back to its inherited value; Refresh
    /// repaints the markers and samples.
    /// </summary>
    private void MenuItemDel_Click(object sender, EventArgs e)
    {
      if (styles.SelectedIndex == -1)
        return;
      XmlElement elem = styles.Items[styles.SelectedIndex] as XmlElement;
      if (elem == null || elem.Name != "DrawStyle")
        return;
      if (sender == MenuItemDelFore)
        elem.Attributes.RemoveNamedItem("ForeColor");
      if (sender == MenuItemDelBack)
        elem.Attributes.RemoveNamedItem("BackColor");
      if (sender == MenuItemDelFont)
        elem.Attributes.RemoveNamedItem("Font");
      styles.Refresh();
    }

    /// <summary>
    /// The menu opens only for a selected DrawStyle, and an item is enabled only when its attribute
    /// is set on that element.
    /// </summary>
    private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
    {
      if (styles.SelectedIndex == -1)
      {
        e.Cancel = true;
        return;
      }
      XmlElement elem = styles.Items[styles.SelectedIndex] as XmlElement;
      if (elem == null || elem.Name != "DrawStyle")
      {
        e.Cancel = true;
        return;
      }
      MenuItemDelFore.Enabled = elem.Attributes["ForeColor"] != null;
      MenuItemDelBack.Enabled = elem.Attributes["BackColor"] != null;
      MenuItemDelFont.Enabled = elem.Attributes["Font"] != null;
    }

    private void cbAdvanced_CheckedChanged(object sender, EventArgs e)
    {
      // Reruns the selection logic so the font controls show or hide at once.
      styles_SelectedIndexChanged(sender, e);
    }

    /// <summary>
    /// Looks up draw styles keyed by this form's type name, with the sub-keys "", Tree, Styles and
    /// Buttons, and applies them to the form, the tree, the list and the three buttons.
    /// </summary>
    void SetSkin()
    {
      string formName = GetType().Name;
      AceSkin skin = AceSkinManager.Instance.CurrentSkin;
      DrawStyle ds = skin.GetDrawStyle(formName, null, null, null, "");
      this.ForeColor = ds.ForeColor;
      this.BackColor = ds.BackColor;
      this.Font = ds.Font;
      DrawStyle treeDS = skin.GetDrawStyle(formName, null, null, null, "Tree");
      DrawStyle.ApplyDrawStyle(tree, treeDS);
      DrawStyle listDS = skin.GetDrawStyle(formName, null, null, null, "Styles");
      DrawStyle.ApplyDrawStyle(styles, listDS);
      DrawStyle buttonDS = skin.GetDrawStyle(formName, null, null, null, "Buttons");
      button1.ForeColor = buttonCancel.ForeColor = buttonOK.ForeColor = buttonDS.ForeColor;
      button1.BackColor = buttonCancel.BackColor = buttonOK.BackColor = buttonDS.BackColor;
      button1.Font = buttonCancel.Font = buttonOK.Font = buttonDS.Font;
    }

  }
}
