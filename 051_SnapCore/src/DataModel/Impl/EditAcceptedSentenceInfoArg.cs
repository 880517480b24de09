using Snap.Core.LanguageModel;

namespace Snap.Core.DataModel.Impl
{
    /// <summary>
    /// An accepted, edited sentence to insert into the message window with its text attributes.
    /// </summary>
    internal sealed class EditAcceptedSentenceInfoArg
    {
        public SentenceTokenSequence SentenceField { get; set; }
    }
}
