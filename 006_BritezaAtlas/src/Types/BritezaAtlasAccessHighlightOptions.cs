/*
 * Flag set: Activatable (1) and Featured (2) can combine, so 3 means both.
 */
using System;

namespace Briteza.Atlas.Types
{
	[Flags]
	public enum BritezaAtlasAccessHighlightOptions
	{
		None = 0,
		Activatable = 1,
		Featured = 2
	}
}
