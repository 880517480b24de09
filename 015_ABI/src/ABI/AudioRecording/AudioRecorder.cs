/*
 * Static helpers convert between the managed AudioRecording.AudioRecorder object and the raw
 * interface pointers passed across the Windows Runtime boundary. Each helper hands its work to the
 * WinRT marshaling helpers, using the runtime class IID. Going to native code means
 * CreateMarshaler or CreateMarshaler2 followed by GetAbi or Detach, and coming back means FromAbi.
 * Each creating method has a matching Dispose method that releases what it produced.
 */
using System;
using WinRT;
namespace ABI.AudioRecording
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct AudioRecorder
    {
        /// <summary>
        /// A null object yields a null reference rather than a marshaler, and GetAbi below maps
        /// that null back to IntPtr.Zero.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.AudioRecorder obj) => obj is not null ? global::WinRT.MarshalInspectable<global::AudioRecording.AudioRecorder>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.AudioRecording.AudioRecorderRuntimeClass.IID, true) : null;

        /// <summary>
        /// This has no null check of its own, so FromManaged checks for null before calling it.
        /// </summary>
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.AudioRecorder obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, ABI.AudioRecording.AudioRecorderRuntimeClass.IID, true);

        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => (value is not null) ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : IntPtr.Zero;

        public static global::AudioRecording.AudioRecorder FromAbi(IntPtr thisPtr)
        {
            return global::AudioRecording.AudioRecorder.FromAbi(thisPtr);
        }

        /// <summary>
        /// Detach takes the pointer out of the temporary ObjectReferenceValue, so the caller holds
        /// the reference afterwards and releases it through DisposeAbi.
        /// </summary>
        public static IntPtr FromManaged(global::AudioRecording.AudioRecorder obj) => (obj is not null) ? CreateMarshaler2(obj).Detach() : IntPtr.Zero;
        /// <summary>
        /// Each element goes through CreateMarshaler2, and the resulting MarshalerArray is released
        /// with DisposeMarshalerArray.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::AudioRecording.AudioRecorder>.MarshalerArray CreateMarshalerArray(global::AudioRecording.AudioRecorder[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.AudioRecorder>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.AudioRecorder>.GetAbiArray(box);
        public static global::AudioRecording.AudioRecorder[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.AudioRecorder>.FromAbiArray(box, FromAbi);
        /// <summary>
        /// Elements go through FromManaged one by one, so a null entry becomes IntPtr.Zero in the
        /// native array.
        /// </summary>
        public static (int length, IntPtr data) FromManagedArray(global::AudioRecording.AudioRecorder[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.AudioRecorder>.FromManagedArray(array, (o) => FromManaged(o));

        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::AudioRecording.AudioRecorder>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.AudioRecorder>.DisposeMarshalerArray(array);
        public static void DisposeAbi(IntPtr abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
