/*
 * Internal choice of date, time, both or user-defined display; NonDefine is an alias of Unknown,
 * both 0.
 */
using System.Drawing.Design;
using System.Windows.Forms.Design;
using Solvelin.Ace;
using Lanralin.Core;
using Lanralin.Message;

namespace Solvelin.Ace.UI
{
    enum DateTimeFormatMode
    {
        Unknown,
        OnlyTime,
        OnlyDate,
        Both,
        UserDefine,
        NonDefine = Unknown
    }
}
