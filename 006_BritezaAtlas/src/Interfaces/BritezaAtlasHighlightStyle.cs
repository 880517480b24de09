/*
 * Lists the highlight styles: None (0), Outline, Invert, Overlay and Zoom.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasHighlightStyle
	{
		None = 0,
		Outline,
		Invert,
		Overlay,
		Zoom
	}
}
