/*
 * Moves plot-data-ready event arguments and their handler delegate across the Windows Runtime
 * boundary as raw interface pointers. PlotDataReadyEventArgs wraps the WinRT inspectable helpers
 * to turn argument objects into pointers and back. PlotDataReadyHandler turns managed handlers
 * into native delegate objects and native pointers into managed delegates that call through
 * NativeDelegateWrapper. Native code invokes a managed handler through Do_Abi_Invoke, which
 * depends on PlotDataReadyEventArgs.FromAbi to rebuild the argument before the call.
 */
using System;
using System.Runtime.InteropServices;
using WinRT;
namespace ABI.AudioRecording
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct PlotDataReadyEventArgs
    {
        /// <summary>
        /// A null object short-circuits to a null reference, and GetAbi maps such a null to
        /// IntPtr.Zero.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.PlotDataReadyEventArgs obj) => obj is not null ? global::WinRT.MarshalInspectable<global::AudioRecording.PlotDataReadyEventArgs>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.AudioRecording.PlotDataReadyEventArgsRuntimeClass.IID, true) : null;

        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.PlotDataReadyEventArgs obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, ABI.AudioRecording.PlotDataReadyEventArgsRuntimeClass.IID, true);

        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => (value is not null) ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : IntPtr.Zero;

        public static global::AudioRecording.PlotDataReadyEventArgs FromAbi(IntPtr thisPtr)
        {
            return global::AudioRecording.PlotDataReadyEventArgs.FromAbi(thisPtr);
        }

        /// <summary>
        /// A null object gives IntPtr.Zero. Otherwise the caller receives a detached reference that
        /// it owns and must release with DisposeAbi.
        /// </summary>
        public static IntPtr FromManaged(global::AudioRecording.PlotDataReadyEventArgs obj) => (obj is not null) ? CreateMarshaler2(obj).Detach() : IntPtr.Zero;
        public static global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyEventArgs>.MarshalerArray CreateMarshalerArray(global::AudioRecording.PlotDataReadyEventArgs[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyEventArgs>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyEventArgs>.GetAbiArray(box);
        public static global::AudioRecording.PlotDataReadyEventArgs[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyEventArgs>.FromAbiArray(box, FromAbi);
        /// <summary>
        /// Each element goes through FromManaged, so null elements are stored as IntPtr.Zero.
        /// </summary>
        public static (int length, IntPtr data) FromManagedArray(global::AudioRecording.PlotDataReadyEventArgs[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyEventArgs>.FromManagedArray(array, (o) => FromManaged(o));

        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyEventArgs>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyEventArgs>.DisposeMarshalerArray(array);
        public static void DisposeAbi(IntPtr abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace ABI.AudioRecording
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Runtime.InteropServices.Guid("FE45A970-3615-3B81-8643-E68FD6B73C32")]
    public static partial class PlotDataReadyHandler
    {
        private static readonly global::WinRT.Interop.IDelegateVftbl AbiToProjectionVftable;
        public static readonly IntPtr AbiToProjectionVftablePtr;
        /// <summary>
        /// When the delegate is null, no native delegate object is created and null is returned.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.PlotDataReadyHandler managedDelegate) => managedDelegate is not null ? global::WinRT.MarshalDelegate.CreateMarshaler(managedDelegate, global::ABI.AudioRecording.PlotDataReadyHandler.IID, true) : null;
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.PlotDataReadyHandler managedDelegate) => global::WinRT.MarshalDelegate.CreateMarshaler2(managedDelegate, global::ABI.AudioRecording.PlotDataReadyHandler.IID, true);
        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyHandler>.GetAbi(value);

        public static global::AudioRecording.PlotDataReadyHandler FromAbi(IntPtr nativeDelegate)
        {
            return global::WinRT.MarshalDelegate.FromAbi<global::AudioRecording.PlotDataReadyHandler>(nativeDelegate);
        }
        /// <summary>
        /// Obtains an object reference for the handler IID from the native pointer and keeps it
        /// inside a NativeDelegateWrapper. The returned delegate targets that wrapper's Invoke,
        /// which keeps the wrapper and its native reference alive as long as the delegate lives.
        /// </summary>
        public static global::AudioRecording.PlotDataReadyHandler CreateRcw(IntPtr ptr)
        {
            global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> objRef = global::WinRT.ComWrappersSupport.GetObjectReferenceForInterface<global::WinRT.Interop.IDelegateVftbl>(ptr, ABI.AudioRecording.PlotDataReadyHandler.IID);
            return new NativeDelegateWrapper(objRef).Invoke;
        }
        /// <summary>
        /// The detached reference belongs to the caller afterwards and is released through
        /// DisposeAbi.
        /// </summary>
        public static IntPtr FromManaged(global::AudioRecording.PlotDataReadyHandler managedDelegate) => CreateMarshaler2(managedDelegate).Detach();

        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyHandler>.DisposeMarshaler(value);
        public static void DisposeAbi(IntPtr abi) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.PlotDataReadyHandler>.DisposeAbi(abi);

        /// <summary>
        /// Native code calls into the managed handler through this stdcall entry point, which
        /// returns an HRESULT of 0 when the call succeeds. Exceptions may not propagate out of an
        /// UnmanagedCallersOnly method, so every failure becomes an error code.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_Invoke(IntPtr thisPtr, IntPtr sender, IntPtr e)
        {
            try
            {
                // The managed delegate is found from thisPtr, the sender is converted to an
                // object, and e is converted to PlotDataReadyEventArgs. The handler then runs with
                // both values, and any exception from these steps is caught below.
                global::WinRT.ComWrappersSupport.FindObject<global::AudioRecording.PlotDataReadyHandler>(thisPtr)(global::WinRT.MarshalInspectable<object>.FromAbi(sender), global::ABI.AudioRecording.PlotDataReadyEventArgs.FromAbi(e));
            }
            catch (Exception __exception__)
            {
                // Storing the error info before returning lets the native caller read the
                // exception details that go with the HRESULT.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        [global::WinRT.ObjectReferenceWrapper("_nativeDelegate")]
        private sealed partial class NativeDelegateWrapper : global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable
        {
            /// <summary>
            /// This is the native delegate reference that IWinRTObject.NativeObject returns. It is
            /// assigned once, in the constructor.
            /// </summary>
            private readonly global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> _nativeDelegate;
            /// <summary>
            /// Both dictionaries are created lazily. The volatile modifier lets other threads see a
            /// dictionary once it has been stored.
            /// </summary>
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
            public NativeDelegateWrapper(global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> nativeDelegate)
            {
                _nativeDelegate = nativeDelegate;
            }
            global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _nativeDelegate;
            /// <summary>
            /// This is true for every wrapper, since each one holds the native delegate reference
            /// it was built with.
            /// </summary>
            bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
            {
                // The dictionary is stored only if the field is still null. When threads race,
                // only the first store survives, and each caller returns the value read back from
                // the field.
                _ = global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>(), null);
                return _queryInterfaceCache;
            }
            /// <summary>
            /// The field is read directly when set, and only a null field triggers
            /// MakeQueryInterfaceCache.
            /// </summary>
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
            {
                _ = global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>(), null);
                return _additionalTypeData;
            }
            /// <summary>
            /// Created on first use in the same race-tolerant way as the query-interface cache.
            /// </summary>
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        }
    }
}
