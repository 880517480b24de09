/*
 * Immutable snapshot of how an accessibility item is highlighted: state, options, type, colour,
 * outline thickness, and whether zoom applies, together with the calculator used for zoomed
 * bounds.
 */
namespace Briteza.Atlas.Types
{
    public struct BritezaAtlasAccessHighlightInfo
    {
        public BritezaAtlasAccessHighlightInfo(BritezaAtlasAccessHighlightState state, BritezaAtlasAccessHighlightOptions options,
            BritezaAtlasAccessHighlightType type, BritezaAtlasColor highlightColor, float outlineThickness, bool zoomEnabled, SafeZoomBoundsCalculator safeZoomBoundsCalculator)
        {
            State = state;
            Options = options;
            Type = type;
            Color = highlightColor;
            OutlineThickness = outlineThickness;
            ZoomEnabled = zoomEnabled;
            // May be null; the item treats a null calculator as zoom not possible.
            SafeZoomBoundsCalculator = safeZoomBoundsCalculator;
        }

        public BritezaAtlasAccessHighlightState State { get; }
        public BritezaAtlasAccessHighlightOptions Options { get; }
        public BritezaAtlasColor Color { get; }
        public BritezaAtlasAccessHighlightType Type { get; }
        public float OutlineThickness { get; }
        public bool ZoomEnabled { get; }
        public SafeZoomBoundsCalculator SafeZoomBoundsCalculator { get; }
    }
}
