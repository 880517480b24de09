using System;
using PelteMex.Atom;

namespace PelteMex.AtlasCore.Base.Input
{
    /// <summary>
    /// A drag over or onto a window, in that window's coordinates. Effect is set by the receiver.
    /// </summary>
    public class DragEventArgs : EventArgs
    {
        public DragEventArgs(IDataObjectHelper data, int keyState, int x, int y, DragDropEffects allowedEffect, DragDropEffects effect)
        {
            Data = data;
            KeyState = keyState;
            X = x;
            Y = y;
            AllowedEffect = allowedEffect;
            Effect = effect;
        }

        public IDataObjectHelper Data { get; }
        public int KeyState { get; }
        public int X { get; }
        public int Y { get; }
        public DragDropEffects AllowedEffect { get; }
        public DragDropEffects Effect { get; set; }
    }
}
