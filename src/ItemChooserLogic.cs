/*
 * Supplies the item chooser's data pieces: tree nodes that load an item chain's children only when
 * first needed, a counted list of popular items that can be sorted by use and cut to length, and a
 * feed of live last and percent-change values from the core client. ItemTreeNode marks an unloaded
 * chain with a single plain placeholder child, and FindItem loads chains level by level while it
 * searches. RatesCluster builds a query text from the chosen items and registers the resulting
 * cluster under the client's lock. It caches each incoming cell by item and field before telling
 * the chooser which row changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// A <see cref="TreeNode"/> used to populate UI trees that represent a hierarchy of items
	/// (see <see cref="ItemChooser.PopulateGlobalHierarchyTree(TreeNode, int)"/> 
	/// and <see cref="ItemChooser.PopulateFavouritesTree(TreeView, FavouriteItems)"/>).
	/// </summary>
	public class ItemTreeNode : TreeNode
	{
		ItemInfo m_Item;
		TreeNode m_DummyNode;
		ICoreClient m_CoreClient;

		public ItemTreeNode(ItemInfo item, ICoreClient client)
		{
			this.m_CoreClient = client;
			this.m_Item = item;
			// A leading caret is moved to the end, so "^ABC" is shown as "ABC^"; other names are
			// shown unchanged.
			this.Text = item.Name.StartsWith("^") ? string.Format("{0}^", item.Name.Substring(1)) : item.Name;

			if (item.IsChain)
			{
				// Chains get one plain TreeNode placeholder so the tree shows an expand marker
				// before any children are loaded; ChildrenQueried recognises it by its exact type.
				this.m_DummyNode = new TreeNode();
				this.Nodes.Add(m_DummyNode);
			}

			if (m_Item != null)
			{
				var itemType = m_Item.ItemType;
				// Any value with a Bond bit set is collapsed to plain Bond, so combined bond flags
				// still map to the Bond image.
				if ((itemType & ItemType.Bond) != 0)
					itemType = ItemType.Bond;

				switch (itemType)
				{
					case ItemType.Stock:
						ImageKey = "Stock";
						break;
					case ItemType.Currency:
						ImageKey = "Currency";
						break;
					case ItemType.Bond:
						ImageKey = "Bond";
						break;
					case ItemType.Option:
						ImageKey = "Option";
						break;
					default:
						ImageKey = "Other";
						break;
				}
			}
			else
			{
				ImageKey = "Chain";
			}

			this.SelectedImageKey = ImageKey; 
		}

		public ICoreClient Client
		{
			get { return m_CoreClient; }
		}

		public ItemInfo Item
		{
			get { return m_Item; }
		}

		public bool ChildrenQueried
		{
			// True unless the only child is a plain TreeNode, which is the placeholder; a node
			// with no children, such as a leaf or an emptied chain, counts as queried.
			get { return this.Nodes.Count != 1 || this.Nodes[0].GetType() != typeof(TreeNode); }
		}

		public void QueryChildren()
		{
			// Clearing first removes the placeholder, so a non-chain, or a chain for which the
			// client returns nothing, ends with no children and is not queried again.
			this.Nodes.Clear();

			var item = m_Item;
			if (!item.IsChain)
				return;

			var chainTree = this.Client.GetChain(item.Symbol);
			if (chainTree == null || chainTree.Content == null)
				return;

			for (var i = 0; i < chainTree.Content.Length; ++i)
			{
				var node = new ItemTreeNode(chainTree.Content[i], Client);
				// Each loaded child's symbol and name are also stored in the client's name cache.
				Client.SetItemNameCache(node.Item.Symbol, node.Item.Name);
				this.Nodes.Add(node);
			}
		}

		/// <summary>
		/// Shared by one FindItem run: it lives on the node FindItem was called on, because the
		/// recursion always goes through this instance. Once it is set, the loops stop looking at
		/// further nodes.
		/// </summary>
		bool m_isItemFound = false;
		/// <summary>
		/// Finds the Item with <paramref name="itemId"/>.  This method builds the tree while searching for 
		/// the item and therefore populates the TreeView including the part where the ItemChooser instructed
		/// to find a previously selected item.
		/// </summary>
		/// <param name="itemId">Id of the item to find</param>
		/// <returns>an <see cref="ItemTreeNode"/> that represents the item with <paramref name="itemId"/> or <see langword="null"/>.</returns>
		public ItemTreeNode FindItem(string itemId)
		{
			m_isItemFound = false;
			// The starting node itself is not compared; only its descendants are.
			return FindItemNode(this, itemId);
		}

		private ItemTreeNode FindItemNode(ItemTreeNode treeNode, string itemId)
		{
			// Loading here is what builds the tree during the search: every unloaded chain the
			// search reaches triggers one GetChain call.
			if (!treeNode.ChildrenQueried)
				treeNode.QueryChildren();

			foreach (var _node in treeNode.Nodes)
			{
				var node = _node as ItemTreeNode;
				if (node != null && !m_isItemFound)
				{
					ItemInfo nodeItem = node.Item;
					if (!nodeItem.IsChain)
					{
						if (nodeItem.Symbol == itemId)
						{
							m_isItemFound = true;
							return node;
						}
						continue;
					}
					// A chain whose own symbol matches is returned without loading its children;
					// otherwise the search goes depth first into it before moving to the next
					// sibling.
					if (nodeItem.Symbol == itemId)
					{
						m_isItemFound = true;
						return node;
					}

					var foundNode = this.FindItemNode(node, itemId);
					if (foundNode != null)
					{
						return foundNode;
					}
				}
			}
		return null;
		}
	}

	public class PopularItemRecord : MziObject
	{
		ItemInfo m_ItemInfo;
		/// <summary>
		/// Starts at one, so a new record already counts one use.
		/// </summary>
		int m_Count = 1;

		public PopularItemRecord() : this(null) { }

		public PopularItemRecord(ItemInfo item)
		{
			m_ItemInfo = item;
		}

		public ItemInfo ItemBase
		{
			get { return m_ItemInfo; }
			internal set { m_ItemInfo = value; }
		}

		[Saveable]
		public ItemInfo Item
		{
			get { return m_ItemInfo; }
			// Unlike ItemBase, this setter ignores null, so assigning null keeps the current item.
			internal set { if (value != null) { m_ItemInfo = value; } }
		}

		[Saveable]
		public int Count
		{
			get { return m_Count; }
			private set { m_Count = value; }
		}

		public void AddCount()
		{
			++Count;
		}

		internal static int Compare(PopularItemRecord x, PopularItemRecord y)
		{
			// Negated to sort by descending count: for counts 3 and 5, 3.CompareTo(5) is -1, which
			// is negated to 1, so the record with 5 comes first.
			return -x.Count.CompareTo(y.Count);
		}
	}

	public class PopularItemsCollection : AceCollection<PopularItemRecord>
	{
		public PopularItemRecord this[ItemInfo item]
		{
			get
			{
				foreach (var r in this)
				{
					// Linear scan using Equals on the stored item; returns null when no record
					// matches.
					if (r.ItemBase != null && r.ItemBase.Equals(item))
					{
						return r;
					}
				}
				return null;
			}
		}

		public void Sort()
		{
			// Sorts a copy and then refills the collection; List.Sort is not stable, so records
			// with equal counts may change order.
			var temp = new List<PopularItemRecord>(this);
			temp.Sort(PopularItemRecord.Compare);
			this.Clear();
			foreach (var item in temp)
			{
				this.Add(item);
			}
		}

		public void Truncate(int count)
		{
			if (count < 0)
				return;

			// Removes from the end, so after Sort this keeps the count most-used records; a
			// negative count leaves the collection as it is, and zero empties it.
			while (this.Count > count)
			{
				this.RemoveItem(this.Count - 1);
			}
		}
	}

	internal class RatesCluster : IClusterUser
	{
		internal const string lastSymbol = "last_known";
		internal const string percSymbol = "percentchange";

		[Flags]
		public enum RatesType
		{
			None = 0x00,
			Last = 0x01,
			PercentChange = 0x02,
			All = 0xFF
		}
		ICoreClient m_CoreClient;
		ItemChooser m_Chooser;
		ClientCluster m_Cluster;
		RatesType m_Type = RatesType.All;
		/// <summary>
		/// Holds the latest cell per (item symbol, field symbol) pair; OnClusterUpdate fills it,
		/// and it is emptied when the cluster reports an id or an error.
		/// </summary>
		Dictionary<Tuple<string, string>, ClusterCellUpdate> m_Values = new Dictionary<Tuple<string, string>, ClusterCellUpdate>();

		public RatesCluster(ICoreClient corecli, ItemChooser chooser, RatesType type = RatesType.All)
		{
			m_CoreClient = corecli;
			m_Chooser = chooser;
			m_Type = type;
		}

		public void Set(ItemInfoList items, RatesType type)
		{
			m_Type = type;

			// None only records the type; any existing cluster is left registered.
			if (m_Type == RatesType.None)
				return;

			var fields = new StringBuilder();
			if ((m_Type & RatesType.Last) != 0)
				fields.Append(lastSymbol);
			if ((m_Type & RatesType.PercentChange) != 0)
			{
				if (fields.Length > 0)
					fields.Append(",");
				fields.Append(percSymbol);
			}

			// With All and the items A, a chain and B, the text becomes "select
			// last_known,percentchange from A+B headers none,nototal"; chains and empty symbols
			// are left out.
			StringBuilder cluster = new StringBuilder("select ");

			cluster.Append(fields.ToString());
			cluster.Append(" from ");
			var start = cluster.Length;

			for (var i = 0; i < items.Count; ++i)
			{
				if (items[i].IsChain)
					continue;
				string item = items[i].Symbol;
				if (string.IsNullOrEmpty(item))
					continue;
				// The separator is written only once a symbol has been written, so skipped
				// entries add nothing.
				if (cluster.Length > start)
					cluster.Append("+");
				cluster.Append(item);
			}
			cluster.Append(" headers none,nototal");

			SetCluster(cluster.ToString());
		}

		private void SetCluster(string cluster)
		{
			// The assignment goes through the Cluster setter, which unregisters the previous
			// cluster and registers the new one before it is enabled.
			Cluster = m_CoreClient.CreateCluster(cluster, this);
			Cluster.Enabled = true;
		}

		public ClusterCellUpdate GetCell(string item, string field)
		{
			ClusterCellUpdate result;
			if (m_Values.TryGetValue(Tuple.Create(item, field), out result))
			{
				return result;
			}
			return null;
		}

		#region IClusterUser

		public ClientCluster Cluster
		{
			get { return m_Cluster; }
			set
			{
				// Assigning the same instance does nothing, so that cluster is neither
				// unregistered nor registered twice.
				if (m_Cluster == value)
					return;

				string err;
				lock (m_CoreClient.SyncObject)
				{
					if (m_Cluster != null)
						m_CoreClient.UnRegisterCluster(m_Cluster);

					m_Cluster = value;
					if (m_Cluster != null)
					{
						// The cluster must have been created with this instance as owner;
						// otherwise an error is logged and AceException is thrown.
						if (m_Cluster.Owner != this)
						{
							err = "ItemChooser Rates Cluster: invalid owner";
							Logger.WriteError(err);
							throw new AceException(err);
						}

						m_CoreClient.RegisterCluster(m_Cluster, false);
					}
				}
			}
		}

		public void OnAccountName(string context)
		{
			// do nothing
		}

		public void OnClusterError(string err)
		{
			// Cached values are dropped on an error and on a new cluster id, so GetCell returns
			// null until fresh updates arrive.
			m_Values.Clear();
		}

		public void OnClusterId(string clusterId)
		{
			m_Values.Clear();
		}

		public void OnClusterItemsChanged()
		{
			// do nothing
		}

		public void OnClusterUpdate(ClusterUpdates updates)
		{
			foreach (var cell in updates.Cells)
			{
				if (cell.ColumnIndex == 0) // symbol
					continue;
				if (cell.Item == null || string.IsNullOrEmpty(cell.Item.Symbol))
					continue;
				if (cell.Field == null || string.IsNullOrEmpty(cell.Field.Symbol))
					continue;
				m_Values[Tuple.Create(cell.Item.Symbol, cell.Field.Symbol)] = cell;
				// The chooser is told of each stored cell, using the cell's row index less one.
				m_Chooser.OnItemRateChanged(cell.RowIndex - 1);
			}
		}

		public void OnHierarchyChanged()
		{
			// do nothing
		}
		#endregion IclusterUser
	}
}
