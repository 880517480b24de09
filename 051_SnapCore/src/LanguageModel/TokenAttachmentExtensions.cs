/*
 * Copies a token attachment by building a new object of the same concrete type from the original's
 * edge, range and attributes, or audio value and position; any type the switch does not match
 * throws NotImplementedException.
 */
using System;

namespace Snap.Core.LanguageModel
{
    public static class TokenAttachmentExtensions
    {
        public static ITokenAttachment DeepCopy(this ITokenAttachment attachment)
        {
            return attachment switch
            {
                Autospace _ => new Autospace(),
                Whitespace whitespace => new Whitespace(whitespace.Edge),
                LineBreak lineBreak => new LineBreak(lineBreak.Edge),
                FormatAttachment format => new FormatAttachment(format.Range, format.Attributes),
                AudioAttachment audio => new AudioAttachment(audio.Value, audio.Position),
                _ => throw new NotImplementedException($"DeepCopy is not implemented for an {nameof(ITokenAttachment)} of type {attachment.GetType().Name}")
            };
        }
    }
}
