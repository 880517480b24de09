using System;
using System.Runtime.InteropServices;

namespace ABI.AudioRecording
{
    /// <summary>
    /// Native vtable of the AudioRecorder instance interface: the IInspectable slots, then StartRecording and StopRecording.
    /// </summary>
    [Guid("A9AD26F9-9BB7-3C55-B24E-56F9529AD1C6")]
    internal unsafe struct __IAudioRecorderPublicNonVirtuals
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, int> StartRecording;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, int> StopRecording;
    }
}
