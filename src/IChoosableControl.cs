/*
 * Contract for controls fed by a chooser; the Examine method checks a data change before
 * SetChooserData applies it.
 */
namespace Solvelin.Ace.UI
{
    public interface IChoosableControl
    {
        bool SetChooserData(ChooserBase chooser, object previousData, object newData);
        bool ExamineSetChooserData(ChooserBase chooser, object previousData, object newData);
    }
}
