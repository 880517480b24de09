/*
 * Holds string constants naming tracked events, each equal to its own field name.
 */
namespace Snap.Core.EventTracking
{
	public static class EventNames
	{
		public static readonly string ButtonActivated = nameof(ButtonActivated);
	}
}
