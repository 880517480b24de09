/*
 * Reads the size and the points of a native plot-data event-args object by calling its vtable
 * slots directly, turning failing HRESULTs into exceptions.
 */
using System;
using WinRT;

namespace ABI.AudioRecording
{
    internal static partial class __IPlotDataReadyEventArgsPublicNonVirtualsMethods
    {
        public static unsafe uint get_Size(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            uint __retval = default;
            // The object's first field points at its vtable, and the native getter writes the size
            // through the pointer it is given.
            ExceptionHelpers.ThrowExceptionForHR((*(__IPlotDataReadyEventArgsPublicNonVirtuals**)thisPtr)->get_Size(thisPtr, &__retval));
            return __retval;
        }

        /// <summary>
        /// Copies the native array into a managed one and frees the native array.
        /// </summary>
        public static unsafe float[] get_Points(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            int __retval_length = default;
            IntPtr __retval_data = default;
            try
            {
                // The callee returns both the length and the buffer, and the finally below frees
                // the buffer even when the HRESULT throws.
                ExceptionHelpers.ThrowExceptionForHR((*(__IPlotDataReadyEventArgsPublicNonVirtuals**)thisPtr)->get_Points(thisPtr, &__retval_length, &__retval_data));
                return MarshalBlittable<float>.FromAbiArray((__retval_length, __retval_data));
            }
            finally
            {
                MarshalBlittable<float>.DisposeAbiArray((__retval_length, __retval_data));
            }
        }
    }
}
