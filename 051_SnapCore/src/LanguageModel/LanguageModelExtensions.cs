/*
 * Extension helpers on a language model for comparing, inspecting and copying word tokens. The
 * AreBound overloads form a chain: the mask overload calls the out overload, which guards against
 * null tokens and asks the model for the binding. Line-break detection reads whitespace
 * attachments, and DeepCopy rebuilds a token through the model, then copies each attachment.
 */
using System;
using System.Linq;
using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    public static class LanguageModelExtensions 
    {
        public static bool AreBound(this ILanguageModel model, IWordToken token1, IWordToken token2)
        {
            return model.AreBound(token1, token2, out _);
        }
        
        public static bool AreBound(this ILanguageModel model, IWordToken token1, IWordToken token2, out TokenBinding binding)
        {
            // Binding is set before the null check so callers get None when either token is
            // missing.
            binding = TokenBinding.None;
            if (token1 == null || token2 == null)
            {
                return false;
            }

            binding = model.GetBinding(token1, token2);
            return binding != TokenBinding.None;
        }

        public static bool AreBound(this ILanguageModel model, IWordToken token1, IWordToken token2, TokenBinding tokenBindingMask)
        {
            if (!model.AreBound(token1, token2, out var b))
            {
                return false;
            }

            // A mask with every bit set accepts any binding the model reports; any other mask
            // needs at least one shared bit.
            if (tokenBindingMask == (TokenBinding) (-1))
            {
                return true;
            }

            return (b & tokenBindingMask) != 0;
        }

        public static bool AreSeparatedWithLineBreaks(this ILanguageModel languageModel, IWordToken token1, IWordToken token2)
        {
            if (token1 == null || token2 == null)
            {
                return false;
            }

            // A line break on either side of the gap counts: trailing whitespace of the first
            // token or leading whitespace of the second.
            if (token1.GetWhitespace(WhitespaceEdge.Trailing).OfType<LineBreak>().Any())
            {
                return true;
            }

            if (token2.GetWhitespace(WhitespaceEdge.Leading).OfType<LineBreak>().Any())
            {
                return true;
            }

            return false;
        }

        public static string ReplaceWords(this ILanguageModel languageModel, string text, Func<IWordReplacerContext, string> getReplacementWord)
        {
            // Null, empty or whitespace-only text comes back unchanged without being tokenized.
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            var sentences = languageModel.SentenceTokenize(text).Select(tokens =>
            {
                // Sentences are built with autoCapitalize: false.
                return new SentenceToken(languageModel, tokens, autoCapitalize: false);
            }).ToList();
            var replacer = WordReplacementTokenSequence.Factory(sentences, getReplacementWord);
            return replacer.Text;
        }

        public static IWordToken DeepCopy(this ILanguageModel languageModel, IWordToken token)
        {
            var result = languageModel.FactoryWordToken(token);
            // Each attachment is added as a fresh copy, so the two tokens share no attachment
            // objects.
            foreach (var attachment in token.GetAttachments())
            {
                result.AddAttachment(attachment.DeepCopy());
            }
            return result;
        }
    }
}
