/*
 * Mouse buttons and modifier keys as single-bit values, plus predefined left-click combinations.
 */
namespace Solvelin.Ace.UI
{
    public enum KeyState
    {
        Left = 0x01,
        Right = 0x02,
        Shift = 0x04,
        Control = 0x08,
        Middle = 0x10,
        Alt = 0x20,

        // Combinations
        ControlLeft = Control | Left,
        /// <summary>
        /// Each combination is a bitwise OR; ControlShiftLeft is 8 | 4 | 1 = 13.
        /// </summary>
        ShiftLeft = Shift | Left,
        AltLeft = Alt | Left,
        ControlShiftLeft = Control | Shift | Left,
        AltShiftLeft = Alt | Shift | Left,
        ControlAltLeft = Control | Alt | Left,
        ControlAltShiftLeft = Control | Shift | Alt | Left,
    }

}
