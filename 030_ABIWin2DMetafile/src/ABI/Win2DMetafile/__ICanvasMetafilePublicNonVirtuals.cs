using System;
using System.Runtime.InteropServices;

namespace ABI.Win2DMetafile
{
    /// <summary>
    /// Native vtable of the CanvasMetafile instance interface: the IInspectable slots, then the
    /// SourceBounds, Dpi and Bounds getters in declaration order.
    /// </summary>
    [Guid("B5E74164-39E1-311F-B96D-3762E699519A")]
    internal unsafe struct __ICanvasMetafilePublicNonVirtuals
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, global::Windows.Foundation.Rect*, int> get_SourceBounds;
        public delegate* unmanaged[Stdcall]<IntPtr, global::Windows.Foundation.Point*, int> get_Dpi;
        public delegate* unmanaged[Stdcall]<IntPtr, global::Windows.Foundation.Rect*, int> get_Bounds;
    }
}
