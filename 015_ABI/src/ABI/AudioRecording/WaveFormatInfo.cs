/*
 * Forwards a managed call carrying sample rate, bit depth and channel count to a native delegate's
 * Invoke slot, and turns a failing HRESULT into an exception.
 */
using System;
using WinRT;

namespace ABI.AudioRecording
{
    public static partial class WaveFormatInfo
    {
        private sealed partial class NativeDelegateWrapper
        {
            /// <summary>
            /// Calls the native delegate's Invoke slot with the wave format.
            /// </summary>
            public unsafe void Invoke(int sampleRate, int bits, int channels)
            {
                var thisPtr = _nativeDelegate.ThisPtr;
                // Invoke is read from the vtable whose pointer sits at the start of the native
                // object.
                var invoke = (delegate* unmanaged[Stdcall]<IntPtr, int, int, int, int>)(*(global::WinRT.Interop.IDelegateVftbl**)thisPtr)->Invoke;
                ExceptionHelpers.ThrowExceptionForHR(invoke(thisPtr, sampleRate, bits, channels));
            }
        }
    }
}
