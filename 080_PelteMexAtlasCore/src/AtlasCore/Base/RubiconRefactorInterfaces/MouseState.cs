/*
 * Static fields hold the host's position and button getters, and each read of Position or
 * MouseButtons calls whichever getter is stored at that moment, so a later Set call changes the
 * source for every reader.
 */
using System;
using System.Drawing;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace AtlasCore.Base.RubiconRefactorInterfaces
{
    /// <summary>
    /// The mouse position and buttons now, read through the getters the host registers.
    /// </summary>
    public static class MouseState
    {
        private static Func<Point> _positionGetter;
        private static Func<MouseButtons> _buttonsGetter;

        public static void SetMousePositionGetter(Func<Point> getter)
        {
            _positionGetter = getter;
        }

        public static void SetMouseButtonsGetter(Func<MouseButtons> getter)
        {
            _buttonsGetter = getter;
        }

        /// <summary>
        /// Until a position getter is set, reads give Point.Empty, the origin (0,0).
        /// </summary>
        public static Point Position => _positionGetter?.Invoke() ?? Point.Empty;

        public static MouseButtons MouseButtons => _buttonsGetter?.Invoke() ?? MouseButtons.None;
    }
}
