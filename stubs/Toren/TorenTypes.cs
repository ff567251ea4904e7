// Stand-in for the broker (Toren) client library: its account and error types and the callback
// interface of a client's user.
using System.Collections.Generic;
using Lanralin.SqlDB;

namespace toren
{
    /// <summary>
    /// An account as the broker lists it.
    /// </summary>
    public class AccountInfo
    {
        public AccountInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }
    }

    /// <summary>
    /// An account with its orders, kept up to date while it is subscribed.
    /// </summary>
    public class dofiaccount
    {
        public dofiaccount(int id, string name, string currency)
        {
            Id = id;
            Name = name;
            Currency = currency;
            orders = new OrderList();
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public string Currency { get; private set; }

        public readonly OrderList orders;
    }

    /// <summary>
    /// An account's orders, oldest first, one record per order id.
    /// </summary>
    public class OrderList
    {
        private readonly List<Record> m_Orders = new List<Record>();

        public Record[] ToArray()
        {
            lock (m_Orders)
            {
                return m_Orders.ToArray();
            }
        }

        /// <summary>
        /// Puts the order in place of the one with its id, or adds it.
        /// </summary>
        internal void Set(Record order)
        {
            lock (m_Orders)
            {
                int i = m_Orders.FindIndex(o => o["Id", 0] == order["Id", 0]);
                if (i < 0)
                {
                    m_Orders.Add(order);
                }
                else
                {
                    m_Orders[i] = order;
                }
            }
        }
    }

    public enum ErrorCode
    {
        /// <summary>
        /// The broker stopped answering.
        /// </summary>
        ConnectionLost
    }
}

namespace Toren.Client
{
    /// <summary>
    /// What a TorenClient tells its user.
    /// </summary>
    public interface ITorenClientUser
    {
        /// <summary>
        /// An order of a subscribed account was added or changed.
        /// </summary>
        void NewOrder(TorenClient toren, string userId, int account, long id);

        /// <summary>
        /// A subscribed account's orders were loaded.
        /// </summary>
        void Load(TorenClient toren, string userId, int account);

        void OnSubscribeAccount(string userId, int accountId);

        void OnUnsubscribeAccount(string userId, int accountId);

        /// <summary>
        /// The connection to the broker is lost; the client stops.
        /// </summary>
        void Failed(TorenClient toren, toren.ErrorCode errorCode, string reason);
    }
}
