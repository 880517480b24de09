/*
 * Declares a contract that classifies an exception into an ElevenLabsErrorKind value.
 */
using System;

namespace Snap.Core.Tts
{
    public interface IElevenLabsSpeechErrorAnalyzer
    {
        ElevenLabsErrorKind GetErrorKind(Exception e);
    }
}
