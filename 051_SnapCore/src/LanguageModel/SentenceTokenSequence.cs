using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;


namespace Snap.Core.LanguageModel
{
public class SentenceTokenSequence : MultilingualTokenSequence<SentenceToken>
{
        /// <summary>
        /// `OnUpdate` fires once per public append; the private `DoAppend` overloads never notify.
        /// </summary>
        public void Append(IEnumerable<IWordToken> wordTokens, ILanguageModel languageModel, bool autoCapitalize = true)
        {
            DoAppend(wordTokens, languageModel, autoCapitalize);
            OnUpdate();
        }

        public void Append(IWordToken wordToken, ILanguageModel languageModel, bool autoCapitalize = true)
        {
            DoAppend(wordToken, languageModel, autoCapitalize);
            OnUpdate();
        }

        private void DoAppend(IWordToken wordToken, ILanguageModel languageModel, bool autoCapitalize = true)
        {
            var lastSentence = this.LastOrDefault();
            // A new sentence starts when the sequence is empty or the language changes, so a
            // sentence never mixes models.
            if (lastSentence == null || lastSentence.LanguageModel != languageModel)
            {
                DoAppend(new SentenceToken(languageModel, wordToken.AsEnumerable(), autoCapitalize));
                return;
            }
            // When the model reports the sentence complete for this word, the word opens a new
            // sentence instead.
            if (languageModel.IsCompleteSentence(lastSentence, wordToken))
            {
                DoAppend(new SentenceToken(languageModel, wordToken.AsEnumerable(), autoCapitalize));
                return;
            }
            // The last sentence is taken out, extended and re-appended, so it stays the final
            // element.
            DoRemoveLast(1);
            if (lastSentence.Count == 0 && autoCapitalize)
                languageModel.InflectWordTokenForStartOfSentence(wordToken);
            lastSentence.Append(wordToken);
            DoAppend(lastSentence);
        }

        private void DoAppend(IEnumerable<IWordToken> wordTokens, ILanguageModel languageModel, bool autoCapitalize = true)
        {
            var lastSentence = this.LastOrDefault();
            // A fresh sentence is not in the sequence yet, so nothing is removed; otherwise the
            // last sentence is pulled out to be refilled.
            if (lastSentence == null || lastSentence.LanguageModel != languageModel)
                lastSentence = new SentenceToken(languageModel);
            else
                DoRemoveLast(1);
            foreach (var wordToken in wordTokens)
            {
                if (languageModel.IsCompleteSentence(lastSentence, wordToken))
                {
                    DoAppend(lastSentence);
                    lastSentence = new SentenceToken(languageModel);
                }
                if (lastSentence.Count == 0 && autoCapitalize)
                    languageModel.InflectWordTokenForStartOfSentence(wordToken);
                lastSentence.Append(wordToken);
            }
            // An empty sentence is never appended, so empty input adds nothing here.
            if (lastSentence.Count != 0)
                DoAppend(lastSentence);
        }
    }
}
