/*
 * Player states None (0), Playing, Paused and Stopped; the commander maps each one to the
 * PlayerState of the same name.
 */
namespace Briteza.Atlas.Interfaces
{
	public enum BritezaAtlasVideoPlayerState
	{
		None = 0,
		Playing,
		Paused,
		Stopped
	}
}
