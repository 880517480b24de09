// Win2D stand-in (renderer not rebuilt): an object laid out inline with text.
using System.Numerics;
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.Text
{
    public interface ICanvasTextInlineObject
    {
        Size Size { get; }

        float Baseline { get; }

        bool SupportsSideways { get; }

        Rect DrawBounds { get; }

        CanvasLineBreakCondition BreakBefore { get; }

        CanvasLineBreakCondition BreakAfter { get; }

        void Draw(ICanvasTextRenderer textRenderer, Vector2 point, bool isSideways, bool isRightToLeft, object brush);
    }
}
