/*
 * Flag set of weekdays for automatic saving, so several days combine with bitwise OR and are
 * tested by masking.
 */
using System;
using System.Runtime.Serialization;

namespace Solvelin.Ace.UI
{
    [Flags]
    public enum AutoSaveDay
    {
        None = 0,

        [EnumMember]
        Sunday = 2,

        [EnumMember]
        Monday = 4,

        [EnumMember]
        Tuesday = 8,

        [EnumMember]
        Wednesday = 16,

        [EnumMember]
        Thursday = 32,

        [EnumMember]
        Friday = 64,

        [EnumMember]
        Saturday = 128,

        [EnumMember]
        All = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday
    }
}
