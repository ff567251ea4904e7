using System;
using System.Collections.Generic;
using System.Threading;
using Lanralin.Core;

namespace Lanralin.CoreClient
{
	/// <summary>
	/// A cluster registered with the core: the core keeps its rows and pushes the values of its
	/// cells to the owner while it is enabled.
	/// </summary>
	public class ClientCluster : Cluster
	{
		static int s_NextLocalId;

		readonly CoreClient m_Client;
		readonly Dictionary<string, string> m_Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		ItemList m_Rows;
		bool m_Enabled;

		internal ClientCluster(CoreClient client, IClusterUser owner)
			: base(client)
		{
			m_Client = client;
			Owner = owner;
			ClusterId = "nocluster" + Interlocked.Increment(ref s_NextLocalId);
		}

		public IClusterUser Owner { get; private set; }

		/// <summary>
		/// The core's id for the cluster; "nocluster..." until the core has registered it.
		/// </summary>
		public string ClusterId { get; internal set; }

		internal bool Registered { get; set; }
		internal string RegisteredQuery { get; set; }

		public bool HasServerId
		{
			get { return !ClusterId.StartsWith("nocluster"); }
		}

		/// <summary>
		/// Updates flow only while enabled; enabling sends the whole grid at once.
		/// </summary>
		public bool Enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				m_Client.OnClusterEnabledChanged(this);
			}
		}

		/// <summary>
		/// Rebuilds the text from the cluster's parts and registers it again under a new id
		/// (without force, only when the text changed).
		/// </summary>
		public void GetNewClusterId(bool force)
		{
			Query = null;
			m_Client.RenewClusterId(this, force);
		}

		/// <summary>
		/// The cluster's rows as the core resolved them (header and total rows included).
		/// </summary>
		public ItemList GetItems()
		{
			lock (m_Values)
			{
				// Pushed rows stand only for the text they were registered with.
				if (m_Rows != null && RegisteredQuery == Query)
					return new ItemList(m_Rows);
			}
			return m_Client.EvaluateItems(this);
		}

		/// <summary>
		/// The last value the core sent for the item and field, or null.
		/// </summary>
		public string GetLastUpdatedValue(Item item, Field field)
		{
			if (item == null || field == null)
				return null;
			lock (m_Values)
			{
				string v;
				return m_Values.TryGetValue(Key(item.Symbol, field.FullSymbol), out v) ? v : null;
			}
		}

		static string Key(string item, string field)
		{
			return item + "\n" + field;
		}

		/// <summary>
		/// Keeps the pushed values; returns true when the row list changed.
		/// </summary>
		internal bool Apply(ClusterUpdates updates, List<Item> rows)
		{
			lock (m_Values)
			{
				foreach (ClusterCellUpdate c in updates.Cells)
				{
					if (c.Item != null && c.Field != null)
						m_Values[Key(c.Item.Symbol, c.Field.FullSymbol)] = c.Value;
				}
				if (rows == null)
					return false;
				bool changed = m_Rows == null || m_Rows.Count != rows.Count;
				for (int i = 0; !changed && i < rows.Count; i++)
					changed = !Equals(m_Rows[i], rows[i]);
				m_Rows = new ItemList(rows);
				return changed;
			}
		}

		internal void ResetData()
		{
			lock (m_Values)
			{
				m_Values.Clear();
				m_Rows = null;
			}
		}
	}
}
