/*
 * Keeps per-token attachments and listeners in side tables keyed by token object, and builds
 * whitespace copying and text formatting on top of them. Changes to a token's attachment list made
 * through AddAttachment or RemoveAttachment notify the token's live listeners after the change.
 * CopyFormat merges format attachments from another token, clipping ranges to the token's
 * code-point length, while Format toggles attributes over the whole token or a range, splitting
 * overlapping format attachments and clearing the toggled bits from others. A format attachment
 * with a null range covers the whole token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;

namespace Snap.Core.LanguageModel
{
    public static class WordTokenExtensions
    {
        /// <summary>
        /// Lists live per token instance and go away with it; GetOrCreateValue creates an empty
        /// list the first time a token is read or written.
        /// </summary>
        private static readonly ConditionalWeakTable<IWordToken, List<ITokenAttachment>> _attachments = new ConditionalWeakTable<IWordToken, List<ITokenAttachment>>();
        /// <summary>
        /// Listeners are held weakly, so registering does not keep one alive; WeakReference
        /// compares by reference, so registering the same listener twice stores two entries and
        /// notifies it twice.
        /// </summary>
        private static readonly ConditionalWeakTable<IWordToken, HashSet<WeakReference<ITokenAttachmentListener>>> _listeners = new ConditionalWeakTable<IWordToken, HashSet<WeakReference<ITokenAttachmentListener>>>();

        public static AudioAttachment GetAudioAttachment(this IWordToken token)
        {
            return token.GetAttachments().OfType<AudioAttachment>().FirstOrDefault();
        }

        public static IReadOnlyList<ITokenAttachment> GetAttachments(this IWordToken token)
        {
            // The stored list itself is returned, typed read-only, so it reflects later additions
            // and removals.
            return _attachments.GetOrCreateValue(token);
        }

        public static void AddAttachment(this IWordToken token, ITokenAttachment attachment, ITokenAttachment before = null)
        {
            var attachments = _attachments.GetOrCreateValue(token);
            // The attachment is appended unless before is given and found; e.g. with [A, B] and
            // before = B it goes to index 1, giving [A, new, B].
            var insertPosition = attachments.Count;
            if (before != null)
            {
                var index = attachments.IndexOf(before);
                if (index >= 0)
                {
                    insertPosition = index;
                }
            }

            attachments.Insert(insertPosition, attachment);
            NotifyAttachmentListeners(token, AttachmentOperation.Add, attachment);
        }

        public static void RemoveAttachment(this IWordToken token, ITokenAttachment attachment)
        {
            var attachments = _attachments.GetOrCreateValue(token);
            // Only the first equal entry is removed, and listeners hear of it only when something
            // was removed.
            if (attachments.Remove(attachment))
            {
                NotifyAttachmentListeners(token, AttachmentOperation.Remove, attachment);
            }
        }

        public static void AddAttachmentListener(this IWordToken token, ITokenAttachmentListener listener)
        {
            var listeners = _listeners.GetOrCreateValue(token);
            listeners.Add(new WeakReference<ITokenAttachmentListener>(listener));
        }

        public static void RemoveAttachmentListener(this IWordToken token, ITokenAttachmentListener listener)
        {
            if (_listeners.TryGetValue(token, out var listeners))
            {
                // Matching is by reference on the live target; collected entries never match, and
                // only the first match is removed.
                var weakRef = listeners.FirstOrDefault(weak => weak.TryGetTarget(out var strong) && strong == listener);
                if (weakRef != null)
                {
                    listeners.Remove(weakRef);
                }
            }
        }

        public static IWordToken CopyWhitespace(this IWordToken token, IWordToken source, WhitespaceEdge edge)
        {
            // The same whitespace instances are added, not copies, after the token's existing
            // attachments.
            foreach (var whitespace in source.GetAttachments().OfType<IWhitespace>().Where(whitespace => whitespace.Edge == edge))
            {
                token.AddAttachment(whitespace);
            }

            return token;
        }

        /// <summary>
        /// The source must be non-empty, since First and Last throw on an empty list; with one
        /// token both edges come from it.
        /// </summary>
        public static IWordToken CopyWhitespace(this IWordToken token, IReadOnlyList<IWordToken> source)
        {
            // Copy the leading whitespace of the first token of the source
            token.CopyWhitespace(source.First(), WhitespaceEdge.Leading);
            // Copy the trailing whitespace of the last token of the source over
            token.CopyWhitespace(source.Last(), WhitespaceEdge.Trailing);
            return token;
        }

        /// <summary>
        /// A plain copy of the token: its text, whitespace and format, without what a language
        /// model keeps on its own tokens, so that another model can take it over.
        /// </summary>
        public static IWordToken Simplify(this IWordToken token)
        {
            return new PlainWordToken(token.Text).CopyWhitespace(new[] { token }).CopyFormat(token);
        }

        public static IWordToken CopyFormat(this IWordToken token, IWordToken source)
        {
            return CopyFormat(token, source, null, null);
        }

        public static IWordToken CopyFormat(this IWordToken token, IWordToken source, int offsetBy)
        {
            return CopyFormat(token, source, offsetBy, null);
        }

        public static IWordToken CopyFormat(this IWordToken token, IWordToken source, BritezaRange<int> inRange)
        {
            return CopyFormat(token, source, null, inRange);
        }

        private static IWordToken CopyFormat(this IWordToken token, IWordToken source, int? offsetBy, BritezaRange<int>? inRange)
        {
            // The token's full span, 0 up to its code-point length, is computed at most once and
            // only when a branch needs it.
            var length = new Lazy<BritezaRange<int>>(() => new BritezaRange<int>(0, token.Text.GetCodePointLength()));
            var attachments = token.GetAttachments().OfType<FormatAttachment>().ToList();
            var offset = offsetBy ?? 0;
            // Source ranges are shifted by offsetBy and, when inRange is given, cut to it; null
            // source ranges stay null.
            var sourceAttachments =
                source.GetAttachments()
                    .OfType<FormatAttachment>()
                    .Select(f => (attributes: f.Attributes, range: f.Range?.Offset(offset)))
                    .ToList();

            if (inRange.HasValue)
            {
                sourceAttachments =
                    sourceAttachments.Select(f => (attributes: f.attributes, range: f.range?.Intersect(inRange.Value)))
                    .ToList();
            }

            // With no format yet, each source entry is copied: a range covering the whole token
            // becomes null, a range outside it is skipped, any other is clipped to the token.
            if (attachments.Count == 0)
            {
                foreach (var sourceAttachment in sourceAttachments)
                {
                    if (sourceAttachment.range != null)
                    {
                        var range = length.Value.Intersect(sourceAttachment.range.Value);
                        if (range.Equals(length.Value))
                        {
                            token.AddAttachment(new FormatAttachment(null, sourceAttachment.attributes));
                            continue;
                        }
                        if (range.IsEmpty())
                        {
                            continue;
                        }

                        token.AddAttachment(new FormatAttachment(range, sourceAttachment.attributes));
                    }
                    else
                    {
                        token.AddAttachment(new FormatAttachment(null, sourceAttachment.attributes));
                    }
                }
            }
            else
            {
                foreach (var sourceAttachment in sourceAttachments)
                {
                    // A whole-token attachment sharing any attribute bit already covers this
                    // source entry, so nothing is done for it.
                    var attachment = attachments.FirstOrDefault(f => f.Range == null && (f.Attributes & sourceAttachment.attributes) != TextAttribute.None);
                    if (attachment == null)
                    {
                        // Otherwise an attachment with exactly the same attributes is merged when
                        // either range is null or the ranges overlap or touch; e.g. 0 length 2 and
                        // 2 length 3 touch, since 0 <= 5 and 2 <= 2.
                        attachment = attachments.FirstOrDefault(f => f.Attributes == sourceAttachment.attributes
                            && (sourceAttachment.range == null || f.Range == null
                                || (f.Range.Value.Location <= sourceAttachment.range.Value.Location + sourceAttachment.range.Value.Length
                                    && sourceAttachment.range.Value.Location <= f.Range.Value.Location + f.Range.Value.Length)));
                        if (attachment != null)
                        {
                            // The merged range is the union of both, or the whole token when the
                            // source has none, clipped to the token; a result equal to the whole
                            // token is stored as null.
                            var range = length.Value.Intersect(sourceAttachment.range?.Union(attachment.Range.Value) ?? length.Value);
                            if (range.Equals(length.Value))
                            {
                                attachment.Range = null;
                            }
                            else
                            {
                                attachment.Range = range;
                            }
                        }
                        else if (sourceAttachment.range != null)
                        {
                            // With no match the source entry becomes a new attachment clipped to
                            // the token, null standing for the whole token.
                            var range = length.Value.Intersect(sourceAttachment.range.Value);
                            if (range.Equals(length.Value))
                            {
                                token.AddAttachment(new FormatAttachment(null, sourceAttachment.attributes));
                            }
                            else
                            {
                                token.AddAttachment(new FormatAttachment(range, sourceAttachment.attributes));
                            }
                        }
                        else
                        {
                            token.AddAttachment(new FormatAttachment(null, sourceAttachment.attributes));
                        }
                    }
                }
            }

            return token;
        }

        public static IReadOnlyList<IWhitespace> GetWhitespace(this IWordToken token, WhitespaceEdge edge)
        {
            // A new list is built per call, in attachment order, so later changes to the token do
            // not affect it.
            var whitespaces = token.GetAttachments()
                .OfType<IWhitespace>()
                .Where(whitespace => whitespace.Edge == edge)
                .ToList();
            return whitespaces;
        }

        private static void NotifyAttachmentListeners(IWordToken token, AttachmentOperation operation, ITokenAttachment attachment)
        {
            // TryGetValue avoids creating an entry for tokens without listeners; collected
            // listeners are skipped but stay in the set.
            if (_listeners.TryGetValue(token, out var listeners))
            {
                foreach (var weakListener in listeners)
                {
                    if (weakListener.TryGetTarget(out var listener))
                    {
                        listener.OnAttachmentUpdated(token, operation, attachment);
                    }
                }
            }
        }

        public static void Format(this IWordToken token, TextAttribute attributes)
        {
            token.Format(attributes, null);
        }
        public static void Format(this IWordToken token, BritezaRange<int> range, TextAttribute attributes)
        {
            token.Format(attributes, range);
        }

        private static void Format(this IWordToken token, TextAttribute attributes, BritezaRange<int>? range)
        {
            // This snapshot is taken before any change, so attachments added below are not in it
            // and removals do not disturb the loops over it.
            var attachments = token.GetAttachments().OfType<FormatAttachment>().ToList();
            if (attachments.Count == 0)
            {
                token.AddAttachment(new FormatAttachment(range, attributes));
                return;
            }

            // Without a range, an existing whole-token attachment is toggled and the bits are
            // cleared from every other attachment holding them.
            if (range == null)
            {
                // There's no range, apply the format somewhere
                var attachment = attachments.FirstOrDefault(f => f.Range == null);
                if (attachment != null)
                {
                    // The same attachment exists for the whole token
                    SubtractAttributes(attachment);
                    SubtractAttributesFromOthers(attachments, attachment);
                }
                else
                {
                    // Otherwise ranged attachments holding any of the bits lose them, switching
                    // partial formatting off; only if none held them is the whole token formatted,
                    // by widening an attachment with identical attributes or adding a new one.
                    if (!SubtractAttributesFromOthers(attachments, except: null))
                    {
                        // No previous attachment with a range exists, so we should add the attachment without range
                        attachment = attachments.FirstOrDefault(f => f.Attributes == attributes);
                        if (attachment != null)
                        {
                            attachment.Range = null;
                        }
                        else
                        {
                            token.AddAttachment(new FormatAttachment(null, attributes));
                        }
                    }
                }
            }
            else
            {
                // An attachment with exactly this range is toggled, then the bits are cleared from
                // others that are whole-token or contain the range.
                var attachment = attachments.FirstOrDefault(f => f.Range.Equals(range));
                if (attachment != null)
                {
                    // The same range exists, so we just remove the attribute
                    SubtractAttributes(attachment);
                    SubtractAttributesFromOthers(attachments, attachment);
                }
                else
                {
                    // Find if there's a range this new one can be aggregated to
                    attachment = attachments.FirstOrDefault(f
                        => (f.Range == null || !f.Range.Value.Intersect(range.Value).IsEmpty())
                           && (f.Attributes & attributes) != TextAttribute.None);

                    // With no overlapping attachment sharing a bit, a new ranged attachment is
                    // added; it is not in the snapshot, so the clearing after it leaves it alone.
                    if (attachment == null)
                    {
                        token.AddAttachment(new FormatAttachment(range, attributes));
                        SubtractAttributesFromOthers(attachments, except: null);
                    }
                    else
                    {
                        // Otherwise the attachment is split around the intersection: e.g. one at 2
                        // length 6 holding A and B, toggled with A at 4 length 2, becomes 2 length
                        // 2 with A and B, 4 length 2 with B, and 6 length 2 with A and B.
                        var intersection = attachment.Range?.Intersect(range.Value) ?? range.Value;
                        var length = token.Text.GetCodePointLength();
                        // A whole-token attachment starts at 0 and ends at the token's code-point
                        // length.
                        var end = attachment.Range?.Location + attachment.Range?.Length ?? length;
                        var start = attachment.Range?.Location ?? 0;
                        var leftRange = new BritezaRange<int>(start, intersection.Location - start);

                        attachment.Range = leftRange;
                        // The left part is empty when the intersection starts where the attachment
                        // starts, and is then removed.
                        if (leftRange.Length == 0)
                        {
                            token.RemoveAttachment(attachment);
                        }

                        // With identical attributes no middle part is added, which removes the
                        // format from the intersection.
                        if (attachment.Attributes != attributes)
                        {
                            // if the attachment that deals with the format change is not the same,
                            // we need to create a third one with the remaining attributes
                            token.AddAttachment(new FormatAttachment(
                                intersection, (TextAttribute) ((int) attachment.Attributes & ~(int) attributes)));
                        }

                        var rightStart = intersection.Location + intersection.Length;
                        var rightRange = new BritezaRange<int>(rightStart, end - rightStart);
                        if (rightRange.Length > 0)
                        {
                            token.AddAttachment(new FormatAttachment(rightRange, attachment.Attributes));
                        }
                        SubtractAttributesFromOthers(attachments, attachment);
                    }
                }
            }

            void SubtractAttributes(FormatAttachment attachment)
            {
                // XOR toggles each bit: bits the attachment has are removed, missing ones added;
                // one left with none is removed.
                attachment.Attributes ^= attributes;
                if (attachment.Attributes == TextAttribute.None)
                {
                    token.RemoveAttachment(attachment);
                }
            }

            bool SubtractAttributesFromOthers(IReadOnlyList<FormatAttachment> attachments, FormatAttachment except)
            {
                // Others qualify when they share a bit and the call has no range, they have no
                // range, or their range contains the requested one; the result tells whether any
                // qualified.
                var others = attachments.Except(except.AsEnumerable())
                    .Where(f => (f.Attributes & attributes) != TextAttribute.None &&
                                (range == null || f.Range == null || f.Range.Value.Intersect(range.Value).Equals(range.Value)));
                var result = false;
                foreach (var other in others)
                {
                    result = true;
                    // Only the requested bits are cleared, so no bits are added to other
                    // attachments.
                    other.Attributes = (TextAttribute) ((int) other.Attributes & ~(int) attributes);
                    if (other.Attributes == TextAttribute.None)
                    {
                        token.RemoveAttachment(other);
                    }
                }
                return result;
            }
        }
    }
}
