/*
 * Supplies the interface id and the event plumbing for PlotDataReady. The add and remove actions
 * come from one EventSource per owning object, stored in a static weak table that is created on
 * first use.
 */
namespace ABI.AudioRecording.WASAPIAudio
{
    internal static class __IPlotDataReadyEventPublicNonVirtualsMethods
    {
        internal static global::System.Guid IID { get; }
    }
}
namespace ABI.AudioRecording.WASAPIAudio
{
    internal static class __IPlotDataReadyEventStaticsMethods
    {
        internal static global::System.Guid IID { get; } = new(new byte[] { 0xF6,0xF8,0xDB,0x83,0xC2,0xF8,0x78,0x3D,0xB2,0x27,0x56,0x57,0x91,0x61,0x23,0x66 });
        private unsafe static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, global::WinRT.EventSource<global::AudioRecording.PlotDataReadyHandler>> MakePlotDataReadyTable() { global::System.Threading.Interlocked.CompareExchange(ref _PlotDataReady_, new(), null); return _PlotDataReady_; }
#pragma warning disable CA1416
        /// <summary>
        /// Volatile so that a thread reading the field sees a table fully published by another
        /// thread's CompareExchange.
        /// </summary>
        private static volatile global::System.Runtime.CompilerServices.ConditionalWeakTable<object, global::WinRT.EventSource<global::AudioRecording.PlotDataReadyHandler>> _PlotDataReady_;
#pragma warning restore CA1416
        private static global::System.Runtime.CompilerServices.ConditionalWeakTable<object, global::WinRT.EventSource<global::AudioRecording.PlotDataReadyHandler>> _PlotDataReady => _PlotDataReady_ ?? MakePlotDataReadyTable();
        /// <summary>
        /// GetValue keys on _thisObj, not _obj. The first call for an object builds its
        /// EventSource, and every later call returns that same instance's add and remove pair.
        /// </summary>
        public static (global::System.Action<global::AudioRecording.PlotDataReadyHandler> add, global::System.Action<global::AudioRecording.PlotDataReadyHandler> remove) Get_PlotDataReady(global::WinRT.IObjectReference _obj, object _thisObj) { return _PlotDataReady.GetValue(_thisObj, (key) => new global::WinRT.EventSource<global::AudioRecording.PlotDataReadyHandler>(_obj, 6, global::ABI.AudioRecording.PlotDataReadyHandler.HandlerType, global::ABI.AudioRecording.PlotDataReadyHandler.IID)).EventActions; }
    }
}
