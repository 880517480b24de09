using System;
using System.Runtime.InteropServices;

namespace ABI.AudioRecording.WASAPIAudio
{
    /// <summary>
    /// Native vtable of the DeviceStateChangedEvent instance interface: the IInspectable slots, then GetState.
    /// </summary>
    [Guid("61605FDB-16D3-3578-8F0A-F73EB2A398F2")]
    internal unsafe struct __IDeviceStateChangedEventPublicNonVirtuals
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, global::AudioRecording.DeviceState*, int> GetState;
    }
}
