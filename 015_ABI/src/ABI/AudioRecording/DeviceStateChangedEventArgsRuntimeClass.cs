using System;

namespace ABI.AudioRecording
{
    /// <summary>
    /// Identifier of the default interface of the DeviceStateChangedEventArgs runtime class.
    /// </summary>
    internal static class DeviceStateChangedEventArgsRuntimeClass
    {
        public static Guid IID => typeof(global::AudioRecording.__IDeviceStateChangedEventArgsPublicNonVirtuals).GUID;
    }
}
