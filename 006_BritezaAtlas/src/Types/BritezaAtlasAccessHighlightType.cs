/*
 * Access highlight kinds None (0), Outline, Overlay and Invert.
 */
namespace Briteza.Atlas.Types
{
	public enum BritezaAtlasAccessHighlightType
	{
		None = 0,
		Outline,
		Overlay,
		Invert
	}
}
