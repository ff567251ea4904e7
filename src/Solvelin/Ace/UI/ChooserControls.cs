using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// The search-results grid of the choosers. The search box keeps the focus while the user
    /// types, and hands the grid the navigation keys so they move the grid's current row.
    /// </summary>
    public class DataGridViewWithKeys : DataGridView
    {
        public void DispatchKeyPress(KeyEventArgs e)
        {
            if (e == null || RowCount == 0)
                return;

            // With no current cell the first key selects the first row.
            if (CurrentCell == null)
            {
                int col = FirstDisplayedColumnIndex();
                if (col < 0)
                    return;
                CurrentCell = Rows[0].Cells[col];
                return;
            }

            ProcessDataGridViewKey(e);
        }

        int FirstDisplayedColumnIndex()
        {
            foreach (DataGridViewColumn c in Columns)
                if (c.Visible)
                    return c.Index;
            return -1;
        }
    }

    /// <summary>
    /// A tree in which several nodes can be selected: Ctrl+click adds or removes a node, Shift
    /// selects the shown nodes between the last clicked node and this one, a plain click selects
    /// one node. Pressing on a node that is already selected keeps the selection, so the
    /// selected nodes can be dragged together; releasing without a drag selects that node alone.
    /// Selected nodes other than the tree's own SelectedNode are shown in the highlight colours.
    /// </summary>
    public class TreeViewMultiSelect : TreeView
    {
        readonly List<TreeNode> m_Selected = new List<TreeNode>();
        readonly Dictionary<TreeNode, Color[]> m_SavedColors = new Dictionary<TreeNode, Color[]>();
        TreeNode m_Anchor;
        TreeNode m_PressedSelected;
        bool m_HideSelectionOnLeave = true;

        /// <summary>
        /// When true the highlight of the selected nodes is hidden while the tree has no focus.
        /// </summary>
        public bool HideSelectionOnLeave
        {
            get { return m_HideSelectionOnLeave; }
            set
            {
                m_HideSelectionOnLeave = value;
                HideSelection = value;
                UpdateHighlight();
            }
        }

        /// <summary>
        /// The selected nodes still in this tree, in the order they were selected.
        /// </summary>
        public List<TreeNode> SelectedNodes
        {
            get
            {
                m_Selected.RemoveAll(n => n.TreeView != this);
                List<TreeNode> list = new List<TreeNode>(m_Selected);
                if (list.Count == 0 && SelectedNode != null)
                    list.Add(SelectedNode);
                return list;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Read before the base selects the node under the mouse.
            m_PressedSelected = null;
            if (e.Button == MouseButtons.Left && ModifierKeys == Keys.None && m_Selected.Count > 1)
            {
                TreeNode n = GetNodeAt(e.X, e.Y);
                if (n != null && m_Selected.Contains(n))
                    m_PressedSelected = n;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Released without a drag: the pressed node becomes the only selected one.
            TreeNode n = m_PressedSelected;
            m_PressedSelected = null;
            if (n != null && n.TreeView == this && GetNodeAt(e.X, e.Y) == n)
                SelectOnly(n);
            base.OnMouseUp(e);
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            if (e.Cancel || e.Node == null)
                return;

            // Ctrl+click on a selected node takes it out of the selection and leaves the
            // tree's current node where it is.
            if ((ModifierKeys & Keys.Control) != 0 && e.Action == TreeViewAction.ByMouse &&
                m_Selected.Contains(e.Node) && m_Selected.Count > 1)
            {
                m_Selected.Remove(e.Node);
                m_Anchor = e.Node;
                UpdateHighlight();
                e.Cancel = true;
            }
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            TreeNode node = e.Node;
            if (node != null)
            {
                Keys mods = ModifierKeys;
                bool byUser = e.Action == TreeViewAction.ByMouse || e.Action == TreeViewAction.ByKeyboard;

                if (byUser && (mods & Keys.Shift) != 0 && m_Anchor != null && m_Anchor.TreeView == this)
                {
                    m_Selected.Clear();
                    m_Selected.AddRange(ShownNodesBetween(m_Anchor, node));
                }
                else if (byUser && (mods & Keys.Control) != 0)
                {
                    if (!m_Selected.Contains(node))
                        m_Selected.Add(node);
                    m_Anchor = node;
                }
                else if (node == m_PressedSelected)
                {
                    // Keep the selection for a drag; OnMouseUp narrows it if there was none.
                    if (!m_Selected.Contains(node))
                        m_Selected.Add(node);
                }
                else
                {
                    m_Selected.Clear();
                    m_Selected.Add(node);
                    m_Anchor = node;
                }
                UpdateHighlight();
            }
            base.OnAfterSelect(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            UpdateHighlight();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            UpdateHighlight();
        }

        void SelectOnly(TreeNode node)
        {
            m_Selected.Clear();
            m_Selected.Add(node);
            m_Anchor = node;
            UpdateHighlight();
        }

        /// <summary>
        /// The expanded-and-shown nodes from a to b inclusive, in tree order.
        /// </summary>
        List<TreeNode> ShownNodesBetween(TreeNode a, TreeNode b)
        {
            List<TreeNode> shown = new List<TreeNode>();
            AddShown(Nodes, shown);
            int ia = shown.IndexOf(a);
            int ib = shown.IndexOf(b);
            if (ia < 0 || ib < 0)
                return new List<TreeNode> { b };
            if (ia > ib)
            {
                int t = ia;
                ia = ib;
                ib = t;
            }
            return shown.GetRange(ia, ib - ia + 1);
        }

        static void AddShown(TreeNodeCollection nodes, List<TreeNode> list)
        {
            foreach (TreeNode n in nodes)
            {
                list.Add(n);
                if (n.IsExpanded)
                    AddShown(n.Nodes, list);
            }
        }

        /// <summary>
        /// Gives the selected nodes the highlight colours and gives every other node back the
        /// colours it had before it was highlighted.
        /// </summary>
        void UpdateHighlight()
        {
            m_Selected.RemoveAll(n => n.TreeView != this);
            bool show = !m_HideSelectionOnLeave || Focused;

            foreach (TreeNode n in new List<TreeNode>(m_SavedColors.Keys))
            {
                if (show && m_Selected.Contains(n) && n != SelectedNode)
                    continue;
                Color[] c = m_SavedColors[n];
                m_SavedColors.Remove(n);
                n.ForeColor = c[0];
                n.BackColor = c[1];
            }

            if (!show)
                return;

            foreach (TreeNode n in m_Selected)
            {
                // The tree draws its own current node.
                if (n == SelectedNode || m_SavedColors.ContainsKey(n))
                    continue;
                m_SavedColors[n] = new Color[] { n.ForeColor, n.BackColor };
                n.ForeColor = SystemColors.HighlightText;
                n.BackColor = SystemColors.Highlight;
            }
        }
    }
}
