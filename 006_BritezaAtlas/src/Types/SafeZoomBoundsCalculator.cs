/*
 * Takes bounding and item rectangles, returns a rectangle, and outputs a scale through safeScale.
 */
namespace Briteza.Atlas.Types
{
	public delegate BritezaAtlasRect SafeZoomBoundsCalculator(BritezaAtlasRect boundingRect, BritezaAtlasRect itemRect, out float safeScale);
}
