namespace Solvelin.Ace.UI
{
    /// <summary>
    /// The kind of details window DetailsWindow opens for an item. An open window is reused only
    /// for the same kind and item; a Corporate window is not tied to an item and is never reused.
    /// </summary>
    public enum DetailsWindowType
    {
        Item,
        ItemDetails,
        Expand,
        Tabbed,
        Tbula,
        Corporate,
    }
}
