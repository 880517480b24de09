namespace PelteMex.Core
{
	/// <summary>
	/// The player behind one video atom: loads media by uri and plays, pauses, seeks and sets the
	/// volume of it. Commands return false (or 0) when the player cannot carry them out.
	/// </summary>
	public interface IVideoPlayerCommander
	{
		event MediaPlayerEventHandler ItemLoaded;
		event MediaPlayerEventHandler ItemCompleted;

		/// <summary>
		/// The uri last loaded; empty or null when nothing is loaded.
		/// </summary>
		string CurrentUri { get; }
		bool Repeat { get; set; }
		bool Muted { get; }

		bool Preload(string mediaFileUri, bool repeat);
		bool Unload();
		bool Play();
		bool Pause();
		bool Stop();
		bool Restart();
		bool JumpForward();
		bool JumpReverse();
		long GetPosition();
		long GetDuration();
		bool SetPosition(long pos);
		PlayerState GetState();
		IPlayerStatus GetPlayerStatus();
		bool AudioMute(bool bMute);
		bool VolumeUp();
		bool VolumeDown();
		bool AudioVol(int vol);
		int GetVolume();
	}
}
