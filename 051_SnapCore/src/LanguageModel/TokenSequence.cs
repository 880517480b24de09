using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
	/// <summary>
	/// Keeps the message as tokens plus the whitespace between them. _sequence has one reference
	/// per code point of Text, so a position in _sequence is a code-point offset into Text. Each
	/// reference points at a token index or a whitespace slot.
	/// </summary>
	public abstract class TokenSequence<T> : ITokenSequence<T>, ITokenAttachmentListener where T : IToken
	{
		/// <summary>
		/// References are structs compared by type and index, so Distinct, IndexOf and Contains
		/// treat every code point of one token or whitespace as the same value.
		/// </summary>
		private readonly List<SequenceReference> _sequence = new List<SequenceReference>();
		private readonly List<T> _tokens = new List<T>();

		// Keep references to whitespace objects to check for updates and avoid their disposal while included in the sequence
		// (if we didn't keep them as references they could be disposed if they are not in use anywhere else in the app's scope).
		private readonly List<IWhitespace> _whitespaces = new List<IWhitespace>();

		#region Properties

		public string Text { get; private set; } = "";

		#endregion

		#region Methods

		#region ITokenAttachmentListener Methods

		/// <summary>
		/// An add or update removes every reference to the whitespace and then inserts it again
		/// next to its token. A remove only deletes it.
		/// </summary>
		void ITokenAttachmentListener.OnAttachmentUpdated(IToken token, AttachmentOperation operation, ITokenAttachment attachment)
		{
			if (attachment is IWhitespace whitespace)
			{
				// select the range for this token
				var tokenIndex = _tokens.IndexOf((T) token);
				// Tokens that are no longer in this sequence are ignored.
				if (tokenIndex < 0)
				{
					return;
				}

				// Only the first slot holding an equal whitespace is found and cleared here.
				var whitespaceIndex = _whitespaces.IndexOf(whitespace);
				if (whitespaceIndex >= 0)
				{
					var referencesToRemove = _sequence.Where(r => r.ReferenceType == ReferenceType.Whitespace && r.ReferenceIndex == whitespaceIndex).ToList();
					_sequence.RemoveAll(r => referencesToRemove.Contains(r));
					// The slot is set to null instead of removed, so the indices held by later
					// whitespace references stay valid.
					_whitespaces.RemoveAt(whitespaceIndex);

					// This lets us check for changes in whitespace
					_whitespaces.Insert(whitespaceIndex, null);
				}

				if (operation != AttachmentOperation.Remove)
				{
					// Insert whitespace at the appropriate index
					// (accounting for the fact that there may multiple occurrences of the same ("falsy") whitespace)
					var whitespaceOccurrenceIndex = GetTokenWhitespace(tokenIndex, whitespace.Edge).IndexOf(whitespace);

					// Find the whitespace in the text sequence according to its edge
					var tokenCharacterRange = GetRangeInTextForTokenAtIndex(tokenIndex);
					var elementIndex = whitespace.Edge == WhitespaceEdge.Leading ? tokenCharacterRange.Location : tokenCharacterRange.Location + tokenCharacterRange.Length;
					var whitespaceReferenceGroup = new List<SequenceReference>();
					if (whitespace.Edge == WhitespaceEdge.Leading)
					{
						// Walks left from the token start until it reaches the previous token or a
						// separator.
						var i = elementIndex - 1;
						for (; i >= 0; i--)
						{
							if (_sequence[i].ReferenceType == ReferenceType.Token)
							{
								// The leading whitespace group starts after the previous token
								break;
							}

							// If this is a separator whitespace just get the contiguous references to the left
							if (_whitespaces[_sequence[i].ReferenceIndex] is Separator)
							{
								break;
							}
						}

						// Moves i from the stopping reference, or from -1, onto the first
						// whitespace of the group.
						i++;

						if (i >= 0)
						{
							whitespaceReferenceGroup = _sequence.Skip(i).Take(elementIndex - i).Distinct().ToList();
						}
					}
					else
					{
						// The trailing group runs from the token end up to the next token or
						// separator.
						whitespaceReferenceGroup = _sequence.Skip(elementIndex).Distinct().TakeWhile(r => r.ReferenceType == ReferenceType.Whitespace && !(_whitespaces[r.ReferenceIndex] is Separator)).ToList();
					}

					if (whitespaceReferenceGroup.Count > 0)
					{
						// Inserts before the whitespace that now holds this occurrence position.
						// Otherwise it appends after the whole group.
						if (whitespaceOccurrenceIndex >= 0 && whitespaceOccurrenceIndex < whitespaceReferenceGroup.Count)
						{
							var whitespaceReference = whitespaceReferenceGroup[whitespaceOccurrenceIndex];
							elementIndex = _sequence.IndexOf(whitespaceReference);
						}
						else
						{
							elementIndex = _sequence.LastIndexOf(whitespaceReferenceGroup.Last()) + 1;
						}
					}

					// The new reference uses _whitespaces.Count before the Add below, so it points
					// at the slot that Add fills.
					_sequence.InsertRange(elementIndex, Enumerable.Repeat(new SequenceReference(ReferenceType.Whitespace, _whitespaces.Count), whitespace.Value.GetCodePointLength()));
					_whitespaces.Add(whitespace);
				}

				OnUpdate();
			}
		}

		#endregion

		public void Append(T token)
		{
			DoAppend(token);
			OnUpdate();
		}

		public void Append(IEnumerable<T> tokens)
		{
			foreach (var token in tokens)
			{
				DoAppend(token);
			}

			OnUpdate();
		}

		public IReadOnlyList<T> RemoveLast(int count = 1)
		{
			var removedTokens = DoRemoveLast(count);
			OnUpdate();
			return removedTokens;
		}

		/// <summary>
		/// Removes the last run of tokens joined by the mask. Example: for a b c with only b-c
		/// bound, the loop stops at i = 1 and removes b and c. If every pair is bound, i reaches 0
		/// and all tokens are removed.
		/// </summary>
		public IReadOnlyList<T> RemoveLastBound(TokenBinding tokenBindingMask)
		{
			if (_tokens.Count == 0)
			{
				return new List<T>();
			}

			// Let's find out how many tokens are to be removed.
			// Basically we are going backwards to find tokens bound by tokenBindingMask
			// and delete the longest cluster of said tokens.
			var i = _tokens.Count - 1;
			for (; i > 0; i--)
			{
				// working backwards we need always to test pairs of contiguous tokens
				// if we find at least two unbound tokens we found the sequence's boundaries
				if (!AreBound(_tokens[i - 1], _tokens[i], tokenBindingMask))
				{
					break;
				}
			}

			var removedTokens = DoRemoveLast(_tokens.Count - i);
			OnUpdate();
			return removedTokens;
		}

		public IReadOnlyList<T> GetLastBound(TokenBinding tokenBindingMask = TokenBinding.All)
		{
			if (_tokens.Count == 0)
			{
				return new List<T>();
			}

			// Let's find out how many tokens are to be returned.
			// Basically we are going backwards to find tokens bound by tokenBindingMask
			// and return the longest cluster of said tokens.
			var i = _tokens.Count - 1;
			for (; i > 0; i--)
			{
				// working backwards we need always to test pairs of contiguous tokens
				// if we find at least two unbound tokens we found the sequence's boundaries
				if (!AreBound(_tokens[i - 1], _tokens[i], tokenBindingMask))
				{
					break;
				}
			}

			// Same walk as RemoveLastBound, but nothing is removed.
			return _tokens.Skip(i).ToList();
		}

		public void Clear()
		{
			// Listeners are detached before _tokens is cleared because the overrides look tokens
			// up by index.
			for (int i = 0; i < _tokens.Count; i++)
			{
				RemoveTokenAttachmentListener(i);
			}

			_tokens.Clear();
			_whitespaces.Clear();
			_sequence.Clear();

			OnUpdate();
		}

		/// <summary>
		/// Returns each intersected part as a range relative to its token start. Example: a token
		/// at (4,5) and a text range (6,10) intersect in (6,3), which gives (2,3).
		/// </summary>
		public IReadOnlyList<BritezaRange<int>> GetTokenTextRangesForTextRange(BritezaRange<int> textRange, out int firstIntersectingTokenIndex)
		{
			var tokenRanges = new List<BritezaRange<int>>();
			firstIntersectingTokenIndex = -1;
			var tokenIndexRange = GetTokenIndexRangeForTextRange(textRange);
			if (tokenIndexRange.Length == 0)
			{
				return tokenRanges;
			}

			firstIntersectingTokenIndex = tokenIndexRange.Location;
			for (int i = firstIntersectingTokenIndex; i < firstIntersectingTokenIndex + tokenIndexRange.Length; i++)
			{
				var tokenTextRange = GetRangeInTextForTokenAtIndex(i);
				var intersection = textRange.Intersect(tokenTextRange);
				tokenRanges.Add(new BritezaRange<int>(intersection.Location - tokenTextRange.Location, intersection.Length));
			}

			return tokenRanges;
		}

		public BritezaRange<int> GetRangeInTextForTokenAtIndex(int tokenIndex)
		{
			int startIndex = _sequence.FindIndex(r => r.ReferenceType == ReferenceType.Token && r.ReferenceIndex == tokenIndex);
			if (startIndex < 0) // this can only happen if tokenIndex out of bounds
			{
				return new BritezaRange<int>(0, 0);
			}

			// A token's code points are contiguous, so the run length is its length in the
			// sequence.
			int length = _sequence.Skip(startIndex).TakeWhile(r => r.ReferenceType == ReferenceType.Token && r.ReferenceIndex == tokenIndex).Count();
			return new BritezaRange<int>(startIndex, length);
		}

		/// <summary>
		/// Assumes the tokens in the range have ascending, contiguous indices. A range that is
		/// whitespace only, or starts past the end, gives (0,0).
		/// </summary>
		public BritezaRange<int> GetTokenIndexRangeForTextRange(BritezaRange<int> textRange)
		{
			if (textRange.Location >= _sequence.Count)
			{
				return new BritezaRange<int>(0, 0);
			}

			var tokenIndexes = _sequence
				.Skip(textRange.Location)
				.Take(textRange.Length)
				.Where(r => r.ReferenceType == ReferenceType.Token)
				.Select(r => r.ReferenceIndex)
				.Distinct()
				.ToList();

			if (tokenIndexes.Count == 0)
			{
				return new BritezaRange<int>(0, 0);
			}

			return new BritezaRange<int>(tokenIndexes[0], tokenIndexes.Count);
		}

		public List<T> SelectRange(BritezaRange<int> characterRange, out BritezaRange<int> selectedTextRange, out string selectedText)
		{
			if (characterRange.Location == 0 && characterRange.Length == Text.Length)
			{
				// This is a radical change. We do not include trailing whitespaces which is the preferred behaviour
				// specially when calling this method from UI.
				selectedText = Text;
				selectedTextRange = characterRange;
				return this.ToList();
			}

			var tokenIndexRange = GetTokenIndexRangeForTextRange(characterRange);
			if (tokenIndexRange.Length == 0)
			{
				selectedTextRange = new BritezaRange<int>(0, 0);
				selectedText = string.Empty;
				return new List<T>();
			}

			// A single hit token widens the selection to that whole token.
			if (tokenIndexRange.Length == 1)
			{
				var tokenIndex = tokenIndexRange.Location;
				var token = this[tokenIndex];
				selectedTextRange = GetRangeInTextForTokenAtIndex(tokenIndex);
				selectedText = token.Text;
				return new List<T> { token };
			}

			var firstTokenIndex = tokenIndexRange.Location;
			var firstTokenTextRange = GetRangeInTextForTokenAtIndex(firstTokenIndex);

			var lastTokenIndex = tokenIndexRange.Location + tokenIndexRange.Length - 1;
			var lastTokenTextRange = GetRangeInTextForTokenAtIndex(lastTokenIndex);

			// With several tokens, the inner whitespace is included but whitespace outside the
			// first and last token is not.
			selectedTextRange = firstTokenTextRange.Union(lastTokenTextRange);
			selectedText = Text.GetCharacters().Skip(selectedTextRange.Location).Take(selectedTextRange.Length).Combine("");

			var tokens = new List<T>();
			for (int i = firstTokenIndex; i <= lastTokenIndex; i++)
			{
				tokens.Add(this[i]);
			}

			return tokens;
		}

		/// <summary>
		/// The whitespace at a code-point index of Text, looked up inside a nested word sequence when
		/// the index falls on one; null on a word's text or outside Text.
		/// </summary>
		public IWhitespace GetWhitespaceAtIndex(int characterIndex)
		{
			if (characterIndex < 0 || characterIndex >= _sequence.Count)
			{
				return null;
			}

			var reference = _sequence[characterIndex];
			if (reference.ReferenceType == ReferenceType.Token)
			{
				return (_tokens[reference.ReferenceIndex] as TokenSequence<IWordToken>)?.GetWhitespaceAtIndex(
					characterIndex - GetRangeInTextForTokenAtIndex(reference.ReferenceIndex).Location);
			}

			return _whitespaces[reference.ReferenceIndex];
		}

		public int GetTokenIndexForCharacterAtIndex(int characterIndex, out bool betweenTokens)
		{
			betweenTokens = false;
			// Past the end returns -1 with betweenTokens false. Whitespace before the first token
			// returns -1 with betweenTokens true.
			if (characterIndex >= _sequence.Count)
			{
				return -1;
			}

			betweenTokens = _sequence[characterIndex].ReferenceType == ReferenceType.Whitespace;
			if (!betweenTokens)
			{
				return _sequence[characterIndex].ReferenceIndex;
			}

			// The character at characterIndex is a whitespace. To determine if should fall on a token or not,
			// we look for the previous token and use that.
			for (var i = characterIndex - 1; i >= 0; i--)
			{
				if (_sequence[i].ReferenceType == ReferenceType.Token)
				{
					return _sequence[i].ReferenceIndex;
				}
			}

			return -1;
		}

		public abstract void SetAttributesForTextRange(BritezaRange<int> range, TextAttribute attributes);

		public abstract IReadOnlyCollection<(TextAttribute, BritezaRange<int>)> GetTextRangesForAttributes(TextAttribute attributes);

		#endregion

		#region Protected Methods

		protected abstract string GetSeparator(T token1, T token2);

		protected abstract bool AreBound(T token1, T token2, TokenBinding tokenBindingMask);

		protected virtual void OnUpdate()
		{
			// Distinct collapses each run of repeated references into one, so every token or
			// whitespace text is emitted once. This works because each reference value occurs in a
			// single run. Nulled whitespace slots are never referenced.
			Text = _sequence.Distinct().Select(r => r.ReferenceType == ReferenceType.Token ? _tokens[r.ReferenceIndex].Text : _whitespaces[r.ReferenceIndex].Value).Combine("");
		}

		protected virtual void AddTokenAttachmentListener(int tokenIndex)
		{
		}

		protected virtual void RemoveTokenAttachmentListener(int tokenIndex)
		{
		}

		protected virtual IReadOnlyList<IWhitespace> GetTokenWhitespace(int tokenIndex, WhitespaceEdge edge)
		{
			return NoWhitespace;
		}

		protected void DoAppend(T token)
		{
			// Null tokens are skipped and use no index.
			if (token == null)
			{
				return;
			}

			var tokenIndex = _tokens.Count;
			// Read before the Add, otherwise this would return the new token.
			var previousToken = this.LastOrDefault();
			_tokens.Add(token);
			// Runs after the Add because the override looks the token up with this[tokenIndex].
			AddTokenAttachmentListener(tokenIndex);
			if (previousToken != null)
			{
				// Layout per token is separator, then leading whitespace, then token code points,
				// then trailing whitespace.
				AddTokenSeparator(previousToken, token);
			}

			AddWhitespace(tokenIndex, WhitespaceEdge.Leading);
			_sequence.AddRange(Enumerable.Repeat(new SequenceReference(ReferenceType.Token, tokenIndex), token.Text.GetCodePointLength()));
			AddWhitespace(tokenIndex, WhitespaceEdge.Trailing);
		}

		protected IReadOnlyList<T> DoRemoveLast(int count = 1)
		{
			// The count is clamped to the number of tokens. Zero or negative removes nothing.
			var removeCount = _tokens.Count < count ? _tokens.Count : count;
			if (removeCount <= 0)
			{
				return new List<T>();
			}

			var firstRemovedIndex = _tokens.Count - removeCount;
			var removedTokens = _tokens.Skip(firstRemovedIndex).ToList();
			// Listeners are detached while the indices still address the removed tokens.
			for (int i = firstRemovedIndex; i < firstRemovedIndex + removeCount; i++)
			{
				RemoveTokenAttachmentListener(i);
			}

			_tokens.RemoveRange(firstRemovedIndex, removeCount);
			if (_tokens.Count == 0)
			{
				_sequence.Clear();
				_whitespaces.Clear();
			}
			else
			{
				var lastTokenIndex = _tokens.Count - 1;
				// The cut starts after the new last token's code points.
				var removeFromIndex = _sequence.FindLastIndex(r => r.ReferenceType == ReferenceType.Token && r.ReferenceIndex == lastTokenIndex) + 1;

				// Keep the trailing whitespace of the new last token
				var trailingWhitespaceLength = GetTokenWhitespace(lastTokenIndex, WhitespaceEdge.Trailing).Sum(whitespace => whitespace.Value.GetCodePointLength());
				// Skips the code points of the whitespace its token reports now, so that
				// whitespace stays in the sequence.
				removeFromIndex += trailingWhitespaceLength;

				var removedWhitespaceIndexes = _sequence
					.Skip(removeFromIndex)
					.Where(r => r.ReferenceType == ReferenceType.Whitespace)
					.Distinct()
					.Select(r => r.ReferenceIndex)
					.ToList();

				var removeLength = _sequence.Count - removeFromIndex;
				_sequence.RemoveRange(removeFromIndex, removeLength);
				foreach (var whitespaceIndex in removedWhitespaceIndexes)
				{
					// Slots are nulled rather than removed, for the same index stability as in
					// OnAttachmentUpdated. _whitespaces only shrinks on Clear or when every token
					// is removed.
					_whitespaces.RemoveAt(whitespaceIndex);
					_whitespaces.Insert(whitespaceIndex, null);
				}
			}

			return removedTokens;
		}

		#endregion

		#region Private Methods

		private void AddTokenSeparator(T token1, T token2)
		{
			var separator = new Separator(GetSeparator(token1, token2));
			// An empty separator adds no references and takes no whitespace slot.
			if (separator.Value.Length > 0)
			{
				_sequence.AddRange(Enumerable.Repeat(new SequenceReference(ReferenceType.Whitespace, _whitespaces.Count), separator.Value.GetCodePointLength()));
				_whitespaces.Add(separator);
			}
		}

		private void AddWhitespace(int tokenIndex, WhitespaceEdge edge)
		{
			foreach (var whitespace in GetTokenWhitespace(tokenIndex, edge))
			{
				_sequence.AddRange(Enumerable.Repeat(new SequenceReference(ReferenceType.Whitespace, _whitespaces.Count), whitespace.Value.GetCodePointLength()));
				_whitespaces.Add(whitespace);
			}
		}

		#endregion

		#region IReadOnlyList<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return _tokens.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count => _tokens.Count;

		public T this[int index] => _tokens[index];

		#endregion

		#region Helper Classes, Enumerations and Structures

		// It's a special kind of token that only contains whitespace (trailing edge). It is used when separating tokens
		// to replace implicit separators such as space.
		// Note that because it only contains whitespace it cannot set token range properties.
		private class Separator : IWhitespace, ITokenAttachment
		{
			public Separator(string value)
			{
				Value = value ?? "";
			}

			#region IWhitespace Members

			public WhitespaceEdge Edge => WhitespaceEdge.Trailing;

			public string Value { get; }

			public IWordToken WhitespaceProviderToken { get; set; }

			#endregion
		}

		public enum ReferenceType
		{
			Token,
			Whitespace
		}

		/// <summary>
		/// Has no Equals override, so equality is the default field-by-field value comparison.
		/// </summary>
		private readonly struct SequenceReference
		{
			public SequenceReference(ReferenceType type, int index)
			{
				ReferenceType = type;
				ReferenceIndex = index;
			}

			public ReferenceType ReferenceType { get; }

			public int ReferenceIndex { get; }

			public override string ToString()
			{
				return base.ToString();
			}
		}

		#endregion

		#region Fields

		private static readonly IReadOnlyList<IWhitespace> NoWhitespace = new List<IWhitespace>();
		#endregion
	}
}
