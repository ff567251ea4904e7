/*
 * Read-state filter for message lists: all, only read or only unread.
 */
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public enum ReadFilter
    {
        [EnumDisplayName("נקראו + לא נקראו")]
        [GlobalizedDescription("נקראו + לא נקראו")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.msgReadUnread.png;Mzi")]
        All = 0,

        /// <summary>
        /// All is 0 rather than Read | Unread, which would be 3, so masking All with Read or Unread
        /// yields 0.
        /// </summary>
        [GlobalizedDescription("נקראו")]
        [EnumDisplayName("הודעות שנקראו")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.read.png;Mzi")]
        Read = 0x01,

        [AceObjectImage("Solvelin.Ace.UI.Resources.unread.png;Mzi")]
        [EnumDisplayName("הודעות שלא נקראו")]
        [GlobalizedDescription("לא נקראו")]
        Unread = 0x02
    }

}
