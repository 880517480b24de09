/*
 * Creates a native recorder through the factory interface's CreateInstance slot. It passes a
 * marshaled device state delegate and returns the raw pointer that the call writes.
 */
using System;
using WinRT;

namespace ABI.AudioRecording
{
    internal static partial class __IAudioRecorderFactoryMethods
    {
        /// <summary>
        /// Creates a native recorder that reports device state changes to
        /// <paramref name="deviceStateDelegate"/>. The caller owns the returned pointer.
        /// </summary>
        public static unsafe IntPtr CreateInstance(IObjectReference _obj, global::AudioRecording.DeviceStateChangedHandler deviceStateDelegate)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __deviceStateDelegate = default;
            IntPtr __retval = default;
            try
            {
                // The marshaler is released only after the native call, so the ABI pointer handed
                // to CreateInstance refers to a live marshaler for the whole call.
                __deviceStateDelegate = global::ABI.AudioRecording.DeviceStateChangedHandler.CreateMarshaler2(deviceStateDelegate);
                ExceptionHelpers.ThrowExceptionForHR((*(__IAudioRecorderFactory**)thisPtr)->CreateInstance(thisPtr,
                    MarshalInspectable<object>.GetAbi(__deviceStateDelegate), &__retval));
                // The finally block still runs after this return, so the delegate marshaler is
                // released whether the call succeeds or throws.
                return __retval;
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__deviceStateDelegate);
            }
        }
    }
}
