/*
 * Lists the states a messages manager can be in: disconnected, active or NonFuctional, numbered 0
 * to 2 by declaration order.
 */
namespace Solvelin.Ace.UI {
    using Solvelin.Ace;
    using Lanralin.Core;
    using Lanralin.Message;
    using Janus.Windows.GridEX;
    using System.CodeDom.Compiler;
    using System.Drawing.Design;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Web;

    public enum AceMessagesManagerState { Disconnected, Active, NonFuctional }
}
