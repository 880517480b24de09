/*
 * Marshals device-state-changed event data and its handler delegate between managed code and
 * Windows Runtime interface pointers. The DeviceStateChangedEventArgs struct converts argument
 * objects to and from raw pointers through the WinRT inspectable helpers.
 * DeviceStateChangedHandler does the same for the delegate: managed handlers become native
 * delegate objects, and native pointers become managed delegates backed by NativeDelegateWrapper.
 * Do_Abi_Invoke is the native entry point that routes a call back into a managed handler, and it
 * uses DeviceStateChangedEventArgs.FromAbi to rebuild the argument first.
 */
using System;
using System.Runtime.InteropServices;
using WinRT;
namespace ABI.AudioRecording
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public struct DeviceStateChangedEventArgs
    {
        /// <summary>
        /// A null argument object yields a null reference instead of a marshaler, and GetAbi then
        /// turns that null into IntPtr.Zero.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.DeviceStateChangedEventArgs obj) => obj is not null ? global::WinRT.MarshalInspectable<global::AudioRecording.DeviceStateChangedEventArgs>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(obj, global::ABI.AudioRecording.DeviceStateChangedEventArgsRuntimeClass.IID, true) : null;

        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.DeviceStateChangedEventArgs obj) => global::WinRT.MarshalInspectable<object>.CreateMarshaler2(obj, ABI.AudioRecording.DeviceStateChangedEventArgsRuntimeClass.IID, true);

        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => (value is not null) ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : IntPtr.Zero;

        public static global::AudioRecording.DeviceStateChangedEventArgs FromAbi(IntPtr thisPtr)
        {
            return global::AudioRecording.DeviceStateChangedEventArgs.FromAbi(thisPtr);
        }

        /// <summary>
        /// Null maps to IntPtr.Zero. Otherwise the pointer is detached from the temporary
        /// marshaler, so the caller owns that reference and must later pass it to DisposeAbi.
        /// </summary>
        public static IntPtr FromManaged(global::AudioRecording.DeviceStateChangedEventArgs obj) => (obj is not null) ? CreateMarshaler2(obj).Detach() : IntPtr.Zero;
        public static global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedEventArgs>.MarshalerArray CreateMarshalerArray(global::AudioRecording.DeviceStateChangedEventArgs[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedEventArgs>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedEventArgs>.GetAbiArray(box);
        public static global::AudioRecording.DeviceStateChangedEventArgs[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedEventArgs>.FromAbiArray(box, FromAbi);
        public static (int length, IntPtr data) FromManagedArray(global::AudioRecording.DeviceStateChangedEventArgs[] array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedEventArgs>.FromManagedArray(array, (o) => FromManaged(o));

        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedEventArgs>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedEventArgs>.DisposeMarshalerArray(array);
        public static void DisposeAbi(IntPtr abi) => global::WinRT.MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => global::WinRT.MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace ABI.AudioRecording
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Runtime.InteropServices.Guid("E51A55F3-BA14-3ED7-803E-A229F506B672")]
    public static partial class DeviceStateChangedHandler
    {
        private static readonly global::WinRT.Interop.IDelegateVftbl AbiToProjectionVftable;
        public static readonly IntPtr AbiToProjectionVftablePtr;
        /// <summary>
        /// A null delegate produces a null reference instead of a native delegate object.
        /// </summary>
        public static global::WinRT.IObjectReference CreateMarshaler(global::AudioRecording.DeviceStateChangedHandler managedDelegate) => managedDelegate is not null ? global::WinRT.MarshalDelegate.CreateMarshaler(managedDelegate, global::ABI.AudioRecording.DeviceStateChangedHandler.IID, true) : null;
        public static global::WinRT.ObjectReferenceValue CreateMarshaler2(global::AudioRecording.DeviceStateChangedHandler managedDelegate) => global::WinRT.MarshalDelegate.CreateMarshaler2(managedDelegate, global::ABI.AudioRecording.DeviceStateChangedHandler.IID, true);
        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedHandler>.GetAbi(value);

        public static global::AudioRecording.DeviceStateChangedHandler FromAbi(IntPtr nativeDelegate)
        {
            return global::WinRT.MarshalDelegate.FromAbi<global::AudioRecording.DeviceStateChangedHandler>(nativeDelegate);
        }
        /// <summary>
        /// Looks up an object reference for the handler IID on the native pointer and stores it in
        /// a NativeDelegateWrapper. The wrapper's Invoke becomes the returned managed delegate, so
        /// the wrapper and the native reference it holds stay reachable as long as the delegate
        /// does.
        /// </summary>
        public static global::AudioRecording.DeviceStateChangedHandler CreateRcw(IntPtr ptr)
        {
            global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> objRef = global::WinRT.ComWrappersSupport.GetObjectReferenceForInterface<global::WinRT.Interop.IDelegateVftbl>(ptr, ABI.AudioRecording.DeviceStateChangedHandler.IID);
            return new NativeDelegateWrapper(objRef).Invoke;
        }
        /// <summary>
        /// Detach passes the native delegate reference to the caller, who releases it through
        /// DisposeAbi.
        /// </summary>
        public static IntPtr FromManaged(global::AudioRecording.DeviceStateChangedHandler managedDelegate) => CreateMarshaler2(managedDelegate).Detach();

        public static void DisposeMarshaler(global::WinRT.IObjectReference value) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedHandler>.DisposeMarshaler(value);
        public static void DisposeAbi(IntPtr abi) => global::WinRT.MarshalInterfaceHelper<global::AudioRecording.DeviceStateChangedHandler>.DisposeAbi(abi);

        /// <summary>
        /// This is the stdcall entry point through which native callers reach the managed handler,
        /// and it returns an HRESULT that is 0 on success. An exception must not escape an
        /// UnmanagedCallersOnly method, so every failure is converted to an error code here.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedCallersOnly(CallConvs = new[] { typeof(global::System.Runtime.CompilerServices.CallConvStdcall) })]
        private static unsafe int Do_Abi_Invoke(IntPtr thisPtr, IntPtr sender, IntPtr e)
        {
            try
            {
                // FindObject recovers the managed delegate registered for thisPtr. The sender is
                // rebuilt as a plain object and e as DeviceStateChangedEventArgs, and then the
                // handler is called with both. A throw from the lookup, from either conversion or
                // from the handler itself lands in the catch below.
                global::WinRT.ComWrappersSupport.FindObject<global::AudioRecording.DeviceStateChangedHandler>(thisPtr)(global::WinRT.MarshalInspectable<object>.FromAbi(sender), global::ABI.AudioRecording.DeviceStateChangedEventArgs.FromAbi(e));
            }
            catch (Exception __exception__)
            {
                // The error info is recorded before the HRESULT is returned, so the native caller
                // can retrieve the exception details alongside the code.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
            return 0;
        }
        [global::WinRT.ObjectReferenceWrapper("_nativeDelegate")]
        private sealed partial class NativeDelegateWrapper : global::WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable
        {
            /// <summary>
            /// This native delegate reference is exposed as IWinRTObject.NativeObject. Because it
            /// is readonly, it stays fixed for the wrapper's lifetime.
            /// </summary>
            private readonly global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> _nativeDelegate;
            /// <summary>
            /// Both caches start as null and are created on first access. The volatile modifier
            /// makes a dictionary published by one thread visible to reads on other threads.
            /// </summary>
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
            private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
            public NativeDelegateWrapper(global::WinRT.ObjectReference<global::WinRT.Interop.IDelegateVftbl> nativeDelegate)
            {
                _nativeDelegate = nativeDelegate;
            }
            global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _nativeDelegate;
            /// <summary>
            /// Always true here, because every wrapper is built around a native delegate reference.
            /// </summary>
            bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
            {
                // CompareExchange installs the new dictionary only while the field is still null.
                // If two threads race, the losing thread's dictionary is dropped, and both threads
                // return the winner's, which they read back from the field.
                _ = global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>(), null);
                return _queryInterfaceCache;
            }
            /// <summary>
            /// The fast path is a plain field read; only a null field leads to
            /// MakeQueryInterfaceCache.
            /// </summary>
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
            private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
            {
                // Same race rule as the query-interface cache: the first dictionary stored wins,
                // and every caller returns that one.
                _ = global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>(), null);
                return _additionalTypeData;
            }
            global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        }
    }
}
