/*
 * Where the message preview pane sits: below the list, at the left, or nowhere, each with an image
 * and display name.
 */
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    public enum MessagePreviewLocation
    {
        [AceObjectImage("Solvelin.Ace.UI.Resources.MPLDown.png;Mzi")]
        [EnumDisplayName("למטה")]
        Down = 0,

        [EnumDisplayName("משמאל")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.MPLSide.png;Mzi")]
        Left = 1,

        [AceObjectImage("Solvelin.Ace.UI.Resources.MPLNone.png;Mzi")]
        [EnumDisplayName("ללא")]
        None = 2
    }
}
