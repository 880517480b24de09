using System;
using System.Runtime.InteropServices;

namespace ABI.AudioRecording.WASAPIAudio
{
    /// <summary>
    /// Native vtable of the DeviceStateChangedEvent statics interface: the IInspectable slots, then add and remove of StateChangedEvent.
    /// </summary>
    [Guid("FD07E3EB-9F83-3BB2-9C55-D4930D7422D0")]
    internal unsafe struct __IDeviceStateChangedEventStatics
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, long*, int> add_StateChangedEvent;
        public delegate* unmanaged[Stdcall]<IntPtr, long, int> remove_StateChangedEvent;
    }
}
