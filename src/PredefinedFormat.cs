/*
 * Catalogue of preset number, percent, date and time formats whose display names hold the patterns
 * themselves; members are numbered implicitly from 0 in declaration order.
 */
using System;
using Solvelin.Ace;

namespace Solvelin.Ace.UI
{
    public enum PredefinedFormat
    {
        /// <summary>
        /// General is 0; inserting or reordering members changes the number of every later member.
        /// </summary>
        [EnumDisplayName("כללי")]
        General,
        /// <summary>
        /// In these .NET custom patterns # drops absent digits while 0 forces them: 3.5 shows as
        /// 3.5 under ##.## but as 3.50 under ##.00.
        /// </summary>
        [EnumDisplayName("##.##")]
        Number2,
        [EnumDisplayName("##.#")]
        Number1,
        [EnumDisplayName("##")]
        Number,
        [EnumDisplayName("##.####")]
        Number4,
        [EnumDisplayName("##.0000")]
        Number4Z,
        [EnumDisplayName("##.00")]
        Number2Z,
        [EnumDisplayName("##.0")]
        Number1Z,

        /// <summary>
        /// Names with S carry a literal plus sign, and % multiplies by 100: 0.125 under +##.##%
        /// shows as +12.5%.
        /// </summary>
        [EnumDisplayName("+##.##%")]
        PercentS2,
        [EnumDisplayName("+##.#%")]
        PercentS1,
        [EnumDisplayName("+##%")]
        PercentS,
        [EnumDisplayName("+##.00%")]
        PercentS2Z,
        [EnumDisplayName("+##.0%")]
        PercentS1Z,

        [EnumDisplayName("##.##%")]
        Percent2,
        [EnumDisplayName("##.#%")]
        Percent1,
        [EnumDisplayName("##%")]
        Percent,
        [EnumDisplayName("##.00%")]
        Percent2Z,
        [EnumDisplayName("##.0%")]
        Percent1Z,

        [EnumDisplayName("+##.####")]
        NumberS4,
        [EnumDisplayName("+##.0000")]
        NumberS4Z,
        [EnumDisplayName("+##.##")]
        NumberS2,
        [EnumDisplayName("+##.#")]
        NumberS1,
        [EnumDisplayName("+##")]
        NumberS,
        [EnumDisplayName("+##.00")]
        NumberS2Z,
        [EnumDisplayName("+##.0")]
        NumberS1Z,

        /// <summary>
        /// Date and time formats use .NET patterns; HH is the 24-hour clock.
        /// </summary>
        [EnumDisplayName("dd/MM/yy HH:mm:ss")]
        DateTime,
        [EnumDisplayName("dd/MM/yy")]
        Date,
        /// <summary>
        /// Date and Date1 differ only in the year: yy gives two digits, yyyy four.
        /// </summary>
        [EnumDisplayName("dd/MM/yyyy")]
        Date1,
        [EnumDisplayName("HH:mm:ss")]
        Time
    }
}
