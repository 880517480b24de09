/*
 * Gives the interop layer the interface ids for the audio recorder's factory and related
 * interfaces, plus two delegate marshalers. One handles RecordedDataReadyHandler, which receives a
 * byte buffer. The other handles WaveFormatInfo, which receives three integers: sampleRate, bits
 * and channels. Each marshaler works in both directions: managed delegates become native
 * references through CreateMarshaler, CreateMarshaler2 or FromManaged, and native calls land in
 * Do_Abi_Invoke and are forwarded to the managed delegate. Native delegate pointers become
 * callable managed delegates through CreateRcw and the NativeDelegateWrapper nested in each class.
 * Exceptions thrown by managed handlers reach native callers as HRESULTs instead.
 */
using System;

namespace ABI.AudioRecording
{
    internal static partial class __IAudioRecorderFactoryMethods
    {
        /// <summary>
        /// The Guid byte-array constructor needs exactly 16 bytes and throws for any other length.
        /// </summary>
        internal static global::System.Guid IID { get; } = new global::System.Guid(new byte[] { 0x4e,0xab,0x29,0xd8,0xff,0x65,0xc0,0x37,0xa8,0x04,0x92,0x59,0x2b,0x81,0xb9,0x23 });
    }
}
namespace ABI.AudioRecording
{
    internal static partial class __IAudioRecorderPublicNonVirtualsMethods
    {
        internal static global::System.Guid IID { get; }
    }
}
namespace ABI.AudioRecording
{
    internal static partial class __IDeviceStateChangedEventArgsPublicNonVirtualsMethods
    {
        internal static global::System.Guid IID { get; }
    }
}
namespace ABI.AudioRecording
{
    internal static partial class __IPlotDataReadyEventArgsPublicNonVirtualsMethods
    {
        internal static global::System.Guid IID { get; }
    }
}
namespace ABI.AudioRecording
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Runtime.InteropServices.Guid("7BAF0DC0-60E8-3B83-AA7E-9E75C6B82D04")]
    public static partial class RecordedDataReadyHandler
    {
        private static readonly global::WinRT.Interop.IDelegateVftbl AbiToProjectionVftable;
        public static readonly IntPtr AbiToProjectionVftablePtr;
        /// <summary>
        /// A null delegate gives a null reference instead of a marshaler. The delegate's interface
        /// id here must stay equal to the one in CreateMarshaler2 and CreateRcw.
        /// </summary>
        public static unsafe global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.RecordedDataReadyHandler managedDelegate) { if (managedDelegate is null) {
return null; 
} else {
return global::WinRT.MarshalDelegate.CreateMarshaler(managedDelegate, global::System.Guid.Parse("A7F1D93D-A012-56E7-AB6A-72F7634AE569"), true);
}
 }
        public static unsafe global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.RecordedDataReadyHandler managedDelegate) { return global::WinRT.MarshalDelegate.CreateMarshaler2(managedDelegate, global::System.Guid.Parse("A7F1D93D-A012-56E7-AB6A-72F7634AE569"), true); }
        public static unsafe IntPtr GetAbi(global::WinRT.IObjectReference value) { return global::WinRT.MarshalInterfaceHelper<global::AudioRecording.RecordedDataReadyHandler>.GetAbi(value); }
        /// <summary>
        /// Resolves a native delegate pointer to a managed delegate through the runtime's delegate
        /// marshaling.
        /// </summary>
        public static unsafe global::AudioRecording.RecordedDataReadyHandler FromAbi(IntPtr nativeDelegate) { return global::WinRT.MarshalDelegate.FromAbi<global::AudioRecording.RecordedDataReadyHandler>(nativeDelegate); }

        /// <summary>
        /// Native code calls this entry point directly with the stdcall convention, so a managed
        /// exception must never escape it. Failures are reported by return code instead.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnlyAttribute(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_Invoke(IntPtr thisPtr, int __dataSize, IntPtr data)
        {
            // Any exception from the lookup, the buffer conversion or the handler itself is caught
            // below.
            try
            {
                // thisPtr is resolved back to the managed delegate it was created for. The native
                // length and pointer pair is turned into a byte array before the handler runs.
                global::WinRT.ComWrappersSupport.FindObject<global::AudioRecording.RecordedDataReadyHandler>(thisPtr).Invoke(global::WinRT.MarshalBlittable<byte>.FromAbiArray((__dataSize , data)));
            }
            catch (Exception __exception__)
            {
                // Error info is recorded before the HRESULT is computed, so the native caller can
                // retrieve details along with the failure code.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            // Zero is S_OK, the success HRESULT.
            return 0;
        }
        /// <summary>
        /// Wraps a native delegate pointer as an object reference for the delegate interface. It
        /// then returns a managed delegate whose target is the wrapper, so invoking it runs the
        /// wrapper's Invoke against that reference.
        /// </summary>
        public static unsafe global::AudioRecording.RecordedDataReadyHandler CreateRcw(IntPtr ptr)
        {
            return new NativeDelegateWrapper(global::WinRT.ComWrappersSupport.GetObjectReferenceForInterface<global::WinRT.Interop.IDelegateVftbl>(ptr , global::System.Guid.Parse("A7F1D93D-A012-56E7-AB6A-72F7634AE569"))).Invoke;
        }
        /// <summary>
        /// Detaches the marshaler so the returned pointer outlives it. DisposeAbi is the matching
        /// release.
        /// </summary>
        public static unsafe IntPtr FromManaged(global::AudioRecording.RecordedDataReadyHandler managedDelegate) { return CreateMarshaler2(managedDelegate).Detach(); }
        public static unsafe void DisposeMarshaler(global::WinRT.IObjectReference value) { global::WinRT.MarshalInterfaceHelper<global::AudioRecording.RecordedDataReadyHandler>.DisposeMarshaler(value); }
        public static unsafe void DisposeAbi(IntPtr abi) { global::WinRT.MarshalInterfaceHelper<global::AudioRecording.RecordedDataReadyHandler>.DisposeAbi(abi); }
        [global::WinRT.ObjectReferenceWrapper(nameof(_nativeDelegate))]
        private sealed partial class NativeDelegateWrapper : global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable
        {
            /// <summary>
            /// Holds the native delegate reference behind the wrapper. The ObjectReferenceWrapper
            /// attribute names this field, and NativeObject exposes it.
            /// </summary>
            private readonly global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> _nativeDelegate;
            /// <summary>
            /// Both caches start null and are created on first access by the Make methods. Those
            /// methods use CompareExchange, so concurrent first accesses end up sharing one
            /// dictionary.
            /// </summary>
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
            public NativeDelegateWrapper(global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> nativeDelegate) { _nativeDelegate = nativeDelegate; }
            global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _nativeDelegate;
            /// <summary>
            /// Always true here, since every wrapper is built around a native reference.
            /// </summary>
            bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
            /// <summary>
            /// Publishes a new dictionary only if the field is still null, then rereads the field,
            /// so callers get whichever dictionary won.
            /// </summary>
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache() { global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null); return _queryInterfaceCache; }
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData() { global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null); return _additionalTypeData; }
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        }
    }
}
namespace ABI.AudioRecording
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Runtime.InteropServices.Guid("C1C6B31D-4CA9-310E-8D03-00E081071AE4")]
    public static partial class WaveFormatInfo
    {
        private static readonly global::WinRT.Interop.IDelegateVftbl AbiToProjectionVftable;
        public static readonly IntPtr AbiToProjectionVftablePtr;
        /// <summary>
        /// Same null rule as RecordedDataReadyHandler: a null delegate returns null. The interface
        /// id here is shared with CreateMarshaler2 and CreateRcw.
        /// </summary>
        public static unsafe global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.WaveFormatInfo managedDelegate) { if (managedDelegate is null) {
return null; 
} else {
return global::WinRT.MarshalDelegate.CreateMarshaler(managedDelegate, global::System.Guid.Parse("56C2CCD1-20CD-58F4-B12B-D854F59E944B"), true);
}
 }
        public static unsafe global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.WaveFormatInfo managedDelegate) { return global::WinRT.MarshalDelegate.CreateMarshaler2(managedDelegate, global::System.Guid.Parse("56C2CCD1-20CD-58F4-B12B-D854F59E944B"), true); }
        public static unsafe IntPtr GetAbi(global::WinRT.IObjectReference value) { return global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WaveFormatInfo>.GetAbi(value); }
        public static unsafe global::AudioRecording.WaveFormatInfo FromAbi(IntPtr nativeDelegate) { return global::WinRT.MarshalDelegate.FromAbi<global::AudioRecording.WaveFormatInfo>(nativeDelegate); }

        /// <summary>
        /// Native entry point for invoking a WaveFormatInfo delegate. The three integers arrive by
        /// value and go to the handler unchanged, so there is no conversion step between the lookup
        /// and the call.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnlyAttribute(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_Invoke(IntPtr thisPtr, int sampleRate, int bits, int channels)
        {
            try
            {
                global::WinRT.ComWrappersSupport.FindObject<global::AudioRecording.WaveFormatInfo>(thisPtr).Invoke(sampleRate, bits, channels);
            }
            catch (Exception __exception__)
            {
                // As in the other handler, failures become error info plus an HRESULT, so no
                // exception crosses back into native code.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        /// <summary>
        /// Builds the managed view of a native WaveFormatInfo pointer. Calling the returned
        /// delegate goes through the wrapper's Invoke.
        /// </summary>
        public static unsafe global::AudioRecording.WaveFormatInfo CreateRcw(IntPtr ptr)
        {
            return new NativeDelegateWrapper(global::WinRT.ComWrappersSupport.GetObjectReferenceForInterface<global::WinRT.Interop.IDelegateVftbl>(ptr , global::System.Guid.Parse("56C2CCD1-20CD-58F4-B12B-D854F59E944B"))).Invoke;
        }
        /// <summary>
        /// Produces a detached native pointer for the delegate. Releasing it falls to the receiver,
        /// for example through DisposeAbi.
        /// </summary>
        public static unsafe IntPtr FromManaged(global::AudioRecording.WaveFormatInfo managedDelegate) { return CreateMarshaler2(managedDelegate).Detach(); }
        public static unsafe void DisposeMarshaler(global::WinRT.IObjectReference value) { global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WaveFormatInfo>.DisposeMarshaler(value); }
        public static unsafe void DisposeAbi(IntPtr abi) { global::WinRT.MarshalInterfaceHelper<global::AudioRecording.WaveFormatInfo>.DisposeAbi(abi); }
        [global::WinRT.ObjectReferenceWrapper(nameof(_nativeDelegate))]
        private sealed partial class NativeDelegateWrapper : global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable
        {
            /// <summary>
            /// The native reference this wrapper forwards to. It is set once in the constructor and
            /// never replaced.
            /// </summary>
            private readonly global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> _nativeDelegate;
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
            public NativeDelegateWrapper(global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> nativeDelegate) { _nativeDelegate = nativeDelegate; }
            global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _nativeDelegate;
            bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache() { global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null); return _queryInterfaceCache; }
            /// <summary>
            /// Creates the interface cache on its first read. The volatile field and
            /// CompareExchange keep concurrent readers on a single instance.
            /// </summary>
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData() { global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null); return _additionalTypeData; }
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        }
    }
}
