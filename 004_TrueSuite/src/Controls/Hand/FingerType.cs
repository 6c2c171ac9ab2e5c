/*
 * Gives each finger its own bit in a uint, left hand in bits 0 to 4 and right hand in bits 5 to 9.
 */
using System;

namespace TrueSuite.Controls.Hand
{
    public enum FingerType : uint
    {
        Invalid = 0x00000000,

        /* Single finger bitmasks */

        RightThumb = 0x00000020,
        RightIndex = 0x00000040,
        RightMiddle = 0x00000080,
        RightRing = 0x00000100,
        RightPinky = 0x00000200,

        LeftThumb = 0x00000001,
        LeftIndex = 0x00000002,
        LeftMiddle = 0x00000004,
        LeftRing = 0x00000008,
        LeftPinky = 0x00000010,

        /* Group finger bitmasks */

        FINGER_ALL_FINGERS = 0x000003ff,
    }
}
