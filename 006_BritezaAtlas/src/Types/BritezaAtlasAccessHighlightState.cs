/*
 * Access highlight states None (0), Secondary, Primary and Primed.
 */
namespace Briteza.Atlas.Types
{
	public enum BritezaAtlasAccessHighlightState
	{
		None = 0,
		Secondary,
		Primary,
		Primed
	}
}
