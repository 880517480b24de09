namespace PelteMex.Core
{
	/// <summary>
	/// The state of a video player. Running is the engine's name for Playing: both stand for the
	/// same state.
	/// </summary>
	public enum PlayerState
	{
		None = 0,
		Playing,
		Paused,
		Stopped,
		Running = Playing
	}
}
