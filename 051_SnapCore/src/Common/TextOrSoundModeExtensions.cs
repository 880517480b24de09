namespace Snap.Core.Common
{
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
}
