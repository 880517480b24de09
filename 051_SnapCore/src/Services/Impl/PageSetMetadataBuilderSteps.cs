namespace Snap.Core.Services.Impl
{
    /// <summary>
    /// Builder step that requires the display name.
    /// </summary>
    internal interface IRequiresDisplayName
    {
        /// <summary>
        /// Each step returns the next interface, so calls must go DisplayName, optional
        /// FullDisplayName, then Languages.
        /// </summary>
        IAcceptsFullDisplayName DisplayName(string key);
    }

    /// <summary>
    /// Builder step that optionally accepts the full display name.
    /// </summary>
    internal interface IAcceptsFullDisplayName : IRequiresLanguages
    {
        /// <summary>
        /// Skippable, since this interface inherits Languages.
        /// </summary>
        IRequiresLanguages FullDisplayName(string key);
    }

    /// <summary>
    /// Builder step that requires the languages.
    /// </summary>
    internal interface IRequiresLanguages
    {
        PageSetMetadataBuilder Languages(params string[] codes);
    }
}
