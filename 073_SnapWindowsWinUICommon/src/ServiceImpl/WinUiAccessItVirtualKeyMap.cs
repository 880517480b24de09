/*
 * Translates between Windows virtual keys and AccessIt keyboard events, and converts key-code byte
 * arrays to readable key text and back. The constructor fills both the inherited two-way map and a
 * table of display strings, and every lookup afterwards reads these. Code-to-text finds the event
 * that owns each byte and joins the key names with "+". Text-to-code matches each character of the
 * text against every key's display string. Display strings go through Localize with the caller's
 * culture, and the culture-less methods pass null.
 */
using Windows.System;
using Briteza.AccessIt;
using System.Linq;
using Briteza.DataStructures;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core;
using Snap.Core.Locale;
using System.Globalization;
using Briteza.LanguageModel.Core;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class WinUiAccessItVirtualKeyMap
        : Map<VirtualKey, KeyboardEvent>, IAccessItKeyCodeProvider
    {
        // OEM keys that the VirtualKey enumeration does not name
        private const VirtualKey VkOemComma = (VirtualKey)188;
        private const VirtualKey VkOemPeriod = (VirtualKey)190;
        private const VirtualKey VkOemSlash = (VirtualKey)191;
        private const VirtualKey VkOemOpenBracket = (VirtualKey)219;
        private const VirtualKey VkOemCloseBracket = (VirtualKey)221;

        /// <summary>
        /// Display text for keys whose enum name is not the wanted label. Keys missing here fall
        /// back to VirtualKey.ToString(), so VirtualKey.A shows as "A".
        /// </summary>
        readonly Dictionary<VirtualKey, string> _vkStrings; 
        
        /// <summary>
        /// Each Add call below pairs one virtual key with one event. Adding the same virtual key
        /// twice with a string makes Dictionary.Add throw, so each key may appear only once.
        /// </summary>
        public WinUiAccessItVirtualKeyMap()
        {
            _vkStrings = new Dictionary<VirtualKey, string>();
            Add(VirtualKey.A, KeyboardEvent.A);
            Add(VirtualKey.B, KeyboardEvent.B);
            Add(VirtualKey.C, KeyboardEvent.C);
            Add(VirtualKey.D, KeyboardEvent.D);
            Add(VirtualKey.E, KeyboardEvent.E);
            Add(VirtualKey.F, KeyboardEvent.F);
            Add(VirtualKey.G, KeyboardEvent.G);
            Add(VirtualKey.H, KeyboardEvent.H);
            Add(VirtualKey.I, KeyboardEvent.I);
            Add(VirtualKey.J, KeyboardEvent.J);
            Add(VirtualKey.K, KeyboardEvent.K);
            Add(VirtualKey.L, KeyboardEvent.L);
            Add(VirtualKey.M, KeyboardEvent.M);
            Add(VirtualKey.N, KeyboardEvent.N);
            Add(VirtualKey.O, KeyboardEvent.O);
            Add(VirtualKey.P, KeyboardEvent.P);
            Add(VirtualKey.Q, KeyboardEvent.Q);
            Add(VirtualKey.R, KeyboardEvent.R);
            Add(VirtualKey.S, KeyboardEvent.S);
            Add(VirtualKey.T, KeyboardEvent.T);
            Add(VirtualKey.U, KeyboardEvent.U);
            Add(VirtualKey.V, KeyboardEvent.V);
            Add(VirtualKey.W, KeyboardEvent.W);
            Add(VirtualKey.X, KeyboardEvent.X);
            Add(VirtualKey.Y, KeyboardEvent.Y);
            Add(VirtualKey.Z, KeyboardEvent.Z);
            Add(VirtualKey.Number1, KeyboardEvent.One, "1");
            Add(VirtualKey.Number2, KeyboardEvent.Two, "2");
            Add(VirtualKey.Number3, KeyboardEvent.Three, "3");
            Add(VirtualKey.Number4, KeyboardEvent.Four, "4");
            Add(VirtualKey.Number5, KeyboardEvent.Five, "5");
            Add(VirtualKey.Number6, KeyboardEvent.Six, "6");
            Add(VirtualKey.Number7, KeyboardEvent.Seven, "7");
            Add(VirtualKey.Number8, KeyboardEvent.Eight, "8");
            Add(VirtualKey.Number9, KeyboardEvent.Nine, "9");
            Add(VirtualKey.Number0, KeyboardEvent.Zero, "0");
            Add(VirtualKey.Enter, KeyboardEvent.Enter);
            Add(VirtualKey.Escape, KeyboardEvent.Esc, "Esc");
            Add(VirtualKey.Back, KeyboardEvent.Backspace, "Backspace");
            Add(VirtualKey.Tab, KeyboardEvent.Tab);
            Add(VirtualKey.Space, KeyboardEvent.Space);
            Add(VirtualKey.CapitalLock, KeyboardEvent.CapsLock, "CapsLock");
            Add(VirtualKey.F1, KeyboardEvent.F1);
            Add(VirtualKey.F2, KeyboardEvent.F2);
            Add(VirtualKey.F3, KeyboardEvent.F3);
            Add(VirtualKey.F4, KeyboardEvent.F4);
            Add(VirtualKey.F5, KeyboardEvent.F5);
            Add(VirtualKey.F6, KeyboardEvent.F6);
            Add(VirtualKey.F7, KeyboardEvent.F7);
            Add(VirtualKey.F8, KeyboardEvent.F8);
            Add(VirtualKey.F9, KeyboardEvent.F9);
            Add(VirtualKey.F10, KeyboardEvent.F10);
            Add(VirtualKey.F11, KeyboardEvent.F11);
            Add(VirtualKey.F12, KeyboardEvent.F12);
            Add(VirtualKey.Print, KeyboardEvent.PrtSc);
            Add(VirtualKey.Scroll, KeyboardEvent.ScrollLock);
            Add(VirtualKey.Pause, KeyboardEvent.Pause);
            Add(VirtualKey.Insert, KeyboardEvent.Insert);
            Add(VirtualKey.Home, KeyboardEvent.Home);
            Add(VirtualKey.PageUp, KeyboardEvent.PageUp);
            Add(VirtualKey.Delete, KeyboardEvent.Delete);
            Add(VirtualKey.End, KeyboardEvent.End);
            Add(VirtualKey.PageDown, KeyboardEvent.PageDown);
            Add(VirtualKey.Right, KeyboardEvent.RightArrow);
            Add(VirtualKey.Left, KeyboardEvent.LeftArrow);
            Add(VirtualKey.Down, KeyboardEvent.DownArrow);
            Add(VirtualKey.Up, KeyboardEvent.UpArrow);
            Add(VirtualKey.NumberKeyLock, KeyboardEvent.NumLock, "NumLock");
            Add(VirtualKey.Divide, KeyboardEvent.Keypad_Slash, "÷");
            Add(VirtualKey.Multiply, KeyboardEvent.Keypad_Asterisk, "*");
            Add(VirtualKey.Subtract, KeyboardEvent.Keypad_Minus, "-");
            Add(VirtualKey.Add, KeyboardEvent.Keypad_Plus, "+");
            Add(VirtualKey.NumberPad1, KeyboardEvent.Keypad_1, "Num1");
            Add(VirtualKey.NumberPad2, KeyboardEvent.Keypad_2, "Num2");
            Add(VirtualKey.NumberPad3, KeyboardEvent.Keypad_3, "Num3");
            Add(VirtualKey.NumberPad4, KeyboardEvent.Keypad_4, "Num4");
            Add(VirtualKey.NumberPad5, KeyboardEvent.Keypad_5, "Num5");
            Add(VirtualKey.NumberPad6, KeyboardEvent.Keypad_6, "Num6");
            Add(VirtualKey.NumberPad7, KeyboardEvent.Keypad_7, "Num7");
            Add(VirtualKey.NumberPad8, KeyboardEvent.Keypad_8, "Num8");
            Add(VirtualKey.NumberPad9, KeyboardEvent.Keypad_9, "Num9");
            Add(VirtualKey.NumberPad0, KeyboardEvent.Keypad_0, "Num0");
            Add(VirtualKey.Decimal, KeyboardEvent.Keypad_Dot, "Num.");
            Add(VirtualKey.Application, KeyboardEvent.Keypad_App);
            Add(VirtualKey.Shift, KeyboardEvent.Key_LShift, "Shift");
            Add(VirtualKey.RightShift, KeyboardEvent.Key_RShift, "Shift(R)");
            Add(VirtualKey.Menu, KeyboardEvent.Key_LAlt, "Alt");
            Add(VirtualKey.RightMenu, KeyboardEvent.Key_RAlt, "Alt(R)");
            Add(VirtualKey.Control, KeyboardEvent.Key_LCtrl, "Ctrl");
            Add(VirtualKey.RightControl, KeyboardEvent.Key_RCtrl, "Ctrl(R)");
            // These two strings reach Localize in the same way as the plain labels above.
            Add(VirtualKey.LeftWindows, KeyboardEvent.Key_LGui, "AccessItModifier_Gui");
            Add(VirtualKey.RightWindows, KeyboardEvent.Key_RGui, "AccessItModifier_RightGui");
            Add(VkOemComma, KeyboardEvent.Comma, ",");
            Add(VkOemPeriod, KeyboardEvent.Period, ".");
            Add(VkOemSlash, KeyboardEvent.ForwardSlash, "/");
            Add(VkOemOpenBracket, KeyboardEvent.LBrace, "[");
            Add(VkOemCloseBracket, KeyboardEvent.RBrace, "]");
        }


        #region IAccessItKeyCodeProvider Members

        public bool TryGetTextForKeyCodes(byte[] keyCodes, out string text)
        {
            return TryGetTextForKeyCodesWithCulture(keyCodes, null, out text);
        }

        /// <summary>
        /// Returns false, with text left as "", only for null or empty input. Otherwise it returns
        /// true even when some bytes match no key, because those bytes appear as "?". For example,
        /// one byte owned by KeyboardEvent.A and one owned by KeyboardEvent.B give "A+B".
        /// </summary>
        public bool TryGetTextForKeyCodesWithCulture(byte[] keyCodes, CultureInfo ci, out string text)
        {
            text = "";
            if (keyCodes == null || keyCodes.Length == 0)
            {
                return false;
            }
            foreach (byte keyCode in keyCodes)
            {
                text = AppendKeyText(text, keyCode, ci);
            }
            return true;
        }

        public bool TryGetKeyCodesForText(string text, out byte[] keyCodes)
        {
            return TryGetKeyCodesForTextWithCulture(text, null, out keyCodes);
        }

        /// <summary>
        /// Matching is all-or-nothing. If one code point has no key, the collected codes are
        /// cleared and the method returns false with a null array. Empty text also gives null and
        /// false.
        /// </summary>
        public bool TryGetKeyCodesForTextWithCulture(string text, CultureInfo ci, out byte[] keyCodes)
        {
            var codes = new List<byte>();

            var codepoints = text.GetCodePoints();
            foreach (var codepoint in codepoints)
            {
                var cp = char.ConvertFromUtf32(codepoint);
                var ok = false;
                // The search scans every mapped key, so a lookup costs time in proportion to the
                // table size. The first match in Reverse.Values order wins when two keys share a
                // label.
                foreach (var vk in this.Reverse.Values)
                {
                    var x = ToString(vk, ci);
                    // The ordinal case-insensitive comparison lets "a" match the "A" of
                    // VirtualKey.A. Labels longer than one character, such as "Num1" or "Esc", can
                    // never equal a single code point.
                    if (cp.Equals(x, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The event may own several key bytes, and all of them are appended in
                        // order for this one character.
                        codes.AddRange(this.Forward[vk].Keys);
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                {
                    // Space has no entry in _vkStrings, so its label is the enum name "Space".
                    // This fallback maps a literal " " to the Space event.
                    ok = cp == " ";
                    if (ok)
                    {
                        codes.AddRange(KeyboardEvent.Space.Keys);
                    }
                }
                if (!ok)
                {
                    codes.Clear();
                    break;
                }
            }
            keyCodes = codes.Count > 0 ? codes.ToArray() : null;
            return keyCodes != null;
        }
        /// <summary>
        /// Enumerates one event per mapped virtual key, in the map's own order.
        /// </summary>
        public IEnumerable<KeyboardEvent> GetKeyCodeEvents()
        {
            return this.Forward.Values;
        }

        #endregion

        /// <summary>
        /// Registers the pair in the inherited map first, then the label. A null vkString leaves
        /// the key labelled by its enum name.
        /// </summary>
        void Add(VirtualKey vk, KeyboardEvent kevent, string vkString)
        {
            Add(vk, kevent);
            if (vkString != null)
            {
                _vkStrings.Add(vk, vkString);
            }
        }

        /// <summary>
        /// Labels from _vkStrings go through Localize with ci. Enum names are returned as they are
        /// and are never localized.
        /// </summary>
        private string ToString(VirtualKey vk, CultureInfo ci)
        {
            if (_vkStrings.TryGetValue(vk, out var str))
            {
                return str.Localize(ci);
            }
            return vk.ToString();
        }

        /// <summary>
        /// Builds a "+"-separated chain. The first key gives "X", and the next gives "X+Y". A byte
        /// with no owning event becomes "?".
        /// </summary>
        private string AppendKeyText(string input, byte keyCode, CultureInfo ci)
        {
            string text = "?";
            // This takes the first event in Forward.Values whose Keys hold the byte. If several
            // events share a byte, the enumeration order decides which one is used.
            var kevent = this.Forward.Values.FirstOrDefault(k => k.Keys.Contains(keyCode));
            if (kevent != null)
            {
                // The event is looked up back to its virtual key so that ToString can choose
                // between the label and the enum name.
                this.TryGetValue(kevent, out var vk);
                text = ToString(vk, ci);
            }
            return string.IsNullOrEmpty(input) ? text : input + "+" + text;
        }
    }
}
