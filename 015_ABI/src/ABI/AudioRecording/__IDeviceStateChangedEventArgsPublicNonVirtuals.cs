using System;
using System.Runtime.InteropServices;

namespace ABI.AudioRecording
{
    /// <summary>
    /// Native vtable of the DeviceStateChangedEventArgs interface: the IInspectable slots, then the hr and State getters.
    /// </summary>
    [Guid("677415BB-D4BA-3BAA-8E69-989A3697481D")]
    internal unsafe struct __IDeviceStateChangedEventArgsPublicNonVirtuals
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, int*, int> get_hr;
        public delegate* unmanaged[Stdcall]<IntPtr, global::AudioRecording.DeviceState*, int> get_State;
    }
}
