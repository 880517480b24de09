/*
 * A canvas tool that either flood-fills the spot under the cursor with the editor's current color
 * or, while eye-dropper mode is on, samples the pixel under the cursor and on release makes it the
 * current color. Press and move refresh the sampled color only while the cursor maps onto the
 * canvas. The release picks between the two actions using the EyeDropperActive flag.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Tools
{
    public class FillTool : EditorTool
    {
        private BritezaColor _colorUnderMouse;
        private bool _eyeDropperActive;

        /// <summary>
        /// Fixed offset handed to SetCursorImage together with the cursor image in SetCursor.
        /// </summary>
        private static readonly SKPoint _cursorOffset = new SKPoint(0, 40);

        public FillTool(Editor editor)
            : base(editor)
        {
        }

        public override EditorToolType ToolType => EditorToolType.Fill;
        public override bool HasCursor => true;

        public BritezaColor ColorUnderMouse
        {
            get => _colorUnderMouse;
            set
            {
                // Change notifications fire only when the value actually differs, so repeated
                // samples of the same color raise nothing.
                if (value != _colorUnderMouse)
                {
                    _colorUnderMouse = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool EyeDropperActive
        {
            get => _eyeDropperActive;
            set
            {
                if (_eyeDropperActive != value)
                {
                    _eyeDropperActive = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public override bool OnPrimaryMouseDown(SKPoint point)
        {
            base.OnPrimaryMouseDown(point);
            // A press that lands off the canvas turns cursor drawing off and returns false, so no
            // color is sampled for it.
            if (!_editor.CanvasHitTest(ViewportPointToCanvasPoint(CurrentCursorPosition)))
            {
                CanDrawCursor = false;
                return false;
            }

            UpdateEyeDropper();
            return true;
        }

        public override bool OnPrimaryMouseMove(SKPoint point)
        {
            base.OnPrimaryMouseMove(point);
            if (!_editor.CanvasHitTest(ViewportPointToCanvasPoint(CurrentCursorPosition)))
            {
                return false;
            }

            UpdateEyeDropper();
            // Returns false even after updating the sampled color.
            return false;
        }

        public override bool OnPrimaryMouseUp(SKPoint point)
        {
            base.OnPrimaryMouseUp(point);
            // The release hit-tests PreviousCursorPosition as left by the base handler, and
            // returns false when it falls off the canvas.
            if (!_editor.CanvasHitTest(ViewportPointToCanvasPoint(PreviousCursorPosition)))
            {
                return false;
            }

            if (_eyeDropperActive)
            {
                HandleEyeDropper(ColorUnderMouse);
            }
            else
            {
                HandleFloodFill(_editor.CurrentColor);
            }

            return true;
        }

        public void SetCursor(IBritezaImage image)
        {
            SetCursorImage(image, CursorSize, _cursorOffset);
        }


        private void HandleFloodFill(BritezaColor color)
        {
            // A null or fully transparent color ends the fill before SaveState, so no state is
            // recorded for it.
            if (color == null || color.A == 0)
            {
                return;
            }

            _editor.SaveState();
            _editor.FloodFill(ViewportPointToCanvasPoint(CurrentCursorPosition), color);
        }
        
        private void UpdateEyeDropper()
        {
            if (!_eyeDropperActive)
            {
                return;
            }

            // Samples the canvas pixel under the cursor and converts it to a BritezaColor for
            // ColorUnderMouse.
            var color = _editor
                .GetPixelAt(ViewportPointToCanvasPoint(CurrentCursorPosition))
                .ToBritezaColor();
            ColorUnderMouse = color;
        }

        private void HandleEyeDropper(BritezaColor color)
        {
            // The mode is switched off on every release, even when the sampled color is then
            // rejected as null or transparent.
            EyeDropperActive = false;
            if (color == null || color.A == 0)
            {
                return;
            }

            _editor.CurrentColor = color;
        }
    }
}
