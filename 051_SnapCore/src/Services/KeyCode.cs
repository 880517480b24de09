/*
 * Defines platform-neutral key identifiers and a separate set of modifier flags, so a key press is
 * one KeyCode plus a KeyModifier combination. KeyCode values are consecutive integers rather than
 * bits, while KeyModifier values are single bits meant to be ORed together.
 */
using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// Platform-neutral identifiers of keyboard keys.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 1,
        Tab = 2,
        Enter = 3,
        Shift = 4,
        Control = 5,
        Menu = 6,
        Pause = 7,
        Escape = 8,
        Space = 9,
        PageUp = 10,
        PageDown = 11,
        End = 12,
        Home = 13,
        Left = 14,
        Up = 15,
        Right = 16,
        Down = 17,
        Insert = 18,
        Delete = 19,
        /// <summary>
        /// Digits run consecutively from 20, so digit d maps to Number0 + d; for example, 7 gives
        /// 27, which is Number7.
        /// </summary>
        Number0 = 20,
        Number1 = 21,
        Number2 = 22,
        Number3 = 23,
        Number4 = 24,
        Number5 = 25,
        Number6 = 26,
        Number7 = 27,
        Number8 = 28,
        Number9 = 29,
        /// <summary>
        /// Letters A through Z occupy 30 to 55 in alphabet order, so a letter's code minus 30 is
        /// its alphabet offset; Z is 30 + 25.
        /// </summary>
        A = 30,
        B = 31,
        C = 32,
        D = 33,
        E = 34,
        F = 35,
        G = 36,
        H = 37,
        I = 38,
        J = 39,
        K = 40,
        L = 41,
        M = 42,
        N = 43,
        O = 44,
        P = 45,
        Q = 46,
        R = 47,
        S = 48,
        T = 49,
        U = 50,
        V = 51,
        W = 52,
        X = 53,
        Y = 54,
        Z = 55,
        /// <summary>
        /// Keypad digits sit 36 above the top-row digits; for example, NumberPad3 is 59 and Number3
        /// is 23.
        /// </summary>
        NumberPad0 = 56,
        NumberPad1 = 57,
        NumberPad2 = 58,
        NumberPad3 = 59,
        NumberPad4 = 60,
        NumberPad5 = 61,
        NumberPad6 = 62,
        NumberPad7 = 63,
        NumberPad8 = 64,
        NumberPad9 = 65,
        Multiply = 66,
        Add = 67,
        Separator = 68,
        Subtract = 69,
        Decimal = 70,
        Divide = 71,
        /// <summary>
        /// F1 to F24 are contiguous from 72, so Fn is 71 + n; F12 is 83.
        /// </summary>
        F1 = 72,
        F2 = 73,
        F3 = 74,
        F4 = 75,
        F5 = 76,
        F6 = 77,
        F7 = 78,
        F8 = 79,
        F9 = 80,
        F10 = 81,
        F11 = 82,
        F12 = 83,
        F13 = 84,
        F14 = 85,
        F15 = 86,
        F16 = 87,
        F17 = 88,
        F18 = 89,
        F19 = 90,
        F20 = 91,
        F21 = 92,
        F22 = 93,
        F23 = 94,
        F24 = 95,
        CapsLock = 96,
        NumberLock = 97,
        ScrollLock = 98,
        LeftShift = 99,
        RightShift = 100,
        LeftControl = 101,
        RightControl = 102,
        LeftMenu = 103,
        RightMenu = 104,
        LeftMachine = 105,
        RightMachine = 106
    }

    /// <summary>
    /// Modifier keys that may be held along with a key.
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        /// <summary>
        /// Each value other than None is a single bit, so Shift | Control is 3 and Shift | Machine
        /// is 9.
        /// </summary>
        None = 0,
        Shift = 1,
        Control = 2,
        Menu = 4,
        Machine = 8
    }
}
