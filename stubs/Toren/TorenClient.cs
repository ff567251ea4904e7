// Stand-in for the broker (Toren) client: talks, in this process, to the TorenServer started at
// the url's host and port on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanralin.SqlDB;

namespace Toren.Client
{
    public class TorenClient
    {
        private readonly string m_Url;
        private readonly ITorenClientUser m_User;
        private readonly int m_HeartbeatSeconds;
        private readonly Dictionary<string, toren.dofiaccount> m_Subscribed = new Dictionary<string, toren.dofiaccount>();
        private TorenServer m_Server;
        private string m_Token;
        private Timer m_Heartbeat;

        /// <summary>
        /// A client of the broker at url ("127.0.0.1:7100" or "tcp://127.0.0.1:7100") that checks
        /// every heartbeatSeconds that the broker still answers.
        /// </summary>
        public TorenClient(string url, ITorenClientUser user, int heartbeatSeconds)
        {
            m_Url = url;
            m_User = user;
            m_HeartbeatSeconds = Math.Max(1, heartbeatSeconds);
        }

        /// <summary>
        /// Logs in with the token. False, with the reason, when no broker runs at the url or the
        /// token is refused.
        /// </summary>
        public bool Start(string token, out string reason)
        {
            Stop();
            TorenServer server = TorenServer.Find(m_Url);
            if (server == null)
            {
                reason = "no broker at " + m_Url;
                return false;
            }
            reason = server.Login(token);
            if (reason != null)
            {
                return false;
            }
            m_Server = server;
            m_Token = token;
            m_Heartbeat = new Timer(CheckServer, null, m_HeartbeatSeconds * 1000, m_HeartbeatSeconds * 1000);
            return true;
        }

        public void Stop()
        {
            TorenServer server = m_Server;
            if (server == null)
            {
                return;
            }
            m_Heartbeat.Dispose();
            foreach (string userId in m_Subscribed.Keys.Select(k => k.Split('|')[0]).Distinct().ToList())
            {
                UnSubscribeUser(userId);
            }
            server.Logout(m_Token, this);
            m_Server = null;
            m_Token = null;
        }

        private void CheckServer(object state)
        {
            TorenServer server = m_Server;
            if (server != null && !server.Running)
            {
                Stop();
                m_User.Failed(this, toren.ErrorCode.ConnectionLost, "the broker at " + m_Url + " stopped");
            }
        }

        public toren.AccountInfo[] GetAccounts(string token)
        {
            TorenServer server = m_Server;
            return server == null ? null : server.GetAccounts(token);
        }

        /// <summary>
        /// Subscribes the user to the account's orders; null when the account is unknown.
        /// </summary>
        public toren.dofiaccount Subscribe(string userId, int accountId)
        {
            TorenServer server = m_Server;
            if (server == null)
            {
                return null;
            }
            toren.dofiaccount acc;
            lock (m_Subscribed)
            {
                if (m_Subscribed.TryGetValue(Key(userId, accountId), out acc))
                {
                    return acc;
                }
                acc = server.Subscribe(m_Token, accountId, this);
                if (acc == null)
                {
                    return null;
                }
                m_Subscribed[Key(userId, accountId)] = acc;
            }
            m_User.OnSubscribeAccount(userId, accountId);
            m_User.Load(this, userId, accountId);
            return acc;
        }

        public toren.dofiaccount GetSubscribedAccount(string userId, int accountId)
        {
            lock (m_Subscribed)
            {
                toren.dofiaccount acc;
                return m_Subscribed.TryGetValue(Key(userId, accountId), out acc) ? acc : null;
            }
        }

        public IEnumerable<toren.dofiaccount> GetSubscribedAccounts(string userId)
        {
            lock (m_Subscribed)
            {
                return m_Subscribed.Where(kv => kv.Key.StartsWith(userId + "|", StringComparison.Ordinal)).Select(kv => kv.Value).ToList();
            }
        }

        /// <summary>
        /// Ends all the user's subscriptions; false when not connected.
        /// </summary>
        public bool UnSubscribeUser(string userId)
        {
            TorenServer server = m_Server;
            if (server == null)
            {
                return false;
            }
            List<toren.dofiaccount> accounts;
            lock (m_Subscribed)
            {
                accounts = GetSubscribedAccounts(userId).ToList();
                foreach (toren.dofiaccount acc in accounts)
                {
                    m_Subscribed.Remove(Key(userId, acc.Id));
                }
            }
            foreach (toren.dofiaccount acc in accounts)
            {
                if (!m_Subscribed.Keys.Any(k => k.EndsWith("|" + acc.Id, StringComparison.Ordinal)))
                {
                    server.Unsubscribe(acc.Id, this);
                }
                m_User.OnUnsubscribeAccount(userId, acc.Id);
            }
            return true;
        }

        /// <summary>
        /// Sends a new order. Answers "ok:&lt;order id&gt;" or the broker's error text.
        /// </summary>
        public string AddOrder(string token, int accountId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions)
        {
            TorenServer server = m_Server;
            return server == null ? NotConnected : server.AddOrder(token, accountId, op, subop, symbol, amount, rate, instructions);
        }

        public string UpdateOrder(string token, int accountId, int orderId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions)
        {
            TorenServer server = m_Server;
            return server == null ? NotConnected : server.UpdateOrder(token, accountId, orderId, op, subop, symbol, amount, rate, instructions);
        }

        /// <summary>
        /// Cancels an order; info ("origin=ACE") is kept as the order's last action.
        /// </summary>
        public string CancelOrder(string token, int accountId, int orderId, string symbol, string info)
        {
            TorenServer server = m_Server;
            return server == null ? NotConnected : server.CancelOrder(token, accountId, orderId, symbol, info);
        }

        private const string NotConnected = "not connected to the broker";

        /// <summary>
        /// Called by the broker when an order of a subscribed account changes.
        /// </summary>
        internal void OnOrderChanged(int accountId, Record order)
        {
            List<string> users = new List<string>();
            lock (m_Subscribed)
            {
                foreach (KeyValuePair<string, toren.dofiaccount> kv in m_Subscribed.Where(kv => kv.Value.Id == accountId))
                {
                    kv.Value.orders.Set(order);
                    users.Add(kv.Key.Substring(0, kv.Key.LastIndexOf('|')));
                }
            }
            foreach (string userId in users)
            {
                m_User.NewOrder(this, userId, accountId, order["Id", 0]);
            }
        }

        private static string Key(string userId, int accountId)
        {
            return userId + "|" + accountId;
        }
    }
}
