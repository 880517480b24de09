/*
 * Provides input and scaling helpers. One pair converts between device-independent units and
 * physical pixels for a given rasterization scale. Another method takes a snapshot of which
 * modifier keys are held down on the current thread. A third maps WinRT virtual keys to the
 * application's KeyCode values. The methods share no state, so each one can be called on its own.
 */
using System;
using System.Numerics;

using Snap.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Microsoft.UI.Input;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Popups;

namespace Snap.Windows.WinUI.Common.Common
{
    public static class Utils
    {
        private const VirtualKey OemPlus = (VirtualKey)187;   // '=' key
        private const VirtualKey OemMinus = (VirtualKey)189;  // '-' key

        /// <summary>
        /// Rounds up, so a partly covered pixel counts as a whole one. For 10.2 DIP at scale 1.5
        /// the product is 15.3, which gives 16 pixels.
        /// </summary>
        public static int DipToPixel(double dip, double rasterizationScale)
        {
            return (int)Math.Ceiling(dip * rasterizationScale);
        }

        /// <summary>
        /// This is not an exact inverse of DipToPixel because of that rounding: 16 pixels at scale
        /// 1.5 gives about 10.67 DIP, not 10.2. A scale of zero yields infinity or NaN, not an
        /// exception.
        /// </summary>
        public static double PixelToDip(int pixel, double rasterizationScale)
        {
            return pixel / rasterizationScale;
        }

        public static KeyModifier GetKeyState()
        {
            // Starts with no modifier flags set, so if no modifier key is held the result is the
            // enum's zero value.
            KeyModifier modifiers = default;

            // Local helper to collapse repeated flag logic
            void FlagKey(VirtualKey key, KeyModifier modifier)
            {
                // The state is read for the calling thread's input, so the result reflects what
                // that thread has seen.
                CoreVirtualKeyStates state = InputKeyboardSource.GetKeyStateForCurrentThread(key);
                // Only the Down bit matters; a toggled or locked state by itself does not set the
                // flag.
                if (state.HasFlag(CoreVirtualKeyStates.Down))
                {
                    modifiers |= modifier;
                }
            }

            // Perform checks for each of your modifier keys
            FlagKey(VirtualKey.Shift, KeyModifier.Shift);
            // Each check ORs its flag in independently, so Shift and Control held together give
            // both flags.
            FlagKey(VirtualKey.Control, KeyModifier.Control);
            FlagKey(VirtualKey.Menu, KeyModifier.Menu); // Menu = Alt key in WinRT
            // Both Windows keys set the same Machine flag, so the result cannot tell left from
            // right.
            FlagKey(VirtualKey.LeftWindows, KeyModifier.Machine);
            FlagKey(VirtualKey.RightWindows, KeyModifier.Machine);

            return modifiers;
        }

        /// <summary>
        /// Maps a single <see cref="VirtualKey"/> to an application-defined <see cref="KeyCode"/>.
        /// </summary>
        /// <param name="vk">
        /// The single <see cref="VirtualKey"/> enum value to map.
        /// </param>
        /// <returns>
        /// A <see cref="KeyCode"/> corresponding to the input virtual key.
        /// </returns>
        public static KeyCode MapKey(VirtualKey vk)
        {
            // Maps one key at a time through a flat switch. A key with no case, including any OEM
            // key other than the two constants above, yields KeyCode.None.
            switch (vk)
            {
                case VirtualKey.None: return KeyCode.None;

                // Common/Modifier keys
                case VirtualKey.Back: return KeyCode.Backspace;
                case VirtualKey.Tab: return KeyCode.Tab;
                case VirtualKey.Enter: return KeyCode.Enter;
                // The left and right modifier keys map to their own KeyCode values here, separate
                // from the generic Shift, Control and Menu values near the end of the switch.
                case VirtualKey.LeftShift: return KeyCode.LeftShift;
                case VirtualKey.RightShift: return KeyCode.RightShift;
                case VirtualKey.LeftControl: return KeyCode.LeftControl;
                case VirtualKey.RightControl: return KeyCode.RightControl;
                case VirtualKey.LeftMenu: return KeyCode.LeftMenu;
                case VirtualKey.RightMenu: return KeyCode.RightMenu;
                case VirtualKey.Pause: return KeyCode.Pause;
                case VirtualKey.CapitalLock: return KeyCode.CapsLock;
                case VirtualKey.Escape: return KeyCode.Escape;
                case VirtualKey.Space: return KeyCode.Space;
                case VirtualKey.PageUp: return KeyCode.PageUp;
                case VirtualKey.PageDown: return KeyCode.PageDown;
                case VirtualKey.End: return KeyCode.End;
                case VirtualKey.Home: return KeyCode.Home;

                // Arrows
                case VirtualKey.Left: return KeyCode.Left;
                case VirtualKey.Up: return KeyCode.Up;
                case VirtualKey.Right: return KeyCode.Right;
                case VirtualKey.Down: return KeyCode.Down;

                // Insert/Delete
                case VirtualKey.Insert: return KeyCode.Insert;
                case VirtualKey.Delete: return KeyCode.Delete;

                // Number row 0–9
                case VirtualKey.Number0: return KeyCode.Number0;
                case VirtualKey.Number1: return KeyCode.Number1;
                case VirtualKey.Number2: return KeyCode.Number2;
                case VirtualKey.Number3: return KeyCode.Number3;
                case VirtualKey.Number4: return KeyCode.Number4;
                case VirtualKey.Number5: return KeyCode.Number5;
                case VirtualKey.Number6: return KeyCode.Number6;
                case VirtualKey.Number7: return KeyCode.Number7;
                case VirtualKey.Number8: return KeyCode.Number8;
                case VirtualKey.Number9: return KeyCode.Number9;

                // Letters A–Z
                case VirtualKey.A: return KeyCode.A;
                case VirtualKey.B: return KeyCode.B;
                case VirtualKey.C: return KeyCode.C;
                case VirtualKey.D: return KeyCode.D;
                case VirtualKey.E: return KeyCode.E;
                case VirtualKey.F: return KeyCode.F;
                case VirtualKey.G: return KeyCode.G;
                case VirtualKey.H: return KeyCode.H;
                case VirtualKey.I: return KeyCode.I;
                case VirtualKey.J: return KeyCode.J;
                case VirtualKey.K: return KeyCode.K;
                case VirtualKey.L: return KeyCode.L;
                case VirtualKey.M: return KeyCode.M;
                case VirtualKey.N: return KeyCode.N;
                case VirtualKey.O: return KeyCode.O;
                case VirtualKey.P: return KeyCode.P;
                case VirtualKey.Q: return KeyCode.Q;
                case VirtualKey.R: return KeyCode.R;
                case VirtualKey.S: return KeyCode.S;
                case VirtualKey.T: return KeyCode.T;
                case VirtualKey.U: return KeyCode.U;
                case VirtualKey.V: return KeyCode.V;
                case VirtualKey.W: return KeyCode.W;
                case VirtualKey.X: return KeyCode.X;
                case VirtualKey.Y: return KeyCode.Y;
                case VirtualKey.Z: return KeyCode.Z;

                // Common OS key
                case VirtualKey.LeftWindows: return KeyCode.LeftMachine;
                case VirtualKey.RightWindows: return KeyCode.RightMachine;

                // Number pad
                case VirtualKey.NumberPad0: return KeyCode.NumberPad0;
                case VirtualKey.NumberPad1: return KeyCode.NumberPad1;
                case VirtualKey.NumberPad2: return KeyCode.NumberPad2;
                case VirtualKey.NumberPad3: return KeyCode.NumberPad3;
                case VirtualKey.NumberPad4: return KeyCode.NumberPad4;
                case VirtualKey.NumberPad5: return KeyCode.NumberPad5;
                case VirtualKey.NumberPad6: return KeyCode.NumberPad6;
                case VirtualKey.NumberPad7: return KeyCode.NumberPad7;
                case VirtualKey.NumberPad8: return KeyCode.NumberPad8;
                case VirtualKey.NumberPad9: return KeyCode.NumberPad9;

                // Only the numpad keys reach Multiply and Divide. The main-row '/' and
                // Shift+8 are not mapped here.
                case VirtualKey.Multiply: return KeyCode.Multiply;       // Numpad *
                case VirtualKey.Add:                                     // Numpad +
                // The main-row '=' key shares KeyCode.Add with numpad plus, so the two cannot be
                // told apart after mapping.
                case OemPlus: return KeyCode.Add;                       // '=' key
                case VirtualKey.Separator: return KeyCode.Separator;  // Numpad separator
                case VirtualKey.Subtract:                                // Numpad -
                // The main-row '-' key shares KeyCode.Subtract with numpad minus in the same way.
                case OemMinus: return KeyCode.Subtract;                     // '-' key
                case VirtualKey.Decimal: return KeyCode.Decimal;      // Numpad .
                case VirtualKey.Divide: return KeyCode.Divide;     // Numpad /

                // Function keys
                case VirtualKey.F1: return KeyCode.F1;
                case VirtualKey.F2: return KeyCode.F2;
                case VirtualKey.F3: return KeyCode.F3;
                case VirtualKey.F4: return KeyCode.F4;
                case VirtualKey.F5: return KeyCode.F5;
                case VirtualKey.F6: return KeyCode.F6;
                case VirtualKey.F7: return KeyCode.F7;
                case VirtualKey.F8: return KeyCode.F8;
                case VirtualKey.F9: return KeyCode.F9;
                case VirtualKey.F10: return KeyCode.F10;
                case VirtualKey.F11: return KeyCode.F11;
                case VirtualKey.F12: return KeyCode.F12;
                case VirtualKey.F13: return KeyCode.F13;
                case VirtualKey.F14: return KeyCode.F14;
                case VirtualKey.F15: return KeyCode.F15;
                case VirtualKey.F16: return KeyCode.F16;
                case VirtualKey.F17: return KeyCode.F17;
                case VirtualKey.F18: return KeyCode.F18;
                case VirtualKey.F19: return KeyCode.F19;
                case VirtualKey.F20: return KeyCode.F20;
                case VirtualKey.F21: return KeyCode.F21;
                case VirtualKey.F22: return KeyCode.F22;
                case VirtualKey.F23: return KeyCode.F23;
                case VirtualKey.F24: return KeyCode.F24;

                // Locks
                case VirtualKey.NumberKeyLock: return KeyCode.NumberLock;
                case VirtualKey.Scroll: return KeyCode.ScrollLock;

                // Shift, Control, Alt
                case VirtualKey.Shift: return KeyCode.Shift;
                case VirtualKey.Control: return KeyCode.Control;
                case VirtualKey.Menu: return KeyCode.Menu;

                default:
                    // Anything not covered returns None
                    return KeyCode.None;
            }
        }
    }
}
