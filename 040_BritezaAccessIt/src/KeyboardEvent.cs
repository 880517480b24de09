/*
 * Each KeyboardEvent carries a modifier byte, an ordered list of key codes and two flags for press
 * and release, none of which can be set after construction. Ready-made events are the static
 * fields: keys, modifier bits, the press and release flags, and shifted characters. The + operator
 * builds a new event from two others, so callers compose an input such as a key with a modifier
 * and a stroke without changing any shared instance. Static fields are initialised in the order
 * they are written, so every field built with + must come after the fields it uses.
 */
using System.Collections.Generic;
using System.Linq;
namespace Briteza.AccessIt
{
    /// <summary>
    /// Keys (USB HID usage codes) and modifier bits, with whether they are pressed, released or
    /// both (a stroke). Events add up with +, e.g. KeyboardEvent.A + KeyboardEvent.LShift +
    /// KeyboardEvent.Stroke types a capital A. Shifted characters are named after a US layout.
    /// </summary>
    public class KeyboardEvent : AccessItEvent
    {
        /// <summary>
        /// Adding None to any event gives an event with the same content: OR with 0 leaves the
        /// modifiers as they were, an empty key list adds no keys, and false leaves both flags as
        /// they were.
        /// </summary>
        public static readonly KeyboardEvent None = new KeyboardEvent(0, new byte[0], false, false);
        /// <summary>
        /// Press and Release hold only their flag, with no keys and no modifiers, so adding one to
        /// a key or modifier event sets only that flag on the result.
        /// </summary>
        public static readonly KeyboardEvent Press = new KeyboardEvent(0, new byte[0], true, false);
        public static readonly KeyboardEvent Release = new KeyboardEvent(0, new byte[0], false, true);
        /// <summary>
        /// This gives HasPress and HasRelease both true, with no keys and Modifiers 0. It works
        /// only because Press and Release are declared above: moved below this line they would
        /// still be null here, and operator + would throw on a.Modifiers.
        /// </summary>
        public static readonly KeyboardEvent Stroke = Press + Release;

        // Modifier bits of the report's first byte.
        public static readonly KeyboardEvent LCtrl = WithModifier(0x01);
        /// <summary>
        /// Modifier events combine by bitwise OR in operator +, so LCtrl + LShift has Modifiers
        /// 0x03 and an empty key list.
        /// </summary>
        public static readonly KeyboardEvent LShift = WithModifier(0x02);
        public static readonly KeyboardEvent LAlt = WithModifier(0x04);
        public static readonly KeyboardEvent LGui = WithModifier(0x08);
        public static readonly KeyboardEvent RCtrl = WithModifier(0x10);
        public static readonly KeyboardEvent RShift = WithModifier(0x20);
        public static readonly KeyboardEvent RAlt = WithModifier(0x40);
        public static readonly KeyboardEvent RGui = WithModifier(0x80);

        /// <summary>
        /// Letter keys have no case of their own: A alone is one usage code, and a capital comes
        /// from adding LShift or RShift.
        /// </summary>
        public static readonly KeyboardEvent A = WithKey(0x04);
        public static readonly KeyboardEvent B = WithKey(0x05);
        public static readonly KeyboardEvent C = WithKey(0x06);
        public static readonly KeyboardEvent D = WithKey(0x07);
        public static readonly KeyboardEvent E = WithKey(0x08);
        public static readonly KeyboardEvent F = WithKey(0x09);
        public static readonly KeyboardEvent G = WithKey(0x0a);
        public static readonly KeyboardEvent H = WithKey(0x0b);
        public static readonly KeyboardEvent I = WithKey(0x0c);
        public static readonly KeyboardEvent J = WithKey(0x0d);
        public static readonly KeyboardEvent K = WithKey(0x0e);
        public static readonly KeyboardEvent L = WithKey(0x0f);
        public static readonly KeyboardEvent M = WithKey(0x10);
        public static readonly KeyboardEvent N = WithKey(0x11);
        public static readonly KeyboardEvent O = WithKey(0x12);
        public static readonly KeyboardEvent P = WithKey(0x13);
        public static readonly KeyboardEvent Q = WithKey(0x14);
        public static readonly KeyboardEvent R = WithKey(0x15);
        public static readonly KeyboardEvent S = WithKey(0x16);
        public static readonly KeyboardEvent T = WithKey(0x17);
        public static readonly KeyboardEvent U = WithKey(0x18);
        public static readonly KeyboardEvent V = WithKey(0x19);
        public static readonly KeyboardEvent W = WithKey(0x1a);
        public static readonly KeyboardEvent X = WithKey(0x1b);
        public static readonly KeyboardEvent Y = WithKey(0x1c);
        public static readonly KeyboardEvent Z = WithKey(0x1d);
        /// <summary>
        /// The digit codes run from One at 0x1e to Nine at 0x26, with Zero placed last at 0x27
        /// rather than before One.
        /// </summary>
        public static readonly KeyboardEvent One = WithKey(0x1e);
        public static readonly KeyboardEvent Two = WithKey(0x1f);
        public static readonly KeyboardEvent Three = WithKey(0x20);
        public static readonly KeyboardEvent Four = WithKey(0x21);
        public static readonly KeyboardEvent Five = WithKey(0x22);
        public static readonly KeyboardEvent Six = WithKey(0x23);
        public static readonly KeyboardEvent Seven = WithKey(0x24);
        public static readonly KeyboardEvent Eight = WithKey(0x25);
        public static readonly KeyboardEvent Nine = WithKey(0x26);
        public static readonly KeyboardEvent Zero = WithKey(0x27);
        public static readonly KeyboardEvent Enter = WithKey(0x28);
        public static readonly KeyboardEvent Esc = WithKey(0x29);
        public static readonly KeyboardEvent Backspace = WithKey(0x2a);
        public static readonly KeyboardEvent Tab = WithKey(0x2b);
        public static readonly KeyboardEvent Space = WithKey(0x2c);
        public static readonly KeyboardEvent Dash = WithKey(0x2d);
        public static readonly KeyboardEvent Equalz = WithKey(0x2e);
        public static readonly KeyboardEvent LBrace = WithKey(0x2f);
        public static readonly KeyboardEvent RBrace = WithKey(0x30);
        public static readonly KeyboardEvent Backslash = WithKey(0x31);
        public static readonly KeyboardEvent Semicolon = WithKey(0x33);
        public static readonly KeyboardEvent SingleQuote = WithKey(0x34);
        public static readonly KeyboardEvent Grave = WithKey(0x35);
        public static readonly KeyboardEvent Comma = WithKey(0x36);
        public static readonly KeyboardEvent Period = WithKey(0x37);
        public static readonly KeyboardEvent ForwardSlash = WithKey(0x38);
        public static readonly KeyboardEvent CapsLock = WithKey(0x39);
        public static readonly KeyboardEvent F1 = WithKey(0x3a);
        public static readonly KeyboardEvent F2 = WithKey(0x3b);
        public static readonly KeyboardEvent F3 = WithKey(0x3c);
        public static readonly KeyboardEvent F4 = WithKey(0x3d);
        public static readonly KeyboardEvent F5 = WithKey(0x3e);
        public static readonly KeyboardEvent F6 = WithKey(0x3f);
        public static readonly KeyboardEvent F7 = WithKey(0x40);
        public static readonly KeyboardEvent F8 = WithKey(0x41);
        public static readonly KeyboardEvent F9 = WithKey(0x42);
        public static readonly KeyboardEvent F10 = WithKey(0x43);
        public static readonly KeyboardEvent F11 = WithKey(0x44);
        public static readonly KeyboardEvent F12 = WithKey(0x45);
        public static readonly KeyboardEvent PrtSc = WithKey(0x46);
        public static readonly KeyboardEvent ScrollLock = WithKey(0x47);
        public static readonly KeyboardEvent Pause = WithKey(0x48);
        public static readonly KeyboardEvent Insert = WithKey(0x49);
        public static readonly KeyboardEvent Home = WithKey(0x4a);
        public static readonly KeyboardEvent PageUp = WithKey(0x4b);
        public static readonly KeyboardEvent Delete = WithKey(0x4c);
        public static readonly KeyboardEvent End = WithKey(0x4d);
        public static readonly KeyboardEvent PageDown = WithKey(0x4e);
        public static readonly KeyboardEvent RightArrow = WithKey(0x4f);
        public static readonly KeyboardEvent LeftArrow = WithKey(0x50);
        public static readonly KeyboardEvent DownArrow = WithKey(0x51);
        public static readonly KeyboardEvent UpArrow = WithKey(0x52);
        public static readonly KeyboardEvent NumLock = WithKey(0x53);
        public static readonly KeyboardEvent Keypad_Slash = WithKey(0x54);
        public static readonly KeyboardEvent Keypad_Asterisk = WithKey(0x55);
        public static readonly KeyboardEvent Keypad_Minus = WithKey(0x56);
        public static readonly KeyboardEvent Keypad_Plus = WithKey(0x57);
        public static readonly KeyboardEvent Keypad_1 = WithKey(0x59);
        public static readonly KeyboardEvent Keypad_2 = WithKey(0x5a);
        public static readonly KeyboardEvent Keypad_3 = WithKey(0x5b);
        public static readonly KeyboardEvent Keypad_4 = WithKey(0x5c);
        public static readonly KeyboardEvent Keypad_5 = WithKey(0x5d);
        public static readonly KeyboardEvent Keypad_6 = WithKey(0x5e);
        public static readonly KeyboardEvent Keypad_7 = WithKey(0x5f);
        public static readonly KeyboardEvent Keypad_8 = WithKey(0x60);
        public static readonly KeyboardEvent Keypad_9 = WithKey(0x61);
        public static readonly KeyboardEvent Keypad_0 = WithKey(0x62);
        public static readonly KeyboardEvent Keypad_Dot = WithKey(0x63);
        public static readonly KeyboardEvent Keypad_App = WithKey(0x65);

        // The modifier keys sent as ordinary keys rather than as modifier bits.
        public static readonly KeyboardEvent Key_LCtrl = WithKey(0xe0);
        /// <summary>
        /// LShift sets bit 0x02 in Modifiers, while Key_LShift puts 0xe1 into Keys; the two are
        /// different events, and an event can carry both.
        /// </summary>
        public static readonly KeyboardEvent Key_LShift = WithKey(0xe1);
        public static readonly KeyboardEvent Key_LAlt = WithKey(0xe2);
        public static readonly KeyboardEvent Key_LGui = WithKey(0xe3);
        public static readonly KeyboardEvent Key_RCtrl = WithKey(0xe4);
        public static readonly KeyboardEvent Key_RShift = WithKey(0xe5);
        public static readonly KeyboardEvent Key_RAlt = WithKey(0xe6);
        public static readonly KeyboardEvent Key_RGui = WithKey(0xe7);

        /// <summary>
        /// Exclamation has Modifiers 0x02 and Keys {0x1e} but neither flag, so it still needs
        /// Press, Release or Stroke added to say how it is sent. Every entry in this group relies
        /// on its base key and LShift being initialised above it.
        /// </summary>
        public static readonly KeyboardEvent Exclamation = One + LShift;
        public static readonly KeyboardEvent At = Two + LShift;
        public static readonly KeyboardEvent Number = Three + LShift;
        public static readonly KeyboardEvent Dollar = Four + LShift;
        public static readonly KeyboardEvent Percent = Five + LShift;
        public static readonly KeyboardEvent Caret = Six + LShift;
        public static readonly KeyboardEvent Ampersand = Seven + LShift;
        public static readonly KeyboardEvent Asterisk = Eight + LShift;
        public static readonly KeyboardEvent LParenthesis = Nine + LShift;
        public static readonly KeyboardEvent RParenthesis = Zero + LShift;
        public static readonly KeyboardEvent Underscore = Dash + LShift;
        public static readonly KeyboardEvent Plus = Equalz + LShift;
        public static readonly KeyboardEvent VBar = Backslash + LShift;
        public static readonly KeyboardEvent Colon = Semicolon + LShift;
        public static readonly KeyboardEvent DoubleQuote = SingleQuote + LShift;
        public static readonly KeyboardEvent Tilde = Grave + LShift;
        public static readonly KeyboardEvent LessThan = Comma + LShift;
        public static readonly KeyboardEvent GreaterThan = Period + LShift;
        public static readonly KeyboardEvent QuestionMark = ForwardSlash + LShift;

        /// <summary>
        /// Holds the OR of every modifier bit joined into this event, e.g. 0x22 for LShift +
        /// RShift.
        /// </summary>
        public byte Modifiers { get; }
        /// <summary>
        /// The key list keeps each code in the order it was first joined. The constructor stores
        /// the array it is given as it is.
        /// </summary>
        public IReadOnlyList<byte> Keys { get; }
        /// <summary>
        /// Both flags are false for plain key and modifier events such as A or LCtrl; only Press,
        /// Release, Stroke or events joined with them set them.
        /// </summary>
        public bool HasPress { get; }
        public bool HasRelease { get; }

        /// <summary>
        /// Private, so events come only from the static fields, WithKey, WithModifier and operator
        /// +.
        /// </summary>
        private KeyboardEvent(byte modifiers, byte[] keys, bool hasPress, bool hasRelease)
        {
            Modifiers = modifiers;
            Keys = keys;
            HasPress = hasPress;
            HasRelease = hasRelease;
        }

        /// <summary>
        /// Any byte is accepted without a range check. Each call returns a new instance, and no
        /// equality override is shown, so WithKey(0x04) == A compares references and is false even
        /// though the content matches.
        /// </summary>
        public static KeyboardEvent WithKey(byte key)
        {
            return new KeyboardEvent(0, new[] { key }, false, false);
        }

        /// <summary>
        /// The byte may hold several bits at once: WithModifier(0x03) has the same content as LCtrl
        /// + LShift.
        /// </summary>
        public static KeyboardEvent WithModifier(byte modifiers)
        {
            return new KeyboardEvent(modifiers, new byte[0], false, false);
        }

        /// <summary>
        /// Joins modifiers, press and release of both events; keys keep their order and a key
        /// already in a is not added twice.
        /// </summary>
        public static KeyboardEvent operator +(KeyboardEvent a, KeyboardEvent b)
        {
            // Neither operand is changed and a new event is returned; a null operand throws. Key
            // order follows a and then b, so A + B has Keys {0x04, 0x05} while B + A has {0x05,
            // 0x04}. Example: (A + LShift) + (A + B + Stroke) gives Modifiers 0x02, Keys {0x04,
            // 0x05}, and both flags true.
            return new KeyboardEvent((byte)(a.Modifiers | b.Modifiers), a.Keys.Union(b.Keys).ToArray(),
                a.HasPress || b.HasPress, a.HasRelease || b.HasRelease);
        }
    }
}
