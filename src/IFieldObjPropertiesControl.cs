/*
 * Contract for controls that apply a format or context to a field.
 */
using Lanralin.Core;

namespace Solvelin.Ace.UI
{
    public interface IFieldObjPropertiesControl
    {
        void SetFormat(FieldInfo fi, string format);
        void SetContext(FieldInfo fi, string context);
    }
}
