// Win2D stand-in (renderer not rebuilt): receives the runs of a text layout.
using System.Numerics;

namespace Microsoft.Graphics.Canvas.Text
{
    public interface ICanvasTextRenderer
    {
        float Dpi { get; }

        bool PixelSnappingDisabled { get; }

        Matrix3x2 Transform { get; }

        void DrawGlyphRun(Vector2 point, CanvasFontFace fontFace, float fontSize, CanvasGlyph[] glyphs, bool isSideways,
            uint bidiLevel, object brush, CanvasTextMeasuringMode measuringMode, string localeName, string textString,
            int[] clusterMapIndices, uint characterIndex, CanvasGlyphOrientation glyphOrientation);

        void DrawStrikethrough(Vector2 point, float strikethroughWidth, float strikethroughThickness, float strikethroughOffset,
            CanvasTextDirection textDirection, object brush, CanvasTextMeasuringMode textMeasuringMode, string localeName,
            CanvasGlyphOrientation glyphOrientation);

        void DrawUnderline(Vector2 point, float underlineWidth, float underlineThickness, float underlineOffset, float runHeight,
            CanvasTextDirection textDirection, object brush, CanvasTextMeasuringMode textMeasuringMode, string localeName,
            CanvasGlyphOrientation glyphOrientation);

        void DrawInlineObject(Vector2 point, ICanvasTextInlineObject inlineObject, bool isSideways, bool isRightToLeft,
            object brush, CanvasGlyphOrientation glyphOrientation);
    }
}
