/*
 * Reads the device state of a native DeviceStateChangedEvent object through the GetState slot of
 * its vtable, and throws when the call returns a failing HRESULT.
 */
using WinRT;

namespace ABI.AudioRecording.WASAPIAudio
{
    internal static partial class __IDeviceStateChangedEventPublicNonVirtualsMethods
    {
        public static unsafe global::AudioRecording.DeviceState GetState(IObjectReference _obj)
        {
            var thisPtr = _obj.ThisPtr;
            global::AudioRecording.DeviceState __retval = default;
            ExceptionHelpers.ThrowExceptionForHR((*(__IDeviceStateChangedEventPublicNonVirtuals**)thisPtr)->GetState(thisPtr, &__retval));
            return __retval;
        }
    }
}
