/*
 * Delegate signature for handlers of source collection change events.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public delegate void SourcesCollectionChangedEventHandler(object sender, SourcesCollectionChangedEventArgs e);
}
