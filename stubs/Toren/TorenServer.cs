// Stand-in for the broker (Toren) server: the accounts of its data file and the orders sent to
// them, kept in memory. It runs in this process; TorenClient reaches it by host and port.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Lanralin.SqlDB;

namespace Toren.Client
{
    public class TorenServer
    {
        private static readonly Dictionary<string, TorenServer> s_Servers = new Dictionary<string, TorenServer>();

        private readonly object m_Lock = new object();
        private readonly Dictionary<int, toren.AccountInfo> m_Accounts = new Dictionary<int, toren.AccountInfo>();
        private readonly Dictionary<int, List<Record>> m_Orders = new Dictionary<int, List<Record>>();
        private readonly Dictionary<int, List<TorenClient>> m_Subscribers = new Dictionary<int, List<TorenClient>>();
        private readonly Dictionary<string, int> m_Sessions = new Dictionary<string, int>();
        private int m_NextOrderId = 1;

        private TorenServer(string key, string accountsFile)
        {
            Address = key;
            foreach (XElement a in XElement.Load(accountsFile).Elements("Account"))
            {
                toren.AccountInfo acc = new toren.AccountInfo((int)a.Attribute("Id"), (string)a.Attribute("Name"));
                m_Accounts[acc.Id] = acc;
                m_Orders[acc.Id] = new List<Record>();
            }
            Running = true;
        }

        /// <summary>
        /// "host:port" the broker listens at.
        /// </summary>
        public string Address { get; private set; }

        public bool Running { get; private set; }

        /// <summary>
        /// Starts a broker at address ("127.0.0.1:7100" or "tcp://127.0.0.1:7100") with the
        /// accounts of accountsFile (&lt;Accounts&gt;&lt;Account Id=".." Name=".."/&gt;...).
        /// </summary>
        public static TorenServer Start(string address, string accountsFile)
        {
            string key = GetKey(address);
            if (key == null)
            {
                throw new ArgumentException("The broker runs on this machine only: " + address);
            }
            lock (s_Servers)
            {
                if (s_Servers.ContainsKey(key))
                {
                    throw new InvalidOperationException("A broker already runs at " + key);
                }
                TorenServer server = new TorenServer(key, accountsFile);
                s_Servers[key] = server;
                return server;
            }
        }

        public void Stop()
        {
            lock (s_Servers)
            {
                Running = false;
                s_Servers.Remove(Address);
            }
        }

        internal static TorenServer Find(string url)
        {
            string key = string.IsNullOrEmpty(url) ? null : GetKey(url);
            lock (s_Servers)
            {
                TorenServer server;
                return key != null && s_Servers.TryGetValue(key, out server) ? server : null;
            }
        }

        private static string GetKey(string address)
        {
            Uri uri;
            if (!Uri.TryCreate(address.Contains("://") ? address : "tcp://" + address, UriKind.Absolute, out uri))
            {
                return null;
            }
            IPAddress ip;
            bool local = uri.IsLoopback || (IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && IPAddress.IsLoopback(ip));
            return local ? uri.Host.ToLowerInvariant() + ":" + uri.Port : null;
        }

        /// <summary>
        /// Opens a session for the token; null, or the reason it is refused.
        /// </summary>
        internal string Login(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return "no login token";
            }
            lock (m_Lock)
            {
                int count;
                m_Sessions.TryGetValue(token, out count);
                m_Sessions[token] = count + 1;
            }
            return null;
        }

        internal void Logout(string token, TorenClient client)
        {
            lock (m_Lock)
            {
                int count;
                if (m_Sessions.TryGetValue(token, out count))
                {
                    if (count > 1)
                    {
                        m_Sessions[token] = count - 1;
                    }
                    else
                    {
                        m_Sessions.Remove(token);
                    }
                }
                foreach (List<TorenClient> clients in m_Subscribers.Values)
                {
                    clients.Remove(client);
                }
            }
        }

        internal toren.AccountInfo[] GetAccounts(string token)
        {
            lock (m_Lock)
            {
                return token != null && m_Sessions.ContainsKey(token) ? m_Accounts.Values.OrderBy(a => a.Id).ToArray() : null;
            }
        }

        internal toren.dofiaccount Subscribe(string token, int accountId, TorenClient client)
        {
            lock (m_Lock)
            {
                toren.AccountInfo info;
                if (token == null || !m_Sessions.ContainsKey(token) || !m_Accounts.TryGetValue(accountId, out info))
                {
                    return null;
                }
                List<TorenClient> clients;
                if (!m_Subscribers.TryGetValue(accountId, out clients))
                {
                    m_Subscribers[accountId] = clients = new List<TorenClient>();
                }
                if (!clients.Contains(client))
                {
                    clients.Add(client);
                }
                toren.dofiaccount acc = new toren.dofiaccount(info.Id, info.Name, "ILS");
                foreach (Record order in m_Orders[accountId])
                {
                    acc.orders.Set(Copy(order));
                }
                return acc;
            }
        }

        internal void Unsubscribe(int accountId, TorenClient client)
        {
            lock (m_Lock)
            {
                List<TorenClient> clients;
                if (m_Subscribers.TryGetValue(accountId, out clients))
                {
                    clients.Remove(client);
                }
            }
        }

        internal string AddOrder(string token, int accountId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions)
        {
            Record order;
            lock (m_Lock)
            {
                string err = CheckAccount(token, accountId) ?? CheckOrder(op, symbol, amount, rate);
                if (err != null)
                {
                    return err;
                }
                int id = m_NextOrderId++;
                DateTime now = DateTime.Now;
                order = new Record();
                order["Id"] = id;
                order["Account"] = accountId;
                order["xid"] = "T" + id.ToString(CultureInfo.InvariantCulture);
                order["Amount2"] = 0d;
                order["FilledAmount"] = 0d;
                order["Value2"] = 0d;
                order["CreditAt"] = now;
                order["XData"] = "<XData><xtime>" + now.ToString("HHmmss", CultureInfo.InvariantCulture) + "</xtime></XData>";
                SetOrder(order, op, subop, symbol, amount, rate, instructions);
                order["LastActionInfo"] = "add";
                m_Orders[accountId].Add(order);
                order = Copy(order);
            }
            Publish(accountId, order);
            return "ok:" + order["Id", 0];
        }

        internal string UpdateOrder(string token, int accountId, int orderId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions)
        {
            Record order = null;
            lock (m_Lock)
            {
                string err = CheckAccount(token, accountId) ?? CheckOrder(op, symbol, amount, rate) ?? FindActive(accountId, orderId, symbol, out order);
                if (err != null)
                {
                    return err;
                }
                SetOrder(order, op, subop, symbol, amount, rate, instructions);
                order["LastActionInfo"] = "update";
                order = Copy(order);
            }
            Publish(accountId, order);
            return "ok:" + orderId;
        }

        internal string CancelOrder(string token, int accountId, int orderId, string symbol, string info)
        {
            Record order = null;
            lock (m_Lock)
            {
                string err = CheckAccount(token, accountId) ?? FindActive(accountId, orderId, symbol, out order);
                if (err != null)
                {
                    return err;
                }
                order["xstatusz"] = "cancelled";
                order["LastActionInfo"] = info ?? "cancel";
                order = Copy(order);
            }
            Publish(accountId, order);
            return "ok:" + orderId;
        }

        private string CheckAccount(string token, int accountId)
        {
            if (token == null || !m_Sessions.ContainsKey(token))
            {
                return "not logged in";
            }
            return m_Accounts.ContainsKey(accountId) ? null : "account " + accountId + " not found";
        }

        private static string CheckOrder(string op, string symbol, decimal amount, decimal rate)
        {
            if (string.IsNullOrEmpty(op))
            {
                return "no operation";
            }
            if (string.IsNullOrEmpty(symbol))
            {
                return "no symbol";
            }
            if (amount <= 0)
            {
                return "amount must be positive";
            }
            return rate < 0 ? "rate must not be negative" : null;
        }

        private string FindActive(int accountId, int orderId, string symbol, out Record order)
        {
            order = m_Orders[accountId].FirstOrDefault(o => o["Id", 0] == orderId);
            if (order == null)
            {
                return "order " + orderId + " not found in account " + accountId;
            }
            if (!string.IsNullOrEmpty(symbol) && !string.Equals(order["Symbol", ""], symbol, StringComparison.OrdinalIgnoreCase))
            {
                return "order " + orderId + " is not of " + symbol;
            }
            return order["xstatusz", ""] == "cancelled" ? "order " + orderId + " is cancelled" : null;
        }

        private static void SetOrder(Record order, string op, string subop, string symbol, decimal amount, decimal rate, string instructions)
        {
            order["OperationZ"] = op;
            order["SubOpZ"] = subop ?? string.Empty;
            order["Symbol"] = symbol;
            order["Amount"] = (double)amount;
            order["Rate"] = (double)rate;
            order["Value"] = (double)(amount * rate);
            order["instructions"] = instructions ?? string.Empty;
            order["statusz"] = "approved";
            order["xstatusz"] = "accepted";
        }

        private static Record Copy(Record order)
        {
            Record copy = new Record();
            foreach (string name in Fields)
            {
                copy[name] = order[name];
            }
            return copy;
        }

        private static readonly string[] Fields =
        {
            "Id", "Account", "xid", "Symbol", "OperationZ", "SubOpZ", "Amount", "Amount2", "FilledAmount", "Rate", "Value",
            "Value2", "instructions", "statusz", "xstatusz", "CreditAt", "XData", "LastActionInfo"
        };

        /// <summary>
        /// Sends the changed order to the clients subscribed to its account.
        /// </summary>
        private void Publish(int accountId, Record order)
        {
            List<TorenClient> clients;
            lock (m_Lock)
            {
                clients = m_Subscribers.TryGetValue(accountId, out clients) ? clients.ToList() : new List<TorenClient>();
            }
            foreach (TorenClient client in clients)
            {
                client.OnOrderChanged(accountId, order);
            }
        }
    }
}
