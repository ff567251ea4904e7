/*
 * Abstract base for parameter controls that are also choosable controls. Subclasses supply the
 * link styling and the handling of chooser data.
 */
using Lanralin.Core;
using Lanralin.CoreClient;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    public abstract class AceParamLinkCtrl : AceParamCtrlBase, IChoosableControl
    {
        protected AceParamLinkCtrl()
        {
        }

        public AceParamLinkCtrl(AlertParameter param)
            : base(param)
        {
            // Turns off the base class's automatic ValueChanged raise on validation, so subclasses
            // must raise the event themselves.
            m_ValChgOnValidate = false;
        }

        public abstract void SetLinkDrawStyle(DrawStyle style);

        public abstract bool SetChooserData(ChooserBase chooser, object previousData, object newData);

        public abstract bool ExamineSetChooserData(ChooserBase chooser, object previousData, object newData);
    }
}
