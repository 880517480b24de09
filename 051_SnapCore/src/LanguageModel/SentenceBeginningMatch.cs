namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Result of <see cref="SentenceBeginningMatcher.Match"/>.
    /// </summary>
    public struct SentenceBeginningMatch
    {
        public SentenceBeginningMatch(bool success, int length)
        {
            Success = success;
            Length = length;
        }

        /// <summary>
        /// Set when the text begins with a complete sentence.
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Code points from the start of the text to the end of that sentence; 0 without a match.
        /// </summary>
        public int Length { get; }
    }
}
