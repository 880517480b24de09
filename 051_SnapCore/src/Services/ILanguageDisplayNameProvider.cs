namespace Snap.Core.Services
{
    /// <summary>
    /// Takes two languages because one target language can have different names depending on the
    /// language the name is shown in.
    /// </summary>
    public interface ILanguageDisplayNameProvider
    {
        /// <summary>
        /// Returns a display name (e.g. "French") for the specified target language. 
        /// </summary>
        /// <param name="targetLanguage">Target language to get a display name for.</param>
        /// <param name="displayLanguage">Language that the display name should be in.</param>
        string GetDisplayNameForTargetLanguage(string targetLanguage, string displayLanguage);
    }
}
