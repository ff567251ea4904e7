/*
 * Contract for a trading connection: submitting, cancelling and updating orders, reading account
 * fields and accounts, and listing all accounts as XML.
 */
using Lanralin.Core;
using System.Xml.Linq;

namespace Solvelin.Ace.UI {
    public interface ITradeHelper {
        bool Connected {get;}
        /// <summary>
        /// The second overload takes raw order fields instead of context, item and order
        /// parameters; both return a string.
        /// </summary>
        string SubmitOrder(Context context, Item item, OrderParams op);
        string SubmitOrder(int accountId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions);
        string CancelOrder(int accountId, int orderId, string symbol);
        string UpdateOrder(int accountId, int orderId, string op, string subop, string symbol, decimal amount, decimal rate, string instructions);

        object GetAccountRecordFieldValue(string account, string source, string fld);
        TorenAccount GetAccount(string id);
        XElement GetAllAccountsXml();
    }
}
