/*
 * Holds the interface ids and the per-object event registration for the StateChanged event of
 * DeviceStateChangedEvent. Get_StateChangedEvent returns add and remove actions from an
 * EventSource. That EventSource is kept in a static weak table created on first use, so every
 * subscription on one object shares one source.
 */
namespace ABI.AudioRecording.WASAPIAudio
{
    internal static partial class __IDeviceStateChangedEventPublicNonVirtualsMethods
    {
        internal static global::System.Guid IID { get; }
    }
}
namespace ABI.AudioRecording.WASAPIAudio
{
    internal static class __IDeviceStateChangedEventStaticsMethods
    {
        internal static global::System.Guid IID { get; } = new(new byte[] { 0xEB,0xE3,0x07,0xFD,0x83,0x9F,0xB2,0x3B,0x9C,0x55,0xD4,0x93,0x0D,0x74,0x22,0xD0 });
        /// <summary>
        /// CompareExchange installs a new table only if none exists yet. A thread that loses the
        /// race discards its table and returns the one already stored.
        /// </summary>
        private unsafe static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, global::WinRT.EventSource<global::AudioRecording.DeviceStateChangedHandler>> MakeStateChangedEventTable() { global::System.Threading.Interlocked.CompareExchange(ref _StateChangedEvent_, new(), null); return _StateChangedEvent_; }
#pragma warning disable CA1416
        private static volatile global::System.Runtime.CompilerServices.ConditionalWeakTable<object, global::WinRT.EventSource<global::AudioRecording.DeviceStateChangedHandler>> _StateChangedEvent_;
#pragma warning restore CA1416
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, global::WinRT.EventSource<global::AudioRecording.DeviceStateChangedHandler>> _StateChangedEvent => _StateChangedEvent_ ?? MakeStateChangedEventTable();
        /// <summary>
        /// The factory runs only when _thisObj has no entry yet. Later calls for the same object
        /// reuse the first EventSource and the _obj it captured. The entry goes away when _thisObj
        /// is collected.
        /// </summary>
        public static (global::System.Action<global::AudioRecording.DeviceStateChangedHandler> add, global::System.Action<global::AudioRecording.DeviceStateChangedHandler> remove) Get_StateChangedEvent(global::WinRT.IObjectReference _obj, object _thisObj) { return _StateChangedEvent.GetValue(_thisObj, (key) => new global::WinRT.EventSource<global::AudioRecording.DeviceStateChangedHandler>(_obj, 6, global::ABI.AudioRecording.DeviceStateChangedHandler.HandlerType, global::ABI.AudioRecording.DeviceStateChangedHandler.IID)).EventActions; }
    }
}
