/*
 * Defines the contracts around the core connection: the connection state, what program objects and
 * cluster owners receive, the client's public surface, the server's surface and the server's
 * pushes. CoreClient implements ICoreClient and ICoreServerCallback and calls ICoreServer. Users
 * that register with it receive OnConnected and then OnPermissions on each connect, and info users
 * also receive every core info element. ParamsInfoUser turns the Params update stamp in those
 * elements into change calls to its owner.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Lanralin.Core;

namespace Lanralin.CoreClient
{
	/// <summary>
	/// Callers name the connected state differently (Connected, OK, Online, LoggedIn): one value.
	/// </summary>
	public enum ConnectionStatus
	{
		/// <summary>
		/// The aliases share the value 2, so tests against any of these names match the same state;
		/// which name ToString prints for 2 is not defined.
		/// </summary>
		Disconnected = 0,
		Connecting = 1,
		Connected = 2,
		OK = Connected,
		Online = Connected,
		LoggedIn = Connected
	}

	/// <summary>
	/// An object told about the connection to the core.
	/// </summary>
	public interface ICoreClientBase
	{
		/// <summary>
		/// CoreClient calls this on every user before any user gets OnPermissions, and again for a
		/// user registered while already connected.
		/// </summary>
		void OnConnected();
		void OnPermissions();
	}

	/// <summary>
	/// A core user that also receives the core's info broadcasts: an element with children such
	/// as &lt;hier HierarchyChanged=".."/&gt;, &lt;Account Update=".."/&gt;, &lt;FieldChains UpdateTime=".."/&gt;.
	/// </summary>
	public interface ICoreInfoUser : ICoreClientBase
	{
		/// <summary>
		/// Receives the login session's CoreInfo element and each later broadcast; CoreClient
		/// catches and logs exceptions thrown here.
		/// </summary>
		void ProcessResult(XElement elm);
	}

	public interface ICoreInfoUserOwner
	{
		/// <summary>
		/// Both values may be null, and they may be equal when the owner is only asked to refresh.
		/// </summary>
		void OnCoreInfoValueChanged(string oldVal, string newVal);
	}

	/// <summary>
	/// The owner of a live cluster: gets its values as they change.
	/// </summary>
	public interface IClusterUser
	{
		/// <summary>
		/// Called for every push to the cluster's current id, before OnClusterItemsChanged.
		/// </summary>
		void OnClusterUpdate(ClusterUpdates updates);
		/// <summary>
		/// Called after each successful registration, including renewals on reconnect or after a
		/// text change, so the id may change over the cluster's life.
		/// </summary>
		void OnClusterId(string clusterId);
		void OnClusterItemsChanged();
		/// <summary>
		/// Receives parse errors from CreateCluster, registration failures and errors pushed by the
		/// server.
		/// </summary>
		void OnClusterError(string err);
		/// <summary>
		/// Called only when the hierarchy stamp changes after the first one seen in a session.
		/// </summary>
		void OnHierarchyChanged();
		void OnAccountName(string account);
	}

	/// <summary>
	/// A batch of changed cells of a cluster; RowsCount is the cluster's number of rows.
	/// </summary>
	public class ClusterUpdates
	{
		public ClusterUpdates()
		{
			Cells = new List<ClusterCellUpdate>();
		}

		/// <summary>
		/// Only cells that carry both an item and a field are stored by ClientCluster.Apply.
		/// </summary>
		public List<ClusterCellUpdate> Cells { get; set; }
		public int RowsCount { get; set; }
	}

	public class ItemList : List<Item>
	{
		public ItemList()
		{
		}

		/// <summary>
		/// Copies the items, so ClientCluster can hand out lists that callers may change freely.
		/// </summary>
		public ItemList(IEnumerable<Item> items)
			: base(items)
		{
		}
	}

	public class ClusterSearchResponse
	{
		/// <summary>
		/// CoreClient builds (null, 0) when disconnected or when no ids are given.
		/// </summary>
		public ClusterSearchResponse(string clusterId, int rowIndex)
		{
			ClusterId = clusterId;
			RowIndex = rowIndex;
		}

		public string ClusterId { get; private set; }
		/// <summary>
		/// The item's row (data rows start at 1); 0 when no cluster holds it.
		/// </summary>
		public int RowIndex { get; private set; }
	}

	/// <summary>
	/// A core user on behalf of an owner: it tells the owner when the parameters' update stamp in
	/// the core info changes.
	/// </summary>
	public class ParamsInfoUser : ICoreInfoUser
	{
		readonly ICoreInfoUserOwner m_Owner;
		/// <summary>
		/// The last Params Update stamp seen; null until one arrives after a connect.
		/// </summary>
		string m_LastValue;

		public ParamsInfoUser(ICoreInfoUserOwner owner)
		{
			m_Owner = owner;
		}

		public void ProcessResult(XElement elm)
		{
			// For example, the stamps "a", "a" and "b" tell the owner (null, "a"), then nothing,
			// then ("a", "b"); an element without Params or Update is ignored.
			XElement p = elm == null ? null : elm.Element("Params");
			XAttribute a = p == null ? null : p.Attribute("Update");
			if (a == null || a.Value == m_LastValue)
				return;
			string old = m_LastValue;
			m_LastValue = a.Value;
			m_Owner.OnCoreInfoValueChanged(old, a.Value);
		}

		public void OnConnected()
		{
			// Clearing the stamp makes the first stamp after each reconnect reach the owner even
			// when it equals the previous one.
			m_LastValue = null;
		}

		public void OnPermissions()
		{
			// Runs right after OnConnected, so on connect the owner first gets (null, null) and
			// then the real stamp once the core info is processed.
			m_Owner.OnCoreInfoValueChanged(m_LastValue, m_LastValue);
		}
	}

	/// <summary>
	/// The client of the core market-data server.
	/// </summary>
	public interface ICoreClient
	{
		/// <summary>
		/// CoreClient returns itself here.
		/// </summary>
		ICoreClient Instance { get; }
		/// <summary>
		/// The same lock CoreClient uses for its own lists and caches.
		/// </summary>
		object SyncObject { get; }
		ConnectionStatus GetConnectionStatus();
		void RegisterCoreClientUser(ICoreClientBase user);
		void UnRegisterCoreClientUser(ICoreClientBase user);
		double CoreVersion { get; }
		string UserId { get; }
		string SessionId { get; }
		string TokenId { get; }
		string LoginToken { get; }
		string TorenUrl { get; }
		string IISUrl { get; }
		string GetCoreProperty(string name);
		string GetCoreUserProperty(string name);
		string GetCorePath(string relative);
		string GetCoreHttpUrl();
		string GetRssUrl();

		ItemInfo GetItemInfo(string symbol, string context = null);
		Item GetItem(string fullSymbol);
		string GetItemName(string symbol);
		void SetItemNameCache(string symbol, string name);
		ChainNode GetChain(string symbol);
		ItemSearchInfo[] SearchItemEx(string pattern, ItemSearchOptions options);
		ItemInfo[] GetRelatedItems(string symbol);
		string GetItemUrl(string symbol, string formatSymbol);
		List<Tuple<string, string>> GetAvailableBaseAssets();

		FieldInfo GetFieldInfo(string symbol, string context = null);
		FieldChain GetFieldChain(string symbol);
		FieldInfo[] SearchField(string pattern, FieldSearchOptions options);

		object GetData(string symbol, string field, string context = null);
		LanralinDayResponse LanralinDayQ(Item item, string query);
		CellArrayResponse GetClusterValuesInChunks(string cluster, int chunkSize, int timeoutSeconds);

		ClientCluster CreateCluster(string query, IClusterUser owner);
		void RegisterCluster(ClientCluster cluster, bool suspended);
		void UnRegisterCluster(ClientCluster cluster);
		void ForceClustersUpdatesNow(bool full);
		ClusterSearchResponse FindItemInClusters(List<string> clusterIds, string symbol);

		string GetParams();
		string SetParams(string xml);
		object GetParamValue(string context, string names);
		object SetParamValue(string names, string selkind, string values);
		string[] GetInflationSets();
		string InflationSetCmd(string id, string name, string info);

		Alert[] GetAlerts(string itemId, bool evaluate);
		Alert[] GetAlertsToEdit(string itemId);
		Alert GetAlert(string id);
		AlertTemplateInfo[] GetAlertsTemplates(string itemId);
		Alert CreateAlert(string templateName, string itemId);
		Alert RefreshAlertToEdit(string alertXml, bool refreshParams);
		Alert ResetAlertData(string alertXml);
		string ModifyAlert(string alertXml);
		string DeleteAlert(int id);
		AlertsOccurred GetAlertsOccurred(DateTime since);
		string GetAlertsEnvProperty(string name);

		XElement GetUserMetadata(string source, string name, UserActionType action);
		string SetUserMetadata(string source, UserActionType action, string data);

		XElement GetAllAccounts();
		string GetAccountName(string id);
		void NotifyAccountNameChanged(string id);
		MsgGroup GetMsgGroup(string branch);
	}

	/// <summary>
	/// What the core server offers a connected client. Values cross it as copies.
	/// </summary>
	public interface ICoreServer
	{
		/// <summary>
		/// The returned element carries Version, UserId, SessionId, TokenId and Token attributes
		/// and may hold a CoreInfo child, as CoreClient reads them.
		/// </summary>
		XElement Login(string userId, ICoreServerCallback callback);
		void Logout(ICoreServerCallback callback);
		string GetProperty(string name);
		string GetUserProperty(string userId, string name);

		ItemInfo GetItemInfo(string symbol, string context);
		ChainNode GetChain(string symbol);
		ItemSearchInfo[] SearchItems(string pattern, ItemSearchOptions options);
		ItemInfo[] GetRelatedItems(string symbol);
		string GetItemUrl(string symbol, string formatSymbol);
		List<Tuple<string, string>> GetBaseAssets();
		FieldInfo GetFieldInfo(string symbol, string context);
		FieldChain GetFieldChain(string symbol);
		FieldInfo[] SearchFields(string pattern, FieldSearchOptions options);
		object GetData(string symbol, string field, string context);
		string SetValue(string symbol, string field, object value, string context);
		LanralinDayResponse DayQuery(string fullSymbol, string query);

		/// <summary>
		/// Returns the new cluster id; an exception is taken as a failed registration.
		/// </summary>
		string RegisterCluster(ICoreServerCallback callback, string query);
		void UnregisterCluster(string clusterId);
		void EnableCluster(string clusterId, bool enabled);
		void SendUpdatesNow(ICoreServerCallback callback, bool full);
		List<Item> EvaluateCluster(string query);
		/// <summary>
		/// Rows rowStart to rowEnd inclusive; CoreClient passes 0 to 99 for a first chunk of 100.
		/// </summary>
		CellArrayResponse GetClusterValues(string query, int rowStart, int rowEnd);
		ClusterSearchResponse FindItemInClusters(IList<string> clusterIds, string symbol);

		string GetParams();
		string SetParams(string xml);
		string GetParamValues(string names);
		string SetParamValues(string names, string selkind, string values);
		string[] GetInflationSets();
		string InflationSetCommand(string id, string name, string command);

		Alert[] GetAlerts(string itemId, bool evaluate);
		Alert GetAlert(int id);
		AlertTemplateInfo[] GetAlertTemplates(string itemId);
		Alert CreateAlert(string templateName, string itemId);
		Alert RefreshAlert(string alertXml, bool refreshParams, bool reset);
		string ModifyAlert(string alertXml);
		string DeleteAlert(int id);
		AlertsOccurred GetAlertsOccurred(DateTime since);

		XElement GetUserMetadata(string source, string name, UserActionType action);
		string SetUserMetadata(string source, UserActionType action, string data);

		XElement GetAccounts();
		MsgGroup GetMsgGroup(string branch);
	}

	/// <summary>
	/// What the server pushes to a connected client.
	/// </summary>
	public interface ICoreServerCallback
	{
		/// <summary>
		/// rows may be null, in which case the cluster keeps its current row list and reports no
		/// row change.
		/// </summary>
		void OnClusterUpdate(string clusterId, ClusterUpdates updates, List<Item> rows);
		void OnClusterError(string clusterId, string error);
		/// <summary>
		/// CoreClient implements this publicly, and Connect also uses it for the login's core info.
		/// </summary>
		void OnCoreInfo(XElement info);
		void OnAccountName(string accountId);
	}
}
