namespace Snap.Core.Common
{
<<<<<<< HEAD
    public static class TextOrSoundModeExtensions
    {
        /// <summary>
        /// Whether the mode holds a recording rather than text. NoSound (text entry) and
        /// EditingDisabled (fixed text) are the text modes; every other mode is a sound mode.
        /// </summary>
        public static bool HasSound(this TextOrSoundMode mode)
        {
            return mode != TextOrSoundMode.NoSound && mode != TextOrSoundMode.EditingDisabled;
        }

        /// <summary>
        /// Reduces a mode to its core mode: NoSound for the text modes and Sound for the sound
        /// modes, so that playback and editing states of the same content compare equal.
        /// </summary>
        public static TextOrSoundMode ToCoreModes(this TextOrSoundMode mode)
        {
            return mode.HasSound() ? TextOrSoundMode.Sound : TextOrSoundMode.NoSound;
        }
    }
=======
	/// <summary>
	/// Extension methods for text or sound modes.
	/// </summary>
	public static class TextOrSoundModeExtensions
	{
		/// <summary>
		/// A recorded sound, whether stopped, playing or paused, counts as sound.
		/// </summary>
		public static bool HasSound(this TextOrSoundMode mode)
		{
			return mode == TextOrSoundMode.Sound || mode == TextOrSoundMode.Playing || mode == TextOrSoundMode.Paused;
		}

		/// <summary>
		/// Folds the playback states into Sound and the text input without text into NoSound, so
		/// modes that differ only in their editing or playback state compare equal.
		/// </summary>
		public static TextOrSoundMode ToCoreModes(this TextOrSoundMode mode)
		{
			switch (mode)
			{
				case TextOrSoundMode.Playing:
				case TextOrSoundMode.Paused:
					return TextOrSoundMode.Sound;
				case TextOrSoundMode.NoSoundNoText:
					return TextOrSoundMode.NoSound;
				default:
					return mode;
			}
		}
	}
>>>>>>> wt-cmd
}
