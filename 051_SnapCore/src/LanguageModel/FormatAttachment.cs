using Briteza.DataStructures;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Represents an format change for a section of text.
    /// </summary>
    public class FormatAttachment : ITokenAttachment
    {
        /// <summary>
        /// Creates a new instance of a format attachment for the given section of text.
        /// </summary>
        /// <param name="range">
        /// The range to which the attributes should be applied.
        /// Null means the entire TextToken.
        /// </param>
        /// <param name="attributes">The text attributes to apply.</param>
        public FormatAttachment(BritezaRange<int>? range, TextAttribute attributes)
        {
            // Both properties stay settable after construction, so the formatted range and
            // attributes can be changed later. Setting Range back to null widens the formatting to
            // the whole token.
            Range = range;
            Attributes = attributes;
        }

        /// <summary>
        /// The range to which the attributes should be applied.
        /// Null means the entire TextToken.
        /// </summary>
        public BritezaRange<int>? Range { get; set; }
        
        /// <summary>
        /// The text attributes to apply.
        /// </summary>
        public TextAttribute Attributes { get; set; }
    }
}
