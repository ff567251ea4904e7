/*
 * Connects the program to a core server running on this machine and carries every request and push
 * between the program and that server. Connect checks that the host is local, logs in with this
 * object as the callback, stores the session, starts a 250 ms timer and re-registers all known
 * clusters. Clusters sit in m_Clusters and, once the server gives them an id, in m_ById, so that
 * server pushes reach the right ClientCluster and its owner. m_Sync guards these shared
 * collections and the server reference, and m_Renew makes cluster renewals run one at a time. Most
 * other members pass straight through to the server while connected; otherwise they return
 * NotConnected, null or an empty result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml.Linq;
using Lanralin.Core;

namespace Lanralin.CoreClient
{
	/// <summary>
	/// The program's connection to the core server. Connect(address) opens the session with the
	/// server on this machine; values, clusters, alerts, parameters and metadata all go through it.
	/// </summary>
	public class CoreClient : ICoreClient, ICoreServerCallback
	{
		/// <summary>
		/// The one shared instance; the static GetChatUrl reads through it.
		/// </summary>
		static readonly CoreClient s_Instance = new CoreClient();

		/// <summary>
		/// Guards m_Users, m_Clusters, m_ById, m_NameCache and the swap of server and session;
		/// callers get it as SyncObject. Callbacks to users and owners run on copies taken under
		/// it, outside the lock.
		/// </summary>
		readonly object m_Sync = new object();
		/// <summary>
		/// Held for the whole of RenewClusterId so that the timer and callers never register the
		/// same cluster twice at once.
		/// </summary>
		readonly object m_Renew = new object();
		/// <summary>
		/// Created on the first successful Connect and kept across reconnects;
		/// TakeUpChangedClusters runs every 250 ms on a pool thread.
		/// </summary>
		System.Threading.Timer m_TakeUp;
		readonly List<ICoreClientBase> m_Users = new List<ICoreClientBase>();
		readonly List<ClientCluster> m_Clusters = new List<ClientCluster>();
		/// <summary>
		/// Server id to cluster, used to route pushes; only clusters with a server id are in it,
		/// and Disconnect clears it so late pushes are dropped.
		/// </summary>
		readonly Dictionary<string, ClientCluster> m_ById = new Dictionary<string, ClientCluster>();
		/// <summary>
		/// Symbol to display name, case-insensitive; filled by GetItemInfo and SetItemNameCache,
		/// emptied on Connect and on a hierarchy change.
		/// </summary>
		readonly Dictionary<string, string> m_NameCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		ICoreServer m_Server;
		XElement m_Session;
		ConnectionStatus m_Status = ConnectionStatus.Disconnected;
		/// <summary>
		/// Last HierarchyChanged value seen in core info; null after Connect, so the first stamp is
		/// only recorded.
		/// </summary>
		string m_LastHierarchyStamp;

		public static CoreClient Instance
		{
			get { return s_Instance; }
		}

		ICoreClient ICoreClient.Instance
		{
			get { return this; }
		}

		public object SyncObject
		{
			get { return m_Sync; }
		}

		/// <summary>
		/// Verbose logging of core traffic.
		/// </summary>
		public bool DEBUG { get; set; }

		#region Connection

		/// <summary>
		/// Connects to the core at the address (host, host:port or URL). Only this machine is
		/// accepted: localhost, a loopback address or the machine's own name.
		/// </summary>
		public ConnectionStatus Connect(string address)
		{
			return Connect(address, Environment.UserName);
		}

		public ConnectionStatus Connect(string address, string userId)
		{
			string host = HostOf(address);
			if (!IsThisMachine(host))
			{
				Logger.WriteError("CoreClient: refusing core address '{0}', the core runs on this machine", address);
				// A refused address leaves any current connection and status unchanged.
				return m_Status;
			}
			// The old session is dropped before the new one is tried, so a failed connect still
			// leaves the client disconnected with all clusters reset.
			Disconnect();
			m_Status = ConnectionStatus.Connecting;
			ICoreServer server;
			XElement session;
			try
			{
				server = Lanralin.CoreServer.CoreServerHost.Open(host);
				// Passing this as the callback makes server pushes arrive at the
				// ICoreServerCallback members below.
				session = server.Login(userId, this);
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex, "CoreClient: failed to connect to " + address);
				m_Status = ConnectionStatus.Disconnected;
				return m_Status;
			}
			List<ICoreClientBase> users;
			// Server and session are published together, and the name cache and hierarchy stamp
			// are reset so nothing from the previous session carries over.
			lock (m_Sync)
			{
				m_Server = server;
				m_Session = session;
				m_NameCache.Clear();
				m_LastHierarchyStamp = null;
				m_Status = ConnectionStatus.Connected;
				users = new List<ICoreClientBase>(m_Users);
				if (m_TakeUp == null)
					m_TakeUp = new System.Threading.Timer(TakeUpChangedClusters, null, 250, 250);
			}
			if (DEBUG)
				Logger.WriteVerbose("CoreClient connected to {0} as {1}", address, userId);
			// Forced renewal, because Disconnect gave every cluster a local id; clusters no longer
			// marked Registered return early inside RenewClusterId.
			foreach (ClientCluster c in Clusters())
				RenewClusterId(c, true);
			// Every user gets OnConnected before any user gets OnPermissions.
			foreach (ICoreClientBase u in users)
				Call(() => u.OnConnected());
			foreach (ICoreClientBase u in users)
				Call(() => u.OnPermissions());
			// The login's core info goes through OnCoreInfo, which only records the first
			// hierarchy stamp and does not tell cluster owners.
			XElement info = session.Element("CoreInfo");
			if (info != null)
				OnCoreInfo(info);
			return m_Status;
		}

		/// <summary>
		/// Nulls the server first so Connected turns false for other threads. Clusters stay in
		/// m_Clusters and stay Registered, with a local id and no data, so that the next Connect
		/// registers them again. Logout runs outside the lock. With no server, only the local reset
		/// happens.
		/// </summary>
		public void Disconnect()
		{
			ICoreServer server;
			lock (m_Sync)
			{
				server = m_Server;
				m_Server = null;
				m_Status = ConnectionStatus.Disconnected;
				m_ById.Clear();
			}
			foreach (ClientCluster c in Clusters())
			{
				// The "nocluster" prefix makes HasServerId false.
				c.ClusterId = "nocluster-" + c.GetHashCode();
				c.RegisteredQuery = null;
				c.ResetData();
			}
			if (server != null)
				server.Logout(this);
		}

		/// <summary>
		/// Accepts a URL, a bracketed IPv6 host or host:port. A single colon after the first
		/// character splits off the port, so "::1" (colon at index 0) and other bare IPv6 text are
		/// returned whole. Null gives an empty string.
		/// </summary>
		static string HostOf(string address)
		{
			string a = (address ?? string.Empty).Trim();
			Uri uri;
			if (a.Contains("://") && Uri.TryCreate(a, UriKind.Absolute, out uri))
				return uri.Host.Trim('[', ']');
			if (a.StartsWith("[") && a.Contains("]"))
				return a.Substring(1, a.IndexOf(']') - 1);
			int colon = a.IndexOf(':');
			if (colon > 0 && a.IndexOf(':', colon + 1) < 0)
				return a.Substring(0, colon);
			return a;
		}

		static bool IsThisMachine(string host)
		{
			if (string.IsNullOrEmpty(host))
				return false;
			if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ||
				string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				return true;
			IPAddress ip;
			return IPAddress.TryParse(host, out ip) && IPAddress.IsLoopback(ip);
		}

		public ConnectionStatus GetConnectionStatus()
		{
			return m_Status;
		}

		ICoreServer Server
		{
			get
			{
				// The field is read once into a local, so a concurrent Disconnect cannot null it
				// between the check and the return.
				ICoreServer s = m_Server;
				if (s == null)
					throw new InvalidOperationException("not connected to the core");
				return s;
			}
		}

		bool Connected
		{
			get { return m_Server != null; }
		}

		/// <summary>
		/// A user registered after the connect gets at once what the connect gave the others:
		/// OnConnected, OnPermissions and the session's core info.
		/// </summary>
		public void RegisterCoreClientUser(ICoreClientBase user)
		{
			lock (m_Sync)
			{
				if (user == null || m_Users.Contains(user))
					return;
				m_Users.Add(user);
			}
			if (!Connected)
				return;
			Call(user.OnConnected);
			Call(user.OnPermissions);
			XElement info = m_Session.Element("CoreInfo");
			if (info != null && user is ICoreInfoUser)
				Call(() => ((ICoreInfoUser)user).ProcessResult(info));
		}

		public void UnRegisterCoreClientUser(ICoreClientBase user)
		{
			lock (m_Sync)
				m_Users.Remove(user);
		}

		/// <summary>
		/// Catches and logs any exception from a user or owner callback, so that one failing
		/// handler neither stops the others nor breaks the timer or the server's push thread.
		/// </summary>
		void Call(Action a)
		{
			try
			{
				a();
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex, "CoreClient: a user failed to handle a core notification");
			}
		}

		/// <summary>
		/// Reads an attribute of the login session element, or null when there is no session or no
		/// such attribute.
		/// </summary>
		string SessionAttr(string name)
		{
			XElement s = m_Session;
			XAttribute a = s == null ? null : s.Attribute(name);
			return a == null ? null : a.Value;
		}

		public double CoreVersion
		{
			get
			{
				double v;
				// Parsed with the invariant culture, so "4.2" gives 4.2 whatever the local
				// settings; a missing or unreadable version gives 0.
				return double.TryParse(SessionAttr("Version"), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
			}
		}

		public string UserId { get { return SessionAttr("UserId"); } }
		public string SessionId { get { return SessionAttr("SessionId"); } }
		public string TokenId { get { return SessionAttr("TokenId"); } }
		public string LoginToken { get { return SessionAttr("Token"); } }
		public string TorenUrl { get { return GetCoreProperty("TorenUrl"); } }
		public string IISUrl { get { return GetCoreProperty("IISUrl"); } }

		public string GetCoreProperty(string name)
		{
			return Connected ? Server.GetProperty(name) : null;
		}

		public string GetCoreUserProperty(string name)
		{
			return Connected ? Server.GetUserProperty(UserId, name) : null;
		}

		public string GetCorePath(string relative)
		{
			// Null when disconnected or when the core reports no root; an empty relative path
			// returns the root itself.
			string root = GetCoreProperty("CoreRoot");
			if (string.IsNullOrEmpty(root))
				return null;
			return string.IsNullOrEmpty(relative) ? root : Path.Combine(root, relative);
		}

		public string GetCoreHttpUrl()
		{
			return GetCoreProperty("HttpUrl");
		}

		public string GetRssUrl()
		{
			return GetCoreProperty("RssUrl");
		}

		public static string GetChatUrl()
		{
			return s_Instance.GetCoreProperty("ChatUrl");
		}

		#endregion

		#region Items and fields

		public ItemInfo GetItemInfo(string symbol, string context = null)
		{
			// Returns an empty ItemInfo rather than null, so callers test IsEmpty.
			if (!Connected || symbol == null)
				return new ItemInfo();
			ItemInfo ii = Server.GetItemInfo(symbol, context);
			if (ii == null)
				return new ItemInfo();
			// Each lookup that returns an ItemInfo also refreshes the name cache.
			lock (m_Sync)
				m_NameCache[ii.Symbol] = ii.Name;
			return ii;
		}

		public Item GetItem(string fullSymbol)
		{
			// Item splits the full symbol into symbol and context. An unknown symbol that is not a
			// chain comes back as that parsed Item; otherwise the core's info is returned with the
			// parsed context.
			Item item = new Item(fullSymbol);
			ItemInfo ii = GetItemInfo(item.Symbol, item.Context == null ? null : item.Context.ToString());
			if (ii.IsEmpty && !ii.IsChain)
				return item;
			ii.Context = item.Context;
			return ii;
		}

		public string GetItemName(string symbol)
		{
			if (string.IsNullOrEmpty(symbol))
				return string.Empty;
			lock (m_Sync)
			{
				string name;
				// A cache hit avoids a server call; on a miss GetItemInfo fills the cache.
				if (m_NameCache.TryGetValue(symbol, out name))
					return name;
			}
			ItemInfo ii = GetItemInfo(symbol, null);
			return ii.IsEmpty && !ii.IsChain ? string.Empty : ii.Name;
		}

		public void SetItemNameCache(string symbol, string name)
		{
			// Lets callers seed a name they already know; the entry lasts until the next Connect
			// or hierarchy change.
			if (string.IsNullOrEmpty(symbol))
				return;
			lock (m_Sync)
				m_NameCache[symbol] = name;
		}

		public ChainNode GetChain(string symbol)
		{
			return Connected ? Server.GetChain(symbol) : null;
		}

		public ItemSearchInfo[] SearchItemEx(string pattern, ItemSearchOptions options)
		{
			// An empty array rather than null while disconnected.
			return Connected ? Server.SearchItems(pattern, options) : new ItemSearchInfo[0];
		}

		public ItemInfo[] GetRelatedItems(string symbol)
		{
			return Connected ? Server.GetRelatedItems(symbol) : null;
		}

		public string GetItemUrl(string symbol, string formatSymbol)
		{
			return Connected ? Server.GetItemUrl(symbol, formatSymbol) : null;
		}

		public List<Tuple<string, string>> GetAvailableBaseAssets()
		{
			return Connected ? Server.GetBaseAssets() : null;
		}

		public FieldInfo GetFieldInfo(string symbol, string context = null)
		{
			if (!Connected || symbol == null)
				return new FieldInfo();
			return Server.GetFieldInfo(symbol, context) ?? new FieldInfo();
		}

		public FieldChain GetFieldChain(string symbol)
		{
			return Connected ? Server.GetFieldChain(symbol ?? string.Empty) : null;
		}

		public FieldInfo[] SearchField(string pattern, FieldSearchOptions options)
		{
			return Connected ? Server.SearchFields(pattern, options) : new FieldInfo[0];
		}

		#endregion

		#region Data

		/// <summary>
		/// The value as text (numbers invariant, dates yyyy-MM-dd) or a CoreError.
		/// </summary>
		public object GetData(string symbol, string field, string context = null)
		{
			if (!Connected)
				return CoreResult.NotConnected;
			return Server.GetData(symbol, field, context);
		}

		/// <summary>
		/// Sets a value in the core (an editable field, or a market value moved by the program);
		/// returns null or an error text. Clusters and alerts that read it are updated at once.
		/// </summary>
		public string SetValue(string symbol, string field, object value, string context = null)
		{
			if (!Connected)
				return CoreResult.NotConnected.ToString();
			return Server.SetValue(symbol, field, value, context);
		}

		public LanralinDayResponse LanralinDayQ(Item item, string query)
		{
			if (!Connected || item == null)
				return new LanralinDayResponse { Query = query, Error = CoreResult.NotConnected.ToString() };
			return Server.DayQuery(item.FullSymbol, query);
		}

		/// <summary>
		/// Reads the whole grid of a cluster, chunkSize rows per request, within the timeout.
		/// </summary>
		public CellArrayResponse GetClusterValuesInChunks(string cluster, int chunkSize, int timeoutSeconds)
		{
			var res = new CellArrayResponse();
			if (!Connected)
			{
				res.Error = CoreResult.NotConnected.ToString();
				return res;
			}
			if (chunkSize <= 0)
				chunkSize = 100;
			// Requests rows [start, start+chunkSize-1]. With chunkSize 100 and RowsCount 250, the
			// calls cover 0–99, 100–199 and 200–299, and the loop stops when start reaches 300,
			// which is more than 250.
			Stopwatch sw = Stopwatch.StartNew();
			int start = 0;
			while (true)
			{
				CellArrayResponse part = Server.GetClusterValues(cluster, start, start + chunkSize - 1);
				if (!string.IsNullOrEmpty(part.Error))
				{
					res.Error = part.Error;
					return res;
				}
				res.RowsCount = part.RowsCount;
				foreach (CellValue c in part.Cells)
				{
					// Row 0 is the header; later chunks may repeat it, so it is kept from the
					// first chunk only.
					if (c.Row == 0 && start > 0)
						continue;
					res.Cells.Add(c);
				}
				start += chunkSize;
				if (start > part.RowsCount)
					return res;
				// Time is checked only after a chunk, so at least one chunk is read; on timeout
				// the cells gathered so far are returned along with the error.
				if (sw.Elapsed.TotalSeconds > timeoutSeconds)
				{
					res.Error = "timeout reading cluster values";
					return res;
				}
			}
		}

		#endregion

		#region Clusters

		public ClientCluster CreateCluster(string query, IClusterUser owner)
		{
			// The cluster is returned even when parsing fails; the owner hears the error, and the
			// cluster is not registered here.
			ClientCluster c = new ClientCluster(this, owner);
			try
			{
				c.Parse(query ?? string.Empty);
			}
			catch (Exception ex)
			{
				Logger.WriteError("CoreClient: bad cluster '{0}': {1}", query, ex.Message);
				if (owner != null)
					Call(() => owner.OnClusterError(ex.Message));
			}
			return c;
		}

		/// <summary>
		/// Registers the cluster with the core; a suspended one waits for GetNewClusterId.
		/// </summary>
		public void RegisterCluster(ClientCluster cluster, bool suspended)
		{
			// Adding twice keeps a single entry. A suspended cluster gets no server id, and the
			// take-up timer skips it, until GetNewClusterId or enabling it starts a renewal.
			if (cluster == null)
				return;
			lock (m_Sync)
			{
				if (!m_Clusters.Contains(cluster))
					m_Clusters.Add(cluster);
				cluster.Registered = true;
			}
			if (!suspended)
				RenewClusterId(cluster, false);
		}

		/// <summary>
		/// The cluster leaves routing and the list under the lock; the server is told outside it,
		/// and only when the cluster had a server id.
		/// </summary>
		public void UnRegisterCluster(ClientCluster cluster)
		{
			if (cluster == null)
				return;
			string id = null;
			lock (m_Sync)
			{
				m_Clusters.Remove(cluster);
				cluster.Registered = false;
				if (cluster.HasServerId)
				{
					id = cluster.ClusterId;
					m_ById.Remove(id);
				}
				cluster.RegisteredQuery = null;
			}
			if (id != null && Connected)
				Server.UnregisterCluster(id);
		}

		/// <summary>
		/// A copy, so that callers can loop and call out without holding m_Sync.
		/// </summary>
		List<ClientCluster> Clusters()
		{
			lock (m_Sync)
				return new List<ClientCluster>(m_Clusters);
		}

		/// <summary>
		/// Callers change a registered cluster's parts in place (items or fields dropped, an item
		/// replaced) without asking for a new id: a cluster whose text no longer reads as it was
		/// registered is registered again here, a few times a second.
		/// </summary>
		void TakeUpChangedClusters(object state)
		{
			// Only clusters whose last registration succeeded are checked. RenewClusterId without
			// force returns early when the text still matches RegisteredQuery, so unchanged
			// clusters cost only a comparison.
			foreach (ClientCluster c in Clusters())
				if (c.HasServerId && c.RegisteredQuery != null)
					Call(() => RenewClusterId(c, false));
		}

		/// <summary>
		/// Order matters. The old id leaves m_ById before the server forgets it, so its late pushes
		/// are dropped. Data is reset so that old values are not shown under the new text. On
		/// success the new id and text are recorded together. On failure RegisteredQuery becomes
		/// null while the old id string remains, so the timer skips the cluster until an explicit
		/// renewal.
		/// </summary>
		internal void RenewClusterId(ClientCluster c, bool force)
		{
			string query, id = null, error = null;
			ICoreServer server;
			// One renewal at a time, as the take-up timer runs beside the callers.
			lock (m_Renew)
			{
				query = c.Query;
				string oldId;
				lock (m_Sync)
				{
					// Unregistered or disconnected clusters are left alone; Connect renews them
					// later.
					if (!c.Registered || !Connected)
						return;
					if (!force && c.HasServerId && c.RegisteredQuery == query)
						return;
					oldId = c.HasServerId ? c.ClusterId : null;
					if (oldId != null)
						m_ById.Remove(oldId);
				}
				server = Server;
				if (oldId != null)
					server.UnregisterCluster(oldId);
				c.ResetData();
				try
				{
					id = server.RegisterCluster(this, query);
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
				lock (m_Sync)
				{
					c.RegisteredQuery = error == null ? query : null;
					if (error == null)
					{
						c.ClusterId = id;
						m_ById[id] = c;
					}
				}
			}
			// Owner calls and enabling run outside m_Renew, so a handler that renews another
			// cluster does not block on it.
			if (error != null)
			{
				Call(() => c.Owner.OnClusterError(error));
				return;
			}
			if (DEBUG)
				Logger.WriteVerbose("CoreClient: cluster {0} = {1}", id, query);
			if (c.Owner != null)
				Call(() => c.Owner.OnClusterId(id));
			// An enabled cluster is enabled again under its new id so that its updates keep
			// flowing.
			if (c.Enabled)
				server.EnableCluster(id, true);
		}

		/// <summary>
		/// While disconnected or unregistered, only the flag on the cluster changes, and a later
		/// renewal applies it. A cluster with no server id is registered first, and the renewal
		/// enables it at the end.
		/// </summary>
		internal void OnClusterEnabledChanged(ClientCluster c)
		{
			if (!Connected || !c.Registered)
				return;
			if (!c.HasServerId)
			{
				RenewClusterId(c, false);
				return;
			}
			Server.EnableCluster(c.ClusterId, c.Enabled);
		}

		/// <summary>
		/// Resolves the current text on the server without registering it; GetItems uses this when
		/// pushed rows belong to an older text.
		/// </summary>
		internal ItemList EvaluateItems(ClientCluster c)
		{
			if (!Connected)
				return new ItemList();
			return new ItemList(Server.EvaluateCluster(c.Query));
		}

		public void ForceClustersUpdatesNow(bool full)
		{
			if (Connected)
				Server.SendUpdatesNow(this, full);
		}

		public ClusterSearchResponse FindItemInClusters(List<string> clusterIds, string symbol)
		{
			if (!Connected || clusterIds == null)
				return new ClusterSearchResponse(null, 0);
			return Server.FindItemInClusters(clusterIds, symbol);
		}

		void ICoreServerCallback.OnClusterUpdate(string clusterId, ClusterUpdates updates, List<Item> rows)
		{
			ClientCluster c;
			lock (m_Sync)
			{
				// Pushes for ids no longer known, from an earlier registration or after
				// Disconnect, are ignored.
				if (!m_ById.TryGetValue(clusterId, out c))
					return;
			}
			bool itemsChanged = c.Apply(updates, rows);
			if (c.Owner == null)
				return;
			// Owners always get the cell batch first, then OnClusterItemsChanged only if Apply
			// found a different row list.
			Call(() => c.Owner.OnClusterUpdate(updates));
			if (itemsChanged)
				Call(() => c.Owner.OnClusterItemsChanged());
		}

		void ICoreServerCallback.OnClusterError(string clusterId, string error)
		{
			ClientCluster c;
			lock (m_Sync)
			{
				if (!m_ById.TryGetValue(clusterId, out c))
					return;
			}
			if (c.Owner != null)
				Call(() => c.Owner.OnClusterError(error));
		}

		void ICoreServerCallback.OnAccountName(string accountId)
		{
			NotifyAccountNameChanged(accountId);
		}

		/// <summary>
		/// Tells the owners of clusters on the account that its name changed.
		/// </summary>
		public void NotifyAccountNameChanged(string id)
		{
			// Matches clusters whose context names the account in its "account" entry; owners of
			// other clusters are not told.
			foreach (ClientCluster c in Clusters())
			{
				if (c.Owner != null && c.Context != null && c.Context["account"] == id)
					Call(() => c.Owner.OnAccountName(id));
			}
		}

		/// <summary>
		/// Hands a core info broadcast to the info users; a changed market tree is also passed
		/// to the cluster owners.
		/// </summary>
		public void OnCoreInfo(XElement info)
		{
			List<ICoreClientBase> users;
			lock (m_Sync)
				users = new List<ICoreClientBase>(m_Users);
			// Every info user sees each broadcast, whether or not the hierarchy changed.
			foreach (ICoreClientBase u in users)
			{
				ICoreInfoUser iu = u as ICoreInfoUser;
				if (iu != null)
					Call(() => iu.ProcessResult(info));
			}
			XElement hier = info.Element("hier");
			string stamp = hier == null || hier.Attribute("HierarchyChanged") == null ? null : hier.Attribute("HierarchyChanged").Value;
			// For example, after Connect the stamps "a", "a" and "b" give nothing, nothing, and
			// then a cache clear plus OnHierarchyChanged to every cluster owner.
			if (stamp == null || stamp == m_LastHierarchyStamp)
				return;
			bool first = m_LastHierarchyStamp == null;
			m_LastHierarchyStamp = stamp;
			if (first)
				return;
			lock (m_Sync)
				m_NameCache.Clear();
			foreach (ClientCluster c in Clusters())
				if (c.Owner != null)
					Call(() => c.Owner.OnHierarchyChanged());
		}

		#endregion

		#region Parameters

		public string GetParams()
		{
			return Connected ? Server.GetParams() : null;
		}

		public string SetParams(string xml)
		{
			return Connected ? Server.SetParams(xml) : CoreResult.NotConnected.ToString();
		}

		/// <summary>
		/// Values of '|'-separated parameter paths ("calc/param"), joined the same way.
		/// </summary>
		public object GetParamValue(string context, string names)
		{
			return Connected ? Server.GetParamValues(names) : null;
		}

		public object SetParamValue(string names, string selkind, string values)
		{
			return Connected ? Server.SetParamValues(names, selkind, values) : null;
		}

		public string[] GetInflationSets()
		{
			return Connected ? Server.GetInflationSets() : null;
		}

		public string InflationSetCmd(string id, string name, string info)
		{
			return Connected ? Server.InflationSetCommand(id, name, info) : null;
		}

		#endregion

		#region Alerts

		public Alert[] GetAlerts(string itemId, bool evaluate)
		{
			return Connected ? Server.GetAlerts(itemId, evaluate) : null;
		}

		public Alert[] GetAlertsToEdit(string itemId)
		{
			// A null item becomes an empty string, and alerts are always evaluated.
			return Connected ? Server.GetAlerts(itemId ?? string.Empty, true) : null;
		}

		public Alert GetAlert(string id)
		{
			int n;
			// The id must be an integer; any other text gives null without a server call.
			if (!Connected || !int.TryParse(id, out n))
				return null;
			return Server.GetAlert(n);
		}

		public AlertTemplateInfo[] GetAlertsTemplates(string itemId)
		{
			return Connected ? Server.GetAlertTemplates(itemId) : null;
		}

		public Alert CreateAlert(string templateName, string itemId)
		{
			return Connected ? Server.CreateAlert(templateName, itemId) : null;
		}

		public Alert RefreshAlertToEdit(string alertXml, bool refreshParams)
		{
			// Both go through RefreshAlert; only ResetAlertData sets the reset flag and always
			// refreshes parameters.
			return Connected ? Server.RefreshAlert(alertXml, refreshParams, false) : null;
		}

		public Alert ResetAlertData(string alertXml)
		{
			return Connected ? Server.RefreshAlert(alertXml, true, true) : null;
		}

		public string ModifyAlert(string alertXml)
		{
			return Connected ? Server.ModifyAlert(alertXml) : CoreResult.NotConnected.ToString();
		}

		public string DeleteAlert(int id)
		{
			return Connected ? Server.DeleteAlert(id) : CoreResult.NotConnected.ToString();
		}

		public AlertsOccurred GetAlertsOccurred(DateTime since)
		{
			return Connected ? Server.GetAlertsOccurred(since) : null;
		}

		public string GetAlertsEnvProperty(string name)
		{
			// Reads a core property under the "alerts." prefix, e.g. "Sound" reads "alerts.Sound".
			return GetCoreProperty("alerts." + name);
		}

		#endregion

		#region Metadata, accounts, messages

		public XElement GetUserMetadata(string source, string name, UserActionType action)
		{
			return Connected ? Server.GetUserMetadata(source, name, action) : null;
		}

		public string SetUserMetadata(string source, UserActionType action, string data)
		{
			return Connected ? Server.SetUserMetadata(source, action, data) : CoreResult.NotConnected.ToString();
		}

		public XElement GetAllAccounts()
		{
			// While disconnected, an error element stands in for the list, so GetAccountName finds
			// no Account and returns null.
			return Connected ? Server.GetAccounts() : new XElement("error", CoreResult.NotConnected.Description);
		}

		public string GetAccountName(string id)
		{
			if (string.IsNullOrEmpty(id))
				return null;
			// Fetches the full account list on each call and returns the first Name whose Id
			// matches.
			foreach (XElement a in GetAllAccounts().Elements("Account"))
			{
				if ((string)a.Attribute("Id") == id)
					return (string)a.Attribute("Name");
			}
			return null;
		}

		public MsgGroup GetMsgGroup(string branch)
		{
			return Connected ? Server.GetMsgGroup(branch) : null;
		}

		#endregion
	}
}
