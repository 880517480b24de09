/*
 * Immutable value pairing an utterance's text with its UtteranceType, with no behaviour of its
 * own.
 */
using System;
using Briteza.Tts;

namespace Snap.Core.Common
{
    public struct Utterance
    {
        public Utterance(string utteranceText, UtteranceType type)
        {
            Text = utteranceText;
            Type = type;
        }

        public string Text { get; }

        public UtteranceType Type { get; }
    }
}
