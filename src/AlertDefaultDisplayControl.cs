/*
 * Chooses how alerts are shown by default; Screen is an alias holding the same value as List.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Solvelin.Ace;
using Mzi;


namespace Solvelin.Ace.UI
{
    public enum AlertDefaultDisplayControl
    {
        [Description("רשימה")]
        List = 0,
        [Description("חלונות קופצים")]
        MessageBox = 1,
        Screen = List,
    }

}
