/*
 * Callback contract for objects notified when a message source's info changes.
 */
namespace Solvelin.Ace.UI {
    public interface IAceMessageSourceListener {
        void OnSourceInfoChanged(AceMessageSource src);
    }
}
