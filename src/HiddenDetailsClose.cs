/*
 * Close behaviour choices for hidden details, numbered 0 to 2.
 */
namespace Solvelin.Ace.UI
{
    public enum HiddenDetailsClose
    {
        Default,
        Close,
        DoNothing
    }
}
