/*
 * Exposes four Windows Runtime classes from the AudioRecording component as .NET types. Each type
 * holds a native object reference in _inner and forwards every member call to static helpers in
 * the ABI namespaces. AudioRecorder is created through a factory that takes a device-state
 * handler, and StartRecording and StopRecording then pass callback delegates to the native object;
 * the two event-args classes only read values back from native getters. DeviceStateChangedEvent
 * adds a static event whose add and remove go through a cached statics factory. Every wrapper
 * compares by native pointer, lazily builds its caches with compare-and-swap, and answers COM
 * interface queries by forwarding them to the native object.
 */
#pragma warning disable 0105
using ABI.AudioRecording;
using ABI.AudioRecording.WASAPIAudio;
using AudioRecording;
using AudioRecording.WASAPIAudio;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using WinRT;
using WinRT.Interop;
#pragma warning restore 0105

namespace AudioRecording {
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.AudioRecorder))]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(__IAudioRecorderPublicNonVirtuals))]
    [global::WinRT.ObjectReferenceWrapperAttribute(nameof(_inner))]
    public sealed partial class AudioRecorder : global::System.IDisposable, global::System.Runtime.InteropServices.ICustomQueryInterface, WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.IEquatable<global::AudioRecording.AudioRecorder>
    {
        /// <summary>
        /// Reference to the native object's default interface. Every projected call and every
        /// ThisPtr read goes through it; it is set once in a constructor and never reassigned.
        /// </summary>
        private readonly WinRT.IObjectReference _inner;
        /// <summary>
        /// Raw interface pointer used for equality, hashing and registration. When _inner is null
        /// it reads the IWinRTObject.NativeObject view instead.
        /// </summary>
        private nint ThisPtr => _inner is not null ? _inner.ThisPtr : ((WinRT.IWinRTObject)this).NativeObject.ThisPtr;

        /// <summary>
        /// Cached IDisposable view of the native object, built on the first Dispose. The field is
        /// volatile, so a thread reading it after another thread publishes it sees the finished
        /// object.
        /// </summary>
        private volatile global::System.IDisposable _lazy_global__System_IDisposable;

        private global::System.IDisposable Make__lazy_global__System_IDisposable() {
            // CompareExchange stores the new wrapper only if the field is still null. When two
            // threads race, both build a wrapper but only the first is kept, and returning the
            // field rather than the local gives every caller that same instance.
            global::System.Threading.Interlocked.CompareExchange(ref _lazy_global__System_IDisposable, (global::System.IDisposable)(object)new WinRT.SingleInterfaceOptimizedObject(typeof(global::System.IDisposable), _inner ?? ((WinRT.IWinRTObject)this).NativeObject), null);
            return _lazy_global__System_IDisposable;
        }

        /// <summary>
        /// Alias for _inner under the interface name the method helpers expect; the default
        /// interface and the class share one reference.
        /// </summary>
        private WinRT.IObjectReference _objRef_global__AudioRecording___IAudioRecorderPublicNonVirtuals => _inner;

        private static volatile WinRT.FactoryObjectReference<WinRT.Interop.IUnknownVftbl> ___objRef_global__AudioRecording___IAudioRecorderFactory;
        /// <summary>
        /// Factory for the constructor interface, cached for all instances. The getter reuses it
        /// only while IsObjectInContext reports that it belongs to the caller's current COM
        /// context. Otherwise it fetches the factory again by runtime class name and IID and
        /// overwrites the cache.
        /// </summary>
        private static WinRT.FactoryObjectReference<WinRT.Interop.IUnknownVftbl> _objRef_global__AudioRecording___IAudioRecorderFactory {
            get {
                var objRef = ___objRef_global__AudioRecording___IAudioRecorderFactory;
                if (objRef != null && objRef.IsObjectInContext())
                {
                    return objRef;
                }

                // Assignment and return happen in one expression, so concurrent callers may each
                // fetch a factory, and the last write is the one left in the cache.
                return ___objRef_global__AudioRecording___IAudioRecorderFactory = WinRT.ActivationFactory.Get<WinRT.Interop.IUnknownVftbl>("AudioRecording.AudioRecorder", ABI.AudioRecording.__IAudioRecorderFactoryMethods.IID);
            }
        }

        /// <summary>
        /// Creates the native recorder by passing deviceStateDelegate to the factory's
        /// CreateInstance.
        /// </summary>
        public unsafe AudioRecorder(global::AudioRecording.DeviceStateChangedHandler deviceStateDelegate)
        {
            // CreateInstance returns a raw pointer, and this constructor must release it in the
            // finally block below.
            global::System.IntPtr ptr = ABI.AudioRecording.__IAudioRecorderFactoryMethods.CreateInstance(_objRef_global__AudioRecording___IAudioRecorderFactory, deviceStateDelegate);
            try
            {
                // Wraps the pointer in an object reference that takes its own reference count, so
                // the raw pointer can be released afterwards.
                _inner = WinRT.ComWrappersSupport.GetObjectReferenceForInterface(ptr);
            }
            finally
            {
                // Runs in finally so the raw pointer is released even if wrapping throws; the
                // object reference from the step above keeps the native object alive.
                WinRT.MarshalInspectable<object>.DisposeAbi(ptr);
            }

            // Maps the native pointer to this managed wrapper, so a later FromAbi for the same
            // pointer can return this instance instead of a new one.
            WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);

            WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// A zero pointer yields null. Any other pointer is resolved through MarshalInspectable,
        /// which can hand back an existing wrapper for that native object.
        /// </summary>
        public static global::AudioRecording.AudioRecorder FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : WinRT.MarshalInspectable<global::AudioRecording.AudioRecorder>.FromAbi(thisPtr);

        /// <summary>
        /// Builds a wrapper from an existing native reference: it queries objRef for the interface
        /// whose IID is the given 16-byte GUID and keeps the result as _inner.
        /// </summary>
        internal AudioRecorder(WinRT.IObjectReference objRef) => _inner = objRef.As(new Guid(new byte[16] { 65, 40, 159, 93, 200, 140, 24, 80, 149, 38, 37, 38, 124, 127, 49, 50 }));

        /// <summary>
        /// Identity is compared by native pointer, with null counting as zero. Two nulls are
        /// therefore equal, null never equals a live wrapper, and two distinct managed wrappers
        /// over the same interface pointer compare equal.
        /// </summary>
        public static bool operator ==(AudioRecorder x, AudioRecorder y) => (x?.ThisPtr ?? global::System.IntPtr.Zero) == (y?.ThisPtr ?? global::System.IntPtr.Zero);
        public static bool operator !=(AudioRecorder x, AudioRecorder y) => !(x == y);
        public bool Equals(AudioRecorder other) => this == other;
        public override bool Equals(object obj) => obj is AudioRecorder that && this == that;
        /// <summary>
        /// Hashes the same pointer that equality compares, so equal wrappers land in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode() => ThisPtr.GetHashCode();
        bool WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        WinRT.IObjectReference WinRT.IWinRTObject.NativeObject => _inner;

        /// <summary>
        /// Per-instance cache of interface references keyed by .NET type, used when the object is
        /// cast to interfaces it does not declare. It is created on first use.
        /// </summary>
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // Uses the same compare-and-swap as the IDisposable view: only the first dictionary
            // published is kept, and every caller reads it back from the field.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        /// <summary>
        /// Per-instance store for extra data the interop layer attaches by type, created lazily in
        /// the same way.
        /// </summary>
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        /// <summary>
        /// The InterfaceTag parameter only selects this overload by type. The view is created on
        /// first request and reused afterwards.
        /// </summary>
        private global::System.IDisposable AsInternal(InterfaceTag<global::System.IDisposable> _) => _lazy_global__System_IDisposable ?? Make__lazy_global__System_IDisposable();

        /// <summary>
        /// Disposes through the lazily built IDisposable view of the native object rather than
        /// through _inner directly.
        /// </summary>
        public unsafe void Dispose() => AsInternal(default).Dispose();

        /// <summary>
        /// Hands both delegates to the native StartRecording through the ABI helper, which marshals
        /// them so the native side can call back into managed code.
        /// </summary>
        public unsafe void StartRecording(global::AudioRecording.WaveFormatInfo waveFormatInfoDelegate, global::AudioRecording.PlotDataReadyHandler sampleReadyDelegate) => ABI.AudioRecording.__IAudioRecorderPublicNonVirtualsMethods.StartRecording(_objRef_global__AudioRecording___IAudioRecorderPublicNonVirtuals, waveFormatInfoDelegate, sampleReadyDelegate);

        /// <summary>
        /// Passes dataReadyDelegate to the native StopRecording through the same default-interface
        /// reference.
        /// </summary>
        public unsafe void StopRecording(global::AudioRecording.RecordedDataReadyHandler dataReadyDelegate) => ABI.AudioRecording.__IAudioRecorderPublicNonVirtualsMethods.StopRecording(_objRef_global__AudioRecording___IAudioRecorderPublicNonVirtuals, dataReadyDelegate);
        /// <summary>
        /// Returns false for every IID, so the first test in GetInterface depends only on the
        /// IInspectable check.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }
        /// <summary>
        /// Called by the runtime when native code queries this managed wrapper for an interface.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;
            // IInspectable is left NotHandled so the runtime answers it with its own
            // implementation instead of returning the wrapped object's.
            if (IsOverridableInterface(iid) || WinRT.InterfaceIIDs.IInspectable_IID == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            // Any other IID is forwarded to the native object. A non-negative HRESULT from TryAs
            // means success, and ppv then holds the interface pointer.
            if (((WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            // A failed TryAs returns NotHandled, which lets the runtime continue with its default
            // lookup.
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
namespace AudioRecording {
    /// <summary>
    /// Read-only wrapper around the native argument object for device-state changes. It has no
    /// public constructor, so instances come from FromAbi or the internal constructor.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.DeviceStateChangedEventArgs))]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(__IDeviceStateChangedEventArgsPublicNonVirtuals))]
    [global::WinRT.ObjectReferenceWrapperAttribute(nameof(_inner))]
    public sealed class DeviceStateChangedEventArgs : global::System.Runtime.InteropServices.ICustomQueryInterface, WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.IEquatable<global::AudioRecording.DeviceStateChangedEventArgs>
    {
        private readonly WinRT.IObjectReference _inner;
        /// <summary>
        /// Pointer used for identity, with the same fallback as in AudioRecorder.
        /// </summary>
        private nint ThisPtr => _inner is not null ? _inner.ThisPtr : ((WinRT.IWinRTObject)this).NativeObject.ThisPtr;

        private WinRT.IObjectReference _objRef_global__AudioRecording___IDeviceStateChangedEventArgsPublicNonVirtuals => _inner;

        public static global::AudioRecording.DeviceStateChangedEventArgs FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : WinRT.MarshalInspectable<global::AudioRecording.DeviceStateChangedEventArgs>.FromAbi(thisPtr);

        /// <summary>
        /// Narrows objRef to this class's default interface, identified by its own GUID literal,
        /// which differs from the recorder's.
        /// </summary>
        internal DeviceStateChangedEventArgs(WinRT.IObjectReference objRef) => _inner = objRef.As(new Guid(new byte[16] { 75, 187, 66, 255, 160, 88, 109, 89, 162, 99, 156, 175, 102, 56, 48, 126 }));

        /// <summary>
        /// Uses the same pointer-identity equality as AudioRecorder: null counts as zero, and
        /// wrappers over one native pointer are equal.
        /// </summary>
        public static bool operator ==(DeviceStateChangedEventArgs x, DeviceStateChangedEventArgs y) => (x?.ThisPtr ?? global::System.IntPtr.Zero) == (y?.ThisPtr ?? global::System.IntPtr.Zero);
        public static bool operator !=(DeviceStateChangedEventArgs x, DeviceStateChangedEventArgs y) => !(x == y);
        public bool Equals(DeviceStateChangedEventArgs other) => this == other;
        public override bool Equals(object obj) => obj is DeviceStateChangedEventArgs that && this == that;
        public override int GetHashCode() => ThisPtr.GetHashCode();
        bool WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        WinRT.IObjectReference WinRT.IWinRTObject.NativeObject => _inner;

        /// <summary>
        /// Lazily created interface cache, published with the same compare-and-swap pattern.
        /// </summary>
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        /// <summary>
        /// Each read calls the native getter again; the value is not cached on the managed side.
        /// </summary>
        public unsafe global::AudioRecording.DeviceState State => ABI.AudioRecording.__IDeviceStateChangedEventArgsPublicNonVirtualsMethods.get_State(_objRef_global__AudioRecording___IDeviceStateChangedEventArgsPublicNonVirtuals);
        /// <summary>
        /// Reads the native hr value as an Int32 on every access.
        /// </summary>
        public unsafe int hr => ABI.AudioRecording.__IDeviceStateChangedEventArgsPublicNonVirtualsMethods.get_hr(_objRef_global__AudioRecording___IDeviceStateChangedEventArgsPublicNonVirtuals);

        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }
        /// <summary>
        /// Forwards interface queries the same way as the recorder: IInspectable goes to the
        /// runtime, and other IIDs go to the native object.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;
            if (IsOverridableInterface(iid) || WinRT.InterfaceIIDs.IInspectable_IID == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            if (((WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
namespace AudioRecording {
    /// <summary>
    /// Wrapper for plot data delivered from the native side, exposing Points and Size read directly
    /// from the native object.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.PlotDataReadyEventArgs))]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(__IPlotDataReadyEventArgsPublicNonVirtuals))]
    [global::WinRT.ObjectReferenceWrapperAttribute(nameof(_inner))]
    public sealed class PlotDataReadyEventArgs : global::System.Runtime.InteropServices.ICustomQueryInterface, WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.IEquatable<global::AudioRecording.PlotDataReadyEventArgs>
    {
        private readonly WinRT.IObjectReference _inner;
        /// <summary>
        /// Pointer used for identity, hashing and equality, resolved like the other wrappers'.
        /// </summary>
        private nint ThisPtr => _inner is not null ? _inner.ThisPtr : ((WinRT.IWinRTObject)this).NativeObject.ThisPtr;

        private WinRT.IObjectReference _objRef_global__AudioRecording___IPlotDataReadyEventArgsPublicNonVirtuals => _inner;

        public static global::AudioRecording.PlotDataReadyEventArgs FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : WinRT.MarshalInspectable<global::AudioRecording.PlotDataReadyEventArgs>.FromAbi(thisPtr);

        /// <summary>
        /// Narrows objRef to this class's default interface by its GUID literal before storing it.
        /// </summary>
        internal PlotDataReadyEventArgs(WinRT.IObjectReference objRef) => _inner = objRef.As(new Guid(new byte[16] { 155, 155, 10, 0, 147, 141, 126, 91, 129, 212, 15, 226, 50, 103, 85, 145 }));

        public static bool operator ==(PlotDataReadyEventArgs x, PlotDataReadyEventArgs y) => (x?.ThisPtr ?? global::System.IntPtr.Zero) == (y?.ThisPtr ?? global::System.IntPtr.Zero);
        public static bool operator !=(PlotDataReadyEventArgs x, PlotDataReadyEventArgs y) => !(x == y);
        public bool Equals(PlotDataReadyEventArgs other) => this == other;
        public override bool Equals(object obj) => obj is PlotDataReadyEventArgs that && this == that;
        public override int GetHashCode() => ThisPtr.GetHashCode();
        bool WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        WinRT.IObjectReference WinRT.IWinRTObject.NativeObject => _inner;

        /// <summary>
        /// Interface cache created on first cast to an undeclared interface, kept once published.
        /// </summary>
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();
        /// <summary>
        /// Each get makes a native call and marshals the result into a managed float array.
        /// Repeated reads can therefore allocate new arrays, so keep the result in a local when it
        /// is used more than once.
        /// </summary>
        public unsafe float[] Points
        {
            get => ABI.AudioRecording.__IPlotDataReadyEventArgsPublicNonVirtualsMethods.get_Points(_objRef_global__AudioRecording___IPlotDataReadyEventArgsPublicNonVirtuals);
        }
        /// <summary>
        /// Size comes from its own native call, separate from Points; nothing in this wrapper
        /// checks it against Points.Length.
        /// </summary>
        public unsafe uint Size => ABI.AudioRecording.__IPlotDataReadyEventArgsPublicNonVirtualsMethods.get_Size(_objRef_global__AudioRecording___IPlotDataReadyEventArgsPublicNonVirtuals);

        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }
        /// <summary>
        /// Uses the same forwarding as the other wrappers: IInspectable stays NotHandled, and other
        /// IIDs are tried on the native object.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;
            if (IsOverridableInterface(iid) || WinRT.InterfaceIIDs.IInspectable_IID == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            if (((WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
namespace AudioRecording.WASAPIAudio {
    /// <summary>
    /// Activatable native class with a parameterless constructor, a static event for device-state
    /// changes and a GetState method.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.WASAPIAudio.DeviceStateChangedEvent))]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(__IDeviceStateChangedEventPublicNonVirtuals))]
    [global::WinRT.ObjectReferenceWrapperAttribute(nameof(_inner))]
    public sealed class DeviceStateChangedEvent : global::System.Runtime.InteropServices.ICustomQueryInterface, WinRT.IWinRTObject, global::System.Runtime.InteropServices.IDynamicInterfaceCastable, global::System.IEquatable<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>
    {
        private readonly WinRT.IObjectReference _inner;
        /// <summary>
        /// Pointer used for identity and for registering the wrapper after activation.
        /// </summary>
        private nint ThisPtr => _inner is not null ? _inner.ThisPtr : ((WinRT.IWinRTObject)this).NativeObject.ThisPtr;

        private WinRT.IObjectReference _objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventPublicNonVirtuals => _inner;

        private static volatile WinRT.FactoryObjectReference<WinRT.Interop.IActivationFactoryVftbl> ___objRef_global__AudioRecording_WASAPIAudio_DeviceStateChangedEvent;
        /// <summary>
        /// Cached IActivationFactory used by the parameterless constructor. Like the recorder's
        /// factory, it is reused only while IsObjectInContext holds and is refetched otherwise.
        /// </summary>
        private static WinRT.FactoryObjectReference<WinRT.Interop.IActivationFactoryVftbl> _objRef_global__AudioRecording_WASAPIAudio_DeviceStateChangedEvent {
            get {
                var objRef = ___objRef_global__AudioRecording_WASAPIAudio_DeviceStateChangedEvent;
                if (objRef != null && objRef.IsObjectInContext())
                {
                    return objRef;
                }

                return ___objRef_global__AudioRecording_WASAPIAudio_DeviceStateChangedEvent = WinRT.ActivationFactory.Get("AudioRecording.WASAPIAudio.DeviceStateChangedEvent");
            }
        }

        /// <summary>
        /// Activates a new native instance, then chains to the internal constructor, which narrows
        /// it to the default interface and sets _inner.
        /// </summary>
        public unsafe DeviceStateChangedEvent()
            : this(WinRT.IActivationFactoryMethods.ActivateInstance<WinRT.Interop.IUnknownVftbl>(_objRef_global__AudioRecording_WASAPIAudio_DeviceStateChangedEvent))
        {
            // Registration and init run in the body, after the chained constructor has set _inner,
            // because ThisPtr reads it.
            WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);

            WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// Fetches the activation factory on every call without caching and casts it to interface
        /// I, giving access to other interfaces of the class factory.
        /// </summary>
        public static I As<I>() => WinRT.ActivationFactory.Get("AudioRecording.WASAPIAudio.DeviceStateChangedEvent").AsInterface<I>();

        private static volatile WinRT.FactoryObjectReference<WinRT.Interop.IUnknownVftbl> ___objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics;
        /// <summary>
        /// Second cached factory, obtained for the statics interface IID. It is kept apart from the
        /// activation factory above but revalidated against the current context in the same way.
        /// </summary>
        private static WinRT.FactoryObjectReference<WinRT.Interop.IUnknownVftbl> _objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics {
            get {
                var objRef = ___objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics;
                if (objRef != null && objRef.IsObjectInContext())
                {
                    return objRef;
                }

                return ___objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics = WinRT.ActivationFactory.Get<WinRT.Interop.IUnknownVftbl>("AudioRecording.WASAPIAudio.DeviceStateChangedEvent", ABI.AudioRecording.WASAPIAudio.__IDeviceStateChangedEventStaticsMethods.IID);
            }
        }
        /// <summary>
        /// Static event backed by the native class; this wrapper does not store the subscribed
        /// handlers.
        /// </summary>
        public static unsafe event global::AudioRecording.DeviceStateChangedHandler StateChangedEvent
        {
            // Get_StateChangedEvent returns a pair of actions, where Item1 subscribes and Item2
            // unsubscribes; the statics reference is passed in both argument positions.
            add => ABI.AudioRecording.WASAPIAudio.__IDeviceStateChangedEventStaticsMethods.Get_StateChangedEvent(_objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics, _objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics).Item1.Invoke(value);
            // Removal takes Item2 from the same helper call.
            remove => ABI.AudioRecording.WASAPIAudio.__IDeviceStateChangedEventStaticsMethods.Get_StateChangedEvent(_objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics, _objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventStatics).Item2.Invoke(value);
        }

        public static global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent FromAbi(global::System.IntPtr thisPtr) => thisPtr == default ? null : WinRT.MarshalInspectable<global::AudioRecording.WASAPIAudio.DeviceStateChangedEvent>.FromAbi(thisPtr);

        /// <summary>
        /// Narrows objRef to the default interface identified by this class's GUID literal.
        /// </summary>
        internal DeviceStateChangedEvent(WinRT.IObjectReference objRef) => _inner = objRef.As(new Guid(new byte[16] { 213, 90, 233, 127, 239, 117, 50, 80, 173, 216, 15, 80, 158, 161, 254, 218 }));

        /// <summary>
        /// Compares wrappers by native pointer, with null treated as zero.
        /// </summary>
        public static bool operator ==(DeviceStateChangedEvent x, DeviceStateChangedEvent y) => (x?.ThisPtr ?? global::System.IntPtr.Zero) == (y?.ThisPtr ?? global::System.IntPtr.Zero);
        public static bool operator !=(DeviceStateChangedEvent x, DeviceStateChangedEvent y) => !(x == y);
        public bool Equals(DeviceStateChangedEvent other) => this == other;
        public override bool Equals(object obj) => obj is DeviceStateChangedEvent that && this == that;
        public override int GetHashCode() => ThisPtr.GetHashCode();
        bool WinRT.IWinRTObject.HasUnwrappableNativeObject => true;
        WinRT.IObjectReference WinRT.IWinRTObject.NativeObject => _inner;

        /// <summary>
        /// Per-instance interface cache, built lazily through compare-and-swap.
        /// </summary>
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> _queryInterfaceCache;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, WinRT.IObjectReference> WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        /// <summary>
        /// Asks the native object for its current DeviceState on each call; nothing is cached.
        /// </summary>
        public unsafe global::AudioRecording.DeviceState GetState() => ABI.AudioRecording.WASAPIAudio.__IDeviceStateChangedEventPublicNonVirtualsMethods.GetState(_objRef_global__AudioRecording_WASAPIAudio___IDeviceStateChangedEventPublicNonVirtuals);
        private bool IsOverridableInterface(global::System.Guid iid)
        {
            return false;
        }
        /// <summary>
        /// Forwards interface queries exactly like the other wrappers, so only IInspectable is left
        /// to the runtime.
        /// </summary>
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            ppv = default;
            if (IsOverridableInterface(iid) || WinRT.InterfaceIIDs.IInspectable_IID == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }
            if (((WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }
            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }
    }
}
