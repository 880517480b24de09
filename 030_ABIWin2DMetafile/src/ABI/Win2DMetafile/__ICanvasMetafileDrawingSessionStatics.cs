using System;
using System.Runtime.InteropServices;

namespace ABI.Win2DMetafile
{
    /// <summary>
    /// Native vtable of the CanvasMetafileDrawingSession statics interface: the IInspectable
    /// slots, then the five DrawMetafile overloads in declaration order (DrawMetafile5 to
    /// DrawMetafile1).
    /// </summary>
    [Guid("49DDC5A7-E542-316E-8D00-CD494FDA1D96")]
    internal unsafe struct __ICanvasMetafileDrawingSessionStatics
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, int> DrawMetafile5;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, global::Windows.Foundation.Point, int> DrawMetafile4;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, float, float, int> DrawMetafile3;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, global::Windows.Foundation.Rect, int> DrawMetafile2;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, global::Windows.Foundation.Rect, global::Windows.Foundation.Rect, int> DrawMetafile1;
    }
}
