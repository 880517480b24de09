/*
 * Event data that carries an ElevenLabs API key, storing null as an empty string.
 */
using System;

namespace Snap.Core.Tts;

public sealed class ElevenLabsCredentialsChangedEventArgs : EventArgs
{
    public ElevenLabsCredentialsChangedEventArgs(string apiKey)
    {
        ApiKey = apiKey ?? "";
    }

    public string ApiKey { get; }
}
