/*
 * Initialize must run first, since it stores both callbacks and makes the recorder; before that,
 * or after Dispose, BeginCapture and EndCapture do nothing.
 */
using System;
using AudioRecording;
using Briteza.MediaFramework;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

/// <summary>
/// Records from the default capture device through the AudioRecording component: samples are
/// handed on while capturing, and the whole recording once capture ends.
/// </summary>
public sealed class WrtAudioRecorder : IAudioRecorder
{
    private AudioRecorder? _recorder;
    private Action<AudioRecorderState>? _stateChanged;
    private Action<byte[]>? _recordingReady;

    public void Initialize(Action<AudioRecorderState> stateChanged, Action<byte[]> recordingReady)
    {
        _stateChanged = stateChanged;
        _recordingReady = recordingReady;
        // The device state callback is tied to the recorder when it is made, so state reports
        // start from here.
        _recorder = new AudioRecorder(OnDeviceStateChanged);
    }

    public void BeginCapture(Briteza.MediaFramework.WaveFormatInfo formatInfo, Action<float[]> samplesReady)
    {
        // The format is reported through formatInfo, then each buffer's points go to samplesReady;
        // null callbacks are skipped.
        _recorder?.StartRecording(
            (sampleRate, bits, channels) => formatInfo?.Invoke(sampleRate, bits, channels),
            (_, args) => samplesReady?.Invoke(args.Points));
    }

    public void EndCapture()
    {
        // The finished bytes reach the callback stored by Initialize, not one passed here.
        _recorder?.StopRecording(data => _recordingReady?.Invoke(data));
    }

    public void Dispose()
    {
        _recorder?.Dispose();
        // Clearing the field turns later capture calls into no-ops.
        _recorder = null;
    }

    private void OnDeviceStateChanged(object sender, DeviceStateChangedEventArgs args)
    {
        // Starting counts as capturing; every state other than stopping maps to stopped.
        _stateChanged?.Invoke(args.State switch
        {
            DeviceState.DeviceStateStarting or DeviceState.DeviceStateCapturing => AudioRecorderState.Capturing,
            DeviceState.DeviceStateStopping => AudioRecorderState.Stopping,
            _ => AudioRecorderState.Stopped
        });
    }
}
