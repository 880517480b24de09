using System;
using System.Runtime.InteropServices;

namespace ABI.AudioRecording
{
    /// <summary>
    /// Native vtable of the PlotDataReadyEventArgs interface: the IInspectable slots, then the Size and Points getters.
    /// </summary>
    [Guid("83C8B66A-8486-3CD4-9FF9-8FB38186E611")]
    internal unsafe struct __IPlotDataReadyEventArgsPublicNonVirtuals
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, uint*, int> get_Size;
        public delegate* unmanaged[Stdcall]<IntPtr, int*, IntPtr*, int> get_Points;
    }
}
