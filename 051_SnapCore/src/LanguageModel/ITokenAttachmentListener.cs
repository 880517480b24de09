using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Told when an attachment of a token it listens to is added or removed.
    /// </summary>
    public interface ITokenAttachmentListener
    {
        void OnAttachmentUpdated(IToken token, AttachmentOperation operation, ITokenAttachment attachment);
    }
}
