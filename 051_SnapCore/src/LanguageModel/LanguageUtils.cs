using System.Collections.Generic;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Text attributes that follow from a language model and from the grammar forms the message
    /// window applies to inserted text.
    /// </summary>
    public static class LanguageUtils
    {
        /// <summary>
        /// The grammar forms applied to inserted text: a sentence it starts gets a capital.
        /// </summary>
        public static IReadOnlyList<TextAttribute> GrammarForms { get; } = new[] { TextAttribute.Autocapitalize };

        /// <summary>
        /// Text of the neutral (symbol-only) model is non-linguistic over its whole length (a range
        /// longer than any text); text of any other model carries no attribute of its own.
        /// </summary>
        public static IReadOnlyCollection<(TextAttribute Attribute, BritezaRange<int> Range)> GetAttributesForLanugageModel(ILanguageModel languageModel)
        {
            return languageModel is NeutralLanguageModel
                ? new[] { (TextAttribute.NonLinguistic, new BritezaRange<int>(0, int.MaxValue / 2)) }
                : new (TextAttribute, BritezaRange<int>)[0];
        }

        extension(TextAttribute)
        {
            /// <summary>
            /// The single attributes a grammar form consists of.
            /// </summary>
            public static IEnumerable<TextAttribute> ForGrammarForm(TextAttribute grammarForm)
            {
                foreach (var attribute in new[] { TextAttribute.Autocapitalize, TextAttribute.NonLinguistic })
                {
                    if (grammarForm.HasFlag(attribute))
                    {
                        yield return attribute;
                    }
                }
            }
        }
    }
}
