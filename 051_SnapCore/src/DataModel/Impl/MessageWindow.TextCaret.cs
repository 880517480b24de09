using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.LanguageModel;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.DataModel.Impl
{
	partial class MessageWindow
	{
		// ***********************************************************************************************

		/// <summary>
		///		Performs the operation at the text caret.
		/// </summary>
		/// <param name="replaceSelectedText">Indicates whether to replace the selected text with the characters at the
		///  current <see cref="TextCaret"/>.</param>
		/// <param name="operation">The delegate of operation to perform at the text caret position.
		///  <para>This operation is subject to the following limitations:</para>
		///  <list type="bullet">
		///   <item><description>No modifications (insertion or removal) can be performed to the left of the
		///    <see cref="TokenContextForCaret.LeadingContextTokens"/>.</description></item>
		///   <item><description>No modifications can be performed to the right of the
		///    <see cref="TokenContextForCaret.TrailingContextTokens"/>.</description></item>
		///   <item><description>The total of all modifications cannot exceed the current selection
		///    length.</description></item>
		///   <item><description>If the splitting of a token occurs, which will incur a semantic change regarding
		///    the already existing symbol and attachments, then all existing symbols and attachments become
		///    converted to a supporting value, with the assumptions that this will cause the least amount of
		///    disruption and maintain continuity for the user.</description></item>
		///   <item><description>If the combining of tokens occurs, which will incur a semantic change regarding
		///    the existing symbol and attachments, then all existing symbols and attachments become concatenated
		///    and considered discrete, with the assumptions that this will cause the least amount of disruption and
		///    maintain continuity for the user.</description></item>
		///  </list>
		/// </param>
		private void DoPerformOperationAtTextCaret(bool replaceSelectedText, TextCaretOperationDelegate operation)
		{
			if (operation == null)
				return;
			// Guards against re-entry while the sentences and symbol tokens are partly stashed.
			// The flag must be cleared on every path that leaves the method.
			if (_caretOperationInProgress)
				return;
			_caretOperationInProgress = true;
			var scope = new CaretOperationScope { operation = operation };

			// Sentence-relative index of a caret index; the first sentence starts at 0.
			int _getTokenPositionForTextCaretIndex(int textIndex, int sentenceIndex) => sentenceIndex == 0
				? textIndex
				: textIndex - _sentences.GetRangeInTextForTokenAtIndex(sentenceIndex).Location;

			// Prepare operation
			bool selecting = Caret.Selection;
			(int textIndex1, int textIndex2) = Caret.GetOrderedIndices();

			// Get the actual lead and trail positions
			(TokenPosition? leadTokenPosition, TokenPosition? trailTokenPosition) = GetTokenPositionsForTextCaret();

			bool doReplace = leadTokenPosition.HasValue && trailTokenPosition.HasValue && replaceSelectedText;

			// Lengths are in code points, the same unit as caret locations.
			int textUnicodeLength = _sentences.Text.GetCodePointLength();

			// Special condition check - caret must not be at end when preserving this type of operation
			if (doReplace && !selecting && Caret.Position.Location >= textUnicodeLength)
				doReplace = false;

			if (doReplace)
			{
				// Prepare positions
				TokenPosition leadTokenPos = leadTokenPosition.Value;
				TokenPosition trailTokenPos = trailTokenPosition.Value;
				SentenceToken leadSentence = _sentences[leadTokenPos.SentenceIndex];
				SentenceToken trailSentence = _sentences[trailTokenPos.SentenceIndex];
				IWordToken leadToken = leadSentence[leadTokenPos.TokenIndex];
				IWordToken trailToken = trailSentence[trailTokenPos.TokenIndex];

				// Prepare whitespace
				var leadTokenLeadingWhitespace = leadToken.GetWhitespace(WhitespaceEdge.Leading);
				var leadTokenTrailingWhitespace = leadToken.GetWhitespace(WhitespaceEdge.Trailing);
				// Each whitespace attachment is repeated once per code point, so tokenTexts holds
				// one entry per code point and lines up with caret offsets; Distinct() later folds
				// the repeats back to one entry per attachment.
				var leadWhitespaceListLeading = leadTokenLeadingWhitespace.SelectMany((w) => Enumerable.Repeat(w, w.Value.GetCodePointLength()))
					.ToList();
				var leadWhitespaceListTrailing = leadTokenTrailingWhitespace
					.SelectMany((w) => Enumerable.Repeat(w, w.Value.GetCodePointLength())).ToList();
				List<string> leadTextList = leadToken.Text.GetCharacters().ToList();

				// Get lead text and create a data structure matching ranking and includes whitespace
				List<(IWhitespace, IWordToken, string)> tokenTexts = new List<(IWhitespace, IWordToken, string)>();
				tokenTexts.AddRange(leadWhitespaceListLeading.Select((w) => (w, leadToken, w.Value)));
				tokenTexts.AddRange(leadTextList.Select((c) => ((IWhitespace) null, leadToken, c)));
				tokenTexts.AddRange(leadWhitespaceListTrailing.Select((w) => (w, leadToken, w.Value)));
				if (leadToken != trailToken)
				{
					var trailTokenLeadingWhitespace = trailToken.GetWhitespace(WhitespaceEdge.Leading);
					var trailTokenTrailingWhitespace = trailToken.GetWhitespace(WhitespaceEdge.Trailing);
					var trailWhitespaceListLeading = trailTokenLeadingWhitespace
						.SelectMany((w) => Enumerable.Repeat(w, w.Value.GetCodePointLength())).ToList();
					var trailWhitespaceListTrailing = trailTokenTrailingWhitespace
						.SelectMany((w) => Enumerable.Repeat(w, w.Value.GetCodePointLength())).ToList();
					List<string> trailTextList = leadToken != trailToken
						? trailToken.Text.GetCharacters().ToList()
						: null;
					tokenTexts.AddRange(trailWhitespaceListLeading.Select((w) => (w, trailToken, w.Value)));
					tokenTexts.AddRange(trailTextList.Select((w) => ((IWhitespace) null, trailToken, w)));
					tokenTexts.AddRange(trailWhitespaceListTrailing.Select((w) => (w, trailToken, w.Value)));
				}

				// Get lead text indices
				BritezaRange<int> leadTextRange = leadSentence.GetRangeInTextIncludingWhitespaceForTokenAtIndex(
					leadTokenPos.TokenIndex);
				BritezaRange<int> trailTextRange = trailSentence.GetRangeInTextIncludingWhitespaceForTokenAtIndex(
					trailTokenPos.TokenIndex);
				int textStart1 = _getTokenPositionForTextCaretIndex(textIndex1, leadTokenPos.SentenceIndex);
				int textEnd1 = _getTokenPositionForTextCaretIndex(textIndex2, trailTokenPos.SentenceIndex);
				textStart1 = textStart1 - leadTextRange.Location;
				textEnd1 = textEnd1 - trailTextRange.Location;
				// When the selection spans two tokens, the end offset is relative to the trail
				// token, so it is shifted past the lead token's entries to index the combined
				// list. Example: lead entries 1 + 3 + 1 = 5, so trail offset 2 becomes 7.
				if (leadToken != trailToken)
					textEnd1 += leadWhitespaceListLeading.Count + leadTextList.Count +
					            leadWhitespaceListTrailing.Count;
				BritezaRange<int> leadTextStashRange = new BritezaRange<int>(textStart1, textEnd1 - textStart1);

				// Remove whitespace attachments
				foreach ((IWhitespace, IWordToken, string) item in tokenTexts.Range(leadTextStashRange).ToList()
					.Where((item) => item.Item1 != null)
					.Distinct())
				{
					item.Item2.RemoveAttachment(item.Item1);
				}

				// Get ranges for the stashing operation
				BritezaRange<int> leadTextInsertionRange = new BritezaRange<int>(0, leadTextStashRange.Location);
				// Splits tokenTexts around the selection. Example: Count 10, stash (3, 2) gives
				// lead (0, 3) and trail (5, 10 - 3 - 2 = 5).
				BritezaRange<int> trailTextInsertionRange = new BritezaRange<int>(
					leadTextStashRange.Location + leadTextStashRange.Length,
					tokenTexts.Count - leadTextInsertionRange.Length - leadTextStashRange.Length);
				// Write lead text
				string transcription = tokenTexts.Range(leadTextInsertionRange)
					.Concat(tokenTexts.Range(trailTextInsertionRange)).Select((item) => item.Item3)
					.Combine("");
				List<(IWhitespace, IWordToken, string)> leadInfoTokenTexts = tokenTexts
					.Range(leadTextInsertionRange)
					.Where((item) => item.Item1 != null)
					.Distinct().ToList();
				List<(IWhitespace, IWordToken, string)> trailInfoTokenTexts = tokenTexts
					.Range(trailTextInsertionRange)
					.Where((item) => item.Item1 != null)
					.Distinct().ToList();

				// Stash change
				TokenStash trailStash = StashContentsFromPosition(trailTokenPos);
				StashContentsFromPosition(leadTokenPos);
				// Cleared before InsertTokens and the nested DoPerformOperationAtTextCaret call
				// below; otherwise the nested call would stop at the guard and do nothing.
				_caretOperationInProgress = false;
				// Write lead text
				if (!String.IsNullOrWhiteSpace(transcription))
				{
					List<IWordToken> insertTokens = leadSentence.LanguageModel.WordTokenize(transcription).ToList();
					if (insertTokens.Count == 1)
					{
						// If there is only one token it a transformation of the lead token
						IWordToken transformedToken = insertTokens.First();
						transformedToken.CopyWhitespace(leadToken, WhitespaceEdge.Leading);
						transformedToken.CopyWhitespace(trailToken, WhitespaceEdge.Trailing);
						// Counts only text entries (null whitespace), so the format range covers
						// just the surviving lead characters.
						int leadCount = tokenTexts
							.Range(leadTextInsertionRange)
							.Where((item) => item.Item1 == null).Select((item) => item.Item3).Count();
						transformedToken.CopyFormat(leadToken, new BritezaRange<int>(0, leadCount));
						if (leadToken != trailToken)
						{
							int trailCount = tokenTexts
								.Range(trailTextInsertionRange)
								.Where((item) => item.Item1 == null).Select((item) => item.Item3).Count();
							// Format from the trail token starts where its surviving characters
							// begin. Example: "dog" with 2 characters left gives start 3 - 2 = 1.
							int start = trailToken.Text.GetCodePointLength() - trailCount;
							transformedToken.CopyFormat(trailToken, start);
						}
						InsertTokens(insertTokens, leadSentence.LanguageModel, true);
					}
					else
					{
						IWordToken leadWord = insertTokens.First();
						IWordToken trailWord = insertTokens.Last();
						foreach (var info in leadInfoTokenTexts)
							leadWord.AddAttachment(info.Item1);
						foreach (var info in trailInfoTokenTexts)
							trailWord.AddAttachment(info.Item1);

						// See if there is a space between the transformed text and the trail token that still shouldn't be
						if (leadSentence.LanguageModel.UnboundTokenSeparator.Equals(" ", StringComparison.Ordinal) &&
						    !leadSentence.LanguageModel.AreBound(leadWord, trailWord))
						{
							// Starting whitespace is what's important
							var (item1, _, _) = leadInfoTokenTexts.FirstOrDefault((item) => item.Item1 != null && item.Item1.Edge == WhitespaceEdge.Trailing);
							if (item1 == null)
							{
								// If there is no trailing whitespace, but there is Leading whitespace, potentially clear
								var (whitespace, _, _) = trailInfoTokenTexts.FirstOrDefault((item) => item.Item1 != null && item.Item1.Edge == WhitespaceEdge.Leading);
								if (whitespace != null)
									trailWord.RemoveAttachment(whitespace);
							}
							else
							{
								leadWord.RemoveAttachment(item1);
							}
						}
						InsertTokens(insertTokens, leadSentence.LanguageModel, true);
					}
				}
				else
				{
					int strLen = _sentences.Text.GetCodePointLength();
					// diff is the gap between the selection start and the shortened text's end.
					// The caret is placed at the end first so the spaces are inserted there.
					int diff = textIndex1 - strLen;
					_caret = TextCaret.Factory(strLen, _caret.Overtype);
					InsertSpace(false, diff);
				}
				// Restore caret position
				_caret = TextCaret.Factory(textIndex1, 1, _caret.Overtype);
				// Perform caret operation
				DoPerformOperationAtTextCaret(false, new TrailingStashScope
				{
					leadToken = leadToken, trailToken = trailToken, trailStash = trailStash, caretScope = scope
				}.ApplyOperationWithTrailingStash);
				// Restore trail info, if necessary
				if (string.IsNullOrEmpty(transcription) && trailInfoTokenTexts.Count > 0)
				{
					// The caret is cached because InsertSpace moves it.
					TextCaret cache = _caret;
					InsertSpace(false, trailInfoTokenTexts.Count);
					// Restore caret
					SetCaret(cache, true, true, false);
				}
				// Insert trail token info
				if (trailStash.Count > 0)
				{
					// The first token of the first group is skipped, because its surviving
					// characters already went into the transcription.
					List<IWordToken> trailTokens = trailStash[0].Item2.Skip(1).ToList();
					if (trailTokens.Count > 0)
						InsertTokens(trailTokens, trailStash[0].Item1, true, false);
					// Later groups are appended with their own language model, image and
					// auto-symbolated flag.
					for (int n = 1; n < trailStash.Count; n++)
					{
						(ILanguageModel trailLanguageModel, SymbolTokenStash trailTokenStash) = trailStash[n];
						_symbolTokens.Append(trailTokenStash, trailTokenStash.Image, trailLanguageModel,
							trailTokenStash.AutoSymbolated);
						for (int t=0; t<trailTokenStash.Count; t++)
							_sentences.Append(trailTokenStash[t], trailLanguageModel, false);
					}
					OnUpdateTokens();
				}
				return;
			}

			// Stash tokens in operational range
			TokenStash stash = TokenStash.None;
			// At the end of the text there is nothing to the right to stash, so the context comes
			// from the last sentence instead.
			if (leadTokenPosition.HasValue && Caret.Position.Location < textUnicodeLength)
				stash = StashContentsFromPosition(leadTokenPosition.Value);
			scope.stash = stash;

			// Retrieve context
			TokenContextForCaret context = TokenContextForCaret.None;
			if (stash.Count > 0)
			{
				context = new TokenContextForCaret();
				// Store the initial token position loaded into the stash
				TokenPosition leadTokenPos = leadTokenPosition.Value;
				(ILanguageModel firstLanguageModel, SymbolTokenStash firstTokens) = stash[0];
				context.LanguageModel = firstLanguageModel; // Context language model is taken from lead token
				IWordToken firstLeadToken = firstTokens[0];
				int firstLeadTokenTextLength = firstLeadToken.Text.GetCodePointLength();
				// SplitIndex 0 gives Lead, the full code point length gives Trail, and anything
				// between gives Middle. Example: "hello" split at 2 is Middle.
				context.SplitPosition = leadTokenPos.SplitIndex == 0
					? SplitPosition.Lead
					: leadTokenPos.SplitIndex == firstLeadTokenTextLength
						? SplitPosition.Trail
						: SplitPosition.Middle;
				// Take care of audio attachments that require splitting
				AudioAttachment firstLeadTokenAudio = firstLeadToken.GetAudioAttachment();
				if (firstLeadTokenAudio != null)
				{
					// A recording is kept only if the split falls on an edge that the recording
					// marks: Trail needs End and Lead needs Start. A Middle split always clears
					// it.
					if (context.SplitPosition == SplitPosition.Trail)
						_clearAudioAttachmentsFromStash = !firstLeadTokenAudio.Position.HasFlag(AudioAttachmentPosition.End);
					else if (context.SplitPosition == SplitPosition.Lead)
						_clearAudioAttachmentsFromStash = !firstLeadTokenAudio.Position.HasFlag(AudioAttachmentPosition.Start);
					else
						_clearAudioAttachmentsFromStash = true; // Definitely clear if moving towards the middle
				}

				// Determine if the first token should be restored to it's first state
				if (context.SplitPosition == SplitPosition.Middle)
				{
					// Create new token, so move part that isn't going to be edited to the end of token
					string first = firstLeadToken.Text.GetCharacters().Take(leadTokenPos.SplitIndex).Combine("");
					// Only the text before the split index is re-added. It keeps the leading
					// whitespace and format but gets no symbol image, because the word has
					// changed.
					IWordToken transformedToken = firstLanguageModel.FactoryWordToken(first)
						.CopyWhitespace(firstLeadToken, WhitespaceEdge.Leading);
					// Audio of last sentence token
					RemoveAudioAttachments(_sentences.LastOrDefault());
					transformedToken.CopyFormat(firstLeadToken);
					_sentences.Append(transformedToken, firstLanguageModel, false);
					_symbolTokens.Append(transformedToken, null, firstLanguageModel, false);
				}
				else if (context.SplitPosition == SplitPosition.Trail)
				{
					// Determine the punc because the symbol image will change with a changed token
					if (firstTokens.GetLastBound(firstLanguageModel) == firstTokens.Count)
					{
						_sentences.Append(firstLeadToken, firstLanguageModel, false);
						_symbolTokens.Append(firstLeadToken, firstTokens.Image, firstLanguageModel, firstTokens.AutoSymbolated);
					}
					else
					{
						_sentences.Append(firstLeadToken, firstLanguageModel, false);
						_symbolTokens.Append(firstLeadToken, null, firstLanguageModel, false);
					}
				}

				// Get the last sentence token to provide context from (they get modified)
				SentenceToken lastSentenceToken = _sentences.LastOrDefault();
				int leadingTokenCount = 0;
				// Check to see if the lastSentenceToken is from the right language model
				if (lastSentenceToken != null && lastSentenceToken.LanguageModel == firstLanguageModel)
				{
					// Rounds half of the count up for whole counts: 5 tokens give (int)3.0 = 3, 4
					// give (int)2.5 = 2, and 0 gives 0.
					int ten = (int) (lastSentenceToken.Count * 0.5f + 0.5f); // Ceiling
					leadingTokenCount = ten;
					// The leading reflects the last half of the tokens in the sentence
					context.LeadingContextTokens = lastSentenceToken.Skip(lastSentenceToken.Count - ten).ToList();
				}

				IReadOnlyList<IWordToken> _getTrailingContext(int contextSize, IWordToken leadToken, ILanguageModel languageModel,
					SymbolTokenStash tokens)
				{
					var leadScope = new LeadTokenScope
					{
						leadTokenPosition = leadTokenPos, firstStashLeadTokenTextLength = firstLeadTokenTextLength,
						firstStashLeadToken = leadToken, firstStashLanguageModel = languageModel, firstStashTokens = tokens
					};
					return scope.CollectPrecedingContextTokens(contextSize, ref leadScope);
				}

				// Asks for twice as many trailing tokens as leading ones. This is zero when the
				// last sentence uses a different language model.
				context.TrailingContextTokens = _getTrailingContext(leadingTokenCount * 2, firstLeadToken,
					firstLanguageModel, firstTokens);
			}
			else
			{
				// Add tokens from any part of the sentence data
				if (_sentences.Count > 0)
				{
					context = new TokenContextForCaret();
					// Without a stash, the whole last sentence is the leading context and the
					// caret counts as trailing it.
					context.LanguageModel = _sentences.Last().LanguageModel;
					context.LeadingContextTokens = _sentences.Last();
					context.SplitPosition = SplitPosition.Trail;
				}
			}

			if (_sentences.Count > 0)
			{
				// Check last sentence token to see if a clear is necessary
				var l = _sentences.Last()?.Last()?.GetAudioAttachment();
				// A last token whose audio does not mark End no longer finishes an utterance, so
				// the audio for that sentence is removed.
				if (l != null && !l.Position.HasFlag(AudioAttachmentPosition.End))
				{
					// Remove the existing end symbols, as the split ones that remain don't end an utterance
					RemoveAudioAttachments(_sentences.Last());
				}
			}

			if (stash.Count > 0 && _clearAudioAttachmentsFromStash)
			{
				// Strip away all the matched audio attachments
				AudioAttachment att = null;
				// Strips one recording's audio from consecutive stashed tokens while the value
				// stays the same and the position moves forward in enum order, with Middle allowed
				// to repeat. It stops at the first token without audio, with another value, or
				// with a position that does not advance.
				foreach (var stashItem in stash.ToList())
				{
					foreach (IWordToken stashedToken in stashItem.Item2)
					{
						AudioAttachment audioAtt = stashedToken.GetAudioAttachment();
						if (audioAtt != null)
						{
							if (att != null)
							{
								if (att.Value == audioAtt.Value)
								{
									if (audioAtt.Position > att.Position ||
									    att.Position == AudioAttachmentPosition.Middle &&
									    audioAtt.Position == AudioAttachmentPosition.Middle)
									{
										att = audioAtt;
										stashedToken.RemoveAttachment(audioAtt);
									}
									else
									{
										att = null;
										break;
									}
								}
								else
								{
									att = null;
									break;
								}
							}
							else
							{
								att = audioAtt;
								stashedToken.RemoveAttachment(audioAtt);
							}
						}
						else
						{
							att = null;
							break;
						}
					}
					if (att == null)
						break;
				}
			}

			// Yield operation
			TrailingTokenBehavior behavior = TrailingTokenBehavior.Append;
			scope.context = context;
			operation(context, ref behavior);
			// With no sentences left there is nothing to bind or push, so Append is forced.
			if (_sentences.Count == 0)
				behavior = TrailingTokenBehavior.Append;
			// Check here to restore a possible binding
			if (behavior == TrailingTokenBehavior.Attach &&
			    context.LanguageModel.AreBound(_sentences.LastOrDefault()?.LastOrDefault(),
				    context.TrailingContextTokens.FirstOrDefault()))
				behavior = TrailingTokenBehavior.Append;
			if (behavior == TrailingTokenBehavior.Attach && context.TrailingContextTokens.Count > 0)
				ModifyLastBoundWordTokens(scope.JoinTrailingContextToken);
			else if (context.SplitPosition != null)
			{
				// Make sure to shave off the appended token, which was really the middle of the token from before
				_sentences.Append(_sentences.RemoveLast());
				_symbolTokens.Append(_symbolTokens.RemoveLast());
			}

			// Unwind stashed context
			if (stash.Count > 0)
			{
				int j = 0;
				int leadStashCount = 0;

				// Remove the stash if the start of a token requires modification (so any built up operations are not affected)
				int pushAmount = 0;
				// A Trail split and a non-Append behavior each use up one stashed token, so up to
				// two are consumed.
				if (context.SplitPosition == SplitPosition.Trail)
					++pushAmount;
				// Remove the stash if the behavior requires stealing a new token from the stash list
				if (behavior != TrailingTokenBehavior.Append)
					++pushAmount;
				if (pushAmount > 0)
				{
					while (pushAmount > 0)
					{
						(ILanguageModel stashLanguageModel, SymbolTokenStash stashSymbolTokens) = stash[j];
						// A group with no more tokens than are still to be consumed is dropped
						// whole and the next group is tried. The loop only continues past a fully
						// consumed group.
						if (stashSymbolTokens.Count <= pushAmount)
						{
							pushAmount -= stashSymbolTokens.Count;
							++j;
							if (j < stash.Count)
								continue;
							break;
						}
						else
						{
							// Put back the remaining words in this token
							InsertTokens(stashSymbolTokens.Skip(pushAmount).ToList(), stashLanguageModel, true, false);
							int howManyItemsInMiddleDidWePutBack = stashSymbolTokens.Count - pushAmount;
							if (pushAmount + howManyItemsInMiddleDidWePutBack < stashSymbolTokens.Count)
							{
								// Mark the difference, if there are left over tokens from the stash, as the leading stash tokens
								leadStashCount = stashSymbolTokens.Count - howManyItemsInMiddleDidWePutBack;
								break;
							}

							++j;
						}

						break;
					}
				}
				else if (context.TrailingContextTokens.Count > 0)
				{
					// Put the end of this token back, but *less any symbol or audio*
					(ILanguageModel lm0, SymbolTokenStash ts0) = stash[0];
					// The first trailing context token takes the place of the first stashed token,
					// and the rest of that group follows it.
					IWordToken end = context.TrailingContextTokens[0];
					IBritezaImage img =
						context.SplitPosition == SplitPosition.Middle
							? null
							: ts0
								.Image; // There is a risk that the first one had a very interesting image and it compares to be baseless
					// No image is given when the split was in the middle. Audio is cleared for a
					// middle split or an auto-symbolated group.
					bool clearAudio = context.SplitPosition == SplitPosition.Middle || ts0.AutoSymbolated;
					List<IWordToken> tokensToInsert = end.AsEnumerable().Concat(ts0.Skip(1)).ToList();
					if (clearAudio || img == null)
					{
						// Don't dare insert anything if we wouldn't have symbol attachments or audio
						InsertTokens(tokensToInsert, lm0, true, false);
					}
					else
					{
						InsertTokens(tokensToInsert, lm0, img, false);
					}

					// Group 0 has already been put back, so the append loop starts at group 1.
					j = 1;
				}

				for (int t = j; t < stash.Count; t++)
				{
					(ILanguageModel languageModel, SymbolTokenStash tokenStash) = stash[t];
					// Only in the first group being unwound are the tokens already consumed
					// skipped.
					int i = t == j ? leadStashCount : 0;
					_symbolTokens.Append(tokenStash.Skip(i), tokenStash.Image, languageModel,
						tokenStash.AutoSymbolated);
					for (int q = i; q < tokenStash.Count; q++)
					{
						_sentences.Append(tokenStash[q], languageModel, false);
					}
				}
			}

			// Figure out the caret position
			if (!_pendingCaret.HasValue)
			{
				int strLen = _sentences.Text.GetCodePointLength();
				int diff = strLen - textUnicodeLength;
				int caretPos = Caret.Overtype & doReplace ? 1 : 0;
				// The caret moves by the change in text length, measured from the selection start.
				// Example: the text grows from 20 to 23, so start 5 becomes 8.
				int caretPos2 = Caret.GetOrderedIndices().Item1 + diff + caretPos;
				// Clamped to the range 0 to strLen.
				caretPos2 = caretPos2 < 0 ? 0 : (caretPos2 > strLen ? strLen : caretPos2);
				_pendingCaret = TextCaret.Factory(caretPos2, Caret.Overtype);
			}

			// Restore operation
			_caretOperationInProgress = false;

			// Notify of changes
			OnUpdateTokens();
			SetCaret(_pendingCaret.Value, true, true, false);
		}
	}
}
