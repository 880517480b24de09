/*
 * Marker shape whose only content is its DragSourceBlink type; it holds nothing to dispose.
 */
using PelteMex.Atom;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasDragSourceBlinkShape : IDrawShape
    {
        public ShapeDrawType Type => ShapeDrawType.DragSourceBlink;
        public void Dispose()
        {
        }
    }
}
