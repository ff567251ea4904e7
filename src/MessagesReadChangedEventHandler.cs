/*
 * Delegate signature for handlers of message read-state change events.
 */
namespace Solvelin.Ace.UI {
    public delegate void MessagesReadChangedEventHandler(object sender, MessagesReadChangedEventArgs e); 
}
