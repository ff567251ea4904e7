/*
 * Delegate signature for handlers run after a message source is edited.
 */
namespace Solvelin.Ace.UI {
    public delegate void LanralinMessageSourceAfterEditHandler(object sender, AceMessageSourceAfterEditEventArgs e); 
}
