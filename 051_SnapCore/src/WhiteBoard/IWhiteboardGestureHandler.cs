/*
 * Receives notifications that a gesture began and ended, plus translation, scale about a centroid
 * point, and a rotation angle.
 */
using SkiaSharp;

namespace Snap.Core.WhiteBoard
{
    public interface IWhiteboardGestureHandler
    {
        void OnGestureBegan();

        void OnGestureTranslate(SKPoint translation);

        void OnGestureScale(SKPoint scale, SKPoint centroidPt);

        void OnGestureRotate(float angle);

        void OnGestureEnded();
    }
}
