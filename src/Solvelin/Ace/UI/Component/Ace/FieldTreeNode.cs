using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lanralin.Core;

namespace Solvelin.Ace.UI.Component.Ace
{
    /// <summary>
    /// A node of the field chooser's tree: a field, or a field chain (a group of fields). A chain
    /// gets one plain placeholder child so the tree shows an expand box before its fields are
    /// fetched; ChildrenQueried turns true once the placeholder has been replaced.
    /// </summary>
    public class FieldTreeNode : TreeNode
    {
        readonly FieldInfo m_Field;

        public FieldTreeNode(FieldInfo field)
        {
            m_Field = field;
            Text = string.IsNullOrEmpty(field.Name) ? field.Symbol : field.Name;
            ToolTipText = field.FullSymbol;

            if (field.IsChain)
            {
                ImageKey = "FieldGroup";
                SelectedImageKey = "FieldGroup";
                Nodes.Add(new TreeNode());
            }
        }

        public FieldInfo Field
        {
            get { return m_Field; }
        }

        /// <summary>
        /// A chain groups fields; it is not a field that can be picked itself.
        /// </summary>
        public bool IsFieldGroup
        {
            get { return m_Field.IsChain; }
        }

        public bool ChildrenQueried
        {
            get { return Nodes.Count != 1 || Nodes[0].GetType() != typeof(TreeNode); }
        }
    }

    /// <summary>
    /// Orders sibling nodes of the field tree: groups before fields, each by their text.
    /// </summary>
    public class FieldsTreeNodeComparer : IComparer<TreeNode>
    {
        public int Compare(TreeNode x, TreeNode y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            bool gx = IsGroup(x);
            bool gy = IsGroup(y);
            if (gx != gy)
                return gx ? -1 : 1;

            return string.Compare(x.Text, y.Text, StringComparison.CurrentCulture);
        }

        static bool IsGroup(TreeNode n)
        {
            FieldTreeNode f = n as FieldTreeNode;
            return f == null ? n.Nodes.Count > 0 : f.IsFieldGroup;
        }
    }
}
