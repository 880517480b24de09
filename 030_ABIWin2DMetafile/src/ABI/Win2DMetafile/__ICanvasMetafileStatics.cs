using System;
using System.Runtime.InteropServices;

namespace ABI.Win2DMetafile
{
    /// <summary>
    /// Native vtable of the CanvasMetafile statics interface: the IInspectable slots, then
    /// TryLoad and IsMetafile in declaration order.
    /// </summary>
    [Guid("1DAE59CB-4CFF-3A3F-9BCD-4C2DE5AA9B0A")]
    internal unsafe struct __ICanvasMetafileStatics
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, IntPtr*, byte*, int> TryLoad;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, byte*, int> IsMetafile;
    }
}
