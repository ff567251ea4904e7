/*
 * A WPF user control that shows an XML parameter hierarchy: a tree of elements on top and, below
 * it, a list of the "param" children of the selected tree element. Each param's first child is
 * read as a combo, with a "selectedIndex" attribute and option children that carry "id" and
 * "value" attributes. A text edit or combo choice in the list is written into that XML. Values and
 * indices are pushed down into nested "key" elements, and ancestors are then recomputed as a
 * common value or index, a comma-joined list of values, or a "down" option. ParameterValueChanged
 * is raised afterwards, and four flags record a pending text edit, text-box focus, combo re-entry
 * and an open drop-down.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Interaction logic for paramtree.xaml
    /// </summary>
    public partial class ParamTree : UserControl
    {
        /// <summary>
        /// Handler signature for ParameterValueChanged, which carries the id of the parameter whose
        /// value or selection was just committed.
        /// </summary>
        public delegate void ParameterChanged(object sender, ParameterChangedEventArgs e);
        /// <summary>
        /// Raised by OnParameterValueChanged after a text edit or combo selection has already been
        /// written into the XML, so handlers see the updated document.
        /// </summary>
        public event ParameterChanged ParameterValueChanged;
        /// <summary>
        /// Re-raised unchanged from the label MouseDown and MouseUp handlers, so the sender is the
        /// label element and not this control.
        /// </summary>
        public event MouseButtonEventHandler ParamLabelMouseDown, ParamLabelMouseUp;
        /// <summary>
        /// Set by paramValue_TextChanged only while the box has focus, and cleared just before a
        /// commit, so each edit is applied at most once whether it ends by Return or by losing
        /// focus.
        /// </summary>
        bool m_ParamValueTextChanged = false;
        /// <summary>
        /// Tracks whether a parameter text box holds focus; GotFocus and LostFocus keep it current,
        /// and the host reads it through IsTextBoxFocused.
        /// </summary>
        bool m_IsTextBoxFocused = false;
        /// <summary>
        /// Re-entry guard for combo_SelectionChanged: a SelectionChanged that arrives while the XML
        /// update for a previous one is still running is ignored.
        /// </summary>
        bool inComboProccess = false;
        /// <summary>
        /// Set and cleared by the combo drop-down events and exposed read-only through IsComboOpen.
        /// </summary>
        bool m_IsComboOpen = false;
        /// <summary>
        /// Wires the list's mouse and feedback events to handlers that pass them to this control's
        /// base overrides, and expands the first tree item once the control has loaded.
        /// </summary>
        public ParamTree()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ParamTree_Loaded);
            ParamList.MouseMove += new MouseEventHandler(ParamList_MouseMove);
            ParamList.MouseLeave += new MouseEventHandler(ParamList_MouseLeave);
            ParamList.MouseUp += new MouseButtonEventHandler(ParamList_MouseUp);
            ParamList.MouseDown += new MouseButtonEventHandler(ParamList_MouseDown);
            ParamList.GiveFeedback += new GiveFeedbackEventHandler(ParamList_GiveFeedback);
        }
        /// <summary>
        /// Clears the resource dictionary, drops brushes, and sets both named parts to null. Only
        /// ExpandMainTree and DockPanel_SizeChanged check paramsTree for null; the other members
        /// use paramsTree and ParamList directly.
        /// </summary>
        public void Dispose()
        {
            this.Resources.Clear();
            if (this.paramsTree != null)
            {
                this.paramsTree.Background = null;
                this.paramsTree.Foreground = null;
            }
            this.paramsTree = null;
            if (this.ParamList != null)
            {
                this.ParamList.Background = null;
                this.ParamList.Foreground = null;
            }
            this.ParamList = null;
            this.Background = null;
            this.Foreground = null;
        }
        #region ParamList

        /// <summary>
        /// Each of these list handlers passes the event args on to the matching UserControl
        /// override, without re-raising the event on this control.
        /// </summary>
        private void ParamList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        private void ParamList_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);
        }

        private void ParamList_MouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
        }

        private void ParamList_MouseLeave(object sender, MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }

        private void ParamList_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
        }        

        /// <summary>
        /// Forwards a label press to ParamLabelMouseDown subscribers; it does nothing when no one
        /// has subscribed.
        /// </summary>
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ParamLabelMouseDown != null)
            {
                ParamLabelMouseDown(sender, e);
            }
        }

        private void Label_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ParamLabelMouseUp != null)
            {
                ParamLabelMouseUp(sender, e);
            }
        }

        /// <summary>
        /// Finds the parameter under a screen point. The point is converted into list coordinates
        /// and hit-tested, and the hit element must be a TextBlock bound to an attribute of a
        /// "param" element. On success it returns true with the element's "id" and "header" values;
        /// in every other case it returns false with both outputs null.
        /// </summary>
        public bool GetParamIdUnder(System.Drawing.Point p, out string paramId, out string paramName)
        {
            paramId = paramName = null;

            // A hidden list cannot be hit-tested meaningfully, so the method stops early when the
            // list is not visible.
            if (!this.ParamList.IsVisible)
            {
                return false;
            }
            DependencyObject d = this.ParamList.InputHitTest(this.ParamList.PointFromScreen(new System.Windows.Point(p.X, p.Y))) as DependencyObject;
            if (!(d is TextBlock))
            {
                return false;
            }
            XmlAttribute att = (d as TextBlock).DataContext as XmlAttribute;
            if (att == null)
            {
                return false;
            }
            XmlElement el = att.OwnerElement;
            if (el == null || el.Name != "param")
            {
                return false;
            }
            paramId = el.Attributes["id"].Value;
            paramName = el.Attributes["header"].Value;
            return true;
        }
        #region Drag and Drop
        /// <summary>
        /// Drag-and-drop variant of the lookup. It returns the param id, the id of the nearest
        /// enclosing "calc" element, and the chain of "key" ids between the two. Unlike the other
        /// overload, it does not check whether the list is visible before hit-testing.
        /// </summary>
        public bool GetParamIdUnder(System.Drawing.Point p, out string paramGroupId, out string paramPath, out string paramId)
        {
            paramGroupId = null;
            paramId = paramPath = null;
            DependencyObject d = this.ParamList.InputHitTest(this.ParamList.PointFromScreen(new System.Windows.Point(p.X, p.Y))) as DependencyObject;
            if (!(d is TextBlock))
            {
                return false;
            }
            XmlAttribute att = (d as TextBlock).DataContext as XmlAttribute;
            if (att == null)
            {
                return false;
            }
            XmlElement el = att.OwnerElement;
            if (el == null || el.Name != "param")
            {
                return false;
            }
            paramId = el.Attributes["id"].Value;
            // paramPath starts as null, so GetParamGroupId builds it from scratch while it walks
            // upward.
            paramGroupId = GetParamGroupId(el, ref paramPath);
            return true;
        }
        /// <summary>
        /// Walks up from a node, prepending each "key" id to paramPath, and returns the id of the
        /// first "calc" ancestor, or null when the walk reaches a node with no parent. Example: for
        /// calc C &gt; key A &gt; key B &gt; param, the path becomes "B" and then "A/B", and the
        /// method returns "C".
        /// </summary>
        private string GetParamGroupId(XmlNode curNode, ref string paramPath)
        {
            // The starting param node is not a "key", so only its ancestors add to the path; each
            // new id goes in front so the path reads from the outermost key down.
            if (curNode.Name == "key")
            {
                if (string.IsNullOrEmpty(paramPath))
                {
                    paramPath = curNode.Attributes["id"].Value;
                }
                else
                {
                    paramPath = string.Format("{0}/{1}", curNode.Attributes["id"].Value, paramPath);
                }
            }
            XmlNode parentNode = curNode.ParentNode;
            if (parentNode == null)
            {
                return null;
            }
            if (parentNode.Name == "calc")
            {
                return parentNode.Attributes["id"].Value;
            }
            return GetParamGroupId(curNode.ParentNode, ref paramPath);
        }  
        #endregion
        #endregion

        #region ParamTree methods
        /// <summary>
        /// Runs once the control has loaded, when the tree's first container can exist.
        /// </summary>
        void ParamTree_Loaded(object sender, RoutedEventArgs e)
        {
           ExpandMainTree();
        }

        /// <summary>
        /// Expands and selects the tree's first item. It returns quietly when the container has not
        /// been generated yet, because ContainerFromIndex then yields null.
        /// </summary>
        public void ExpandMainTree()
        {
            if (paramsTree == null || paramsTree.ItemContainerGenerator == null)
            {
                return;
            }
            TreeViewItem tvItem = paramsTree.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (tvItem == null)
            {
                return;

            }
            // Selecting the item changes the tree's SelectedItem, which RefreshBinding reads to
            // fill the list.
            tvItem.IsExpanded = true;
            tvItem.IsSelected = true;

        }

        void ParamTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            RefreshBinding();
        }

        /// <summary>
        /// Binds the list to the direct "param" children of the selected tree element. With no
        /// selection the list is emptied; a selection that is not an XmlElement leaves the current
        /// binding unchanged.
        /// </summary>
        public void RefreshBinding()
        {
            if (paramsTree.SelectedItem == null)
            {
                this.ParamList.ItemsSource = null;
                return;
            }
            XmlElement selectedElement = paramsTree.SelectedItem as XmlElement;
            if (selectedElement == null)
            {
                return;
            }
            // A relative XPath, so only immediate "param" children are listed and params nested
            // inside "key" elements are not.
            string xpath = "param";
            XmlNodeList nodes = selectedElement.SelectNodes(xpath);
            this.ParamList.ItemsSource = nodes;
        }

        /// <summary>
        /// Applies a combo index change to the element currently selected in the tree.
        /// </summary>
        public void UpdateSelectedIndexValue(int selectedIndex, string paramId)
        {
            XmlElement selectedElement = this.paramsTree.SelectedItem as XmlElement;
            UpdateSelectedIndexValue(selectedElement, selectedIndex, paramId);
        }

        /// <summary>
        /// Rebuilds the value of the parent's same-id param from the parent's "key" children and
        /// then repeats this at each ancestor. Each key's matching param contributes its selected
        /// option's "value". When all collected values match, a single value is written; otherwise
        /// they are joined with ", ". Example: "5","5" gives "5", and "5","7" gives "5, 7". With
        /// nothing collected, an empty string is written.
        /// </summary>
        void UpdateParentParamValue(XmlElement xmlElement, string paramId)
        {
            if (xmlElement == null)
            {
                return;
            }
            XmlNode parentNode = xmlElement.ParentNode;
            if (parentNode == null)
            {
                return;
            }
            ArrayList valueArrayList = new ArrayList();
            string selectedValue = string.Empty;
            // selectedIndex keeps the last read index across iterations and is only refreshed when
            // the first child is named "combo".
            int selectedIndex = 0;

            foreach (XmlNode keyNode in parentNode.ChildNodes)
            {
                if (keyNode.Name != "key")
                {
                    continue;
                }
                foreach (XmlNode xmlNode in keyNode.ChildNodes)
                {
                    if (xmlNode.Name != "param" || xmlNode.Attributes["id"].Value != paramId)
                    {
                        continue;
                    }
                    XmlNode comboNode = xmlNode.ChildNodes[0];
                    if (comboNode.Name == "combo")
                    {
                        selectedIndex = Convert.ToInt32(comboNode.Attributes["selectedIndex"].Value);
                    }
                    // Options beyond the end of the combo are skipped, so an out-of-range index
                    // adds no value for that key.
                    if (selectedIndex < comboNode.ChildNodes.Count)
                    {
                        string value = comboNode.ChildNodes[selectedIndex].Attributes["value"].Value;
                        valueArrayList.Add(value);
                    }
                }
            }
            if (ValuesAreSame(valueArrayList))
            {
                // Collapses a list of equal values to its first entry, so the join below writes a
                // single value.
                valueArrayList.RemoveRange(1, valueArrayList.Count - 1);
            }
            foreach (string value in valueArrayList)
            {
                if (selectedValue.Length > 0)
                {
                    selectedValue = selectedValue + ", ";
                }
                selectedValue = selectedValue + value;
            }
            // The result goes into the option the parent's own combo currently selects, not into a
            // fixed option.
            foreach (XmlNode xmlNode in parentNode.ChildNodes)
            {
                if (xmlNode.Name != "param" || xmlNode.Attributes["id"].Value != paramId)
                {
                    continue;
                }
                XmlNode comboNode = xmlNode.ChildNodes[0];
                if (comboNode.Name == "combo")
                {
                    string comboSelectedIndex = comboNode.Attributes["selectedIndex"].Value;
                    comboNode.ChildNodes[Convert.ToInt32(comboSelectedIndex)].Attributes["value"].Value = selectedValue;
                }
            }
            // Recursion ends when an element has no parent, or when the parent is not an
            // XmlElement (the document node above the root), because the call then receives null.
            UpdateParentParamValue(parentNode as XmlElement, paramId);
        }

        /// <summary>
        /// Returns true when every entry equals the others and false for an empty list. The
        /// comparison starts only once a non-empty value has been seen, so leading empty entries do
        /// not count as a difference.
        /// </summary>
        private bool ValuesAreSame(ArrayList list)
        {
            if (list.Count == 0)
            {
                return false;
            }
            string tmpValue = string.Empty;
            foreach (string value in list)
            {
                if (tmpValue != value && tmpValue != string.Empty)
                {
                    return false;
                }
                tmpValue = value;
            }
            return true;
        }

        /// <summary>
        /// Commits a typed value for one parameter. It first writes the value into the selected
        /// element's own matching param, then pushes it into all nested keys with UpdateParamValue,
        /// then rolls the result up through the ancestors. It requires the tree's selected item to
        /// be an XmlElement.
        /// </summary>
        public void UpdateNodesValue(string value, string paramId)
        {
            XmlElement selectedElement = this.paramsTree.SelectedItem as XmlElement;
            int selectedIndex = 0;
            foreach (XmlNode keyNode in selectedElement.ChildNodes)
            {
                if (keyNode.Name != "param" || keyNode.Attributes["id"].Value != paramId)
                {
                    continue;
                }
                XmlNode comboNode = keyNode.ChildNodes[0];
                if (comboNode.Name == "combo")
                {
                    selectedIndex = Convert.ToInt32(comboNode.Attributes["selectedIndex"].Value);
                }
                // The value replaces the option the combo currently selects, so the same text box
                // edits whichever option is chosen.
                comboNode.ChildNodes[selectedIndex].Attributes["value"].Value = value;
            }

            // The value goes down before the ancestors are recomputed, so UpdateParentParamValue
            // reads child values that already hold the new text.
            UpdateParamValue(selectedElement, value, paramId);
            UpdateParentParamValue(selectedElement, paramId);            
        }

        /// <summary>
        /// Writes the value into the selected option of the matching param inside every "key"
        /// child, then recurses into each of those keys. The whole "key" subtree below the element
        /// is updated, whether or not a given key contains the param.
        /// </summary>
        public void UpdateParamValue(XmlElement xmlElement, string value, string paramId)
        {
            if (xmlElement == null)
            {
                return;
            }
            int selectedIndex = 0;
            foreach (XmlNode keyNode in xmlElement.ChildNodes)
            {
                if (keyNode.Name != "key")
                {
                    continue;
                }
                foreach (XmlNode xmlNode in keyNode.ChildNodes)
                {
                    if (xmlNode.Name != "param" || xmlNode.Attributes["id"].Value != paramId)
                    {
                        continue;
                    }
                    XmlNode comboNode = xmlNode.ChildNodes[0];
                    if (comboNode.Name == "combo")
                    {
                        selectedIndex = Convert.ToInt32(comboNode.Attributes["selectedIndex"].Value);
                    }
                    comboNode.ChildNodes[selectedIndex].Attributes["value"].Value = value;
                }
                UpdateParamValue(keyNode as XmlElement, value, paramId);
            }
        }

        /// <summary>
        /// Applies a combo index to one parameter across the hierarchy. It sets the element's own
        /// combo when the index is not -1 and lies within the options, then adjusts down into
        /// nested keys and up through ancestors. Children are updated before the parents compute
        /// their common index, and values roll up last so they reflect the final indices.
        /// </summary>
        public void UpdateSelectedIndexValue(XmlElement xmlElement, int selectedIndex, string paramId)
        {
            if (xmlElement != null)
            {
                foreach (XmlNode ownNode in xmlElement.ChildNodes)
                {
                    if (ownNode.Name != "param" || ownNode.Attributes["id"].Value != paramId)
                    {
                        continue;
                    }
                    XmlNode ownCombo = ownNode.ChildNodes[0];
                    if (ownCombo.Name == "combo" && selectedIndex != -1 && selectedIndex < ownCombo.ChildNodes.Count)
                    {
                        ownCombo.Attributes["selectedIndex"].Value = selectedIndex.ToString();
                    }
                }
            }
            UpdateElementSelectedDownValues(xmlElement, selectedIndex, paramId);
            UpdateSelectedIndexChildren(xmlElement, selectedIndex, paramId);
            UpdateParentSelectedIndexValue(xmlElement, paramId);
            UpdateParentParamValue(xmlElement, paramId);
        }

        /// <summary>
        /// Only for "key" or "calc" elements. When the option chosen at selectedIndex has id
        /// "down", it rebuilds this element's param value from its keys: passing the param lets
        /// UpdateParentParamValue use this element as the parent. Only the first child with the
        /// param id is examined.
        /// </summary>
        private void UpdateElementSelectedDownValues(XmlElement xmlElement, int selectedIndex, string paramId)
        {
            try
            {
                if (xmlElement.Name != "key" && xmlElement.Name != "calc")
                {
                    return;
                }
                foreach (XmlNode el in xmlElement.ChildNodes)
                {
                    if (el.Attributes == null || el.Attributes["id"].Value != paramId)
                    {
                        continue;
                    }
                    XmlNode comboNode = el.ChildNodes[0];
                    if (comboNode.ChildNodes[selectedIndex].Attributes["id"].Value != "down")
                    {
                        break;
                    }
                    UpdateParentParamValue(el as XmlElement, paramId);
                    break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the index into the matching param of each nested "key", descending only into keys
        /// that contain that param. An index of -1 or one beyond a key's options leaves that key's
        /// combo unchanged, but the descent still continues.
        /// </summary>
        public void UpdateSelectedIndexChildren(XmlElement xmlElement, int selectedIndex, string paramId)
        {
            if (xmlElement == null)
            {
                return;
            }
            foreach (XmlNode keyNode in xmlElement.ChildNodes)
            {
                if (keyNode.Name != "key")
                {
                    continue;
                }
                bool foundNode = false;
                foreach (XmlNode xmlNode in keyNode.ChildNodes)
                {
                    if (xmlNode.Attributes == null || xmlNode.Attributes["id"].Value != paramId)
                    {
                        continue;
                    }
                    foundNode = true;
                    XmlNode comboNode = xmlNode.ChildNodes[0];
                    if (comboNode.Name == "combo" && selectedIndex != -1 && selectedIndex < comboNode.ChildNodes.Count)
                    {
                        comboNode.Attributes["selectedIndex"].Value = selectedIndex.ToString();
                    }
                }
                if (foundNode)
                {
                    UpdateSelectedIndexChildren(keyNode as XmlElement, selectedIndex, paramId);
                }
            }
        }

        /// <summary>
        /// Sets the selected index of the parent's own param from its children, then repeats up the
        /// ancestors. When all key children agree on an index, the parent takes that index;
        /// otherwise it selects a "down" option, and one is created first if the combo has none.
        /// </summary>
        private void UpdateParentSelectedIndexValue(XmlElement xmlElement, string paramId)
        {
            if (xmlElement == null)
            {
                return;
            }
            XmlNode parentNode = xmlElement.ParentNode;
            if (parentNode == null)
            {
                return;
            }

            // Returns -1 both when the children disagree and when no key child has a matching
            // combo; both cases lead to the "down" option below.
            int resultCombosIndex = ChildernMutualSelectedIndex(parentNode, paramId);
            foreach (XmlNode xmlNode in parentNode.ChildNodes)
            {
                if (xmlNode.Name != "param" || xmlNode.Attributes["id"].Value != paramId)
                {
                    continue;
                }
                XmlNode comboNode = xmlNode.ChildNodes[0];
                if (comboNode.Name == "combo")
                {
                    if (resultCombosIndex != -1)
                    {
                        comboNode.Attributes["selectedIndex"].Value = resultCombosIndex.ToString();
                        continue;
                    }
                    // GetDownIndex is 1-based, with 0 meaning absent. Example: a 3-option combo
                    // without "down" gets a cloned fourth option, downIndex becomes 4, and
                    // selectedIndex becomes "3". A "down" already at position 2 gives 3, and
                    // selectedIndex becomes "2".
                    int downIndex = GetDownIndex(comboNode);
                    if (downIndex == 0)
                    {
                        // Cloning the first option makes sure the new option carries the "id" and
                        // "value" attributes that are set next.
                        comboNode.AppendChild(comboNode.ChildNodes[0].Clone());
                        comboNode.LastChild.InnerText = "מלמטה";
                        comboNode.LastChild.Attributes["id"].Value = "down";
                        comboNode.LastChild.Attributes["value"].Value = "0";
                        downIndex = comboNode.ChildNodes.Count;
                    }
                    comboNode.Attributes["selectedIndex"].Value = (downIndex - 1).ToString();

                }
            }
            UpdateParentSelectedIndexValue(parentNode as XmlElement, paramId);
        }

        /// <summary>
        /// Returns the 1-based position of the first option whose id is "down", or 0 when there is
        /// none. Every option is expected to have an "id" attribute.
        /// </summary>
        private int GetDownIndex(XmlNode comboNode)
        {
            int index = 1;
            foreach (XmlNode item in comboNode)
            {
                if (item.Attributes["id"].Value == "down")
                {
                    return index;
                }
                index++;
            }
            return 0;
        }

        /// <summary>
        /// recursive loop to find if the comboboxes of the same parameter 
        /// in different FormulaKey are mutual
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="paramId"></param>
        /// <returns>If no difference found return selectedIndex, else -1</returns>
        private int ChildernMutualSelectedIndex(XmlNode parentNode, string paramId)
        {
            // Stays -1 until the first matching combo is read. Example: indices 1,1 return 1,
            // indices 1,2 return -1, and no match at all returns -1.
            int continuousSelectedIndex = -1;
            foreach (XmlNode childNode in parentNode.ChildNodes)
            {
                if (childNode.Name != "key")
                {
                    continue;
                }
                foreach (XmlNode xmlNode in childNode.ChildNodes)
                {
                    if (xmlNode.Name != "param" || xmlNode.Attributes["id"].Value != paramId)
                    {
                        continue;
                    }
                    XmlNode comboNode = xmlNode.ChildNodes[0];
                    if (comboNode.Name == "combo")
                    {
                        int comboSelectedIndex = Convert.ToInt32(comboNode.Attributes["selectedIndex"].Value);
                        if (continuousSelectedIndex != -1 && continuousSelectedIndex != comboSelectedIndex)
                        {
                            //if one Index is different return the initial selectedIndex
                            return -1;
                        }
                        continuousSelectedIndex = comboSelectedIndex;
                    }
                }
            }
            return continuousSelectedIndex;
        }
        #endregion

        #region Row Events- of paramValue and combo
        /// <summary>
        /// Opens the button's context menu anchored at the button itself, so a left click shows the
        /// same menu as a right click would.
        /// </summary>
        private void OnBtnClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Only edits made while the box has focus mark it dirty, so text that changes while the
        /// box is unfocused does not lead to a commit.
        /// </summary>
        private void paramValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox paramValue = sender as TextBox;

            if (!paramValue.IsFocused)
            {
                return;
            }
            m_ParamValueTextChanged = true;
        }

        /// <summary>
        /// Losing focus commits a pending edit. The flag is cleared before the update so a later
        /// Return or focus loss does not apply it again. The box's Tag holds the attribute whose
        /// Value is the param id.
        /// </summary>
        private void paramValue_LostFocus(object sender, RoutedEventArgs e)
        {
            m_IsTextBoxFocused = false;
            if (m_ParamValueTextChanged)
            {
                TextBox paramValue = sender as TextBox;
                m_ParamValueTextChanged = false;
                XmlAttribute paramIdAttribute = paramValue.Tag as XmlAttribute;
                UpdateNodesValue(paramValue.Text, paramIdAttribute.Value);
                OnParameterValueChanged(paramIdAttribute.Value);
            }
        }
        private void paramValue_GotFocus(object sender, RoutedEventArgs e)
        {
            m_IsTextBoxFocused = true;
        }

        /// <summary>
        /// Return commits the pending edit in the same way as losing focus; the cleared flag stops
        /// the focus loss that follows from committing it a second time.
        /// </summary>
        private void paramValue_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && m_ParamValueTextChanged)
            {
                TextBox paramValue = sender as TextBox;
                m_ParamValueTextChanged = false;
                XmlAttribute paramIdAttribute = paramValue.Tag as XmlAttribute;
                UpdateNodesValue(paramValue.Text, paramIdAttribute.Value);
                OnParameterValueChanged(paramIdAttribute.Value);
            }
        }
        private void OnParameterValueChanged(string changedParamId)
        {
             if (this.ParameterValueChanged != null)
            {
                this.ParameterValueChanged(this, new ParameterChangedEventArgs(changedParamId));
            }
        }
        /// <summary>
        /// Handles only selections made while keyboard focus is inside the combo, so other
        /// selection changes do not write to the XML. After the update, choosing the option with
        /// the literal label below moves focus to the sibling text box for typing.
        /// </summary>
        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            if (!combo.IsKeyboardFocusWithin)
            {
                return;
            }
            if (!inComboProccess)
            {
                inComboProccess = true;
                int selectedIndex = combo.SelectedIndex;
                XmlAttribute paramIdAttribute = combo.Tag as XmlAttribute;
                UpdateSelectedIndexValue(selectedIndex, paramIdAttribute.Value);
                // The guard is lowered before focus moves, so the text box's focus events are not
                // blocked by it.
                inComboProccess = false;
                StackPanel sp = combo.Parent as StackPanel;
                // Relies on the combo's parent being a StackPanel whose second child is the value
                // text box.
                TextBox paramValue = sp.Children[1] as TextBox;
                if (paramValue != null && combo.SelectedValue != null && combo.SelectedValue.ToString() == "משתמש")
                {
                    paramValue.Focus();
                }

                // Raised even when the text box has just taken focus; a value typed next is
                // reported separately when it is committed.
                OnParameterValueChanged(paramIdAttribute.Value);
            }
        }
        #endregion

        #region Colors Handling
        /// <summary>
        /// Each color setter copies the ARGB channels of a System.Drawing.Color into a new WPF
        /// SolidColorBrush and assigns it to the matching part.
        /// </summary>
        public System.Drawing.Color ParamListBackColor
        {
            set
            {
                System.Drawing.Color c = value;
                SolidColorBrush s = new SolidColorBrush();
                s.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
                this.ParamList.Background = s;
            }
        }

        public System.Drawing.Color ParamTreeBackColor
        {
            set
            {
                System.Drawing.Color c = value;
                SolidColorBrush s = new SolidColorBrush();
                s.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
                this.paramsTree.Background = s;
            }
        }

        public System.Drawing.Color ParamListForeColor
        {
            set
            {
                System.Drawing.Color c = value;
                SolidColorBrush s = new SolidColorBrush();
                s.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
                this.ParamList.Foreground = s;
            }
        }

        public System.Drawing.Color ParamTreeForeColor
        {
            set
            {
                System.Drawing.Color c = value;
                SolidColorBrush s = new SolidColorBrush();
                s.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
                this.paramsTree.Foreground = s;
            }
        }

        public System.Drawing.Color BackColor
        {
            set
            {
                System.Drawing.Color c = value;
                SolidColorBrush s = new SolidColorBrush();
                s.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
                this.Background = s;
            }
        }

        public System.Drawing.Color ForeColor
        {
            set
            {
                System.Drawing.Color c = value;
                SolidColorBrush s = new SolidColorBrush();
                s.Color = System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
                this.Foreground = s;
            }
        }

        /// <summary>
        /// Updates the shared "UserBrush" resource. A frozen brush cannot be modified, so a clone
        /// with the new color replaces the dictionary entry, and DynamicResource users pick up the
        /// replacement. An unfrozen brush is recolored in place. The setters below follow the same
        /// pattern for their own resource keys.
        /// </summary>
        public System.Drawing.Color UserColor
        {
            set
            {
                System.Drawing.Color colorValue = value;
                SolidColorBrush userBrush = this.Resources["UserBrush"] as SolidColorBrush;
                // This brush is only a holder for the converted color; the one that gets used is
                // the clone or the existing resource.
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromArgb(colorValue.A, colorValue.R,
                                                                    colorValue.G, colorValue.B);
                if (userBrush.IsFrozen)
                {
                    SolidColorBrush newBrush = userBrush.Clone();
                    newBrush.Color = brush.Color;
                    this.Resources["UserBrush"] = newBrush;
                }
                else
                {
                    userBrush.Color = brush.Color;
                }
            }
        }

        public System.Drawing.Color UserBrushBackground
        {
            set
            {
                System.Drawing.Color colorValue = value;
                SolidColorBrush userBrushBackground = this.Resources["UserBrushBackground"] as SolidColorBrush;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromArgb(colorValue.A, colorValue.R,
                                                                    colorValue.G, colorValue.B);
                if (userBrushBackground.IsFrozen)
                {
                    SolidColorBrush newBrush = userBrushBackground.Clone();
                    newBrush.Color = brush.Color;
                    this.Resources["UserBrushBackground"] = newBrush;
                }
                else
                {
                    userBrushBackground.Color = brush.Color;
                }
            }
        }

        public System.Drawing.Color BursaColor
        {
            set
            {
                System.Drawing.Color colorValue = value;
                SolidColorBrush bursaBrush = this.Resources["BursaBrush"] as SolidColorBrush;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromArgb(colorValue.A, colorValue.R,
                                                                    colorValue.G, colorValue.B);
                if (bursaBrush.IsFrozen)
                {
                    SolidColorBrush newBrush = bursaBrush.Clone();
                    newBrush.Color = brush.Color;
                    this.Resources["BursaBrush"] = newBrush;
                }
                else
                {
                    bursaBrush.Color = brush.Color;
                }
            }
        }

        public System.Drawing.Color BursaBackgroundColor
        {
            set
            {
                System.Drawing.Color colorValue = value;
                SolidColorBrush bursaBrush = this.Resources["BursaBrushBackground"] as SolidColorBrush;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromArgb(colorValue.A, colorValue.R,
                                                                    colorValue.G, colorValue.B);
                if (bursaBrush.IsFrozen)
                {
                    SolidColorBrush newBrush = bursaBrush.Clone();
                    newBrush.Color = brush.Color;
                    this.Resources["BursaBrushBackground"] = newBrush;
                }
                else
                {
                    bursaBrush.Color = brush.Color;
                }
            }
        }

        public System.Drawing.Color BrokerColor
        {
            set
            {
                System.Drawing.Color colorValue = value;
                SolidColorBrush brokerBrush = this.Resources["BrokerBrush"] as SolidColorBrush;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromArgb(colorValue.A, colorValue.R,
                                                                    colorValue.G, colorValue.B);
                if (brokerBrush.IsFrozen)
                {
                    SolidColorBrush newBrush = brokerBrush.Clone();
                    newBrush.Color = brush.Color;
                    this.Resources["BrokerBrush"] = newBrush;
                }
                else
                {
                    brokerBrush.Color = brush.Color;
                }
            }
        }

        public System.Drawing.Color DownColor
        {
            set
            {
                System.Drawing.Color colorValue = value;
                SolidColorBrush downBrush = this.Resources["DownBrush"] as SolidColorBrush;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromArgb(colorValue.A, colorValue.R,
                                                                    colorValue.G, colorValue.B);
                if (downBrush.IsFrozen)
                {
                    SolidColorBrush newBrush = downBrush.Clone();
                    newBrush.Color = brush.Color;
                    this.Resources["DownBrush"] = newBrush;
                }
                else
                {
                    downBrush.Color = brush.Color;
                }
            }
        }

        public System.Drawing.Color DefaultColor
        {
            set
            {
                System.Drawing.Color colorValue = value;
                SolidColorBrush defaultBrush = this.Resources["DefaultBrush"] as SolidColorBrush;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = System.Windows.Media.Color.FromArgb(colorValue.A, colorValue.R,
                                                                    colorValue.G, colorValue.B);
                if (defaultBrush.IsFrozen)
                {
                    SolidColorBrush newBrush = defaultBrush.Clone();
                    newBrush.Color = brush.Color;
                    this.Resources["DefaultBrush"] = newBrush;
                }
                else
                {
                    defaultBrush.Color = brush.Color;
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the family name of the font is used and stored as the "fontFamily" resource; size
        /// and style are not applied.
        /// </summary>
        public Font ParamFont
        {
            set
            {
                System.Drawing.Font f = value;
                System.Windows.Media.FontFamily family = new System.Windows.Media.FontFamily(f.FontFamily.Name);
                this.Resources["fontFamily"] = family;
            }
        }

        private void combo_DropDownOpened(object sender, EventArgs e)
        {
            m_IsComboOpen = true;
        }

        private void combo_DropDownClosed(object sender, EventArgs e)
        {
            m_IsComboOpen = false;
        }


        /// <summary>
        /// Reports whether a combo drop-down is currently open, as recorded by the DropDownOpened
        /// and DropDownClosed handlers.
        /// </summary>
        public bool IsComboOpen
        {
            get { return m_IsComboOpen; }
        }
        public bool IsTextBoxFocused
        {
            get { return m_IsTextBoxFocused; }
        }


        private void paramsTree_Expanded(object sender,
                       RoutedEventArgs e)
        {
            HandleTreeViewCollapsedExpanded(e);
        }

        private void paramsTree_Collapsed(object sender,
                              RoutedEventArgs e)
        {
            HandleTreeViewCollapsedExpanded(e);
        }

        /// <summary>
        /// Selects a tree item whenever it is expanded or collapsed, so the list follows the item
        /// the user toggled.
        /// </summary>
        private static void HandleTreeViewCollapsedExpanded(RoutedEventArgs e)
        {
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            // test if it's really the TreeViewItem that raised the Collapsed/Expanded event
            // we only want to process those events
            if (item == null)
            {
                return;
            }
            item.IsSelected = true;
        }

        /// <summary>
        /// Example: an ActualHeight of 650 gives the tree a MaxHeight of 450, and an ActualHeight
        /// of 150 gives it 0. The height used is the whole control's, not the dock panel's.
        /// </summary>
        private void DockPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (paramsTree == null)
            {
                return;
            }
            // Leaves about 200 units of height for the param list below the tree. When the control
            // is shorter than 200 the tree gets no height.
            paramsTree.MaxHeight = Math.Max(0, this.ActualHeight - 200);
        }
    }
}
