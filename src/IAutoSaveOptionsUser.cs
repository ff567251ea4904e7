/*
 * Callback contract for objects told when an auto-save option changes.
 */
namespace Solvelin.Ace.UI {
    public interface IAutoSaveOptionsUser {
        void OnOptionChanged();
    }
}
