/*
 * Singleton bridge between the CoreClient session and a TorenClient trading connection.
 * Construction registers with CoreClient and starts a self-rearming timer that compares
 * CoreClient.TorenUrl with the current url; on a change the old subscriptions are dropped and
 * Start opens a new client and loads the account list into m_AccountsDict. Account names come from
 * a cache that a second timer fills in the background, notifying CoreClient as each name arrives.
 * Submit, update and cancel calls go through the client and are logged and prefixed by
 * AnalyzeTorenResponse, while field queries read the order records of a subscribed account.
 */
namespace Solvelin.Ace.UI
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Windows.Forms;
  using System.Xml;
  using System.Xml.Linq;

  using Lanralin;
  using Lanralin.Collections;
  using Lanralin.Core;
  using Lanralin.CoreClient;
  using Lanralin.SqlDB;

  using Toren.Client;
  using Lanralin.OnlineClient;

  public class TorenHelper : ITorenClientUser, ITradeHelper, ICoreClientBase
  {
    private static readonly object syncRoot = new Object();
    /// <summary>
    /// volatile so that the unlocked first read in Instance sees the value written under the lock.
    /// </summary>
    private static volatile TorenHelper instance;

    // CoreClient info
    private string m_Url;
    private string m_User;

    // Toren members
    private TorenClient m_TorenClient;
    /// <summary>
    /// Keyed by the string account id; Start replaces the whole map and
    /// SubscribeAccountThreadMethod adds or overwrites single entries.
    /// </summary>
    private DSi<TorenAccount> m_AccountsDict;
    /// <summary>
    /// Set true only after TorenClient.Start succeeds; Start clears it on entry and Failed clears
    /// it after stopping the client.
    /// </summary>
    private bool m_TorenConnected = false;

    // Subscribed users locking
    private ConcurrentDictionary<int, toren.dofiaccount> m_SubscribeAccouns = new ConcurrentDictionary<int, toren.dofiaccount>();
    /// <summary>
    /// Used both as the first due time and as the re-arm delay in CheckUrlTimer, so the url is
    /// rechecked about every 10 seconds after each check ends.
    /// </summary>
    private const int CheckUrlInterval = 10 * 1000; // Miliseconds to wait after toren doesn't reply

    private System.Threading.Timer m_AccNameTimer; // Timer for account name request
    private System.Threading.Timer m_CheckUrlTimer; // Timer for connection to Toren
    /// <summary>
    /// Names written by GetAccountNameTimer; once an id is here, GetAccountName answers from the
    /// cache without queuing another lookup.
    /// </summary>
    private ConcurrentDictionary<string, string> m_AccountNamesCache = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// Ids waiting for a name lookup; only the keys matter, each added with true.
    /// </summary>
    private ConcurrentDictionary<string, bool> m_AccountsToGet = new ConcurrentDictionary<string, bool>();
    /// <summary>
    /// Ids whose subscription thread is still running, so SubcribeAccount does not start a second
    /// thread for the same id.
    /// </summary>
    private ConcurrentDictionary<int, bool> m_OnSubscribeAccountDic = new ConcurrentDictionary<int, bool>();
    /// <summary>
    /// Re-entry flag for CheckUrlChanged, which both the timer thread and OnConnected can call.
    /// </summary>
    private volatile bool m_OnCheckConnection = false;
    /// <summary>
    /// Used as the text of the error element that GetAllAccountsXml returns when not connected.
    /// </summary>
    private const string NoCommErr = "!error!COM!No Connection";
    /// <summary>
    /// Per-account record of source lookups, recreated when the account's order count changes.
    /// </summary>
    private Dictionary<string, AccountSourceToOrderCache> m_SourceToOrderCache = new Dictionary<string, AccountSourceToOrderCache>();

    public bool Connected
    {
      get
      {
        return m_TorenConnected;
      }
    }
    
    /// <summary>
    /// Registering first means a later OnConnected runs CheckUrlChanged; if CoreClient is already
    /// logged in, the check runs at once instead of waiting for the first timer tick.
    /// </summary>
    public TorenHelper()
    {
      CoreClient.Instance.RegisterCoreClientUser(this);

      // The account name timer starts disabled (due time -1) and is armed only through Change;
      // the url check first runs after CheckUrlInterval and then re-arms itself.
      m_AccNameTimer = new System.Threading.Timer(new System.Threading.TimerCallback(GetAccountNameTimer), null, -1, -1);
      m_CheckUrlTimer = new System.Threading.Timer(new System.Threading.TimerCallback(CheckUrlTimer), null, CheckUrlInterval, -1);

      if (CoreClient.Instance.GetConnectionStatus() == ConnectionStatus.LoggedIn)
      {
        CheckUrlChanged();
      }
    }

    #region ICoreClientBase Implemetation

    public void OnConnected()
    {
      CheckUrlChanged();
    }

    public void OnPermissions()
    {
    }

    #endregion

    /// <summary>
    /// Holds the lookups for one account together with the order count they were made against, so
    /// GetAccountRecordFieldValue can detect a grown or shrunk order list.
    /// </summary>
    private class AccountSourceToOrderCache
    {
      public Dictionary<string, Lanralin.SqlDB.Record> SourceToOrderRecord;
      public int RecordsCount;
      public string Account = "";
      public AccountSourceToOrderCache(Dictionary<string, Lanralin.SqlDB.Record> data, int count, string account)
      {
        this.SourceToOrderRecord = data;
        this.RecordsCount = count;
        this.Account = account;
      }
    }

    #region Connection Management

    /// <summary>
    /// Check CoreClient if Toren url has changed
    /// </summary>
    private void CheckUrlChanged()
    {
      // The finally clears the flag on every path, including the early return for an unchanged url
      // and any exception thrown by OnTorenUrlChanged.
      try
      {
        if (m_OnCheckConnection)
        {
          return;
        }
        m_OnCheckConnection = true;
        string sUrl = CoreClient.Instance.TorenUrl;
        // return if is the same as now
        if (m_Url == sUrl)
        {
          return;
        }
        bool isConnected = OnTorenUrlChanged(sUrl);
        // After a failed Start, OnTorenUrlChanged has set m_Url to null, so the log shows "no url"
        // and the next tick sees a different url and tries again.
        Logger.WriteInfo("Connect to Toren url '{0}' - {1}", m_Url ?? "no url", isConnected);
      }
      finally
      {
        m_OnCheckConnection = false;
      }
    }

    /// <summary>
    /// This method will be called when the toren url is changed, it is called both when we are connected and when we are disconnected
    /// </summary>
    /// <param name="newUrl">The new url params</param>
    /// <returns></returns>
    private bool OnTorenUrlChanged(string newUrl)
    {
      // Stop if we have an open connection
      Stop();
      // Set the new url
      m_Url = newUrl;

      // m_Url already holds the new url here, so when the token or user id is missing it stays
      // recorded and Available follows whether newUrl was null.
      string sToken = GetToken();
      m_User = CoreClient.Instance.TokenId;

      if (sToken == null || m_Url == null || string.IsNullOrEmpty(m_User))
      {
        return false;
      }

      // A failed Start resets m_Url to null, which makes Available false and makes the next check
      // treat the url as changed.
      if (string.IsNullOrEmpty(m_User) == true || Start(m_Url, m_User, sToken) == false)
      {
        Logger.WriteError("Could not connect to Toren on {0}", m_Url);
        m_Url = null;
        return false;
      }
      return true;
    }

    /// <summary>
    /// Disarms the timer while the check runs so a slow connect cannot overlap another tick; the
    /// finally re-arms it as a one-shot after CheckUrlInterval even when the check throws.
    /// </summary>
    private void CheckUrlTimer(Object state)
    {
      try
      {
        m_CheckUrlTimer.Change(-1, -1);
        CheckUrlChanged();
      }
      finally
      {
        m_CheckUrlTimer.Change(CheckUrlInterval, -1);
      }
    }

    /// <summary>
    /// True whenever a url is recorded, whether or not a connection is currently up.
    /// </summary>
    public bool Available
    {
      get
      {
        return m_Url != null;
      }
    }

    #endregion

    #region Account

    /// <summary>
    /// Returns a cached name immediately. Otherwise it queues the id, arms the name timer to fire
    /// in 10 ms and returns a fixed Hebrew placeholder until the timer fills the cache and notifies
    /// CoreClient. With no Toren url but a configured IIS url, it returns a different Hebrew
    /// placeholder and queues nothing.
    /// </summary>
    public string GetAccountName(string id)
    {
      if(id == null)
      {
        return null;
      }
      string accName;
      if (m_AccountNamesCache.TryGetValue(id, out accName))
      {
        return accName;
      }
      if (m_Url == null && !(string.IsNullOrEmpty(CoreClient.Instance.IISUrl)))
      {
        return "חסר";
      }
      m_AccountsToGet.TryAdd(id, true);
      m_AccNameTimer.Change(10, -1);

      return "מתעדכן";
    }

    /// <summary>
    /// When not available or not connected the id itself becomes the name, and an id missing from
    /// m_AccountsDict becomes "N/A"; the timer caches both results like real names.
    /// </summary>
    private string GetAccountNameInternal(string id)
    {
      if (!Available || !Connected)
      {
        return id;
      }

      TorenAccount acc = Instance.GetAccount(id);
      if (acc == null)
      {
        return "N/A";
      }

      return acc.AccountName;
    }

    private void GetAccountNameTimer(object state)
    {
      List<string> removeAccNumbers = new List<string>();
      // Keys of a ConcurrentDictionary returns a snapshot, so ids added during this pass are
      // handled on a later tick.
      foreach (var accId in m_AccountsToGet.Keys)
      {
        string accName = null;
        try
        {
          accName = GetAccountNameInternal(accId);
        }
        catch (Exception)
        {
          Logger.WriteError("GetAccountNameTimer() - failed to get name for {0}", accId);
          // Ids handled before the exception are already cached but stay queued, because removal
          // happens only after the loop finishes.
          return; // when set failed we will retry in the next timer
        }
        // The update delegate returns the existing value, so a name already in the cache is never
        // replaced.
        m_AccountNamesCache.AddOrUpdate(accId, accName, (string k, string v) => { return v; });
        CoreClient.Instance.NotifyAccountNameChanged(accId);
        removeAccNumbers.Add(accId);
      }
      // Only ids that completed the loop are removed from the queue.
      foreach (string acc in removeAccNumbers)
      {
        bool flag;
        m_AccountsToGet.TryRemove(acc, out flag);
      }
    }

    #endregion

    #region Authentication

    public string GetToken()
    {
      return CoreClient.Instance.LoginToken;
    }

    #endregion

    #region Connection

    /// <summary>
    /// Stars a toren connection with CoreClient defaults
    /// </summary>
    /// <returns></returns>
    public bool Start(string url, string user, string token)
    {
      Logger.WriteInfo("[Torenclient] start with url={0} user={1}", url, user);
      // The previous client is stopped and the account and subscription maps are replaced before
      // connecting, so a failed attempt leaves an empty account map and Connected false.
      if(m_TorenClient != null)
      {
        Logger.WriteInfo("[TorenClient] closing prev connection");
        m_TorenClient.Stop();
      }
      m_TorenConnected = false;
      m_AccountsDict = new DSi<TorenAccount>();
      DSi<TorenAccount> newAccountDict = new DSi<TorenAccount>();
      m_SubscribeAccouns = new ConcurrentDictionary<int, toren.dofiaccount>();

      m_TorenClient = new TorenClient(url, this, 10);
      string r;
      bool isStarted = m_TorenClient.Start(token, out r);
      if(!isStarted)
      {
        Logger.WriteError("[TorenClient] Connect to Toren failed ({0})", r);
        return false;
      }
      m_Url = url;
      m_User = user;
      // Connected is set before the account fetch, so a null account list returns false with
      // Connected still true.
      m_TorenConnected = true;
      toren.AccountInfo[] accounts = m_TorenClient.GetAccounts(token);
      if (accounts == null) 
      {
        Logger.WriteError("[TorenHelper] null accounts for {0} - failed to start", user);
        return false;
      }
      foreach (var accInfo in accounts)
      {
        // Each account is wrapped with the currency code "ILS"; the list is built in a local map
        // and assigned at the end, so readers see either the empty map or the complete one.
        TorenAccount ta = new TorenAccount(new toren.dofiaccount(accInfo.Id, accInfo.Name, "ILS"));
        newAccountDict.Add(ta.Id, ta);
      }
      m_AccountsDict = newAccountDict; 

      Logger.WriteInfo("[Torenclient] start successfully");
      return true;
    }

    /// <summary>
    /// Returns at once if the id is already subscribed or a subscription is in progress; otherwise
    /// it marks the id in progress and runs the Subscribe call on a background thread, so the
    /// caller never waits for it.
    /// </summary>
    public void SubcribeAccount(int accId)
    {
      if (m_SubscribeAccouns.ContainsKey(accId) || m_OnSubscribeAccountDic.ContainsKey(accId))
      {
        return;
      }
      m_OnSubscribeAccountDic.TryAdd(accId, true);
      object param = accId;
      new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SubscribeAccountThreadMethod)) { IsBackground = true }.Start(param);
    }
    //when subscribing to an account  
    private void SubscribeAccountThreadMethod(object o)
    {
      // The in-progress mark is removed on every outcome, so a null or duplicate result can be
      // retried by the next SubcribeAccount call; success also stores a wrapper under the string
      // id, replacing the one Start created.
      int accId = (int)o;
      toren.dofiaccount acc = Subscribe(m_User, accId);

      bool isRemoved;
      if (acc == null || !m_SubscribeAccouns.TryAdd(accId, acc))
      {
        this.m_OnSubscribeAccountDic.TryRemove(accId, out isRemoved);
        return;
      }
      m_AccountsDict[accId.ToString()] = new TorenAccount(acc);
      this.m_OnSubscribeAccountDic.TryRemove(accId, out isRemoved);
    }

    public toren.AccountInfo[] GetAccounts(string token)
    {
      if (!Connected)
        return new toren.AccountInfo[0];

      return m_TorenClient.GetAccounts(token);
    }

    /// <summary>
    /// Starts a background subscription, then returns the client's current answer without waiting
    /// for it; the userId argument is ignored in favour of m_User.
    /// </summary>
    public toren.dofiaccount GetSubscribedAccount(string userId, int accountId)
    {
      if (!Connected)
        return null;

      SubcribeAccount(accountId);
      return m_TorenClient.GetSubscribedAccount(m_User, accountId);
    }
    
    public IEnumerable<toren.dofiaccount> GetSubscribedAccounts(string userId)
    {
      if (!Connected)
        return null;

      return m_TorenClient.GetSubscribedAccounts(m_User);
    }
   
    /// <summary>
    /// Both arguments are ignored; the client always receives m_User.
    /// </summary>
    public bool UnSubscribeUser(string userId, string token)
    {
      if (!Connected)
        return false;

      return m_TorenClient.UnSubscribeUser(m_User);
    }
    
    public toren.dofiaccount Subscribe(string userId, int accountId)
    {
      if (!Connected)
        return null;

      return m_TorenClient.Subscribe(m_User, accountId);
    }

    #endregion

    #region Orders

    /// <summary>
    /// Returns an error element holding NoCommErr when not connected, otherwise the account list as
    /// XML.
    /// </summary>
    public XElement GetAllAccountsXml()
    {
      if (!Connected)
      {
        return new XElement("error", NoCommErr);
      }

      return InternalGetAllAccountsXml();
    }

    /// <summary>
    /// Builds the list with XmlDocument and reparses its OuterXml into an XElement; a parse failure
    /// is logged and gives null. When accounts exist, a leading entry with an empty Id and a fixed
    /// Hebrew name precedes them; with no accounts the Accounts element is empty.
    /// </summary>
    private XElement InternalGetAllAccountsXml()
    {
      if (!m_TorenConnected || m_TorenClient == null)
      {
        Logger.WriteError("Toren.GetAccounts() - not connected");

        return null;
      }

      XmlDocument doc = new XmlDocument();
      XmlElement accs = doc.CreateElement("Accounts");
      if (m_AccountsDict != null && m_AccountsDict.Count > 0)
      {
        XmlElement noAcc = doc.CreateElement("Account");
        noAcc.SetAttribute("Id", "");
        noAcc.SetAttribute("Name", "ללא");
        accs.AppendChild(noAcc);
        foreach (var account in m_AccountsDict.Values)
        {
          XmlElement acc = doc.CreateElement("Account");
          acc.SetAttribute("Id", account.Id);
          acc.SetAttribute("Name", account.AccountName);
          accs.AppendChild(acc);
        }
      }
      doc.AppendChild(accs);
      try
      {
        XElement accElement = XElement.Parse(doc.DocumentElement.OuterXml);
        return accElement;
      }
      catch
      {
        Logger.WriteError("Toren.GetAllAccounts(): Failed to Parse {0}", doc.DocumentElement.OuterXml);
        return null;
      }
    }

    private TorenAccount[] GetAllAccounts()
    {
      return m_AccountsDict.Values.ToArray();
    }

    /// <summary>
    /// Looks up by the string form of the account id and returns null for an unknown id.
    /// </summary>
    public TorenAccount GetAccount(string id)
    {
      TorenAccount acc;
      if (!m_AccountsDict.TryGetValue(id, out acc))
        return null;

      return acc;
    }

    /// <summary>
    /// A non-empty op.AccountId takes precedence over the context's "account" value, so context may
    /// be null only when AccountId is set. When not connected or the account is unknown, a topmost
    /// message box is shown and an "err:" string returned; a non-numeric account id returns null.
    /// Example: AccountId "" with context["account"] "1234" sends the order for account 1234.
    /// </summary>
    public string SubmitOrder(Context context, Lanralin.Core.Item item, OrderParams op)
    {
      if (context == null && string.IsNullOrEmpty(op.AccountId))
      {
        Logger.WriteError("Toren.SubmitOrder - no context");

        return null;
      }

      if (m_TorenClient == null || m_TorenConnected == false)
      {
        // A new topmost Form is the owner so the message appears above other windows.
        MessageBox.Show(new Form() { TopMost = true }, "חיבור לשרת מסחר לא פעיל");
        return "err:Toren not connected";
      }

      string accId = op.AccountId;
      if (string.IsNullOrEmpty(accId))
        accId = context["account"];

      var acc = GetAccount(accId);
      if (acc == null)
      {
        MessageBox.Show(new Form() { TopMost = true }, "העברת פעולה - חשבון לא קיים");
        Logger.WriteError("Toren.SubmitOrder - account {0} not found", accId);

        return "err:Account not found";
      }

      int accId2;
      // The account map is keyed by strings but the client takes an int, so the id is parsed again
      // here.
      if (!int.TryParse(acc.Id, out accId2))
      {
        Logger.WriteError("Toren.SubmitOrder - bad account id {0}", acc.Id);

        return null;
      }

      var ret = m_TorenClient.AddOrder(GetToken(), accId2, op.Op, op.SubOp, item.Symbol, op.Amount, op.Rate, op.Instructions);
      // ret is passed by ref so AnalyzeTorenResponse can add the "err:" prefix in place; its
      // return value is not used.
      AnalyzeTorenResponse(ref ret, op.Op, op.SubOp, item.Symbol, op.Amount, op.Rate, op.Instructions);

      return ret;
    }

    /// <summary>
    /// Same flow as the context overload but for a numeric account id, with no account lookup and
    /// no message boxes.
    /// </summary>
    public string SubmitOrder(int accountId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions)
    {
      if (m_TorenClient == null || m_TorenConnected == false)
      {
        return "err:שרת מסחר לא פעיל";
      }

      var ret = m_TorenClient.AddOrder(GetToken(), accountId, op, subop, symbol, amount, rate, instructions);
      AnalyzeTorenResponse(ref ret, op, subop, symbol, amount, rate, instructions);

      return ret;
    }

    public string UpdateOrder(int accountId, int orderId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions)
    {
      if (m_TorenClient == null || m_TorenConnected == false)
      {
        return "err:שרת מסחר לא פעיל";
      }

      var ret = m_TorenClient.UpdateOrder(GetToken(), accountId, orderId, op, subop, symbol, amount, rate, instructions);
      AnalyzeTorenResponse(ref ret, op, subop, symbol, amount, rate, instructions);

      return ret;
    }

    /// <summary>
    /// Always sends "origin=ACE" as the extra argument, and logs the call as op "cancel" with zero
    /// amount and rate.
    /// </summary>
    public string CancelOrder(int accountId, int orderId, string symbol)
    {
      if (m_TorenClient == null || m_TorenConnected == false)
      {
        return "err:שרת מסחר לא פעיל";
      }

      var ret = m_TorenClient.CancelOrder(GetToken(), accountId, orderId, symbol, "origin=ACE");

      AnalyzeTorenResponse(ref ret, "cancel", string.Empty, symbol, 0, 0, "");

      return ret;
    }

    #endregion

    #region IHelper Toren Orders

    /// <summary>
    /// Gets a field from the first matched order in the requested account
    /// (as seen in TabOrders function).
    /// </summary>
    /// <param name="account">The account Id</param>
    /// <param name="source">The source to search with instructions</param>
    /// <param name="fld">
    ///   OrderId
    ///   OrderAmount
    ///   OrderTotalFillAmount
    ///   OrderTotalAmount
    ///   OrderFilledAmount
    ///   OrderFilledValue
    ///   OrderLeftAmount
    ///   OrderTradeStatus
    ///   OrderValue
    ///   OrderOp
    ///   OrderSubOp
    ///   OrderRate
    ///   OrderXID
    ///   OrderStatus
    ///   OrderStatusExtended
    ///   OrderIsJumbo
    ///   OrderTime
    ///   OrderError
    ///   OrderIsActive
    ///   OrderInstructions
    /// </param>
    /// <returns></returns>
    public object GetAccountRecordFieldValue(string account, string source, string fld)
    {
      // Empty arguments or a non-numeric account give null, while an unknown account or an empty
      // order list give "err:" strings, so callers must tell null, error text and field values
      // apart.
      if (string.IsNullOrEmpty(fld) || string.IsNullOrEmpty(account) || string.IsNullOrEmpty(source))
      {
        return null;
      }
      int account_id;
      if (!Int32.TryParse(account, out account_id))
      {
        return null;
      }
      // Going through GetSubscribedAccount also starts a background subscription for this account
      // on first use.
      toren.dofiaccount dofiAccount = TorenHelper.Instance.GetSubscribedAccount(String.Empty, account_id);
      if (dofiAccount == null)
      {
        return "err: account not found";
      }
      var ordersCache = dofiAccount.orders;
      var orderItems = ordersCache.ToArray();
      if (orderItems.Length == 0)
      {
        return "err: no orders for account";
      }
      string sourceKey = source.ToLower();
      Record orderRecord = null;
      AccountSourceToOrderCache sourceCache = null;
      // The per-account cache is recreated whenever the stored count differs from the current one,
      // e.g. 5 recorded orders against 6 now present.
      if (!m_SourceToOrderCache.TryGetValue(account, out sourceCache) || sourceCache.RecordsCount != orderItems.Length)
      {
        sourceCache = new AccountSourceToOrderCache(new Dictionary<string, Record>(), orderItems.Length, account);
        m_SourceToOrderCache[account] = sourceCache;
      }
      orderRecord = GetSourceRecord(orderItems, sourceKey);
      if (orderRecord != null)
      {
        sourceCache.SourceToOrderRecord[sourceKey] = orderRecord;
      }
      return GetOrderData(orderRecord, fld.ToLower());
    }

    /// <summary>
    /// Scans orders from last to first, escaping the source so its characters are matched
    /// literally. It returns the first active match met in that scan, or else the last matching
    /// order in the array. Example: matches at indexes 1 and 4 with only index 1 active returns
    /// index 1; with neither active it returns index 4.
    /// </summary>
    private Record GetSourceRecord(Record[] orders, string source)
    {
      Record activeOrder = null;
      for (int i = orders.Length - 1; i >= 0; i--)
      {
        Record order = orders[i];
        string instructions = order["instructions", ""];
        string sourceRegEx = Regex.Escape(source);
        if (instructions != null && instructions == (rx)(rx_i)sourceRegEx)
        {
          if (activeOrder == null)
          {
            activeOrder = order;
          }
          object active = GetOrderData(order, "orderisactive");
          if (active != null && active is bool && (bool)active)
          {
            return order;
          }
        }
      }
      return activeOrder;
    }

    /// <summary>
    /// Maps a lowercased field name to a record value, reading numeric columns with 0 as default; a
    /// null record, an empty name and an unknown name all give null.
    /// </summary>
    private object GetOrderData(Record r, string fld)
    {
      if (r == null || string.IsNullOrEmpty(fld))
      {
        return null;
      }
      // Note - some of these values are calculated values
      switch (fld)
      {
        case "orderid":
          return r["Id", 0];
        case "orderamount":
          return r["Amount", 0d];
        case "ordertotalfillamount":
          // Adds the Amount2 and FilledAmount columns, e.g. 100 and 50 give 150.
          return r["Amount2", 0d] + r["FilledAmount", 0d];
        case "ordertotalamount":
          return r["Amount", 0d] + r["Amount2", 0d];
        case "orderfilledamount":
          return r["FilledAmount", 0d];
        case "orderfilledvalue":
          return r["Value2", 0d];
        case "orderleftamount":
          double amount = r["Amount", 0d];
          double filledamount = r["FilledAmount", 0d];
          // With no fill the full amount is returned; otherwise the remainder is floored at zero,
          // so Amount 100 and FilledAmount 120 give 0.
          if (filledamount == 0d)
          {
            return amount;
          }
          else
          {
            return Math.Max(0d, amount - filledamount);
          }
        case "ordertradestatus":
          double ta = r["Amount", 0d];
          double tf = r["FilledAmount", 0d];
          // No fill gives an empty string, partial and full fills give Hebrew labels with "::Down"
          // and "::Up" suffixes, and a fill above the amount gives null.
          if (tf == 0d)
          {
            return "";
          }
          else if (ta > tf)
          {
            return @"ביצוע חלקי::Down";
          }
          else if (ta == tf)
          {
            return @"ביצוע מלא::Up";
          }
          return null;
        case "ordervalue":
          return r["Value", 0d];
        case "orderop":
          return Unbox.To<string>(r["OperationZ"]);
        case "orderop_internal":
          return Unbox.To<string>(r["OperationZ"]);
        case "ordersubop":
          return Unbox.To<string>(r["SubOpZ"]);
        case "ordersubop_internal":
          return Unbox.To<string>(r["SubOpZ"]);
        case "orderrate":
          return r["Rate", 0d];
        case "orderxid":
          if (r["xid", ""] == (rx)(rx_i)"^(.*?)(\\d+)$")
          {
            return rx.D2;
          }
          return null;
        case "orderstatusextended":
        case "orderstatus":
          // Status and extended status are joined with a slash and null parts become empty, e.g.
          // "approved/partfill".
          string status = Unbox.To<string>(r["statusz"]) ?? "";
          string xstatus = Unbox.To<string>(r["xstatusz"]) ?? "";
          return status + "/" + xstatus;
        case "orderstatus_internal":
          return Unbox.To<string>(r["statusz"], "");
        case "orderxstatus_internal":
          return Unbox.To<string>(r["xstatusz"], "");
        case "orderisjumbo":
          if (r["instructions", ""] == (rx)(rx_i)"jumbo")
          {
            return "J";
          }
          return null;
        case "ordertime":
          // xtime is read from the XData column and parsed as HHmmss; a CoreResult error from
          // either step switches to the CreditAt column.
          object t = XField(r, "XData.xtime");
          t = FormatDate(t);
          if (CoreResult.IsCoreError(t))
          {
            // Only try the XData if we don't have CreditAt
            t = Unbox.To<DateTime>(r["CreditAt"]);
          }
          return t;
        case "ordererror":
          return GetOrderError(r);
        case "orderisactive":
          // GetSourceRecord relies on this case to prefer live orders: statusz must be "approved"
          // and xstatusz must match partfill, accepted or taccepted.
          bool active = Unbox.To<string>(r["statusz"], "") == "approved" &&
              // We load into React all orders including canceled, but we want to count only those which might still hit the market.
              Unbox.To<string>(r["xstatusz"], "") == (rx)(rx_i)"^(partfill|t?accepted)$";
          return active;
        case "orderinstructions":
          return Unbox.To<string>(r["instructions", ""]);
        default:
          return null;
      }
    }

    /// <summary>
    /// Splits a chain such as "XData.xtime" into a column name and a tag name, reads that column as
    /// a string and searches it for the tag's content. A null chain, a chain not shaped word.word,
    /// a null column and a missing tag each give a CoreResult error value.
    /// </summary>
    private object XField(Record r, string fieldChain)
    {
      if (fieldChain == null)
        return CoreResult.InvalidParameters;

      if (fieldChain != (rx)(rx_i)"^(\\w+)\\.(\\w+)$")
        return CoreResult.CalcError;

      string field = rx.D1;
      string data = rx.D2;

      string xml = Unbox.To<string>(r[field]);
      if (xml == null)
        return CoreResult.DBError;

      var res = string.Format("<{0}>(.*?)</{0}>", data);
      if (xml != (rx)(rx_i)res)
        return CoreResult.DBError;

      return rx.D1;
    }

    private object FormatDate(object time)
    {
      DateTime dtTime;
      // Takes only a six-digit HHmmss text with the current culture; with no date part the result
      // falls on today's date, and anything else gives CoreResult.CalcError.
      if (!DateTime.TryParseExact(Unbox.To<string>(time), "HHmmss", null, System.Globalization.DateTimeStyles.None, out dtTime))
      {
        return CoreResult.CalcError;
      }

      return dtTime;
    }

    private object GetOrderError(Record r)
    {
      // Values from XField that are not strings become null through the as casts and are then
      // treated as empty.
      return GetOrderError(XField(r, "XData.rejectmessage") as string, XField(r, "XData.rejectcode") as string, r["statusz", ""], r["LastActionInfo", ""]);
    }

    /// <summary>
    /// Checked in order: a non-empty reject message that is not a CoreResult error is returned as
    /// is; a reject code shaped like two comma-separated numbers gives a fixed Hebrew text;
    /// otherwise the result is empty unless statusz is "declined", which returns the LastActionInfo
    /// text.
    /// </summary>
    private object GetOrderError(string rejectMsg, string rejectCode, string statusz, string declineMsg)
    {
      rejectMsg = rejectMsg ?? string.Empty;
      rejectCode = rejectCode ?? string.Empty;

      if ((rejectMsg != string.Empty) && CoreResult.IsCoreError(rejectMsg) == false)
      {
        return rejectMsg;
      }
      if (rejectCode == (rx)(rx_i)@"^(\d+),(\d+)")
      {
        return "סיבה לא ידועה";
      }
      if (statusz != "declined")
      {
        return string.Empty; // No Error
      }
      // if the Reason code is blank or new, get the error from the declined message
      return declineMsg;
    }

    #endregion

    /// <summary>
    /// Replies starting with "ok:" are logged as sent and left unchanged; any other non-empty reply
    /// is logged as a warning and prefixed, so "limit" becomes "err:limit". A null or empty reply
    /// leaves ret untouched and only the return value carries the error text.
    /// </summary>
    private string AnalyzeTorenResponse(ref string ret, string op, string subop, string symbol, decimal amount, decimal rate, string instructions = "")
    {
      if (string.IsNullOrEmpty(ret))
      {
        return "err:לא נתקבל אישור לשליחת הוראה";
      }

      if (ret == (rx)(rx_i)"^ok:")
      {
        Logger.WriteInfo("Toren Order Sent {0} - {1} {2} {3} {4}@{5} {6}", ret, op, subop, symbol, amount, rate, instructions == null ? "" : instructions);
      }
      else
      {
        Logger.WriteWarning("Toren Order Send error: {0} order {1} {2} {3} {4}@{5} {6}", ret, op, subop, symbol, amount, rate, instructions == null ? "" : instructions);
        ret = "err:" + ret;
      }
      return ret;
    }

    // Toren events
    public void BalanceChanged(TorenClient toren, string userId, int account, Record rec) { }
    /// <summary>
    /// Data-change callbacks from the client are accepted and ignored.
    /// </summary>
    public void CalcChanged(TorenClient toren, string userId, int account, DSi<double> values) { }
    public void NewOrder(TorenClient toren, string userId, int account, long id) { }
    public void NewTrade(TorenClient toren, string userId, int account, long id) { }
    public void Purged(TorenClient toren, int account) { }
    public void Load(TorenClient toren, string userId, int account) { }
    public void Reload(TorenClient toren) { }

    /// <summary>
    /// Only unsubscribes the user, and only when at least one account was subscribed; the client
    /// itself keeps running until Start replaces it or Failed stops it.
    /// </summary>
    public void Stop()
    {
      if(m_TorenClient == null)
      {
        return;
      }

      if (m_SubscribeAccouns == null || m_SubscribeAccouns.Count == 0)
        return;
      m_TorenClient.UnSubscribeUser(m_User);
    }

    /// <summary>
    /// Stops the client and clears Connected, then blocks the calling thread for 5 seconds before
    /// reconnecting with the stored url and user and the current login token; a failed reconnect is
    /// only logged by Start.
    /// </summary>
    public void Failed(TorenClient toren, toren.ErrorCode errorCode, string reason)
    {
      if(m_TorenClient == null)
      {
        return;
      } 
      m_TorenClient.Stop();
      m_TorenConnected = false;
      Logger.WriteError("toren client failed: " + reason);

      Logger.WriteInfo("Reloading toren client");

      //wait 5 secs
      System.Threading.Thread.Sleep(5000);

      //set toren again - might take time...
      Start(m_Url, m_User, GetToken(""));
    }

    /// <summary>
    /// The argument is ignored; both GetToken overloads return CoreClient's current login token.
    /// </summary>
    public string GetToken(string s)
    {
      return CoreClient.Instance.LoginToken;
    }

    /// <summary>
    /// Logged at verbose level only; subscription state is tracked by SubscribeAccountThreadMethod
    /// instead.
    /// </summary>
    public void OnSubscribeAccount(string userId, int accountId)
    {
      Logger.WriteVerbose("Got an OnSubscribeAccount notification from Torenclient for {0}:{1}", userId, accountId);
    }

    public void OnUnsubscribeAccount(string userId, int accountId)
    {
      Logger.WriteVerbose("Got an OnUnsubscribeAccount notification from Torenclient for {0}:{1}", userId, accountId);
     
    }

    /// <summary>
    /// The lock is taken only while no instance exists, and the second check inside it stops two
    /// threads from both constructing one; construction registers with CoreClient and starts both
    /// timers.
    /// </summary>
    public static TorenHelper Instance
    {
      get
      {
        if(instance == null)
        {
          lock(syncRoot)
          {
            if(instance == null)
            {
              instance = new TorenHelper();
            }
          }
        }

        return instance;
      }
    }
  }
}
