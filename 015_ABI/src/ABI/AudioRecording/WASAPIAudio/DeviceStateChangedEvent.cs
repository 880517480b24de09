/*
 * Converts DeviceStateChangedEvent objects between their managed form and native interface
 * pointers, one at a time or in arrays. Single values go through CreateMarshaler or
 * CreateMarshaler2, which both use the same interface id. FromManaged detaches the result into a
 * raw pointer, and FromAbi turns a pointer back into the managed object. The array methods reuse
 * these single-value methods as per-element callbacks, and the Dispose methods release what the
 * create methods produced.
 */
namespace ABI.AudioRecording.WASAPIAudio
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public unsafe struct DeviceStateChangedEvent
    {
        /// <summary>
        /// A null object yields a null reference instead of reaching the marshaling helper. The
        /// interface id here must match the one in CreateMarshaler2 so both paths expose the same
        /// interface.
        /// </summary>
        public static unsafe global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent obj) { return obj is null ? null : global::WinRT.MarshalInspectable<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::System.Guid.Parse("20D85D5F-A07B-5B74-B0C8-AB0E436B9FCF"), true); }
        public static unsafe global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent obj) { return global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::System.Guid.Parse("20D85D5F-A07B-5B74-B0C8-AB0E436B9FCF"), true); }
        public static unsafe global::System.IntPtr GetAbi(global::WinRT.IObjectReference value) { return value is null ? default : global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value); }
        public static unsafe global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent FromAbi(global::System.IntPtr thisPtr) { return global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent.FromAbi(thisPtr); }
        /// <summary>
        /// Null maps to a zero pointer. Otherwise Detach takes the pointer out of the marshaler, so
        /// releasing it falls to whoever receives it, for example through DisposeAbi.
        /// </summary>
        public static unsafe global::System.IntPtr FromManaged(global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent obj) { return obj is null ? default : CreateMarshaler2(obj).Detach(); }
        /// <summary>
        /// Each array element is marshaled by CreateMarshaler2, so elements follow the single-value
        /// rules. The result is later released with DisposeMarshalerArray.
        /// </summary>
        public static unsafe global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.MarshalerArray CreateMarshalerArray(global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static unsafe (int, global::System.IntPtr) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.GetAbiArray(box);
        public static unsafe global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.FromAbiArray(box, FromAbi);
        public static unsafe (int, global::System.IntPtr) FromManagedArray(global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.FromManagedArray(array, (o) => FromManaged(o));
        public static unsafe void DisposeMarshaler(global::WinRT.IObjectReference value) { global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value); }
        public static unsafe void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.DisposeMarshalerArray(array);
        public static unsafe void DisposeAbi(global::System.IntPtr abi) { global::WinRT.MarshalInspectable<object>.DisposeAbi(abi); }
        public static unsafe void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
