/*
 * Day-range filter choices; each member's value equals the number of days it covers, and each
 * carries an image resource, a display name and a globalized description.
 */
using Solvelin.Ace;


namespace Solvelin.Ace.UI
{
    public enum LastDays
    {
        /// <summary>
        /// All uses int.MaxValue, so taken as a day count it exceeds any real range and sorts after
        /// every other member by value.
        /// </summary>
        [GlobalizedDescription("כל הימים")]
        [EnumDisplayName("כל הימים")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.allDays.png;Mzi")]
        All = int.MaxValue,

        [GlobalizedDescription("היום")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.today.png;Mzi")]
        [EnumDisplayName("היום")]
        Today = 1,

        [GlobalizedDescription("2 ימים אחרונים")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.2Days.png;Mzi")]
        [EnumDisplayName("יומיים")]
        TwoDays = 2,

        [AceObjectImage("Solvelin.Ace.UI.Resources.3Days.png;Mzi")]
        [EnumDisplayName("3 ימים")]
        [GlobalizedDescription("3 ימים")]
        ThreeDays = 3,

        [EnumDisplayName("4 ימים")]
        [AceObjectImage("Solvelin.Ace.UI.Resources.4Days.png;Mzi")]
        [GlobalizedDescription("4 ימים")]
        FourDays = 4,

        [AceObjectImage("Solvelin.Ace.UI.Resources.5Days.png;Mzi")]
        [EnumDisplayName("5 ימים")]
        [GlobalizedDescription("5 ימים")]
        FiveDays = 5,

        [AceObjectImage("Solvelin.Ace.UI.Resources.6Days.png;Mzi")]
        [GlobalizedDescription("6 ימים")]
        [EnumDisplayName("6 ימים")]
        SixDays = 6,

        /// <summary>
        /// Week and TwoWeeks keep the day-count rule, holding 7 and 14 rather than 1 and 2.
        /// </summary>
        [AceObjectImage("Solvelin.Ace.UI.Resources.1Week.png;Mzi")]
        [EnumDisplayName("שבוע")]
        [GlobalizedDescription("שבוע")]
        Week = 7,

        [AceObjectImage("Solvelin.Ace.UI.Resources.2Weeks.png;Mzi")]
        [EnumDisplayName("שבועיים")]
        [GlobalizedDescription("שבועיים")]
        TwoWeeks = 14,
    }

}
