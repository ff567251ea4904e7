/*
 * Callback contract for parameter tree listeners; the flag distinguishes a total refresh from a
 * partial refresh of the tree.
 */
namespace Solvelin.Ace.UI
{
    using System.CodeDom.Compiler;
    using System.Drawing.Design;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Web;

    public interface IParamTreeListener
    {
        void RefreshParamsTree(bool totalRefresh);
    }

}
