/*
 * Callback contract for field chooser listeners; the flag asks for a total or partial refresh.
 */
namespace Solvelin.Ace.UI
{
    using System.CodeDom.Compiler;
    using System.Drawing.Design;
    using System.Security.Cryptography;

    public interface IFieldChooserListener
    {
        void Refresh(bool totalRefresh);
    }

}
