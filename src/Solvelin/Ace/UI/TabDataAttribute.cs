using System;

namespace Solvelin.Ace.UI
{
    /// <summary>
    /// Marks a property of a multi-tab control whose value is kept per tab: AceControlBase saves
    /// it with the tab's data and restores it when that tab is selected.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TabDataAttribute : Attribute
    {
    }
}
