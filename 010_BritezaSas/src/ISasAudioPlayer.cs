using System;

namespace Briteza.Sas
{
    /// <summary>
    /// AudioEngine disposes the player when the engine is destroyed, and treats IsPlaying false as
    /// playback finished.
    /// </summary>
    public interface ISasAudioPlayer : IDisposable
    {
        // A thread-safe way to determine if we are playing or not.
        bool IsPlaying { get; }

        // Current player volume 0 .. 1
        float Volume { get; set; }

        // Play from a simple audio file located on the device (or resource bundle in Unity).
        void PlayAudioFile(string playbackDeviceId, string audioFile);

        // Play from a chunk of raw audio data (pre-decoded).
        void PlayAudioData(string playbackDeviceId, byte[] audioData);

        // Stream audio via a streamer delegate at runtime, supplying a chunk of audio to stream.
        void StreamAudio(string playbackDeviceId, ISasAudioStreamerDelegate streamerDelegate);

        // Stop playback.
        void Stop();
    }

    public interface ISasAudioPlayerFactory
    {
        // Factory an audio player to play back audio on this platform.
        ISasAudioPlayer FactoryAudioPlayer();
    }
}
