using System;
using SkiaSharp;
using Snap.Core.SymbolEditor.Models;
using Snap.Core.SymbolEditor.Models.Layers;
using Snap.Core.Services;
using Snap.Core.SymbolEditor.Models.Tools;

namespace Snap.Core.SymbolEditor
{
    /// <summary>
    /// Important information about a mouse button up or mouse button down event.
    /// </summary>
    public class EditorMouseEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the information for a mouse event.
        /// </summary>
        /// <param name="button">The button to the mouse event.</param>
        /// <param name="x">The x-axis position to the mouse event.</param>
        /// <param name="y">The y-axis position to the mouse event.</param>
        /// <param name="modifier">The modifier for the mouse event.</param>
        public EditorMouseEventArgs(EditorMouseButtons button, int x, int y, KeyModifier modifier)
        {
            // Values are stored as given with no range check, so X and Y may be negative or lie
            // outside the view. The properties are get-only, so an instance never changes after it
            // is built.
            Button = button;
            X = x;
            Y = y;
            Modifier = modifier;
        }

        #region properties

        /// <summary>
        /// Button for the mouse event.
        /// </summary>
        public EditorMouseButtons Button { get; }

        /// <summary>
        /// X axis for the mouse event.
        /// </summary>
        public int X { get; }

        /// <summary>
        /// Y axis for the mouse event.
        /// </summary>
        public int Y { get; }

        /// <summary>
        /// The modifier for the mouse event.
        /// </summary>
        public KeyModifier Modifier { get; }

        #endregion
    }
}
