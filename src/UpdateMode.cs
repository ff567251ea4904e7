/*
 * Internal update choices: update on every tick, or smart updating.
 */
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using Solvelin.Ace;
using Lanralin.Core;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    enum UpdateMode
    {
        EveryTick,
        Smart
    }
}
