using ProjectSys;

namespace PelteMex.Core
{
	/// <summary>
	/// Speaks text and audio cues and plays the sounds of a project's media cache, and holds the
	/// voice, rate and volume used for speech and for audio cues.
	/// </summary>
	public interface ISoundManager
	{
		void SpeakAudioCue(string text);
		void SpeakText(MpsMediaCacheManager mngr, string text);
		void SpeakText(MpsMediaCacheManager mngr, string text, SoundFinishedCallback finishedCallback);
		void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots);
		void ProcessAndSpeakText(MpsMediaCacheManager mngr, string text, bool expandSlots, TTSBookmarkInfo bookmarkInfo, SoundFinishedCallback finishedCallback);
		bool PlaySound(MpsMediaCacheManager mngr, string soundId);
		bool PlaySound(MpsMediaCacheManager mngr, string soundId, bool queue, SoundFinishedCallback finishedCallback);

		string TTSVoice { get; set; }
		int TTSRate { get; set; }
		int TTSVolume { get; set; }
		string AudioCueVoice { get; set; }
		int AudioCueRate { get; set; }
		int AudioCueVolume { get; set; }
	}
}
