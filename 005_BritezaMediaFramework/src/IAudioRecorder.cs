/*
 * Recorder contract: Initialize takes state and finished-recording callbacks, BeginCapture takes
 * format and sample callbacks, and EndCapture ends capture.
 */
using System;

namespace Briteza.MediaFramework
{
    public delegate void WaveFormatInfo(int sampleRate, int bits, int channels);

    public interface IAudioRecorder : IDisposable
    {
        void Initialize(Action<AudioRecorderState> stateChanged, Action<byte[]> recordingReady);
        void BeginCapture(WaveFormatInfo formatInfo, Action<float[]> samplesReady);
        void EndCapture();
    }
}
