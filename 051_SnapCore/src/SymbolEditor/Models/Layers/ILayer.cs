/*
 * Declares how a layer reorders its elements, finds the element or color under a point, and tests
 * whether a point falls inside it.
 */
using Snap.Core.SymbolEditor.Models.Elements;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Layers
{
    public interface ILayer
    {
        bool CanMoveElementForward(Element element);

        bool CanMoveElementBackward(Element element);

        void MoveElementForward(Element element);

        void MoveElementBackward(Element element);

        Element HitTest(SKPoint point, bool includeTransparent);

        bool ContainsPoint(SKPoint point);

        SKColor GetPixelAt(SKPoint point);
    }
}
