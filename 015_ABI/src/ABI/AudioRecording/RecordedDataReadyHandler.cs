using System;
using WinRT;

namespace ABI.AudioRecording
{
    public static partial class RecordedDataReadyHandler
    {
        private sealed partial class NativeDelegateWrapper
        {
            /// <summary>
            /// Calls the native delegate's Invoke slot with the element count and a pointer to
            /// the bytes, which stay pinned for the call.
            /// </summary>
            public unsafe void Invoke(byte[] data)
            {
                var thisPtr = _nativeDelegate.ThisPtr;
                var invoke = (delegate* unmanaged[Stdcall]<IntPtr, int, IntPtr, int>)(*(global::WinRT.Interop.IDelegateVftbl**)thisPtr)->Invoke;
                fixed (byte* bytes = data)
                {
                    ExceptionHelpers.ThrowExceptionForHR(invoke(thisPtr, data?.Length ?? 0, (IntPtr)bytes));
                }
            }
        }
    }
}
