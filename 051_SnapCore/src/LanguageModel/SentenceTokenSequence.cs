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

        /// <summary>
        /// The whitespace at a code-point index of Text and the word that carries it, or null where
        /// no word's whitespace is.
        /// </summary>
        public System.Tuple<IWhitespace, IWordToken> GetWhitespaceAndPreceedingTokenAtIndex(int characterIndex)
        {
            var whitespace = GetWhitespaceAtIndex(characterIndex);
            var token = whitespace == null
                ? null
                : this.SelectMany(s => s).FirstOrDefault(w => w.GetWhitespace(whitespace.Edge).Contains(whitespace));
            return token == null ? null : new System.Tuple<IWhitespace, IWordToken>(whitespace, token);
        }

        /// <summary>
        /// The model of words put into a sequence that has no sentence yet.
        /// </summary>
        public ILanguageModel DefaultLanguageModel { get; set; }

        /// <summary>
        /// Whether text put in at the start or end of a word joins it, as typed characters do; a
        /// word put in there (a button's or an inserted text's) stands beside it instead.
        /// </summary>
        public bool JoinsTouchedWord { get; set; } = true;

        /// <summary>
        /// Puts the text in at the code-point index of Text: a word the index is in (or, with
        /// JoinsTouchedWord, touches) takes the text into its own and is parsed again with it;
        /// elsewhere the text's words go in before the next word. The model is that of the sentence at the index (the
        /// last sentence, or DefaultLanguageModel when there is none). The sentences from that one
        /// on are appended again, so sentence boundaries are decided afresh. The text's
        /// Autocapitalize attribute lets its words start a sentence with a capital; its other
        /// attributes are set on the inserted text.
        /// </summary>
        public SentenceInsertion CommitInsert(IAttributedText attributedText, int characterIndex)
        {
            var (sentenceIndex, tokenIndex, wordStart) = FindWordForInsertion(characterIndex, true);
            var languageModel = (sentenceIndex < Count ? this[sentenceIndex] : this.LastOrDefault())?.LanguageModel ?? DefaultLanguageModel;

            var text = attributedText.Text;
            IWordToken joinedWord = null;
            if (wordStart >= 0)
            {
                joinedWord = this[sentenceIndex][tokenIndex];
                var characters = joinedWord.Text.GetCharacters().ToList();
                text = characters.Take(characterIndex - wordStart).Combine("") + text + characters.Skip(characterIndex - wordStart).Combine("");
            }

            var wordTokens = new List<IWordToken>();
            var parsedWords = languageModel.WordParse(text, out var trailingWhitespace);
            foreach (var (separator, wordToken) in parsedWords)
            {
                wordTokens.Add(AttachWhitespace(wordToken, separator, WhitespaceEdge.Leading));
            }
            if (wordTokens.Count > 0)
            {
                AttachWhitespace(wordTokens.Last(), trailingWhitespace, WhitespaceEdge.Trailing);
                if (joinedWord != null)
                {
                    // The joined word's spacing and format stay on the words made from it.
                    wordTokens.First().CopyWhitespace(joinedWord, WhitespaceEdge.Leading).CopyFormat(joinedWord);
                    wordTokens.Last().CopyWhitespace(joinedWord, WhitespaceEdge.Trailing);
                }
            }

            // DE19837, as MoveTrailingWhitespace has it for the older insert path: of the trailing
            // whitespace of the word before words put in, what stands from the index on goes after
            // the new words, and of what stands before it the separator takes the last one's place
            // or, past a line break, all of it goes on to the new words' start. That word's
            // sentence is laid out again.
            var whitespaceAt = joinedWord == null && wordTokens.Count > 0 ? GetWhitespaceAndPreceedingTokenAtIndex(characterIndex) : null;
            var whitespaceBefore = joinedWord == null && wordTokens.Count > 0 ? GetWhitespaceAndPreceedingTokenAtIndex(characterIndex - 1) : null;
            var wordBefore = whitespaceAt?.Item1.Edge == WhitespaceEdge.Trailing ? whitespaceAt.Item2
                : whitespaceBefore?.Item1.Edge == WhitespaceEdge.Trailing ? whitespaceBefore.Item2 : null;
            if (wordBefore != null && languageModel.GetSeparator(wordBefore, wordTokens.First()).Length > 0)
            {
                var wordSentenceIndex = GetTokenIndexForCharacterAtIndex(characterIndex - 1, out _);
                var trailing = wordBefore.GetWhitespace(WhitespaceEdge.Trailing).ToList();
                var split = wordBefore == whitespaceAt?.Item2 ? trailing.IndexOf(whitespaceAt.Item1) : trailing.IndexOf(whitespaceBefore.Item1) + 1;
                var lineBroken = languageModel.AreSeparatedWithLineBreaks(wordBefore, wordTokens.First());
                for (var i = 0; i < trailing.Count; i++)
                {
                    if (i >= split || i == split - 1 || lineBroken)
                        wordBefore.RemoveAttachment(trailing[i]);
                    if (i >= split)
                        wordTokens.Last().AddAttachment(trailing[i]);
                    else if (lineBroken)
                        wordTokens.First().AddAttachment(trailing[i] is LineBreak ? new LineBreak(WhitespaceEdge.Leading) : new Whitespace(WhitespaceEdge.Leading));
                }
                Append(RemoveLast(Count - wordSentenceIndex));
            }

            var autoCapitalize = attributedText.GetTextRangesForAttributes(TextAttribute.Autocapitalize).Count > 0;
            var insertion = DoInsert(wordTokens, languageModel, sentenceIndex, tokenIndex, joinedWord != null, autoCapitalize);
            if (joinedWord != null)
            {
                insertion.CharacterRange = new BritezaRange<int>(characterIndex, attributedText.Text.GetCodePointLength());
            }

            foreach (var (attribute, range) in attributedText.GetTextRangesForAttributes(TextAttribute.All & ~TextAttribute.Autocapitalize))
            {
                var textRange = range.Offset(insertion.CharacterRange.Location).Intersect(insertion.CharacterRange);
                if (!textRange.IsEmpty())
                {
                    SetAttributesForTextRange(textRange, attribute);
                }
            }
            OnUpdate();
            return insertion;
        }

        /// <summary>
        /// Puts the word tokens in at the code-point index of Text, before the first word that does
        /// not end before it; no word is split or joined. With autoCapitalize they may start a
        /// sentence with a capital.
        /// </summary>
        public SentenceInsertion CommitInsert(IReadOnlyList<IWordToken> wordTokens, ILanguageModel languageModel, int characterIndex,
                                              bool autoCapitalize = false)
        {
            var (sentenceIndex, tokenIndex, _) = FindWordForInsertion(characterIndex, false);
            var insertion = DoInsert(wordTokens, languageModel, sentenceIndex, tokenIndex, false, autoCapitalize);
            OnUpdate();
            return insertion;
        }

        /// <summary>
        /// Removes the word tokens at the positions, with their whitespace. The sentences from the
        /// first one touched on are appended again without them, so sentence boundaries are decided
        /// afresh; positions that name no word are skipped.
        /// </summary>
        public void CommitDelete(IEnumerable<(int SentenceIndex, int TokenIndex)> positions)
        {
            var toDelete = positions.Where(p => p.SentenceIndex >= 0 && p.SentenceIndex < Count &&
                                                p.TokenIndex >= 0 && p.TokenIndex < this[p.SentenceIndex].Count)
                                    .ToList();
            if (toDelete.Count == 0)
            {
                return;
            }

            var firstSentenceIndex = toDelete.Min(p => p.SentenceIndex);
            var removed = DoRemoveLast(Count - firstSentenceIndex);
            for (var i = 0; i < removed.Count; i++)
            {
                var sentence = removed[i];
                var remaining = sentence.Where((_, t) => !toDelete.Contains((firstSentenceIndex + i, t))).ToList();
                sentence.Clear();
                DoAppend(remaining, sentence.LanguageModel, false);
            }
            OnUpdate();
        }

        public void CommitDelete((int SentenceIndex, int TokenIndex) position)
        {
            CommitDelete(new[] { position });
        }

        /// <summary>
        /// Removes the code points of the range from Text. Characters of a word shorten it (a word
        /// left empty goes), whitespace of a word is taken off it, and a separator between two
        /// words joins them into one word. The sentences from the first one touched on are appended
        /// again, so sentence boundaries are decided afresh.
        /// </summary>
        public void CommitDelete(BritezaRange<int> characterRange)
        {
            var range = characterRange.Normalize();
            var words = new List<(IWordToken Word, ILanguageModel LanguageModel, int SentenceIndex, BritezaRange<int> Range)>();
            for (var s = 0; s < Count; s++)
            {
                var sentenceStart = GetRangeInTextForTokenAtIndex(s).Location;
                for (var t = 0; t < this[s].Count; t++)
                {
                    words.Add((this[s][t], this[s].LanguageModel, s, this[s].GetRangeInTextForTokenAtIndex(t).Offset(sentenceStart)));
                }
            }

            var removedCharacters = new Dictionary<int, HashSet<int>>();
            var removedWhitespace = new List<(int WordIndex, IWhitespace Whitespace)>();
            var joinedWordIndexes = new HashSet<int>();
            var firstSentenceIndex = Count;
            for (var i = range.Location; i < range.Location + range.Length; i++)
            {
                var k = words.FindIndex(w => i >= w.Range.Location && i < w.Range.Location + w.Range.Length);
                if (k >= 0)
                {
                    if (!removedCharacters.TryGetValue(k, out var offsets))
                    {
                        removedCharacters[k] = offsets = new HashSet<int>();
                    }
                    offsets.Add(i - words[k].Range.Location);
                    firstSentenceIndex = System.Math.Min(firstSentenceIndex, words[k].SentenceIndex);
                    continue;
                }

                var whitespace = GetWhitespaceAtIndex(i);
                if (whitespace == null)
                {
                    continue;
                }
                var owner = words.FindIndex(w => w.Word.GetWhitespace(whitespace.Edge).Contains(whitespace));
                if (owner >= 0)
                {
                    removedWhitespace.Add((owner, whitespace));
                    firstSentenceIndex = System.Math.Min(firstSentenceIndex, words[owner].SentenceIndex);
                    continue;
                }
                // A separator belongs to no word: the words on both sides of it become one.
                var next = words.FindIndex(w => w.Range.Location > i);
                if (next > 0)
                {
                    joinedWordIndexes.Add(next);
                    firstSentenceIndex = System.Math.Min(firstSentenceIndex, words[next - 1].SentenceIndex);
                }
            }

            if (firstSentenceIndex == Count)
            {
                return;
            }

            foreach (var (wordIndex, whitespace) in removedWhitespace.Distinct())
            {
                words[wordIndex].Word.RemoveAttachment(whitespace);
            }

            var remaining = new List<(IWordToken Word, ILanguageModel LanguageModel, int SentenceIndex)>();
            for (var k = 0; k < words.Count; k++)
            {
                var (word, languageModel, sentenceIndex, _) = words[k];
                if (sentenceIndex < firstSentenceIndex)
                {
                    continue;
                }
                if (removedCharacters.TryGetValue(k, out var offsets))
                {
                    var text = word.Text.GetCharacters().Where((_, offset) => !offsets.Contains(offset)).Combine("");
                    if (string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    word = languageModel.FactoryWordToken(text).CopyWhitespace(new[] { word }).CopyFormat(word);
                }
                if (joinedWordIndexes.Contains(k) && remaining.Count > 0)
                {
                    var previous = remaining.Last();
                    var joined = previous.LanguageModel.FactoryWordToken(previous.Word.Text + word.Text)
                        .CopyWhitespace(new[] { previous.Word, word }).CopyFormat(previous.Word);
                    remaining[remaining.Count - 1] = (joined, previous.LanguageModel, previous.SentenceIndex);
                    continue;
                }
                remaining.Add((word, languageModel, sentenceIndex));
            }

            foreach (var sentence in DoRemoveLast(Count - firstSentenceIndex))
            {
                sentence.Clear();
            }
            foreach (var group in remaining.GroupBy(w => w.SentenceIndex))
            {
                DoAppend(group.Select(w => w.Word).ToList(), group.First().LanguageModel, false);
            }
            OnUpdate();
        }

        /// <summary>
        /// The text of count sentences from the one at index start on.
        /// </summary>
        public string Subsequence(int start, int count)
        {
            if (count <= 0 || start < 0 || start >= Count)
            {
                return string.Empty;
            }
            var first = GetRangeInTextForTokenAtIndex(start);
            var last = GetRangeInTextForTokenAtIndex(System.Math.Min(start + count, Count) - 1);
            return Text.GetCharacters().Skip(first.Location).Take(last.Location + last.Length - first.Location).Combine("");
        }

        /// <summary>
        /// Where an insertion at the code-point index goes: with touching, the word the index is in
        /// (or, with JoinsTouchedWord, at either end of), with that word's start; otherwise (or
        /// with no such word) the first word after the index, with -1 for the start. Past the last word it is (Count, 0, -1).
        /// </summary>
        private (int SentenceIndex, int TokenIndex, int WordStart) FindWordForInsertion(int characterIndex, bool touching)
        {
            for (var s = 0; s < Count; s++)
            {
                var sentenceStart = GetRangeInTextForTokenAtIndex(s).Location;
                for (var t = 0; t < this[s].Count; t++)
                {
                    var range = this[s].GetRangeInTextForTokenAtIndex(t).Offset(sentenceStart);
                    var edge = JoinsTouchedWord ? 0 : 1;
                    if (touching && characterIndex >= range.Location + edge && characterIndex <= range.Location + range.Length - edge)
                    {
                        return (s, t, range.Location);
                    }
                    if (characterIndex <= range.Location)
                    {
                        return (s, t, -1);
                    }
                }
            }
            return (Count, 0, -1);
        }

        /// <summary>
        /// Puts the word tokens in before the word at the position, or in place of it with
        /// replaceWord. The sentences from that one on are taken out and appended again around
        /// them.
        /// </summary>
        private SentenceInsertion DoInsert(IReadOnlyList<IWordToken> wordTokens, ILanguageModel languageModel, int sentenceIndex, int tokenIndex,
                                           bool replaceWord, bool autoCapitalize)
        {
            var removed = DoRemoveLast(Count - sentenceIndex);
            var following = new List<(IReadOnlyList<IWordToken> Words, ILanguageModel LanguageModel)>();
            for (var i = 0; i < removed.Count; i++)
            {
                var sentence = removed[i];
                var words = sentence.ToList();
                sentence.Clear();
                if (i == 0)
                {
                    DoAppend(words.Take(tokenIndex).ToList(), sentence.LanguageModel, false);
                    words = words.Skip(tokenIndex + (replaceWord ? 1 : 0)).ToList();
                }
                following.Add((words, sentence.LanguageModel));
            }

            DoAppend(wordTokens, languageModel, autoCapitalize);
            foreach (var (words, model) in following)
            {
                DoAppend(words, model, false);
            }

            // Where the new words ended up.
            var positions = new List<(int SentenceIndex, int TokenIndex)>();
            foreach (var wordToken in wordTokens)
            {
                for (var s = 0; s < Count; s++)
                {
                    var t = this[s].ToList().FindIndex(w => ReferenceEquals(w, wordToken));
                    if (t >= 0)
                    {
                        positions.Add((s, t));
                        break;
                    }
                }
            }

            var characterRange = new BritezaRange<int>(Text.GetCodePointLength(), 0);
            if (positions.Count > 0)
            {
                var first = positions.First();
                var last = positions.Last();
                var start = this[first.SentenceIndex].GetRangeInTextForTokenAtIndex(first.TokenIndex)
                    .Offset(GetRangeInTextForTokenAtIndex(first.SentenceIndex).Location).Location;
                var end = this[last.SentenceIndex].GetRangeInTextForTokenAtIndex(last.TokenIndex)
                    .Offset(GetRangeInTextForTokenAtIndex(last.SentenceIndex).Location);
                characterRange = new BritezaRange<int>(start, end.Location + end.Length - start);
            }

            return new SentenceInsertion
            {
                WordTokens = wordTokens,
                CharacterRange = characterRange,
                TokenPositions = positions,
                SentenceTokens = positions.Select(p => this[p.SentenceIndex]).Distinct().ToList()
            };
        }

        private static IWordToken AttachWhitespace(IWordToken token, string whitespace, WhitespaceEdge edge)
        {
            // '\r' is dropped so "\r\n" gives one line break.
            foreach (var c in whitespace ?? "")
            {
                if (c == '\n')
                {
                    token.AddAttachment(new LineBreak(edge));
                }
                else if (c != '\r')
                {
                    token.AddAttachment(new Whitespace(edge));
                }
            }
            return token;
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
