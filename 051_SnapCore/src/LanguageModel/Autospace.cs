namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// A token which represents a space character.
    /// This adds autospace at the end of a button.
    /// </summary>
    public class Autospace : Whitespace
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Autospace"/> class.
        /// </summary>
        public Autospace() : base(WhitespaceEdge.Trailing)
        {
        }
    }
}
