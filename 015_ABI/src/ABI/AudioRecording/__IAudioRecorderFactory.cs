using System;
using System.Runtime.InteropServices;

namespace ABI.AudioRecording
{
    /// <summary>
    /// Native vtable of the AudioRecorder factory interface: the IInspectable slots, then CreateInstance.
    /// </summary>
    [Guid("D829AB4E-65FF-37C0-A804-92592B81B923")]
    internal unsafe struct __IAudioRecorderFactory
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr*, int> CreateInstance;
    }
}
