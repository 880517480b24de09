namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// What happened to a token's attachment, as told to an ITokenAttachmentListener.
    /// </summary>
    public enum AttachmentOperation
    {
        Add,
        Remove
    }
}
