namespace PelteMex.Core
{
	/// <summary>
	/// One read of a video player's status, as a renderer reports it.
	/// </summary>
	public class PlayerStatus : IPlayerStatus
	{
		public PlayerState PlayerState { get; set; }
		public int Volume { get; set; }
		public long Duration { get; set; }
		public long Position { get; set; }
		public bool Muted { get; set; }
		public bool Repeat { get; set; }
		public string PlaybackUri { get; set; }
	}
}
