using Snap.Core.EntityModel;
using Snap.Core.Services;

namespace Snap.Core.Storage
{
	public static class IUserExtensions
	{
		/// <summary>
		/// Get the voice's volume.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="audioFeedback"></param>
		/// <returns></returns>
		public static float GetVolume(this IUser user, bool audioFeedback)
		{
			return GetVolume(user, audioFeedback, null);
		}

		/// <summary>
		/// Get the voice's volume.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="audioFeedback"></param>
		/// <param name="language"></param>
		/// <returns></returns>
		public static float GetVolume(this IUser user, bool audioFeedback, string language)
		{
			return GetVolume(user, audioFeedback, language, null);
		}

		/// <summary>
		/// Get the voice's volume.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="voice"></param>
		/// <returns></returns>
		public static float GetVolume(this IUser user, Voice voice)
		{
			// A null voice gives full volume. A voice with an access method is treated as audio
			// feedback.
			return voice == null ? 1f : GetVolume(user, voice.AccessMethod != null, null, voice);
		}

		/// <summary>
		/// Get the volume from the user and voice. If voice volume is set return that,
		/// if not get the volume from the user.
		/// </summary>
		/// <param name="user"></param>
		/// <param name="audioFeedback"></param>
		/// <param name="language"></param>
		/// <param name="voice"></param>
		/// <returns></returns>
		private static float GetVolume(IUser user, bool audioFeedback, string language, Voice voice)
		{
			// Default is full volume.
			if (user == null)
				return voice?.Volume ?? 1f;

			// Volume linked to the voice.
			if (voice?.Volume != null)
				return voice.Volume.Value;

			// Look up via user.
			voice = (audioFeedback ? user.AudioFeedbackVoices : user.SpeechVoices)[language];
			// Lookup order is the given voice, then the user's voice for the language, then
			// settings. Because the mute check comes later, a feedback voice with volume 0.4
			// returns 0.4 even when feedback is muted. Speech with no voice volume falls back to
			// 1.
			if (voice?.Volume != null)
				return voice.Volume.Value;

			// If we end up here with audioFeedback, set the volume from the user,
			// but if muted the volume will be zero.
			if (audioFeedback && user.Settings.MuteAudioFeedback)
				return 0;

			// Finally.
			return audioFeedback ? user.Settings.GetAudioFeedbackVolume() : 1;
		}
	}
}
