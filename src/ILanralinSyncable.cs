/*
 * Contract for controls that sync values by kind, toggle article sync and receive update
 * notifications.
 */
namespace Solvelin.Ace.UI
{
    public interface ILanralinSyncable
    {
        bool IsSyncable { get; }
        bool SyncToArticle { set; get; }

        void SetSyncValue(string kind, object val);
        object GetSyncValue(string kind);

        void NotifyUpdate(string notification);
    }

}
