/*
 * Delegate signature for handlers of group collection change events.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI {
    public delegate void GroupsCollectionChangedEventHandler(object sender, GroupsCollectionChangedEventArgs e); 
}
