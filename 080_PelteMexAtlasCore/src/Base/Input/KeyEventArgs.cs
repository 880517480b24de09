/*
 * An immutable record of one key event. The constructor stores each value as given and never
 * checks that Control, Alt and Shift agree with the Modifiers or KeyData flags.
 */
using System;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.Base.Input
{
    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyCode, Keys keyData, Keys modifiers, int keyValue, bool control, bool alt, bool shift)
        {
            KeyCode = keyCode;
            KeyData = keyData;
            Modifiers = modifiers;
            KeyValue = keyValue;
            Control = control;
            Alt = alt;
            Shift = shift;
        }

        public Keys KeyCode { get; }
        public Keys KeyData { get; }
        public Keys Modifiers { get; }
        public int KeyValue { get; }
        public bool Control { get; }
        public bool Alt { get; }
        public bool Shift { get; }
    }
}
