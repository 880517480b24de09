namespace PelteMex.Core
{
	/// <summary>
	/// What a video player reports in one read: its state, volume, times, mute and repeat settings
	/// and the media it plays.
	/// </summary>
	public interface IPlayerStatus
	{
		PlayerState PlayerState { get; }
		int Volume { get; }
		long Duration { get; }
		long Position { get; }
		bool Muted { get; }
		bool Repeat { get; }
		string PlaybackUri { get; }
	}
}
