namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Something attached to a word token (whitespace, format, audio...); see
    /// WordTokenExtensions.AddAttachment.
    /// </summary>
    public interface ITokenAttachment
    {
    }
}
