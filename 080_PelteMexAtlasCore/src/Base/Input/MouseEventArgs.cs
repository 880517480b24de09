using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.AtlasCore.Base.Input
{
    /// <summary>
    /// A mouse or touch event in the coordinates of the window that receives it.
    /// </summary>
    public class MouseEventArgs : EventArgs
    {
        public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
        }

        public MouseButtons Button { get; }
        public int Clicks { get; }
        public int X { get; }
        public int Y { get; }
        public int Delta { get; }
        public Point Location => new Point(X, Y);
    }
}
