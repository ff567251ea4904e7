/*
 * Delegate signature for handlers of property change events.
 */
namespace Solvelin.Ace.UI {
    public delegate void PropertChangedEventHandler(object sender, PropertyEventArgs e);
}
