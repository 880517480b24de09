using System;
using System.Runtime.InteropServices;

namespace ABI.AudioRecording.WASAPIAudio
{
    /// <summary>
    /// Native vtable of the PlotDataReadyEvent statics interface: the IInspectable slots, then add and remove of PlotDataReady.
    /// </summary>
    [Guid("83DBF8F6-F8C2-3D78-B227-565791612366")]
    internal unsafe struct __IPlotDataReadyEventStatics
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, long*, int> add_PlotDataReady;
        public delegate* unmanaged[Stdcall]<IntPtr, long, int> remove_PlotDataReady;
    }
}
