namespace Snap.Core.Locale
{
    /// <summary>
    /// The string tables a localization key can name.
    /// </summary>
    public enum LocalizerType
    {
        Strings
    }
}
