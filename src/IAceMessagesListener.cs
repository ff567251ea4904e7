/*
 * Contract for message consumers: receives refreshed message lists and a message's HTML text, and
 * exposes the request id and total-refresh flag its requests use.
 */
using System.Collections.Generic;
using Lanralin.Message;
namespace Solvelin.Ace.UI {
    public interface IAceMessagesListener{

        string MessagesRequestId { get; set; }
        void OnMessagesRefresh(List<LanralinMessage> messages);
        void OnMessageHtmlTextReceived(LanralinMessage message, string text);
        bool TotalRefreshRequest { get; set; }
    }
}
