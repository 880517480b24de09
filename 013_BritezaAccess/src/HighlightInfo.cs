/*
 * Immutable description of an item's highlight: its state, its options and an optional countdown
 * timing.
 */
namespace Briteza.Access
{
	public struct HighlightInfo
	{
		public HighlightInfo(HighlightState state, HighlightOptions options = HighlightOptions.None, HighlightTiming? timing = null)
		{
			State = state;
			Options = options;
			Timing = timing;
		}

		public HighlightState State { get; }

		public HighlightOptions Options { get; }

		public HighlightTiming? Timing { get; }
	}
}
