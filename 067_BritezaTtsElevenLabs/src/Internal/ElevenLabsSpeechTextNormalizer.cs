/*
 * Prepares text for speech: it trims, joins whitespace-separated parts with single spaces, keeps
 * multi-character all-uppercase text unchanged and lowercases any other single word; null or blank
 * text yields an empty string.
 */
using System;
using System.Linq;

namespace Briteza.Tts.ElevenLabs.Internal;

internal sealed class ElevenLabsSpeechTextNormalizer : IElevenLabsSpeechTextNormalizer {
  private static readonly char[] _whitespaceSeparators = new[] { ' ', '\t', '\n', '\r' };

  public string Normalize(string? text) {
    if (string.IsNullOrWhiteSpace(text)) {
      return string.Empty;
    }

    var trimmed = text.Trim();
    var condensed = string.Join(" ", trimmed.Split(_whitespaceSeparators, StringSplitOptions.RemoveEmptyEntries));

    if (condensed.Length > 1) {
      // A space is not uppercase, so "NEW YORK" fails this test while "NASA" passes.
      var isAllUppercase = condensed.All(c => char.IsUpper(c));

      if (isAllUppercase) {
        return condensed;
      }
    }

    var isSingleWord = condensed.Split(' ').Length == 1;
    if (isSingleWord) {
      return condensed.ToLowerInvariant();
    }

    return condensed;
  }
}
