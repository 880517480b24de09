using System.Collections.Generic;
using Briteza.DataStructures;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Text with formatting attributes over ranges of it (AttributedString, the message window's sentences).
    /// </summary>
    public interface IAttributedText
    {
        string Text { get; }

        IReadOnlyCollection<(TextAttribute Attribute, BritezaRange<int> Range)> GetTextRangesForAttributes(TextAttribute attributes);
    }
}
