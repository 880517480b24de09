using System;
using WinRT;

namespace ABI.AudioRecording
{
    public static partial class DeviceStateChangedHandler
    {
        /// <summary>
        /// Interface identifier of the native delegate (this helper's Guid).
        /// </summary>
        public static Guid IID { get; } = typeof(DeviceStateChangedHandler).GUID;

        /// <summary>
        /// The ABI helper type that marshals the delegate.
        /// </summary>
        public static Type HandlerType => typeof(DeviceStateChangedHandler);

        private sealed partial class NativeDelegateWrapper
        {
            /// <summary>
            /// Calls the native delegate's Invoke slot with the sender and the event data.
            /// </summary>
            public unsafe void Invoke(object sender, global::AudioRecording.DeviceStateChangedEventArgs e)
            {
                var thisPtr = _nativeDelegate.ThisPtr;
                var invoke = (delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, int>)(*(global::WinRT.Interop.IDelegateVftbl**)thisPtr)->Invoke;
                ObjectReferenceValue __sender = default;
                ObjectReferenceValue __e = default;
                try
                {
                    __sender = MarshalInspectable<object>.CreateMarshaler2(sender, true);
                    __e = global::ABI.AudioRecording.DeviceStateChangedEventArgs.CreateMarshaler2(e);
                    ExceptionHelpers.ThrowExceptionForHR(invoke(thisPtr, MarshalInspectable<object>.GetAbi(__sender), MarshalInspectable<object>.GetAbi(__e)));
                }
                finally
                {
                    MarshalInspectable<object>.DisposeMarshaler(__sender);
                    MarshalInspectable<object>.DisposeMarshaler(__e);
                }
            }
        }
    }
}
