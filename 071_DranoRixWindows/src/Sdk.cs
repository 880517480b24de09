namespace DranoRix.Windows
{
    /// <summary>
    /// An entry point for creating objects used to perform TTS.
    /// </summary>
    public static class Sdk
    {
        /// <summary>
        /// Create a voice enumerator with default settings.
        /// </summary>
        /// <returns>
        /// An object for finding available voices.
        /// </returns>
        public static ITtsEnumerator Factory()
        {
            return new DranoRix.Windows.Impl.TtsEnumerator();
        }

        /// <summary>
        /// Create a voice enumerator with specified settings.
        /// </summary>
        public static ITtsEnumerator Factory(string libraryPath, bool throwIfNotFound = true)
        {
            return new DranoRix.Windows.Impl.TtsEnumerator(libraryPath, throwIfNotFound);
        }
    }
}
