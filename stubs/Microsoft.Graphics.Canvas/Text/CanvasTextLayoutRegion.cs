// Win2D stand-in (renderer not rebuilt): the area of a run of characters in a text layout.
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.Text
{
    public struct CanvasTextLayoutRegion
    {
        public int CharacterIndex;
        public int CharacterCount;
        public Rect LayoutBounds;
    }
}
