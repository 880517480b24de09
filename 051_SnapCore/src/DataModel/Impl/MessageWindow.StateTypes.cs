/*
 * Nested helper types hold MessageWindow's editing state, kept for undo and redo, along with a
 * cached view of symbol tokens and a context for evaluating conditions. A TokenStash lists
 * language-model/SymbolTokenStash pairs in order. A TokenState pairs one TokenStash with a caret,
 * and a StatefulOperation pairs the states before and after an edit. StatefulCollection keeps
 * those operations in bounded undo and redo lists, newest first, and hands back the state to
 * restore. ObservableSymbolTokenCollection serves reads from a snapshot of a SymbolTokenSequence,
 * and each Update diffs the source against it and raises Remove then Add events.
 */
namespace Snap.Core.DataModel.Impl
{
    using System.ComponentModel;
    using System.Linq;
    using Snap.Core.Common;
    using Snap.Core.LanguageModel;
    using Briteza.DataStructures;

    public sealed partial class MessageWindow : IMessageWindow, System.IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        private partial class SymbolTokenStash : System.Collections.Generic.IReadOnlyList<Briteza.LanguageModel.Core.IWordToken>
        {
            /// <summary>
            /// Walks backward from the last token for as long as each adjacent pair passes AreBound
            /// under the mask. It returns one more than the start index of that trailing bound run.
            /// With three tokens where only tokens 1 and 2 are bound, lastBound goes 2→1 and stops,
            /// so the result is 2. With no bound pairs it returns 3 (the Count), and with all pairs
            /// bound it returns 1.
            /// </summary>
            public int GetLastBound(Briteza.LanguageModel.Core.ILanguageModel languageModel, Briteza.LanguageModel.Core.TokenBinding tokenBindingMask = Briteza.LanguageModel.Core.TokenBinding.All)
            {
                // An empty stash gives 0, while a single token skips the loop and gives 1.
                if (_tokens.Count == 0)
                {
                    return 0;
                }

                var lastBound = _tokens.Count - 1;
                // Stopping at 0 keeps lastBound - 1 from going negative.
                while (lastBound > 0)
                {
                    if (!Snap.Core.LanguageModel.LanguageModelExtensions.AreBound(languageModel, _tokens[lastBound - 1], _tokens[lastBound], tokenBindingMask))
                    {
                        break;
                    }

                    lastBound--;
                }

                return lastBound + 1;
            }
        }

        /// <summary>
        /// An ordered list of language-model/stash pairs that can only grow. Entries are never
        /// removed, and the same model may appear more than once.
        /// </summary>
        private class TokenStash : System.Collections.Generic.IReadOnlyList<(Briteza.LanguageModel.Core.ILanguageModel Model, SymbolTokenStash Stash)>
        {
            private readonly System.Collections.Generic.List<(Briteza.LanguageModel.Core.ILanguageModel Model, SymbolTokenStash Stash)> _stash
                = new System.Collections.Generic.List<(Briteza.LanguageModel.Core.ILanguageModel Model, SymbolTokenStash Stash)>();

            /// <summary>
            /// One shared instance that starts empty.
            /// </summary>
            public static readonly TokenStash None = new TokenStash();

            public System.Collections.Generic.IEnumerator<(Briteza.LanguageModel.Core.ILanguageModel Model, SymbolTokenStash Stash)> GetEnumerator()
            {
                return _stash.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

            public int Count
            {
                get { return _stash.Count; }
            }

            public (Briteza.LanguageModel.Core.ILanguageModel Model, SymbolTokenStash Stash) this[int index]
            {
                get { return _stash[index]; }
            }

            /// <summary>
            /// Creates an empty SymbolTokenStash, adds it under the given model, and returns it so
            /// the caller can fill it in place.
            /// </summary>
            public SymbolTokenStash Append(Briteza.LanguageModel.Core.ILanguageModel languageModel)
            {
                var stash = new SymbolTokenStash();
                _stash.Add((languageModel, stash));
                return stash;
            }

            /// <summary>
            /// Stores the given stash by reference, so later changes to items show through this
            /// list.
            /// </summary>
            public void Append(Briteza.LanguageModel.Core.ILanguageModel languageModel, SymbolTokenStash items)
            {
                _stash.Add((languageModel, items));
            }
        }

        /// <summary>
        ///     Relevant editing state that is required to be restored upon undo/redo operation.
        /// </summary>
        private class TokenState : System.IEquatable<TokenState>
        {
            /// <summary>
            ///     Gets a copy of current collection of tokens.
            /// </summary>
            /// <value>Cannot be <c>null</c>.</value>
            public TokenStash Tokens { get; set; }

            /// <summary>
            ///     Gets current caret position in text editor.
            /// </summary>
            /// <value>Cannot be <c>null</c>.</value>
            public TextCaret Position { get; set; }

            /// <summary>
            /// Value comparison used to tell whether two undo/redo snapshots differ. It compares
            /// caret position and overtype mode first, then each stash entry in order: the model by
            /// reference, then token count, AutoSymbolated, image identifier and each token's text,
            /// all by ordinal comparison. Both Position values must be non-null once Tokens is
            /// non-null on both sides.
            /// </summary>
            public bool Equals(TokenState other)
            {
                if (other == null)
                {
                    return false;
                }

                // Two states with no tokens count as equal whatever their carets are.
                if (Tokens == null && other.Tokens == null)
                {
                    return true;
                }

                if (Tokens == null || other.Tokens == null)
                {
                    return false;
                }

                if (!Position.Position.Equals(other.Position.Position))
                {
                    return false;
                }

                if (Position.Overtype != other.Position.Overtype)
                {
                    return false;
                }

                if (Tokens.Count != other.Tokens.Count)
                {
                    return false;
                }

                for (var i = 0; i < Tokens.Count; ++i)
                {
                    var (model, tokens) = Tokens[i];
                    var (otherModel, otherTokens) = other.Tokens[i];
                    // Models are compared by reference, so two distinct model objects never match.
                    if (model != otherModel)
                    {
                        return false;
                    }

                    if (tokens.Count != otherTokens.Count)
                    {
                        return false;
                    }

                    if (tokens.AutoSymbolated != otherTokens.AutoSymbolated)
                    {
                        return false;
                    }

                    // A missing Image and an empty identifier compare as equal.
                    var modelImageIdentifier = tokens.Image?.Identifier ?? "";
                    var otherModelImageIdentifier = otherTokens.Image?.Identifier ?? "";
                    if (!modelImageIdentifier.Equals(otherModelImageIdentifier, System.StringComparison.Ordinal))
                    {
                        return false;
                    }

                    for (var j = 0; j < tokens.Count; ++j)
                    {
                        // A null token and a token with empty text compare as equal.
                        var value = tokens[j]?.Text ?? "";
                        var otherValue = otherTokens[j]?.Text ?? "";
                        if (!value.Equals(otherValue, System.StringComparison.Ordinal))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Holds a snapshot together with a CanCommit flag and has no logic of its own.
        /// </summary>
        private class EditingState
        {
            public TokenState State { get; set; }

            public bool CanCommit { get; set; }
        }

        /// <summary>
        /// One recorded edit, with the state to restore on undo (Before) and on redo (After).
        /// </summary>
        private class StatefulOperation : System.IEquatable<StatefulOperation>
        {
            public TokenState Before { get; set; }

            public TokenState After { get; set; }

            public bool Equals(StatefulOperation other)
            {
                if (other == null)
                {
                    return false;
                }

                // All four states null counts as equal, but any other mix of null and non-null is
                // unequal.
                if (Before == null && other.Before == null && After == null && other.After == null)
                {
                    return true;
                }

                if (Before == null || other.Before == null || After == null || other.After == null)
                {
                    return false;
                }

                return Before.Equals(other.Before) && After.Equals(other.After);
            }
        }

        /// <summary>
        /// Bounded undo/redo history in which index 0 of each list is the most recent operation.
        /// When a list grows past its depth, the oldest entry is dropped from the end.
        /// </summary>
        private class StatefulCollection
        {
            #region Fields

            private readonly int _redoDepth;

            private readonly System.Collections.Generic.List<StatefulOperation> _redoList;

            private readonly int _undoDepth;

            private readonly System.Collections.Generic.List<StatefulOperation> _undoList;

            #endregion

            #region Constructors

            /// <summary>
            /// Depths are stored as given and are only read when a list is trimmed or when Undo and
            /// Redo decide whether to keep the moved operation.
            /// </summary>
            public StatefulCollection(int undoDepth, int redoDepth)
            {
                _undoDepth = undoDepth;
                _redoDepth = redoDepth;

                _undoList = new System.Collections.Generic.List<StatefulOperation>();
                _redoList = new System.Collections.Generic.List<StatefulOperation>();
            }

            #endregion

            #region Properties

            /// <summary>
            /// Cached flags that only Add, Clear, Undo and Redo update.
            /// </summary>
            public bool CanUndo { get; private set; }

            public bool CanRedo { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Records a new edit at the front of the undo list. Any new edit discards the whole
            /// redo history. op.Before, op.After and their Tokens must be non-null.
            /// </summary>
            public void Add(StatefulOperation op)
            {
                // An edit whose before and after states both have no stash entries is not
                // recorded.
                if (op.Before.Tokens.Count == 0 && op.After.Tokens.Count == 0)
                {
                    return;
                }

                _undoList.Insert(0, op);
                CanUndo = _undoList.Count > 0;
                // With an undo depth of 3, a fourth Add pushes out the oldest entry, so the three
                // newest remain.
                if (_undoList.Count > _undoDepth)
                {
                    _undoList.RemoveAt(_undoList.Count - 1);
                }

                _redoList.Clear();
                CanRedo = false;
            }

            public void Clear()
            {
                _undoList.Clear();
                _redoList.Clear();
                CanUndo = false;
                CanRedo = false;
            }

            /// <summary>
            /// Moves the newest undo operation to the front of the redo list and returns its Before
            /// state for the caller to restore. It returns null when there is nothing to undo.
            /// </summary>
            public TokenState Undo()
            {
                StatefulOperation movedOp = null;
                if (_undoList.Count > 0)
                {
                    movedOp = _undoList.First();
                    _undoList.RemoveAt(0);
                    CanUndo = _undoList.Count > 0;

                    // With a redo depth of 0 the undone operation is dropped, so it can never be
                    // redone.
                    if (_redoDepth > 0)
                    {
                        _redoList.Insert(0, movedOp);
                        CanRedo = _redoList.Count > 0;
                        if (_redoList.Count > _redoDepth)
                        {
                            _redoList.RemoveAt(_redoList.Count - 1);
                        }
                    }
                }

                return movedOp?.Before;
            }

            /// <summary>
            /// Mirror of Undo: moves the newest redo operation back onto the undo list and returns
            /// its After state, or null when the redo list is empty.
            /// </summary>
            public TokenState Redo()
            {
                StatefulOperation movedOp = null;
                if (_redoList.Count > 0)
                {
                    movedOp = _redoList.First();
                    _redoList.RemoveAt(0);
                    CanRedo = _redoList.Count > 0;

                    if (_undoDepth > 0)
                    {
                        _undoList.Insert(0, movedOp);
                        CanUndo = _undoList.Count > 0;
                        if (_undoList.Count > _undoDepth)
                        {
                            _undoList.RemoveAt(_undoList.Count - 1);
                        }
                    }
                }

                return movedOp?.After;
            }

            #endregion
        }

        /// <summary>
        /// Read-only snapshot of a SymbolTokenSequence with each token's character range in the
        /// source text. Reads reflect the source only as of the last Update, so Update must be
        /// called after the source changes.
        /// </summary>
        private class ObservableSymbolTokenCollection : IObservableSymbolTokenCollection
        {
            #region Fields

            private readonly Snap.Core.LanguageModel.SymbolTokenSequence _sourceSymbolTokenSequence;

            /// <summary>
            /// Rebuilt on every Update alongside _cachedSymbolTokens, so every cached token has a
            /// range entry.
            /// </summary>
            private System.Collections.Generic.Dictionary<Snap.Core.LanguageModel.ISymbolToken, Briteza.DataStructures.BritezaRange<int>> _cachedCharacterRanges =
                new System.Collections.Generic.Dictionary<Snap.Core.LanguageModel.ISymbolToken, Briteza.DataStructures.BritezaRange<int>>();

            private System.Collections.Generic.List<Snap.Core.LanguageModel.ISymbolToken> _cachedSymbolTokens = new System.Collections.Generic.List<Snap.Core.LanguageModel.ISymbolToken>();

            #endregion

            #region Constructors

            public ObservableSymbolTokenCollection(Snap.Core.LanguageModel.SymbolTokenSequence sourceSymbolTokenSequence)
            {
                _sourceSymbolTokenSequence = sourceSymbolTokenSequence;
                // No handler can be attached yet, so filling the cache here raises no events.
                Update();
            }

            #endregion

            #region IObservableCollection<ISenseToken> Members

            public System.Collections.Generic.IEnumerator<Snap.Core.LanguageModel.ISymbolToken> GetEnumerator()
            {
                return _cachedSymbolTokens.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

            public int Count
            {
                get { return _cachedSymbolTokens.Count; }
            }

            public Snap.Core.LanguageModel.ISymbolToken this[int index] => _cachedSymbolTokens[index];

            #endregion

            #region IObservableSymbolTokenCollection Members

            public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

            /// <summary>
            /// Returns the source text from the start of the first cached token's range through the
            /// end of the last, using the Union of those two ranges. The slice is taken from the
            /// source's current Text but with cached offsets.
            /// </summary>
            public string Text
            {
                get
                {
                    if (_cachedSymbolTokens.Count == 0)
                    {
                        return string.Empty;
                    }

                    // The dictionary indexer is safe here because Update adds a range for every
                    // token it caches.
                    var first = _cachedCharacterRanges[_cachedSymbolTokens.First()];
                    var last = _cachedCharacterRanges[_cachedSymbolTokens.Last()];

                    var union = first.Union(last);
                    return _sourceSymbolTokenSequence.Text.GetCharacters().Skip(union.Location).Take(union.Length).Combine("");
                }
            }

            /// <summary>
            /// A token not in the cache gets a default-constructed range instead of an exception.
            /// </summary>
            public Briteza.DataStructures.BritezaRange<int> GetCharacterRangeForSymbolToken(Snap.Core.LanguageModel.ISymbolToken symbolToken)
            {
                if (_cachedCharacterRanges.TryGetValue(symbolToken, out var retval))
                {
                    return retval;
                }
                return new Briteza.DataStructures.BritezaRange<int>();
            }

            /// <summary>
            /// Leading whitespace starts at the token's range start. Trailing whitespace ends at
            /// the token's range end. Both are measured in code points from the first and last
            /// words. For a range at 10 with length 8, one leading and two trailing code points
            /// give (10,1) and (16,2). The token must be a concrete SymbolToken or the casts throw.
            /// </summary>
            public (Briteza.DataStructures.BritezaRange<int> leadingRange, Briteza.DataStructures.BritezaRange<int> trailingRange) GetWhitespaceRangeForSymbolToken(Snap.Core.LanguageModel.ISymbolToken symbolToken)
            {
                var characterRange = GetCharacterRangeForSymbolToken(symbolToken);
                // An unknown token, or one with an empty range, yields two default ranges.
                if (characterRange.Length == 0)
                {
                    return (new Briteza.DataStructures.BritezaRange<int>(), new Briteza.DataStructures.BritezaRange<int>());
                }

                var leadingWhitespaceLength = ((Snap.Core.LanguageModel.SymbolToken)symbolToken).First().GetWhitespace(Snap.Core.LanguageModel.WhitespaceEdge.Leading).Sum(w => w.Value.GetCodePointLength());
                var leadingRange = new Briteza.DataStructures.BritezaRange<int>(characterRange.Location, leadingWhitespaceLength);

                var trailingWhitespaceLength = ((Snap.Core.LanguageModel.SymbolToken)symbolToken).Last().GetWhitespace(Snap.Core.LanguageModel.WhitespaceEdge.Trailing).Sum(w => w.Value.GetCodePointLength());
                var trailingRange = new Briteza.DataStructures.BritezaRange<int>(characterRange.Location + characterRange.Length - trailingWhitespaceLength, trailingWhitespaceLength);

                return (leadingRange, trailingRange);
            }

            #endregion

            #region Methods

            /// <summary>
            /// Keeps the longest prefix where the same token object sits at the same index with an
            /// unchanged range. Everything after that prefix is reported as removed and then
            /// re-added. For old [A,B,C] and source [A,D,C], the prefix is [A], Remove reports
            /// [B,C] at 1 and Add reports [D,C] at 1, so C is re-added although it did not change.
            /// </summary>
            public void Update()
            {
                // The old cache is kept aside so the new one can be built from scratch and
                // compared entry by entry against it.
                var oldCachedSymbolTokens = _cachedSymbolTokens;
                var oldCachedCharacterRanges = _cachedCharacterRanges;

                _cachedSymbolTokens = new System.Collections.Generic.List<Snap.Core.LanguageModel.ISymbolToken>();
                _cachedCharacterRanges = new System.Collections.Generic.Dictionary<Snap.Core.LanguageModel.ISymbolToken, Briteza.DataStructures.BritezaRange<int>>();

                for (var i = 0; i < _sourceSymbolTokenSequence.Count; ++i)
                {
                    // If we have run out of old symbol tokens or the current source symbol token does not match the first old one,
                    // we have determined the number of matching symbol tokens. Cache the new ones up to and including i and
                    // raise the CollectionChanged event, if needed.
                    if (i >= oldCachedSymbolTokens.Count || !ReferenceEquals(oldCachedSymbolTokens[i], _sourceSymbolTokenSequence[i]))
                    {
                        break;
                    }

                    var newRange = _sourceSymbolTokenSequence.GetRangeInTextForTokenAtIndex(i);
                    // A token whose offset shifted, for example because earlier text changed
                    // length, also ends the matching prefix.
                    if (!oldCachedCharacterRanges[oldCachedSymbolTokens[i]].Equals(newRange))
                    {
                        break;
                    }

                    _cachedSymbolTokens.Add((Snap.Core.LanguageModel.ISymbolToken)_sourceSymbolTokenSequence[i]);
                    _cachedCharacterRanges[(Snap.Core.LanguageModel.ISymbolToken)_sourceSymbolTokenSequence[i]] = newRange;
                }

                // Remove is raised before Add, listing the dropped tokens in their old order from
                // the first index that differs. Nothing is raised when no handler is attached.
                if (_cachedSymbolTokens.Count < oldCachedSymbolTokens.Count && CollectionChanged != null)
                {
                    var startRemove = _cachedSymbolTokens.Count;
                    var removedSymbolTokens = oldCachedSymbolTokens.Skip(startRemove).ToList();
                    var args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removedSymbolTokens, startRemove);
                    CollectionChanged.Invoke(this, args);
                }

                if (_cachedSymbolTokens.Count < _sourceSymbolTokenSequence.Count)
                {
                    var startAdd = _cachedSymbolTokens.Count;

                    // Both branches fill the cache the same way. Only this branch also collects
                    // the added tokens, and it raises Add after the cache is complete so handlers
                    // see the new state.
                    if (CollectionChanged != null)
                    {
                        var addedSensetokens = new System.Collections.Generic.List<Snap.Core.LanguageModel.ISymbolToken>();
                        for (var i = startAdd; i < _sourceSymbolTokenSequence.Count; ++i)
                        {
                            _cachedSymbolTokens.Add((Snap.Core.LanguageModel.ISymbolToken)_sourceSymbolTokenSequence[i]);
                            addedSensetokens.Add((Snap.Core.LanguageModel.ISymbolToken)_sourceSymbolTokenSequence[i]);
                            _cachedCharacterRanges[(Snap.Core.LanguageModel.ISymbolToken)_sourceSymbolTokenSequence[i]] = _sourceSymbolTokenSequence.GetRangeInTextForTokenAtIndex(i);
                        }

                        var args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, addedSensetokens, startAdd);
                        CollectionChanged.Invoke(this, args);
                    }
                    else
                    {
                        for (var i = startAdd; i < _sourceSymbolTokenSequence.Count; ++i)
                        {
                            _cachedSymbolTokens.Add((Snap.Core.LanguageModel.ISymbolToken)_sourceSymbolTokenSequence[i]);
                            _cachedCharacterRanges[(Snap.Core.LanguageModel.ISymbolToken)_sourceSymbolTokenSequence[i]] = _sourceSymbolTokenSequence.GetRangeInTextForTokenAtIndex(i);
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Lets condition evaluation look up the current token and the tokens before it. Callers
        /// set SentenceToken and CurrentTokenIndex first. Index 0 is the current token and negative
        /// indexes look back.
        /// </summary>
        private class EvaluationContext : Briteza.LanguageModel.Core.Impl.ConditionEvaluator.IEvaluationContext
        {
            public int CurrentTokenIndex { get; set; }

            public Snap.Core.LanguageModel.SentenceToken SentenceToken { get; set; }

            /// <summary>
            /// Falls back to the invariant culture when no sentence is set.
            /// </summary>
            public System.Globalization.CultureInfo CultureInfo => SentenceToken?.LanguageModel.CultureInfo ?? System.Globalization.CultureInfo.InvariantCulture;

            /// <summary>
            /// An index that cannot be resolved yields an empty string rather than an exception, as
            /// the other lookups here also do.
            /// </summary>
            public string GetWordAtIndex(int relativeIndex)
            {
                var absoluteIndex = ComputeAbsoluteTokenIndex(relativeIndex);
                if (absoluteIndex >= 0)
                {
                    return SentenceToken[absoluteIndex].Text;
                }

                return string.Empty;
            }

            public string GetPredictedPosAtIndex(int relativeIndex)
            {
                var absoluteIndex = ComputeAbsoluteTokenIndex(relativeIndex);
                if (absoluteIndex >= 0)
                {
                    return SentenceToken.LanguageModel.GetPredictedPartOfSpeechForTokenAtIndex(SentenceToken, absoluteIndex);
                }

                return string.Empty;
            }

            public System.Collections.Generic.IEnumerable<string> GetLemmasAtIndex(int relativeIndex)
            {
                var absoluteIndex = ComputeAbsoluteTokenIndex(relativeIndex);
                if (absoluteIndex >= 0)
                {
                    return SentenceToken.LanguageModel.GetLemmas(SentenceToken[absoluteIndex].Text);
                }

                return System.Linq.Enumerable.Empty<string>();
            }

            public System.Collections.Generic.IEnumerable<string> GetPartsOfSpeechAtIndex(int relativeIndex)
            {
                var absoluteIndex = ComputeAbsoluteTokenIndex(relativeIndex);
                if (absoluteIndex >= 0)
                {
                    return SentenceToken.LanguageModel.GetPosClasses(SentenceToken[absoluteIndex].Text);
                }

                return System.Linq.Enumerable.Empty<string>();
            }

            /// <summary>
            /// Skips the index check and uses SentenceToken directly, so SentenceToken must be set
            /// before calling it.
            /// </summary>
            public Briteza.LanguageModel.Core.IWordSet GetNamedWordSet(string name)
            {
                return SentenceToken.LanguageModel.GetWordSet(name);
            }

            /// <summary>
            /// Only zero or negative offsets are accepted. With CurrentTokenIndex 3, offset -2
            /// gives 1, while -5 (which would be -2) and +1 both give -1. CurrentTokenIndex must
            /// itself lie inside the sentence, since no upper bound is checked.
            /// </summary>
            private int ComputeAbsoluteTokenIndex(int relativeIndex)
            {
                if (SentenceToken == null || relativeIndex > 0)
                {
                    return -1;
                }

                var absoluteIndex = CurrentTokenIndex + relativeIndex;
                if (absoluteIndex < 0)
                {
                    return -1;
                }

                return absoluteIndex;
            }
        }
    }
}
