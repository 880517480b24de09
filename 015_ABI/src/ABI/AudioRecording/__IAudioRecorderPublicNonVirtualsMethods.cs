/*
 * Starts and stops recording on a native AudioRecorder through its vtable slots. StartRecording
 * marshals a wave format callback and a plot data callback and passes both to the recorder;
 * StopRecording marshals a recorded data callback. Each call throws on a failing HRESULT and
 * releases its marshalers in finally, whether the call succeeds or not.
 */
using WinRT;

namespace ABI.AudioRecording
{
    internal static partial class __IAudioRecorderPublicNonVirtualsMethods
    {
        public static unsafe void StartRecording(IObjectReference _obj, global::AudioRecording.WaveFormatInfo waveFormatInfoDelegate,
            global::AudioRecording.PlotDataReadyHandler sampleReadyDelegate)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __waveFormatInfoDelegate = default;
            ObjectReferenceValue __sampleReadyDelegate = default;
            try
            {
                // If creating the second marshaler throws, finally still disposes the first one,
                // and the second is disposed in its default state.
                __waveFormatInfoDelegate = global::ABI.AudioRecording.WaveFormatInfo.CreateMarshaler2(waveFormatInfoDelegate);
                __sampleReadyDelegate = global::ABI.AudioRecording.PlotDataReadyHandler.CreateMarshaler2(sampleReadyDelegate);
                ExceptionHelpers.ThrowExceptionForHR((*(__IAudioRecorderPublicNonVirtuals**)thisPtr)->StartRecording(thisPtr,
                    MarshalInspectable<object>.GetAbi(__waveFormatInfoDelegate), MarshalInspectable<object>.GetAbi(__sampleReadyDelegate)));
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__waveFormatInfoDelegate);
                MarshalInspectable<object>.DisposeMarshaler(__sampleReadyDelegate);
            }
        }

        public static unsafe void StopRecording(IObjectReference _obj, global::AudioRecording.RecordedDataReadyHandler dataReadyDelegate)
        {
            var thisPtr = _obj.ThisPtr;
            ObjectReferenceValue __dataReadyDelegate = default;
            try
            {
                // Nothing is returned here; the recorded bytes reach the caller only through the
                // RecordedDataReadyHandler passed in.
                __dataReadyDelegate = global::ABI.AudioRecording.RecordedDataReadyHandler.CreateMarshaler2(dataReadyDelegate);
                ExceptionHelpers.ThrowExceptionForHR((*(__IAudioRecorderPublicNonVirtuals**)thisPtr)->StopRecording(thisPtr,
                    MarshalInspectable<object>.GetAbi(__dataReadyDelegate)));
            }
            finally
            {
                MarshalInspectable<object>.DisposeMarshaler(__dataReadyDelegate);
            }
        }
    }
}
