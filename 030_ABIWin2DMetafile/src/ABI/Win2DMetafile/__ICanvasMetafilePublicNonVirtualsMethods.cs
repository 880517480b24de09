/*
 * Reads the bounds, source bounds and DPI of a native CanvasMetafile through direct calls to its
 * vtable getters. Each getter writes a Windows.Foundation struct through a pointer and throws on a
 * failing HRESULT.
 */
using WinRT;

namespace ABI.Win2DMetafile
{
    internal static partial class __ICanvasMetafilePublicNonVirtualsMethods
    {
        public static unsafe global::Windows.Foundation.Rect get_SourceBounds(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            global::Windows.Foundation.Rect __retval = default;
            // The getter writes the Rect into __retval, and the value is returned only when the
            // HRESULT succeeds.
            ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafilePublicNonVirtuals**)thisPtr)->get_SourceBounds(thisPtr, &__retval));
            return __retval;
        }

        public static unsafe global::Windows.Foundation.Point get_Dpi(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            global::Windows.Foundation.Point __retval = default;
            // DPI comes back as a Point struct rather than a scalar, so callers read its X and Y.
            ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafilePublicNonVirtuals**)thisPtr)->get_Dpi(thisPtr, &__retval));
            return __retval;
        }

        public static unsafe global::Windows.Foundation.Rect get_Bounds(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            global::Windows.Foundation.Rect __retval = default;
            ExceptionHelpers.ThrowExceptionForHR((*(__ICanvasMetafilePublicNonVirtuals**)thisPtr)->get_Bounds(thisPtr, &__retval));
            return __retval;
        }
    }
}
