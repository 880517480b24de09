/*
 * Reads the hr and State values of a native DeviceStateChangedEventArgs object through its getter
 * slots. Each getter writes into a local, and a failing HRESULT from the call throws instead of
 * returning a value.
 */
using WinRT;

namespace ABI.AudioRecording
{
    internal static partial class __IDeviceStateChangedEventArgsPublicNonVirtualsMethods
    {
        public static unsafe int get_hr(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            int __retval = default;
            // Only the call's own HRESULT is checked; the hr value it writes out is returned as
            // data, not thrown.
            ExceptionHelpers.ThrowExceptionForHR((*(__IDeviceStateChangedEventArgsPublicNonVirtuals**)thisPtr)->get_hr(thisPtr, &__retval));
            return __retval;
        }

        public static unsafe global::AudioRecording.DeviceState get_State(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            global::AudioRecording.DeviceState __retval = default;
            ExceptionHelpers.ThrowExceptionForHR((*(__IDeviceStateChangedEventArgsPublicNonVirtuals**)thisPtr)->get_State(thisPtr, &__retval));
            return __retval;
        }
    }
}
