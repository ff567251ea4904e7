/*
 * Where a double-click opens its target: new tab, same tab, pop-up, preview panel or external
 * browser, numbered 0 to 4; PreviewPanel carries no image or display name.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public enum DoubleClickBehaviour
    {
        [AceObjectImage("Solvelin.Ace.UI.Resources.NewTab2.png;Mzi")]
        [EnumDisplayName("טאב חדש")]
        NewTab = 0,

        [AceObjectImage("Solvelin.Ace.UI.Resources.SameTab.png;Mzi")]
        [EnumDisplayName("טאב קיים")]
        SameTab = 1,

        [AceObjectImage("Solvelin.Ace.UI.Resources.PopUp.png;Mzi")]
        [EnumDisplayName("חלון צף")]
        PopUp = 2,

        PreviewPanel = 3,

        [AceObjectImage("Solvelin.Ace.UI.Resources.Browser.png;Mzi")]
        [EnumDisplayName("דפדפן חיצוני")]
        ExternBrowser = 4,
    }
}
