/*
 * Signature of the video player's opened, completed and failed events, passing the player and a
 * message.
 */
namespace Briteza.Atlas.Interfaces
{
	public delegate void VideoPlayerEventHandler(IBritezaAtlasVideoPlayer player, string message);
}
