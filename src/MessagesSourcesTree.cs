/*
 * A WinForms user control that shows message sources as a checkbox tree. A fixed top-level group
 * holds the manager's RSS root group, with groups shown as folder nodes and sources as leaf nodes.
 * The checkboxes mirror m_ActiveSources in both directions. Add-group, add-feed, rename, delete
 * and drag-and-drop edits change both the TreeNode hierarchy and the group model, then push
 * m_RssRootGroup back through AceMessagesManager.UpdateFeedsTree. ReBuildTree regenerates
 * everything on the application bar's thread, and two dictionaries map model objects to their
 * nodes so later notifications can find them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lanralin;
using AccessorsCollections;
using Solvelin.Ace.UI;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    public  class MessagesSourcesTree : UserControl, IAceMessageSourceListener
    {

        #region Enums

        /// <summary>
        /// Indices into m_ImageList; they match the designer key order (0 closed folder, 1 open
        /// folder), and ClearImagesList keeps exactly these two positions.
        /// </summary>
        private enum FolderImage
        {
            Open = 1,
            Closed = 0,
        }
        #endregion
        #region Fields
        /// <summary>
        /// Guards ReBuildTree through TimedLock so two rebuilds never clear and refill the tree and
        /// maps at the same time.
        /// </summary>
        private object m_RebuildSynchObj = new object();
        /// <summary>
        /// Starts drags from m_Tree; HandleDragSourceHelperBeforeStartDrag decides whether a drag
        /// may begin and what data it carries.
        /// </summary>
        private DragSourceHelper m_DragSourceHelper;
        private IContainer components;
        private TreeView m_Tree;
        private ImageList m_ImageList;
        /// <summary>
        /// Sources whose checkboxes are ticked; ReflectProperties and UncheckAll replace the whole
        /// collection, so any reference to it goes stale after those calls.
        /// </summary>
        private AceMessagesSourcesCollection m_ActiveSources = new AceMessagesSourcesCollection();

        //  NOTE: If RootGroup ever changed , this members should be changed :)
        AceMessagesSourcesGroup m_RootGroup = new AceMessagesSourcesGroup("הודעות", LanralinMessageType.MessageSource);
        /// <summary>
        /// Node lookup for groups, filled by GroupToNode and HandleAddGroupMenuItemClick, emptied
        /// by ReBuildTree and trimmed by DeleteNode; it must change whenever group nodes are added
        /// or removed.
        /// </summary>
        Dictionary<AceMessagesSourcesGroup, TreeNode> m_GroupNodes = new Dictionary<AceMessagesSourcesGroup, TreeNode>();
        /// <summary>
        /// Node lookup for sources, used by AddFeed to spot duplicates and by OnSourceInfoChanged
        /// to find the node whose caption changed.
        /// </summary>
        Dictionary<AceMessageSource, TreeNode> m_SourcesNodes = new Dictionary<AceMessageSource, TreeNode>();
        /// <summary>
        /// Set by ReBuildTree from the manager and passed to UpdateFeedsTree after every edit; it
        /// stays null until a rebuild reaches an active manager.
        /// </summary>
        AceMessagesSourcesGroup m_RssRootGroup = null;
        private delegate void HandleGroupSubGroupsChangedDelegate(object sender, GroupsCollectionChangedEventArgs e);
        private delegate void ReBuildTreeDelegate();
        /// <summary>
        /// Created once on first use, so each cross-thread rebuild posts the same delegate
        /// instance.
        /// </summary>
        private ReBuildTreeDelegate m_ReBuildTreeDelegate = null;
        #endregion

        public event EventHandler SourcesGroupSelected;
        public event EventHandler SourceSelected;
        #region ctor
        public MessagesSourcesTree()
        {
            // Designer setup must run first because every line below uses m_Tree.
            this.InitializeComponent();

            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Editing is switched on for the whole tree; HandleFeedsTreeBeforeLabelEdit then
            // cancels it node by node.
            m_Tree.LabelEdit = true;

            m_Tree.AfterLabelEdit += this.HandleFeedsTreeAfterLabelEdit;
            m_Tree.BeforeLabelEdit += this.HandleFeedsTreeBeforeLabelEdit;
            m_Tree.AfterCollapse += this.HandleFeedsTreeAfterCollapse;
            m_Tree.AfterExpand += this.HandleFeedsTreeAfterExpand;
            m_Tree.AfterCheck += this.HandleFeedsTreeAfterCheck;
            m_Tree.NodeMouseClick += this.HandleFeedsTreeNodeMouseClick;
            m_Tree.MouseClick += this.HandleFeedsTreeMouseClick;
            m_Tree.KeyDown += this.HandleFeedsTreeKeyDown;
            m_Tree.AfterSelect += this.HandleFeedsTreeAfterSelect;

            m_Tree.AllowDrop = true;
            m_Tree.DragEnter += this.HandleFeedsTreeDragEnter;
            m_Tree.DragDrop += this.HandleFeedsTreeDragDrop;

            // The helper is handed m_Tree, so drags start from tree nodes; only nodes accepted in
            // the BeforeStartDrag handler actually get dragged.
            m_DragSourceHelper = new DragSourceHelper(m_Tree);
            m_DragSourceHelper.BeforeStartDrag += this.HandleDragSourceHelperBeforeStartDrag;

            // Registers this control with the manager before the first build, so source changes
            // reach OnSourceInfoChanged.
            AceMessagesManager.Instance.RegisterSourceUser(this);
            // At design time the tree is left empty; it is populated only at runtime.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                this.ReBuildTree();
            }
        }

        #endregion

        /// <summary>
        /// Asks for confirmation first; any answer other than OK, including the Cancel default,
        /// leaves the sources and tree untouched. On OK the manager reloads its defaults and the
        /// tree is rebuilt from them.
        /// </summary>
        public void HandleServerFeedsMIClick()
        {
            AceMessageBoxResult result = AceMessageBox.Show(AceMessageBoxButtons.OKCancel, AceMessageBoxResult.Cancel, "שחזור הגדרות ", "פעולה זו תמחק את כל הקישורים הידניים שהתווספו,להמשיך?");
            if (result != AceMessageBoxResult.OK)
            {
                return;
            }
            AceMessagesManager.Instance.ReloadDefaults();
            this.ReBuildTree();
        }

        /// <summary>
        /// Entry point for both the Delete key and the menu item. It pushes the changed RSS group
        /// model to the manager after removing the node.
        /// </summary>
        private void DeleteSelectedNode()
        {
            if (m_Tree.SelectedNode == null)
            {
                return;
            }

            // The top node and its direct children, such as the RSS root group, are protected and
            // never deleted.
            if ((m_Tree.SelectedNode == this.RootNode)
                || (m_Tree.SelectedNode.Parent == this.RootNode))
            {
                return;
            }

            this.DeleteNode(m_Tree.SelectedNode);
            AceMessagesManager.Instance.UpdateFeedsTree(this.m_RssRootGroup);
        }

        /// <summary>
        /// Recursively removes a node and everything below it from the tree, the lookup maps, the
        /// active set and the parent group's model. Sources are also deleted from the manager. A
        /// node without a parent (the top node) is ignored.
        /// </summary>
        private void DeleteNode(TreeNode nodeToDelete)
        {
            if (nodeToDelete == null || nodeToDelete.Parent == null)
            {
                return;
            }

            AceMessageSource source = nodeToDelete.Tag as AceMessageSource;
            AceMessagesSourcesGroup group = nodeToDelete.Tag as AceMessagesSourcesGroup;
            AceMessagesSourcesGroup parentGroup = nodeToDelete.Parent.Tag as AceMessagesSourcesGroup;

            if (source != null)
            {
                m_ActiveSources.Remove(source);
                AceMessagesManager.Instance.DeleteSource(source);
                m_SourcesNodes.Remove(source);
                nodeToDelete.Remove();

                if (parentGroup != null)
                {
                    parentGroup.Sources.Remove(source);
                }
            }
            else if (group != null)
            {
                // Iterates a copy because each recursive call removes its node from
                // nodeToDelete.Nodes, which would invalidate a live enumeration.
                foreach (TreeNode tn in new List<TreeNode>(nodeToDelete.Nodes.Cast<TreeNode>()))
                {
                    this.DeleteNode(tn);
                }

                nodeToDelete.Nodes.Clear();
                m_GroupNodes.Remove(group);
                nodeToDelete.Remove();

                if (parentGroup != null)
                {
                    parentGroup.SubGroups.Remove(group);
                }
            }
        }

        /// <summary>
        /// Sets every checkbox to match m_ActiveSources. AfterCheck is detached meanwhile,
        /// otherwise each programmatic tick would run the group branch of HandleFeedsTreeAfterCheck
        /// and rewrite m_ActiveSources while it is being read. The control is disabled during the
        /// pass and then restored to its earlier Enabled state.
        /// </summary>
        private void SetActiveFeeds()
        {
            if (m_Tree.Nodes.Count == 0)
            {
                return;
            }

            bool currEnabled = this.Enabled;
            this.Enabled = false;

            m_Tree.AfterCheck -= this.HandleFeedsTreeAfterCheck;
            bool check = false;

            foreach (TreeNode node in this.RootNode.Nodes)
            {
                // The recursive call sits on the left of || so it runs for every child; written as
                // check || ..., children after the first active one would be skipped and keep
                // stale checkboxes.
                check = (this.SetActiveFeeds(node)) || check;
            }

            this.RootNode.Checked = check;

            m_Tree.AfterCheck += this.HandleFeedsTreeAfterCheck;
            this.Enabled = currEnabled;
        }

        /// <summary>
        /// Returns whether this node is an active source or has one anywhere below it. Example: a
        /// group with active A and inactive B gives A ticked, B unticked and the group ticked; an
        /// empty group is unticked.
        /// </summary>
        private bool SetActiveFeeds(TreeNode node)
        {
            AceMessageSource source = node.Tag as AceMessageSource;

            if (source != null)
            {
                bool res = m_ActiveSources.Contains(source);
                node.Checked = res;
                return res;
                
            }

            bool check = false;

            foreach (TreeNode subNode in node.Nodes)
            {
                check = (this.SetActiveFeeds(subNode)) || check;
            }

            node.Checked = check;

            return check;
        }



        /// <summary>
        /// Adds a node only under a group node, keeping subgroups above sources. Sources go to the
        /// end, while groups are inserted just before the first source child. Example: children
        /// [G1, S1, S2] give index 1, so a new group lands between G1 and S1; with no source
        /// children it is appended.
        /// </summary>
        private void AppendNode(TreeNode parentNode, TreeNode nodeToAppend)
        {
            AceMessagesSourcesGroup group = parentNode.Tag as AceMessagesSourcesGroup;
            if (group == null)
            {
                return;
            }

            if (nodeToAppend.Tag is AceMessageSource)
            {
                parentNode.Nodes.Add(nodeToAppend);
            }
            else if (nodeToAppend.Tag is AceMessagesSourcesGroup)
            {
                int index = parentNode.Nodes.Count;

                foreach (TreeNode treeNode in parentNode.Nodes)
                {
                    if (treeNode.Tag is AceMessageSource)
                    {
                        index = treeNode.Index;
                        break;
                    }
                }

                parentNode.Nodes.Insert(index, nodeToAppend);
            }

            // Expands the parent so the added node is visible at once.
            parentNode.Expand();
        }

        /// <summary>
        /// Gets children sources of the node passed
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<AceMessageSource> GetSources(TreeNode node)
        {
            // Nodes whose Tag is neither a source nor a group contribute nothing and are not
            // descended into.
            List<AceMessageSource> res = new List<AceMessageSource>();

            AceMessageSource source = node.Tag as AceMessageSource;

            if (source != null)
            {
                res.Add(source);
                return res;
            }

            AceMessagesSourcesGroup group = node.Tag as AceMessagesSourcesGroup;

            if (group == null)
            {
                return res;
            }

            foreach (TreeNode treeNode in node.Nodes)
            {
                res.AddRange(this.GetSources(treeNode));
            }

            return res;
        }

        /// <summary>
        /// Sets the same checked state on the node and on every descendant; callers detach
        /// AfterCheck first so the handler does not fire once per node.
        /// </summary>
        private static void RecursiveCheck(TreeNode node, bool check)
        {
            node.Checked = check;

            foreach (TreeNode ch in node.Nodes)
            {
                RecursiveCheck(ch, check);
            }
        }

        private void OnSourcesGroupSelected()
        {
            if (this.SourcesGroupSelected != null)
            {
                this.SourcesGroupSelected(this, EventArgs.Empty);
            }
        }

        private void OnSourceSelected()
        {
            if (this.SourceSelected != null)
            {
                this.SourceSelected(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Works only while a group node is selected. If the feed already has a node, that node is
        /// just selected and nothing is added. A new feed becomes a ticked, active source in the
        /// selected group, gets its icon keyed by its Id, is selected, and the model is pushed to
        /// the manager.
        /// </summary>
        public void AddFeed(AceMessageSource newFeed)
        {
            AceMessagesSourcesGroup currGroup = this.SelectedSourcesGroup;

            if (currGroup == null)
            {
                return;
            }
            if (m_SourcesNodes.ContainsKey(newFeed))
            {
                m_Tree.SelectedNode = m_SourcesNodes[newFeed];
            }
            else
            {
                TreeNode node = new TreeNode(newFeed.Caption);
                node.Checked = true;
                node.Tag = newFeed;
                m_SourcesNodes[newFeed] = node;

                currGroup.Sources.Add(newFeed);
                m_ActiveSources.Add(newFeed);

                // m_Tree.SelectedNode is the group node here, because SelectedSourcesGroup
                // returned its tag above.
                this.AppendNode(m_Tree.SelectedNode, node);

                this.AddImage(newFeed);
                node.ImageKey = newFeed.Id.ToString();
                node.SelectedImageKey = newFeed.Id.ToString();
                m_Tree.SelectedNode = node;

                AceMessagesManager.Instance.UpdateFeedsTree(this.m_RssRootGroup);
            }
        }

        /// <summary>
        /// This method will reload the tree.
        /// </summary>
        public void ReBuildTree()
        {
            // The application bar serves as the UI-thread marshaller; when it is missing, no
            // rebuild happens.
            XMziBar bar = AceBase.Application.AceBar;

            if (bar == null)
            {
                return;
            }

            if (bar.InvokeRequired)
            {
                if (m_ReBuildTreeDelegate == null)
                {
                    m_ReBuildTreeDelegate = this.ReBuildTree;
                }
                // BeginInvoke is asynchronous, so a caller on another thread returns before the
                // tree has changed.
                bar.BeginInvoke(m_ReBuildTreeDelegate);
                return;
            }

          using (TimedLock lk = TimedLock.Lock(m_RebuildSynchObj))
            {
                if (m_Tree.IsDisposed)
                {
                    Logger.WriteWarning("MessagesSourcesTree m_Tree is disposed, should not happen");
                    return;
                }

                // Tree and both maps are emptied together; GroupToNode and SourceToNode refill the
                // maps as they create nodes.
                m_Tree.Nodes.Clear();
                m_SourcesNodes.Clear();
                m_GroupNodes.Clear();

                TreeNode rootNode = this.GroupToNode(m_RootGroup);
               

                // Drops per-source icons from the previous build before the new nodes add theirs
                // again.
                this.ClearImagesList();
                var manager = AceMessagesManager.Instance;
                // Removing before adding keeps exactly one subscription, however many times the
                // tree is rebuilt.
                manager.StateChanged -= HandleManagerStateChanged;
                manager.StateChanged += this.HandleManagerStateChanged;

                // While the manager is non-functional the tree stays empty; SetActiveFeeds and
                // UncheckAll check Nodes.Count before touching RootNode for this reason.
                if (manager.State == AceMessagesManagerState.NonFuctional)
                {
                    return;
                }

                m_RssRootGroup = manager.SourcesRootGroup;

                TreeNode rssNode = this.GroupToNode(m_RssRootGroup);
                rootNode.Nodes.Add(rssNode);

                m_Tree.Nodes.Add(rootNode);
                m_Tree.SelectedNode = rootNode;

                m_Tree.ExpandAll();

                // Same remove-then-add pattern as above, keeping a single VisibleChanged
                // subscription.
                VisibleChanged -= this.HandleMessagesSourcesTreeVisibleChanged;
                VisibleChanged += this.HandleMessagesSourcesTreeVisibleChanged;
            }
        }

        /// <summary>
        /// Keeps only the two folder images and discards all keyed source icons. Re-adding closed
        /// first, then open, restores the FolderImage indices 0 and 1.
        /// </summary>
        private void ClearImagesList()
        {
            if (m_ImageList == null || m_ImageList.Images.Count == 0)
            {
                return;
            }

            Image closed = m_ImageList.Images[(int)FolderImage.Closed];
            Image opened = m_ImageList.Images[(int)FolderImage.Open];

            m_ImageList.Images.Clear();

            m_ImageList.Images.Add(closed);
            m_ImageList.Images.Add(opened);
        }

        /// <summary>
        /// Adds a horizontally mirrored copy of the source's image under the source Id string, the
        /// same key the source node uses as ImageKey. Sources without an image add nothing.
        /// </summary>
        private void AddImage(AceMessageSource source)
        {
            if (source.Image == null)
            {
                return;
            }
            Image image = new Bitmap(source.Image);
            image.RotateFlip(RotateFlipType.RotateNoneFlipX);

            m_ImageList.Images.Add(source.Id.ToString(), image);
        }

        /// <summary>
        /// Rebuilds only when the manager reports Active, and not while the parent
        /// AceRTControlBase, if that is the parent, has ActiveStatus false.
        /// </summary>
        private void HandleManagerStateChanged(object sender, EventArgs e)
        {
            AceMessagesManager manager = sender as AceMessagesManager;

            AceRTControlBase ctrl = this.Parent as AceRTControlBase;
            if (ctrl != null && !ctrl.ActiveStatus)
            {
                return;
            }

            if (manager == null || manager.State != AceMessagesManagerState.Active)
            {
                return;
            }

            this.ReBuildTree();
        }

        /// <summary>
        /// Re-expands every node each time the control becomes visible.
        /// </summary>
        private void HandleMessagesSourcesTreeVisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible && m_Tree != null)
            {
                m_Tree.ExpandAll();
            }
        }

        /// <summary>
        /// Recursively builds a group node with subgroup nodes first and source nodes after, the
        /// same order AppendNode keeps. Each node is recorded in the lookup maps. Group nodes start
        /// unticked; source nodes take their state from m_ActiveSources.
        /// </summary>
        private TreeNode GroupToNode(AceMessagesSourcesGroup group)
        {
            TreeNode res = new TreeNode(group.Name);
            res.Checked = false;
            res.Tag = group;

            m_GroupNodes[group] = res;

            if (group.SubGroups != null)
            {
                foreach (AceMessagesSourcesGroup subGroup in group.SubGroups)
                {
                    res.Nodes.Add(this.GroupToNode(subGroup));
                }
            }


            if(group.Sources != null)
            {
                foreach(AceMessageSource source in group.Sources)
                {
                    TreeNode node =this.SourceToNode(source);
                    res.Nodes.Add(node);
                    AddImage(source);

                    node.ImageKey = source.Id.ToString();
                    node.SelectedImageKey = source.Id.ToString();
                }
            }

            return res;
        }

        /// <summary>
        /// Creates a leaf node ticked only when the source is active, and records it in
        /// m_SourcesNodes (replacing any earlier entry for the source).
        /// </summary>
        private TreeNode SourceToNode(AceMessageSource source)
        {
            TreeNode res = new TreeNode(source.Caption);
            res.Checked = m_ActiveSources.Contains(source);
            res.Tag = source;

            m_SourcesNodes[source] = res;

            return res;
        }

        /// <summary>
        /// May be called from any thread; off the UI thread it re-posts itself through the bar with
        /// the same source. It only renames a node for a source already in m_SourcesNodes, and only
        /// when the caption differs.
        /// </summary>
        public void OnSourceInfoChanged(AceMessageSource source)
        {
            if (source == null)
            {
                return;
            }

            XMziBar bar = AceBase.Application.AceBar;

            if (bar.InvokeRequired)
            {
                Action call = () => { this.OnSourceInfoChanged(source); };
                bar.BeginInvoke(call);
                return;
            }

            if (!m_SourcesNodes.ContainsKey(source))
            {
                return;
            }

            TreeNode node = m_SourcesNodes[source];
            if (String.Compare(node.Text, source.Caption) != 0)
            {
                node.Text = source.Caption;
            }
        }

        #region Tree's Drag and Drop

        /// <summary>
        /// Moves a dragged source or group within this tree, updating both the node hierarchy and
        /// the group model. Both ends must be RSS nodes. Dropping on a group moves the node into
        /// that group; dropping on a source moves it into that source's parent group.
        /// </summary>
        private void HandleFeedsTreeDragDrop(object sender, DragEventArgs e)
        {
            TreeNode dragedNode = e.Data.GetData(typeof(TreeNode)) as TreeNode;

            if (dragedNode == null || dragedNode.TreeView != m_Tree)
            {
                return;
            }

            // Find the target node
            Point targetPoint = m_Tree.PointToClient(new Point(e.X, e.Y));
            TreeNode targetNode = m_Tree.GetNodeAt(targetPoint);

            if (targetNode == null)
            {
                return;
            }

            // Do nothing if the targetNode and the dragged node are the same
            if (dragedNode == targetNode)
            {
                return;
            }

            if (!this.IsRssNode(dragedNode) || !this.IsRssNode(targetNode))
            {
                return;
            }

            AceMessagesSourcesGroup group = targetNode.Tag as AceMessagesSourcesGroup;
            AceMessageSource s = targetNode.Tag as AceMessageSource;

            TreeNode dest;
            AceMessagesSourcesGroup destGroup;
            // A destination is rejected when the dragged node is already its direct child or is
            // its ancestor. Example: dragging group G onto its grandchild group H is refused,
            // since a group cannot move inside itself.
            if ((group != null) && !this.IsSubNodeOf(dragedNode, targetNode) && !this.IsAncestorOf(dragedNode, targetNode))
            {
                dest = targetNode;
                destGroup = group;
            }
            else if ((s != null) && !this.IsSubNodeOf(dragedNode, targetNode.Parent) && !this.IsAncestorOf(dragedNode, targetNode.Parent))
            {
                dest = targetNode.Parent;
                destGroup = targetNode.Parent.Tag as AceMessagesSourcesGroup;
            }
            else
            {
                return;
            }

            if (destGroup == null || dest == null)
            {
                return;
            }

            AceMessagesSourcesGroup sourceGroup = dragedNode.Tag as AceMessagesSourcesGroup;
            AceMessageSource source = dragedNode.Tag as AceMessageSource;

            if (dragedNode.Parent == null)
            {
                return;
            }

            AceMessagesSourcesGroup oldParentGroup = dragedNode.Parent.Tag as AceMessagesSourcesGroup;

            if (oldParentGroup == null)
            {
                return;
            }

            if (sourceGroup == null && source == null)
            {
                return;
            }

            // Catches dropping a group onto one of its own source children: the destination then
            // resolves to the dragged group itself.
            if (sourceGroup != null && sourceGroup == destGroup)
            {
                return;
            }
            
            // The node is detached first so AppendNode can reinsert it in the
            // groups-before-sources position under the new parent.
            dragedNode.Remove();
            this.AppendNode(dest, dragedNode);

            if (sourceGroup != null)
            {
                oldParentGroup.SubGroups.Remove(sourceGroup);
                destGroup.SubGroups.Add(sourceGroup);

                AceMessagesManager.Instance.UpdateFeedsTree(this.m_RssRootGroup);
            }
            else if (source != null)
            {
                oldParentGroup.Sources.Remove(source);
                destGroup.Sources.Add(source);

                AceMessagesManager.Instance.UpdateFeedsTree(this.m_RssRootGroup);
            }
            m_Tree.Refresh();
        }

        /// <summary>
        /// Checks direct children only, not deeper descendants.
        /// </summary>
        private bool IsSubNodeOf(TreeNode subNode, TreeNode node)
        {
            foreach (TreeNode subNodetmp in node.Nodes)
            {
                if (subNodetmp == subNode)
                {
                    return true;
                }  
            }

            return false;
        }

        /// <summary>
        /// True when node lies anywhere below ancestor, at any depth. It checks the direct children
        /// first, then recurses into each child.
        /// </summary>
        private bool IsAncestorOf(TreeNode ancestor, TreeNode node)
        {
            if (this.IsSubNodeOf(node, ancestor))
            {
                return true;
            }

            foreach (TreeNode ancestorSub in ancestor.Nodes)
            {
                if (this.IsAncestorOf(ancestorSub, node))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Offers Move only for RSS nodes from this same tree; anything else shows no drop effect.
        /// </summary>
        private void HandleFeedsTreeDragEnter(object sender, DragEventArgs e)
        {
            TreeNode dragedNode = e.Data.GetData(typeof(TreeNode)) as TreeNode;

            if (dragedNode == null || dragedNode.TreeView != m_Tree)
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            if (!this.IsRssNode(dragedNode))
            {
                e.Effect = DragDropEffects.None;
                return;
            }

            e.Effect = DragDropEffects.Move;
        }

        /// <summary>
        /// True for groups of RSS message type and for any source node; other groups, such as
        /// m_RootGroup created with the MessageSource type, are not RSS nodes.
        /// </summary>
        private bool IsRssNode(TreeNode node)
        {
            if (node == null)
            {
                return false;
            }

            AceMessagesSourcesGroup group = node.Tag as AceMessagesSourcesGroup;

            if (group != null && group.MessageType == LanralinMessageType.RSS)
            {
                return true;
            }
            
            AceMessageSource source = node.Tag as AceMessageSource;

            if (source != null)
            {
                return true;
            }

            return false;

        }

        #endregion
        #region DragSourceHelper

        /// <summary>
        /// Cancels drags of non-RSS nodes and of the direct children of the top node, so the RSS
        /// root group never moves. The data is stored under typeof(TreeNode), the key the drop and
        /// drag-enter handlers read back.
        /// </summary>
        private void HandleDragSourceHelperBeforeStartDrag(object sender, DragSourceHelperEventArgs e)
        {
            TreeNode nodeUnderCursor = m_Tree.GetNodeAt(e.Location);

            if (!this.IsRssNode(nodeUnderCursor) || (nodeUnderCursor != null && m_Tree.Nodes[0] == nodeUnderCursor.Parent))
            {
                e.Cancel = true;
                return;
            }

            DataObject d = new DataObject();
            d.SetData(typeof(TreeNode), nodeUnderCursor);
            e.Data = d;
            e.AllowedEffects = DragDropEffects.Move;
        }
        #endregion

        #region Tree Inner Events Management

        /// <summary>
        /// Raises SourceSelected or SourcesGroupSelected according to the selected node's tag;
        /// other tags raise nothing.
        /// </summary>
        private void HandleFeedsTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            if(e.Node.Tag is AceMessageSource)
            {
                this.OnSourceSelected();
                return;
            }

            if(e.Node.Tag is AceMessagesSourcesGroup)
            {
                OnSourcesGroupSelected();
                return;
            }
        }

        private void HandleFeedsTreeKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                this.DeleteSelectedNode();
            }
        }

        /// <summary>
        /// An empty label, or none at all, cancels the edit. A group rename is written straight
        /// into the model and pushed; a source rename goes through EditSource, and default sources
        /// or unchanged captions are skipped.
        /// </summary>
        private void HandleFeedsTreeAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (String.IsNullOrEmpty(e.Label))
            {
                e.CancelEdit = true;
                return;
            }

            AceMessagesSourcesGroup group = e.Node.Tag as AceMessagesSourcesGroup;
            AceMessageSource source = e.Node.Tag as AceMessageSource;

            if (group != null && group.Name != e.Label)
            {
                group.Name = e.Label;

                AceMessagesManager.Instance.UpdateFeedsTree(this.m_RssRootGroup);
            }
            else if (source != null && (!source.IsDefault && source.Caption != e.Label))
            {
                AceMessagesManager.Instance.EditSource(source, e.Label, null);
            }
        }

        /// <summary>
        /// Allows editing only RSS nodes. Default sources cannot be renamed, nor can any group
        /// holding a default source at any depth.
        /// </summary>
        private void HandleFeedsTreeBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (!this.IsRssNode(e.Node))
            {
                e.CancelEdit = true;
                return;
            }

            AceMessageSource source = e.Node.Tag as AceMessageSource;

            if (source != null)
            {
                e.CancelEdit = source.IsDefault;
                return;
            }

            AceMessagesSourcesGroup group = e.Node.Tag as AceMessagesSourcesGroup;

            if (this.ContainsDefaultAceMessageSource(group))
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// Searches an RSS group and all its subgroups for a source with IsDefault set; non-RSS or
        /// null groups give false.
        /// </summary>
        private bool ContainsDefaultAceMessageSource(AceMessagesSourcesGroup group)
        {
            AceMessageSource defSource;

            if (group == null || group.MessageType != LanralinMessageType.RSS)
            {
                return false;
            }

            if (group.Sources != null)
            {
                foreach (AceMessageSource source in group.Sources)
                {
                    defSource = source;
                    if (defSource != null && defSource.IsDefault)
                    {
                        return true;
                    }
                }
            }


            foreach (AceMessagesSourcesGroup subGroup in group.SubGroups)
            {
                if (this.ContainsDefaultAceMessageSource(subGroup))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Right-clicking selects the node, so menu actions that read SelectedNode act on the node
        /// that was clicked.
        /// </summary>
        private void HandleFeedsTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                m_Tree.SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// Keeps m_ActiveSources in step with user ticks. A source is added once or removed. A
        /// group pushes its state to all descendants with the handler detached, then adds or
        /// removes every source below it.
        /// </summary>
        private void HandleFeedsTreeAfterCheck(object sender, TreeViewEventArgs e)
        {
            AceMessageSource source = e.Node.Tag as AceMessageSource;
            AceMessagesSourcesGroup group = e.Node.Tag as AceMessagesSourcesGroup;

            if (source != null)
            {
                if (e.Node.Checked)
                {
                    if (!m_ActiveSources.Contains(source))
                    {
                        m_ActiveSources.Add(source);
                    }
                }
                else
                {
                    m_ActiveSources.Remove(source);
                }
            }
            else if (group != null)
            {
                m_Tree.AfterCheck -= this.HandleFeedsTreeAfterCheck;
                RecursiveCheck(e.Node, e.Node.Checked);
                m_Tree.AfterCheck += this.HandleFeedsTreeAfterCheck;

                List<AceMessageSource>  lst = new List<AceMessageSource>(this.GetSources(e.Node).ToArray());

                if (e.Node.Checked)
                {
                    m_ActiveSources.AddRange(lst);
                }
                else
                {
                    m_ActiveSources.RemoveRange(lst);
                }
            }
        }

        /// <summary>
        /// Switches to the open-folder icon and selects the expanded node. Source nodes use keyed
        /// images, so these indices affect only folder nodes.
        /// </summary>
        private void HandleFeedsTreeAfterExpand(object sender, TreeViewEventArgs e)
        {
            e.Node.ImageIndex = (int)FolderImage.Open;
            e.Node.SelectedImageIndex = e.Node.ImageIndex;
            m_Tree.SelectedNode = e.Node;
        }

        private void HandleFeedsTreeAfterCollapse(object sender, TreeViewEventArgs e)
        {
            e.Node.ImageIndex = (int)FolderImage.Closed;
            e.Node.SelectedImageIndex = e.Node.ImageIndex;
            m_Tree.SelectedNode = e.Node;
        }
        #endregion
        #region Tools(Right Click Menu) Event

        /// <summary>
        /// Forwards tree clicks with this control as the sender, so a host can open its menu for
        /// the current selection.
        /// </summary>
        public event MouseEventHandler TreeMouseClick;

        private void HandleFeedsTreeMouseClick(object sender, MouseEventArgs e)
        {
            if (this.TreeMouseClick != null)
            {
                this.TreeMouseClick(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Detaches from the manager's StateChanged, which ReBuildTree subscribed, before releasing
        /// designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                foreach (object enu in Enum.GetValues(typeof(LanralinMessageType)))
                {
                    LanralinMessageType msg = (LanralinMessageType)enu;
                    AceMessagesManager.Instance.StateChanged -= this.HandleManagerStateChanged;
                }

                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Properties
        public bool AnySelected
        {
            get
            {
                if (m_Tree.SelectedNode == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Appends a space and the day of month, 24-hour hour, minute and second (two digits each)
        /// to the fixed group name text.
        /// </summary>
        public static string GetNewGroupName()
        {
            string res = "קבוצה חדשה";

            res += DateTime.Now.ToString(" ddHHmmss");
            return res;
        }

        /// <summary>
        /// Creates a ticked RSS subgroup under the selected group node and records it in the lookup
        /// map and model. It then pushes the model, selects the new node and starts label editing
        /// so the placeholder name can be replaced. Nothing happens when a source or no node is
        /// selected.
        /// </summary>
        public void HandleAddGroupMenuItemClick()
        {
            TreeNode parentNode = m_Tree.SelectedNode;

            if (parentNode == null)
            {
                return;
            }
            
            AceMessagesSourcesGroup parentGroup = parentNode.Tag as AceMessagesSourcesGroup;

            if (parentGroup == null)
            {
                return;
            }

            TreeNode subGroupNode = new TreeNode(GetNewGroupName());
            subGroupNode.Checked = true;

            AceMessagesSourcesGroup subGroup = new AceMessagesSourcesGroup(subGroupNode.Text, LanralinMessageType.RSS);
            subGroupNode.Tag = subGroup;

            m_GroupNodes[subGroup] = subGroupNode;

            parentGroup.SubGroups.Add(subGroup);

            this.AppendNode(parentNode, subGroupNode);
            AceMessagesManager.Instance.UpdateFeedsTree(this.m_RssRootGroup);

            m_Tree.SelectedNode = subGroupNode;

            subGroupNode.BeginEdit();
        }

        public void HanldeDeleteMenuItemClick( )
        {
            this.DeleteSelectedNode();
        }

        public void HandleRenameMenuItemClick()
        {
            if (m_Tree.SelectedNode == null)
            {
                return;
            }

            m_Tree.SelectedNode.BeginEdit();
        }

        /// <summary>
        /// Null when nothing is selected or the selection is a group.
        /// </summary>
        public AceMessageSource SelectedSource
        {
            get
            {
                if (m_Tree.SelectedNode == null)
                {
                    return null;
                }

                return m_Tree.SelectedNode.Tag as AceMessageSource;
            }
        }

        /// <summary>
        /// Null when nothing is selected or the selection is a source.
        /// </summary>
        public AceMessagesSourcesGroup SelectedSourcesGroup
        {
            get
            {
                if (m_Tree.SelectedNode == null)
                {
                    return null;
                }

                return m_Tree.SelectedNode.Tag as AceMessagesSourcesGroup;
            }
        }

        /// <summary>
        /// Assumes the tree has at least one node; callers guard with Nodes.Count or a non-null
        /// selection.
        /// </summary>
        private TreeNode RootNode
        {
            get
            {
                return m_Tree.Nodes[0];
            }
        }


        #endregion

        
        /// <summary>
        /// Adopts the properties' collection as the active set, then refreshes every checkbox from
        /// it.
        /// </summary>
        public void ReflectProperties(AceMessagesControlProperties properties)
        {
            m_ActiveSources = properties.SourcesToShow;
            this.SetActiveFeeds();
        }

        /// <summary>
        /// Empties the active set. Unticking the top node with AfterCheck attached runs the group
        /// branch, which unticks every descendant.
        /// </summary>
        public void UncheckAll()
        {
            m_ActiveSources = new AceMessagesSourcesCollection();

            if (m_Tree.Nodes.Count > 0)
            {
                this.RootNode.Checked = false;
            }
        }

        /// <summary>
        /// Applies the skin's draw style for MessagesSourceChooser to both the control and the
        /// inner tree, then repaints.
        /// </summary>
        public void OnSkinChanged()
        {
            DrawStyle ds = AceSkinManager.Instance.CurrentSkin.TypeGetDrawStyle(typeof(MessagesSourceChooser),
                String.Empty);
            this.BackColor = ds.BackColor;
            this.Font = ds.Font;
            this.ForeColor = ds.ForeColor;

            m_Tree.BackColor = ds.BackColor;
            m_Tree.Font = ds.Font;
            m_Tree.ForeColor = ds.ForeColor;

            this.Invalidate();
        }

        /// <summary>
        /// Activates one RSS source, creating the set if needed, and resyncs all checkboxes;
        /// non-RSS or null sources are ignored.
        /// </summary>
        public void Check(AceMessageSource aceMessagesSource)
        {
            if (aceMessagesSource == null || aceMessagesSource.MessageType != LanralinMessageType.RSS)
            {
                return;
            }

            if (m_ActiveSources == null)
            {
                m_ActiveSources = new AceMessagesSourcesCollection();
            }

            m_ActiveSources.Add(aceMessagesSource);
            this.SetActiveFeeds();
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessagesSourcesTree));
            this.m_Tree = new System.Windows.Forms.TreeView();
            this.m_ImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();

            // m_Tree

            this.m_Tree.CheckBoxes = true;
            this.m_Tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_Tree.HideSelection = false;
            this.m_Tree.ImageIndex = 0;
            this.m_Tree.ImageList = this.m_ImageList;
            this.m_Tree.Location = new System.Drawing.Point(0, 0);
            this.m_Tree.Name = "m_Tree";
            this.m_Tree.RightToLeftLayout = true;
            this.m_Tree.SelectedImageIndex = 0;
            this.m_Tree.Size = new System.Drawing.Size(260, 364);
            this.m_Tree.TabIndex = 0;

            // m_ImageList

            this.m_ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_ImageList.ImageStream")));
            this.m_ImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.m_ImageList.Images.SetKeyName(0, "folder close.png");
            this.m_ImageList.Images.SetKeyName(1, "folder open.png");

            // MessagesSourcesTree

            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_Tree);
            this.Name = "MessagesSourcesTree";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.Size = new System.Drawing.Size(260, 364);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
