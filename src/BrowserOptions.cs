/*
 * Browser choices for opening content, numbered 0 to 2 by declaration order.
 */
namespace Solvelin.Ace.UI
{
    public enum BrowserOptions
    {
        IExplorer, Chrome, Automatic
    }
}
