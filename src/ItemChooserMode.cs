/*
 * Item chooser modes numbered 1 to 4; they are sequential, not separate bits.
 */
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    public enum ItemChooserMode
    {
        DetailsMode = 0x01,
        GridChainMode = 0x02,
        FindMode = 0x03,
        SelectMode = 0x04
    }
}
