/*
 * Range highlight looks FillColor (0), OutlineColor, Invert and TextColor, used by
 * TextHighlightStyle1 and TextHighlightStyle2.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasTTSRangeHighlightType
	{
		FillColor = 0,
		OutlineColor,
		Invert,
		TextColor
	}
}
