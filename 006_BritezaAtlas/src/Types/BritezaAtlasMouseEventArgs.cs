using System;

namespace Briteza.Atlas.Types
{
    /// <summary>
    /// Platform-neutral mouse input. ToPelteMexMouseEventArgs converts it for the atom layer flag by
    /// flag.
    /// </summary>
    public class BritezaAtlasMouseEventArgs : EventArgs
    {
        public BritezaAtlasMouseEventArgs(BritezaAtlasMouseButtons button, int clicks, int x, int y, int delta)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
        }

        public BritezaAtlasMouseButtons Button { get; }
        public int Clicks { get; }
        public int X { get; }
        public int Y { get; }
        public int Delta { get; }
    }
}
