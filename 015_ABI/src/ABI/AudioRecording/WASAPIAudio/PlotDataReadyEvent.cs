/*
 * Moves PlotDataReadyEvent objects across the native boundary in both directions, one at a time or
 * as arrays. CreateMarshaler and CreateMarshaler2 wrap a managed object under one shared interface
 * id, and FromManaged hands the wrapped pointer out. FromAbi rebuilds the managed object from a
 * pointer by deferring to the projected class. Array conversions pass these same single-value
 * methods in as element callbacks, and each create step has a matching Dispose method.
 */
namespace ABI.AudioRecording.WASAPIAudio
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public unsafe struct PlotDataReadyEvent
    {
        /// <summary>
        /// Returns null for a null object rather than building a reference. Keep its interface id
        /// identical to the one in CreateMarshaler2.
        /// </summary>
        public static unsafe global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.WASAPIAudio.PlotDataReadyEvent obj) { return obj is null ? null : global::WinRT.MarshalInspectable<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::System.Guid.Parse("8C5CFF6E-BE5D-590A-9D12-8BE85BD9897E"), true); }
        public static unsafe global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.WASAPIAudio.PlotDataReadyEvent obj) { return global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, global::System.Guid.Parse("8C5CFF6E-BE5D-590A-9D12-8BE85BD9897E"), true); }
        public static unsafe global::System.IntPtr GetAbi(global::WinRT.IObjectReference value) { return value is null ? default : global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value); }
        /// <summary>
        /// Defers to the projected class's own FromAbi, so the rules for turning a pointer into an
        /// object live there.
        /// </summary>
        public static unsafe global::AudioRecording.WASAPIAudio.PlotDataReadyEvent FromAbi(global::System.IntPtr thisPtr) { return global::AudioRecording.WASAPIAudio.PlotDataReadyEvent.FromAbi(thisPtr); }
        /// <summary>
        /// A null object gives a zero pointer. Otherwise the marshaler is detached, which leaves
        /// releasing the pointer to whoever receives it.
        /// </summary>
        public static unsafe global::System.IntPtr FromManaged(global::AudioRecording.WASAPIAudio.PlotDataReadyEvent obj) { return obj is null ? default : CreateMarshaler2(obj).Detach(); }
        public static unsafe global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.MarshalerArray CreateMarshalerArray(global::AudioRecording.WASAPIAudio.PlotDataReadyEvent[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static unsafe (int, global::System.IntPtr) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.GetAbiArray(box);
        /// <summary>
        /// Uses FromAbi as the element converter, so each element is rebuilt exactly as a single
        /// pointer would be.
        /// </summary>
        public static unsafe global::AudioRecording.WASAPIAudio.PlotDataReadyEvent[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.FromAbiArray(box, FromAbi);
        public static unsafe (int, global::System.IntPtr) FromManagedArray(global::AudioRecording.WASAPIAudio.PlotDataReadyEvent[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.FromManagedArray(array, (o) => FromManaged(o));
        public static unsafe void DisposeMarshaler(global::WinRT.IObjectReference value) { global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value); }
        public static unsafe void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WASAPIAudio.PlotDataReadyEvent>.DisposeMarshalerArray(array);
        public static unsafe void DisposeAbi(global::System.IntPtr abi) { global::WinRT.MarshalInspectable<object>.DisposeAbi(abi); }
        public static unsafe void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
