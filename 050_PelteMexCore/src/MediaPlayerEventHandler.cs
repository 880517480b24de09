namespace PelteMex.Core
{
	/// <summary>
	/// Raised by a video player for the media it has loaded or finished playing.
	/// </summary>
	public delegate void MediaPlayerEventHandler(IVideoPlayerCommander player, string mediaFileId);
}
