/*
 * Carries the one character a key press produced; it cannot change after construction.
 */
using System;

namespace PelteMex.AtlasCore.Base.Input
{
    public class KeyPressEventArgs : EventArgs
    {
        public KeyPressEventArgs(char keyChar)
        {
            KeyChar = keyChar;
        }

        public char KeyChar { get; }
    }
}
