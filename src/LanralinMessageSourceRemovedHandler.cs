/*
 * Delegate signature for handlers run when a message source is removed.
 */
namespace Solvelin.Ace.UI {
    public delegate void LanralinMessageSourceRemovedHandler(object sender, AceMessageSourceRemovedEventArgs e); 
}
