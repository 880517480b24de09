/*
 * Two accessibility states: Active (0) and Inactive.
 */
namespace Briteza.Atlas.Types
{
	public enum BritezaAtlasAccessibilityState
	{
		Active = 0,
		Inactive
	}
}
