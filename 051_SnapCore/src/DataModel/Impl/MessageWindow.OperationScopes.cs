/*
 * Nested helper types that carry state through caret edits, appends and automatic symbolation in
 * the message window. CaretOperationScope holds a token stash, a token context and an operation.
 * It gathers preceding context words from the stash, and it can join the first trailing context
 * token onto the last bound tokens. TrailingStashScope wraps a caret operation so that words from
 * a trailing stash are added to a caret context's trailing tokens before the operation runs.
 * AppendScope appends words to the sentences, cuts them into whitespace-separated chunks through
 * AutoSymbolateScope, symbolates each chunk with SymbolLookupScope's lookups when the user setting
 * is on, and appends the results to the symbol tokens. The scopes reach the window and each other
 * through plain fields, so those fields must be set before any method runs.
 */
using Snap.Core.Common;
using Snap.Core.LanguageModel;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Briteza.LanguageModel.Core;

namespace Snap.Core.DataModel.Impl
{
    public sealed partial class MessageWindow : IMessageWindow, IDisposable, INotifyPropertyChanged
    {
        #region Nested types

        /// <summary>
        /// The values are pinned explicitly, so Middle is 2 even though it is declared last.
        /// </summary>
        private enum SplitPosition
        {
            Lead = 0,
            Trail = 1,
            Middle = 2
        }

        /// <summary>
        /// The first-trailing-token behaviour is passed by ref, so the operation can change it and
        /// the caller sees the change; ApplyOperationWithTrailingStash has this shape and forwards
        /// the same ref.
        /// </summary>
        private delegate void TextCaretOperationDelegate(ITokenContext context, ref TrailingTokenBehavior firstTrailingTokenBehavior);
        /// <summary>
        /// JoinTrailingContextToken has this shape: the language model is passed by ref and
        /// resymbolate is an out flag telling the caller whether the returned words must be
        /// symbolated again.
        /// </summary>
        private delegate IReadOnlyList<IWordToken> ModifyBoundWordTokensDelegate(IReadOnlyList<IWordToken> boundWordTokens,
            IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel languageModel, out bool resymbolate);
        // What a delegate of ModifyLastBoundWordTokens gives back: the words to put in place of
        // the last bound ones and the binding they were taken by.
        private sealed class ModifyWordTokensResult
        {
            public TokenBinding ReplacementBinding { get; set; }
            public IReadOnlyList<IWordToken> WordsToReplaceWith { get; set; }
        }

        // The select engine state bound to the window: whether what was just put in finishes a
        // sentence that is to be spoken automatically.
        private sealed class SelectEngineState
        {
            private readonly MessageWindow _owner;

            public SelectEngineState(MessageWindow owner)
            {
                _owner = owner;
            }

            /// <summary>
            /// Recomputed on every read; because of the short-circuit, IsCompleteSentence is not
            /// called at all while AutomaticallySpeakSentences is off.
            /// </summary>
            public bool IsCurrentStateReadyToSpeak => _owner.AutomaticallySpeakSentences &&
                _owner.IsCompleteSentence(_owner.GetCurrentSentenceIndex(), _owner.GetActiveLanguageModel(), null);
        }

        private delegate void TokenRangeOperationDelegate(TokenPosition? start, TokenPosition? end);
        /// <summary>
        /// Returns the deleted range, a token position and whether the text must be reevaluated.
        /// </summary>
        private delegate (Briteza.DataStructures.BritezaRange<int> DeletedRange, TokenPosition Position, bool Reevaluate) TextDeletionDelegate(
            SentenceTokenSequence sentences, SymbolTokenSequence symbols, IReadOnlyList<string> utterances, TokenPosition position,
            ITokenContext tokenContext, IReadOnlyList<IWordToken> replacementWords, ILanguageModel updatedLanguageModel);


        private enum TrailingTokenBehavior
        {
            Attach,
            Append,
            Discard
        }

        /// <summary>
        /// TokenContextForCaret is one implementation; ApplyOperationWithTrailingStash rebuilds it
        /// to extend its trailing tokens.
        /// </summary>
        private interface ITokenContext
        {
            SplitPosition? SplitPosition { get; }
            ILanguageModel LanguageModel { get; }
            IReadOnlyList<IWordToken> LeadingContextTokens { get; }
            IReadOnlyList<IWordToken> TrailingContextTokens { get; }
        }

        private struct CaretCharacterScope
        {
            public ITokenContext context;
            public IWordToken characterToken;
        }

        private sealed partial class CaretOperationScope
        {
            /// <summary>
            /// Each entry deconstructs into a language model and its tokens;
            /// CollectPrecedingContextTokens walks entries from index 1 onward.
            /// </summary>
            public TokenStash stash;
            public ITokenContext context;
            public TextCaretOperationDelegate operation;

            /// <summary>
            /// Builds up to contextSize preceding words, defaulting to 5 when the size is zero or
            /// negative. It first takes the part of the lead token after the split, then the other
            /// tokens from scope.firstStashTokens, then tokens of later stash entries while they
            /// share the first entry's model. Example with size 5: lead "hello" split at 2 gives
            /// "llo"; three first-stash tokens add two more for a count of 3; stash[1] then
            /// supplies at most two tokens.
            /// </summary>
            internal IReadOnlyList<IWordToken> CollectPrecedingContextTokens(int contextSize, ref LeadTokenScope scope)
            {
                if (contextSize <= 0)
                    contextSize = 5;
                var preceedingContextTokens = new List<IWordToken>();
                // A split index at or past the lead token's text length adds nothing from the lead
                // token.
                if (scope.leadTokenPosition.SplitIndex < scope.firstStashLeadTokenTextLength)
                {
                    if (scope.leadTokenPosition.SplitIndex == 0)
                    {
                        preceedingContextTokens.Add(scope.firstStashLeadToken);
                    }
                    else
                    {
                        // Keeps the characters from the split index on: "hello" split at 2 becomes
                        // "llo"; the format is copied with offset -2 so the original index 2 maps
                        // to index 0.
                        var firstNStashLeadTokenLength = scope.firstStashLeadToken.Text.GetCharacters().Skip(scope.leadTokenPosition.SplitIndex).Combine();
                        var firstNStashLeadToken = scope.firstStashLanguageModel.FactoryWordToken(firstNStashLeadTokenLength)
                            .CopyWhitespace(scope.firstStashLeadToken, WhitespaceEdge.Trailing);
                        firstNStashLeadToken.CopyFormat(scope.firstStashLeadToken, -scope.leadTokenPosition.SplitIndex);
                        preceedingContextTokens.Add(firstNStashLeadToken);
                    }
                }
                if (scope.firstStashTokens.Count > 1)
                {
                    // Skip(1) leaves out the lead token, handled above; Take keeps the list from
                    // passing contextSize.
                    preceedingContextTokens.AddRange(scope.firstStashTokens.Skip(1).Take(contextSize - preceedingContextTokens.Count));
                }

                if (preceedingContextTokens.Count >= contextSize)
                {
                    return preceedingContextTokens;
                }

                for (int s = 1; s < this.stash.Count; ++s)
                {
                    var (model, tokens) = this.stash[s];
                    // Compares model identity, not equality; the first entry with a different
                    // model instance ends the walk.
                    if (!ReferenceEquals(model, scope.firstStashLanguageModel))
                    {
                        /* no further stash items match current language model */
                        break;
                    }

                    for (int t = 0; t < tokens.Count; ++t)
                    {
                        var w = tokens[t];
                        preceedingContextTokens.Add(w);
                        if (preceedingContextTokens.Count >= contextSize)
                        {
                            break;
                        }
                    }
                    // The inner break only leaves the token loop, so this check is needed to stop
                    // the walk over stash entries.
                    if (preceedingContextTokens.Count >= contextSize)
                    {
                        break;
                    }
                }
                return preceedingContextTokens;
            }

            /// <summary>
            /// Only the first trailing context token is used, and both lists must be non-empty
            /// because First and Last throw on empty sequences. resymbolate is always set to true.
            /// If the trailing token has leading whitespace, or else the last token has trailing
            /// whitespace, the tokens stay separate and the trailing token is appended. Otherwise
            /// the texts merge into one new token. Whitespace is removed only when the model's
            /// unbound separator is a single space and the two tokens are not bound.
            /// </summary>
            internal IReadOnlyList<IWordToken> JoinTrailingContextToken(IReadOnlyList<IWordToken> lastTokens, IEnumerable<IWordToken> precedingContextTokens, ref ILanguageModel model, out bool resymbolate)
            {
                resymbolate = true;

                // Leading whitespace on the trailing token is checked first, so when both sides
                // have whitespace it is the trailing token that loses its attachment.
                var leadingWhitespaceList = context.TrailingContextTokens.First().GetWhitespace(WhitespaceEdge.Leading);
                if (leadingWhitespaceList.Count > 0)
                {
                    if (model.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal)
                        && !LanguageModelExtensions.AreBound(model, lastTokens.Last(), context.TrailingContextTokens.First()))
                    {
                        // Remove leading whitespace (because trailing whitespace is already added)
                        var attachments = context.TrailingContextTokens.First().GetAttachments();
                        var whitespaceAttachment = attachments.IndexOf(leadingWhitespaceList.First());
                        // The attachment is removed from the trailing context token object itself,
                        // so the change shows up wherever that token is held.
                        context.TrailingContextTokens.First().RemoveAttachment(attachments[whitespaceAttachment]);
                    }
                    return lastTokens.Concat(context.TrailingContextTokens.First().AsEnumerable()).ToList();
                }
                var trailingWhitespaceList = lastTokens.Last().GetWhitespace(WhitespaceEdge.Trailing);
                if (trailingWhitespaceList.Count > 0)
                {
                    if (model.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal)
                        && !LanguageModelExtensions.AreBound(model, lastTokens.Last(), context.TrailingContextTokens.First()))
                    {
                        // Remove trailing whitespace (because leading whitespace is already added)
                        var attachments = lastTokens.Last().GetAttachments();
                        var whitespaceAttachment = attachments.IndexOf(trailingWhitespaceList.Last());
                        // Removes the last trailing whitespace attachment from the existing last
                        // token object.
                        lastTokens.Last().RemoveAttachment(attachments[whitespaceAttachment]);
                    }
                    return lastTokens.Concat(context.TrailingContextTokens.First().AsEnumerable()).ToList();
                }

                // We insert the splitter and resymbolate - the new unconfirmed token replaces the last one.
                var text = lastTokens.Select(t => t.Text).Combine();

                // The merged token takes its leading whitespace from the first last token and its
                // trailing whitespace from the trailing context token.
                var wordToken = model.FactoryWordToken(text + context.TrailingContextTokens.First().Text)
                    .CopyWhitespace(lastTokens.First(), WhitespaceEdge.Leading)
                    .CopyWhitespace(context.TrailingContextTokens.First(), WhitespaceEdge.Trailing);

                int chIndex = 0;
                foreach (var w in lastTokens.Concat(context.TrailingContextTokens.First().AsEnumerable()))
                {
                    wordToken.CopyFormat(w, chIndex);
                    // Formats are copied at running code-point offsets: last tokens "ca" and "t"
                    // plus trailing "s" give "cats" with formats at offsets 0, 2 and 3.
                    chIndex += w.Text.GetCodePointLength();
                }

                return new List<IWordToken> { wordToken };
            }
        }

        private sealed class TrailingStashScope
        {
            public IWordToken leadToken;
            public IWordToken trailToken;
            public TokenStash trailStash;
            public CaretOperationScope caretScope;

            /// <summary>
            /// These six helpers describe one edit unit as (whitespace, token, text); whitespace
            /// units carry a single space as text, while character units carry null whitespace and
            /// the character itself.
            /// </summary>
            internal (IWhitespace, IWordToken, string) LeadTokenLeadingWhitespace(IWhitespace w)
            {
                return (w, leadToken, " ");
            }

            internal (IWhitespace, IWordToken, string) LeadTokenCharacter(string c)
            {
                return (null, leadToken, c);
            }

            internal (IWhitespace, IWordToken, string) LeadTokenTrailingWhitespace(IWhitespace w)
            {
                return (w, leadToken, " ");
            }

            internal (IWhitespace, IWordToken, string) TrailTokenLeadingWhitespace(IWhitespace w)
            {
                return (w, trailToken, " ");
            }

            internal (IWhitespace, IWordToken, string) TrailTokenCharacter(string c)
            {
                return (null, trailToken, c);
            }

            internal (IWhitespace, IWordToken, string) TrailTokenTrailingWhitespace(IWhitespace w)
            {
                return (w, trailToken, " ");
            }

            /// <summary>
            /// Matches TextCaretOperationDelegate. When the trail stash has entries and the context
            /// is a TokenContextForCaret, a new context is built with stash words after its
            /// trailing tokens, leaving the given context object unchanged; any other context is
            /// passed through as it is. caretScope and its operation must be set.
            /// </summary>
            internal void ApplyOperationWithTrailingStash(ITokenContext subcontext, ref TrailingTokenBehavior firstTrailingTokenBehavior)
            {
                if (trailStash.Count > 0)
                {
                    if (subcontext is TokenContextForCaret caretContext)
                    {
                        subcontext = new TokenContextForCaret
                        {
                            LanguageModel = caretContext.LanguageModel,
                            SplitPosition = caretContext.SplitPosition,
                            LeadingContextTokens = caretContext.LeadingContextTokens,
                            TrailingContextTokens = caretContext.TrailingContextTokens.Concat(CollectTrailingStashTokens()).ToList()
                        };
                    }
                }
                caretScope.operation(subcontext, ref firstTrailingTokenBehavior);
            }

            /// <summary>
            /// Takes the first entry's tokens except its first one, then tokens of later entries
            /// while they use the same model instance, stopping at five. The first entry is added
            /// whole, so the result can be longer than five. Example: three tokens in entry 0 add
            /// two, and a same-model entry 1 with four tokens adds three, returning five. Needs at
            /// least one entry, which ApplyOperationWithTrailingStash checks first.
            /// </summary>
            internal IReadOnlyList<IWordToken> CollectTrailingStashTokens()
            {
                const int contextSize = 5;
                var trailingContextTokens = new List<IWordToken>();
                var languageModel = trailStash[0].Item1;
                trailingContextTokens.AddRange(trailStash[0].Item2.Skip(1));
                if (trailingContextTokens.Count >= contextSize)
                {
                    return trailingContextTokens;
                }

                for (int s = 1; s < trailStash.Count; ++s)
                {
                    var (model, tokens) = trailStash[s];
                    if (!ReferenceEquals(model, languageModel))
                    {
                        return trailingContextTokens;
                    }

                    for (int t = 0; t < tokens.Count; ++t)
                    {
                        trailingContextTokens.Add(tokens[t]);
                        if (trailingContextTokens.Count >= contextSize)
                        {
                            return trailingContextTokens;
                        }
                    }
                }
                return trailingContextTokens;
            }
        }

        private sealed class AppendScope
        {
            public MessageWindow owner;
            public IReadOnlyList<IWordToken> wordTokens;
            public ILanguageModel languageModel;
            public bool autoCapitalize;

            /// <summary>
            /// wordTokens go into the sentences, while wordTokensToAutoSymbolateAndInsert feeds the
            /// symbol tokens, so the two lists are handled separately. Symbolation runs only when
            /// the user's SymbolateMessageWindow setting is on, and it is treated as off when the
            /// page set or user is null. When it is off, each word becomes its own group with a
            /// null image.
            /// </summary>
            internal void AppendAndSymbolate(IReadOnlyList<IWordToken> precedingContextTokens, IEnumerable<IWordToken> wordTokensToAutoSymbolateAndInsert)
            {
                var chunkScope = new AutoSymbolateScope
                {
                    appendScope = this,
                    wordTokensToAutoSymbolateAndInsert = wordTokensToAutoSymbolateAndInsert
                };
                owner._sentences.Append(wordTokens, languageModel, autoCapitalize);

                // Null page set, user or settings yields false, so symbolation is skipped.
                bool symbolate = owner._ownerPageSet?.User?.Settings.SymbolateMessageWindow ?? false;
                IEnumerable<Tuple<IReadOnlyList<IWordToken>, IBritezaImage>> symbolatedTokens =
                    Enumerable.Empty<Tuple<IReadOnlyList<IWordToken>, IBritezaImage>>();

                if (symbolate)
                {
                    var lookup = new SymbolLookupScope { autoSymbolateScope = chunkScope };
                    lookup.userSafeSearch = owner._ownerPageSet?.User?.Settings.SafeSearch ?? false;
                    lookup.userSymbolTags = Enumerable.Empty<Tag>();
                    lookup.orderedLibraries = owner._symbolService.LibrariesInstalled(owner._ownerPageSet?.User?.Settings?.PreferredLibraryOrder);
                    lookup.colorProvider = owner._ownerPageSet?.Navigator?.CurrentPage;
                    // With no current page, the page set itself supplies the colour replacements.
                    if (lookup.colorProvider == null)
                    {
                        lookup.colorProvider = owner._ownerPageSet;
                    }
                    // GetSymbolImageIfAllowed delegates through this field, so it must be set
                    // before the symbolImageProvider delegate is used.
                    lookup.symbolImageFromSymbolIdProvider = lookup.GetColorizedSymbolImage;

                    Func<int, string, IBritezaImage> symbolImageProvider = lookup.GetSymbolImageIfAllowed;
                    Func<string, IEnumerable<int>> symbolSearch = lookup.SearchSymbolIds;
                    Func<int, IEnumerable<int>> relatedSymbolIds = lookup.GetRelatedSymbolIds;

                    IEnumerable<IWordToken> context = precedingContextTokens;
                    foreach (var chunk in chunkScope.EnumerateWhitespaceSeparatedChunks())
                    {
                        // The flags predicate accepts only senses whose flags lack the Inflected
                        // bit.
                        var symbolated = languageModel.SymbolateTokens<IBritezaImage>(context, chunk, relatedSymbolIds, symbolImageProvider,
                            flags => (flags & InflectionSenseFlags.Inflected) == 0, symbolSearch);
                        symbolatedTokens = symbolatedTokens.Concat(symbolated);
                        // Only the tokens of the last symbolated group of each chunk are added to
                        // the context for the next chunk.
                        context = context.Concat(symbolated.Last().Item1);
                    }
                }
                else
                {
                    symbolatedTokens = chunkScope.wordTokensToAutoSymbolateAndInsert
                        .Select(wt => new Tuple<IReadOnlyList<IWordToken>, IBritezaImage>(new List<IWordToken> { wt }, null));
                }

                foreach (var symbolatedToken in symbolatedTokens)
                {
                    // Each group is appended with the same symbolate flag that chose the path
                    // above.
                    owner._symbolTokens.Append(symbolatedToken.Item1, symbolatedToken.Item2, languageModel, symbolate);
                }
            }
        }

        private sealed class AutoSymbolateScope
        {
            public IEnumerable<IWordToken> wordTokensToAutoSymbolateAndInsert;
            public AppendScope appendScope;

            /// <summary>
            /// Enumerates the source twice in step, once directly and once one ahead through
            /// Skip(1), so the source must give the same sequence on every enumeration. A chunk
            /// ends after a token when that token has trailing whitespace or the next one has
            /// leading whitespace. Example: A and B with no whitespace between them, B with
            /// trailing whitespace, then C, give [A, B] and [C].
            /// </summary>
            internal IEnumerable<IEnumerable<IWordToken>> EnumerateWhitespaceSeparatedChunks()
            {
                var chunk = Enumerable.Empty<IWordToken>();
                var enumerator = wordTokensToAutoSymbolateAndInsert.GetEnumerator();
                var peek = wordTokensToAutoSymbolateAndInsert.Skip(1).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    var next = peek.MoveNext() ? peek.Current : null;
                    chunk = chunk.Concat(current.AsEnumerable());
                    if (next != null)
                    {
                        if (current.GetWhitespace(WhitespaceEdge.Trailing).Count != 0
                            || next.GetWhitespace(WhitespaceEdge.Leading).Count != 0)
                        {
                            yield return chunk;
                            chunk = Enumerable.Empty<IWordToken>();
                        }
                    }
                }
                // The last chunk is always yielded, so an empty source produces one empty chunk.
                yield return chunk;
            }
        }

        private sealed class SymbolLookupScope
        {
            public IColorReplacementInfoProvider colorProvider;
            public bool userSafeSearch;
            public Func<int, IBritezaImage> symbolImageFromSymbolIdProvider;
            public IReadOnlyList<SymbolSetProperties> orderedLibraries;
            public IEnumerable<Tag> userSymbolTags;
            public AutoSymbolateScope autoSymbolateScope;

            /// <summary>
            /// Reached through autoSymbolateScope.appendScope, so both must be set before any
            /// lookup.
            /// </summary>
            private MessageWindow Owner => autoSymbolateScope.appendScope.owner;

            /// <summary>
            /// Loads the symbol's image, then has the page set colorize it with colorProvider.
            /// </summary>
            internal IBritezaImage GetColorizedSymbolImage(int symbolId)
            {
                return Owner._ownerPageSet.TryColorizeImage(Owner._symbolService.GetSymbolImage(symbolId), colorProvider);
            }

            /// <summary>
            /// Returns null when the symbol does not exist under the safe-search setting and the
            /// exclusion regex; otherwise the image comes from symbolImageFromSymbolIdProvider.
            /// </summary>
            internal IBritezaImage GetSymbolImageIfAllowed(int symbolId, string excludeTagsRegex)
            {
                if (!Owner._symbolService.SymbolExists(symbolId, userSafeSearch, excludeTagsRegex))
                {
                    return null;
                }
                return symbolImageFromSymbolIdProvider(symbolId);
            }

            /// <summary>
            /// Searches with the append language model's culture and the same library order, tags
            /// and safe-search flag; the search cannot be cancelled.
            /// </summary>
            internal IEnumerable<int> SearchSymbolIds(string s)
            {
                return Owner._symbolService.SearchIds(s, autoSymbolateScope.appendScope.languageModel.CultureInfo, orderedLibraries,
                    userSymbolTags, userSafeSearch, CancellationToken.None);
            }

            /// <summary>
            /// Gets the symbol ids related to the sense, then orders them by the user's library
            /// order.
            /// </summary>
            internal IEnumerable<int> GetRelatedSymbolIds(int senseId)
            {
                var relatedSymbolIds = Owner._senseModel.GetRelatedSymbolIdsForSenseId(senseId);
                return Owner._symbolService.OrderSymbolsByLib(relatedSymbolIds, orderedLibraries, null);
            }
        }

        /// <summary>
        /// Describes the first stash entry for CollectPrecedingContextTokens, which takes it by
        /// ref: the split position within the lead token, the lead token, its text length, its
        /// model and the entry's tokens.
        /// </summary>
        private struct LeadTokenScope
        {
            public TokenPosition leadTokenPosition;
            public int firstStashLeadTokenTextLength;
            public IWordToken firstStashLeadToken;
            public ILanguageModel firstStashLanguageModel;
            public SymbolTokenStash firstStashTokens;
        }

        #endregion
    }
}
