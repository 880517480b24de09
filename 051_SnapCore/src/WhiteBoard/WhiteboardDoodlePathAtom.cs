/*
 * Wraps one doodle stroke as an atom that draws its path with its paint. Path and Paint raise a
 * change only when a different object is assigned. Disposing the atom disposes both, so it owns
 * them once constructed.
 */
using System;
using SkiaSharp;
using Snap.Core.EntityModel;

namespace Snap.Core.WhiteBoard
{
    public class WhiteboardDoodlePathAtom : WhiteboardAtom
    {
        private SKPath path;
        private SKPaint paint;

        public WhiteboardDoodlePathAtom(IWhiteboardEditor editor, WhiteboardDoodlePath doodlePath) : base(editor)
        {
            // Strokes are excluded from hit testing.
            HitTestVisible = false;
            this.Path = doodlePath.Path;
            this.Paint = doodlePath.Paint;
        }

        public SKPath Path
        {
            get { return path; }
            set
            {
                if(Object.Equals(path,value)) return;
                path = value;
                OnPropertyChanged("Path");
            }

        }
        public SKPaint Paint
        {
            get { return paint; }
            set
            {
                if (Object.Equals(paint, value)) return;
                paint = value;
                OnPropertyChanged("Paint");
            }

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposing)
            {
                return;
            }

            // The setters run here, so clearing raises Path and Paint change notifications.
            Path?.Dispose();
            Path = null;
            Paint?.Dispose();
            Paint = null;
        }
        
        protected override void OnDraw(SKCanvas canvas, bool preview = false)
        {
            base.OnDraw(canvas, preview);
            // The stroke is drawn after the base drawing, in whatever coordinates the canvas
            // holds.
            canvas.DrawPath(Path, Paint); 

        }
    }
}
