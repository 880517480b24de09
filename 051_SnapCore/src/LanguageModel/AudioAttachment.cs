using Snap.Core.Common;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Represents the play sound token.
    /// </summary>
    public class AudioAttachment : ITokenAttachment
    {
        /// <summary>
        /// Creates the audio token.
        /// </summary>
        /// <param name="value">Input audio object.</param>
        /// <param name="position">The position of the token.</param>
        public AudioAttachment(IBritezaSound value, AudioAttachmentPosition position)
        {
            // Both values are stored as given and cannot change afterwards. A null sound is kept
            // as null rather than rejected.
            Value = value;
            Position = position;
        }

        /// <summary>
        /// The sound of the token.
        /// </summary>
        public IBritezaSound Value { get; }

        /// <summary>
        /// Gets the position of the token.
        /// </summary>
        public AudioAttachmentPosition Position { get; }
    }
}
