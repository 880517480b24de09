using System;

namespace ABI.AudioRecording
{
    /// <summary>
    /// Identifier of the default interface of the AudioRecorder runtime class.
    /// </summary>
    internal static class AudioRecorderRuntimeClass
    {
        public static Guid IID => typeof(global::AudioRecording.__IAudioRecorderPublicNonVirtuals).GUID;
    }
}
