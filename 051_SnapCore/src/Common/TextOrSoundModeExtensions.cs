namespace Snap.Core.Common
{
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
}
