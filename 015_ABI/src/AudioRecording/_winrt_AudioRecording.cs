// C# language support for authoring Windows Runtime components and consuming Windows Runtime APIs.
// See https://github.com/microsoft/cswinrt

#pragma warning disable 0108 // new keyword hiding
#pragma warning disable 0169 // never used field
#pragma warning disable 0414 // never used field initialized
#pragma warning disable 0649 // never assigned field

[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
internal sealed partial class IidData
{
    /// <summary>
    /// Each of these returns a new 16-byte array wrapped as a read-only span, so every call
    /// allocates. Sixteen bytes is the size needed to build a System.Guid interface identifier. The
    /// bytes are opaque and must stay exactly as written.
    /// </summary>
    internal static global::System.ReadOnlySpan<byte> Iid1() => new byte[] { 243, 85, 26, 229, 20, 186, 215, 62, 128, 62, 162, 41, 245, 6, 182, 114 };
    internal static global::System.ReadOnlySpan<byte> Iid2() => new byte[] { 112, 169, 69, 254, 21, 54, 129, 59, 134, 67, 230, 143, 214, 183, 60, 50 };
    internal static global::System.ReadOnlySpan<byte> Iid3() => new byte[] { 192, 13, 175, 123, 232, 96, 131, 59, 170, 126, 158, 117, 198, 184, 45, 4 };
    internal static global::System.ReadOnlySpan<byte> Iid4() => new byte[] { 29, 179, 198, 193, 169, 76, 14, 49, 141, 3, 0, 224, 129, 7, 26, 228 };
}

namespace AudioRecording
{
    #pragma warning disable CA1416
    /// <summary>
    /// The members cross the boundary as 32-bit integers, so renumbering or reordering a value
    /// changes what the native side reports or receives.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    public enum DeviceState : int
    {
        DeviceStateUnInitialized = 0,
        DeviceStateInError = 1,
        DeviceStateDiscontinuity = 2,
        DeviceStateFlushing = 3,
        DeviceStateActivated = 4,
        DeviceStateInitialized = 5,
        DeviceStateStarting = 6,
        DeviceStatePlaying = 7,
        DeviceStateCapturing = 8,
        DeviceStatePausing = 9,
        DeviceStatePaused = 10,
        DeviceStateStopping = 11,
        DeviceStateStopped = 12,
    }
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// The helper type attribute points the runtime at the ABI type that converts this managed
    /// delegate to and from its native delegate form when it is passed across the boundary.
    /// </summary>
    [
        global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording"),
        global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.DeviceStateChangedHandler))
    ]
    public delegate void DeviceStateChangedHandler(object sender, global::AudioRecording.DeviceStateChangedEventArgs e);
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    [
        global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording"),
        global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.PlotDataReadyHandler))
    ]
    public delegate void PlotDataReadyHandler(object sender, global::AudioRecording.PlotDataReadyEventArgs e);
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// Unlike the two handlers above, this one carries no sender; the whole recorded buffer arrives
    /// as a single byte array argument.
    /// </summary>
    [
        global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording"),
        global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.RecordedDataReadyHandler))
    ]
    public delegate void RecordedDataReadyHandler(byte[] data);
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// WaveFormatInfo is a delegate, not a data type. It is invoked with three integers,
    /// sampleRate, bits and channels, describing the stream format.
    /// </summary>
    [
        global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording"),
        global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(global::ABI.AudioRecording.WaveFormatInfo))
    ]
    public delegate void WaveFormatInfo(int sampleRate, int bits, int channels);
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// The GuidAttribute value is this interface's identifier on the ABI. Changing it breaks the
    /// match with the native factory.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::System.Runtime.InteropServices.GuidAttribute("D829AB4E-65FF-37C0-A804-92592B81B923")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.__IAudioRecorderFactory))]
    internal interface __IAudioRecorderFactory
    {
        /// <summary>
        /// The overload attribute gives the name the method carries on the ABI, CreateInstance1,
        /// while managed callers still see CreateInstance.
        /// </summary>
        [global::Windows.Foundation.Metadata.OverloadAttribute("CreateInstance1")]
        global::AudioRecording.AudioRecorder CreateInstance(global::AudioRecording.DeviceStateChangedHandler deviceStateDelegate);
    }
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// This is the instance surface of the recorder: one call starts capture and one ends it, and
    /// each takes the callbacks the native side will invoke.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::System.Runtime.InteropServices.GuidAttribute("A9AD26F9-9BB7-3C55-B24E-56F9529AD1C6")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.__IAudioRecorderPublicNonVirtuals))]
    internal interface __IAudioRecorderPublicNonVirtuals
    {
        /// <summary>
        /// The callbacks are handed over with the call itself, not registered as events, so they
        /// are bound to this one recording session.
        /// </summary>
        void StartRecording(global::AudioRecording.WaveFormatInfo waveFormatInfoDelegate, global::AudioRecording.PlotDataReadyHandler sampleReadyDelegate);
        /// <summary>
        /// The handler passed here is the one given the recorded bytes, as a byte array.
        /// </summary>
        void StopRecording(global::AudioRecording.RecordedDataReadyHandler dataReadyDelegate);
    }
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::System.Runtime.InteropServices.GuidAttribute("677415BB-D4BA-3BAA-8E69-989A3697481D")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.__IDeviceStateChangedEventArgsPublicNonVirtuals))]
    internal interface __IDeviceStateChangedEventArgsPublicNonVirtuals
    {
        /// <summary>
        /// hr is exposed as a raw 32-bit integer next to the new State value. Nothing here
        /// interprets it.
        /// </summary>
        int hr { get; }
        global::AudioRecording.DeviceState State { get; }
    }
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::System.Runtime.InteropServices.GuidAttribute("83C8B66A-8486-3CD4-9FF9-8FB38186E611")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.__IPlotDataReadyEventArgsPublicNonVirtuals))]
    internal interface __IPlotDataReadyEventArgsPublicNonVirtuals
    {
        /// <summary>
        /// Size is an unsigned count returned separately from the Points array of floats.
        /// </summary>
        uint Size { get; }
        float[] Points { get; }
    }
    #pragma warning restore CA1416
}

namespace AudioRecording.WASAPIAudio
{
    #pragma warning disable CA1416
    /// <summary>
    /// This is a managed wrapper around a native runtime class. Calls and identity checks go
    /// through the interface reference held in _inner. Interface casts that the managed type does
    /// not declare are resolved at run time against the native object.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.WASAPIAudio.PlotDataReadyEvent))]
    [global::WinRT.ProjectedRuntimeClassAttribute(typeof(__IPlotDataReadyEventPublicNonVirtuals))]
    [global::WinRT.ObjectReferenceWrapperAttribute(nameof(_inner))]
    public sealed class PlotDataReadyEvent :
        global::System.Runtime.InteropServices.ICustomQueryInterface,
        global::WinRT.IWinRTObject,
        global::System.Runtime.InteropServices.IDynamicInterfaceCastable,
        global::System.IEquatable<PlotDataReadyEvent>
    {
        /// <summary>
        /// This is set once in the internal constructor to the class's own interface, obtained by
        /// querying the reference passed in. All instance work uses it.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;

        /// <summary>
        /// Both dictionaries start null and are created on first use by the Make methods below.
        /// volatile makes a dictionary published by one thread visible to the others.
        /// </summary>
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;

        /// <summary>
        /// This is the raw native pointer used for equality and hashing. The fallback branch is
        /// taken only when _inner is null.
        /// </summary>
        private nint ThisPtr => _inner is null ? ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr : _inner.ThisPtr;

        private global::WinRT.IObjectReference _objRef_AudioRecording__IPlotDataReadyEventPublicNonVirtuals => _inner;

        /// <summary>
        /// The factory creates a native instance, and its IUnknown reference is handed to the
        /// internal constructor, which queries it for the class interface.
        /// </summary>
        public unsafe PlotDataReadyEvent() : this((global::WinRT.IObjectReference)global::WinRT.IActivationFactoryMethods.ActivateInstance<global::WinRT.Interop.IUnknownVftbl>(_objRef_AudioRecording_WASAPIAudio_PlotDataReadyEvent))
        {
            // Mapping this wrapper to its native pointer lets later marshaling of the same pointer
            // return this object instead of a new wrapper.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }

        /// <summary>
        /// Gets the activation factory of the class as the requested interface.
        /// </summary>
        /// <typeparam name="I">The interface to request from the activation factory.</typeparam>
        public static I As<I>() => global::WinRT.ActivationFactory.Get("AudioRecording.WASAPIAudio.PlotDataReadyEvent").AsInterface<I>();

        /// <summary>
        /// A cached factory is reused only while it belongs to the current context. Otherwise a new
        /// one is fetched and stored. Two threads may both fetch, and later readers see whichever
        /// write landed last.
        /// </summary>
        private static unsafe global::WinRT.FactoryObjectReference<global::WinRT.Interop.IActivationFactoryVftbl> _objRef_AudioRecording_WASAPIAudio_PlotDataReadyEvent
        {
            get
            {
                var factory = ___objRef_global__AudioRecording_WASAPIAudio_PlotDataReadyEvent;
                if (factory != null && factory.IsObjectInContext())
                {
                    return factory;
                }
                return ___objRef_global__AudioRecording_WASAPIAudio_PlotDataReadyEvent = global::WinRT.ActivationFactory.Get("AudioRecording.WASAPIAudio.PlotDataReadyEvent");
            }
        }
        private static volatile global::WinRT.FactoryObjectReference<global::WinRT.Interop.IActivationFactoryVftbl> ___objRef_global__AudioRecording_WASAPIAudio_PlotDataReadyEvent;

        /// <summary>
        /// Same caching rule as above, but this requests the factory as the statics interface,
        /// identified by the statics IID, so the static event can be reached.
        /// </summary>
        private static unsafe global::WinRT.FactoryObjectReference<global::WinRT.Interop.IUnknownVftbl> _objRef_AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics
        {
            get
            {
                var factory = ___objRef_global__AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics;
                if (factory != null && factory.IsObjectInContext())
                {
                    return factory;
                }
                return ___objRef_global__AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics = global::WinRT.ActivationFactory.Get<global::WinRT.Interop.IUnknownVftbl>("AudioRecording.WASAPIAudio.PlotDataReadyEvent", ABI.AudioRecording.WASAPIAudio.__IPlotDataReadyEventStaticsMethods.IID);
            }
        }
        private static volatile global::WinRT.FactoryObjectReference<global::WinRT.Interop.IUnknownVftbl> ___objRef_global__AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics;

        /// <summary>
        /// The event has no managed storage. Each add or remove asks the statics helper for a pair
        /// of actions, where Item1 subscribes the handler natively and Item2 unsubscribes it.
        /// </summary>
        public static event PlotDataReadyHandler PlotDataReady
        {
            add
            {
                ABI.AudioRecording.WASAPIAudio.__IPlotDataReadyEventStaticsMethods.Get_PlotDataReady(_objRef_AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics, _objRef_AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics).Item1(value);
            }
            remove
            {
                ABI.AudioRecording.WASAPIAudio.__IPlotDataReadyEventStaticsMethods.Get_PlotDataReady(_objRef_AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics, _objRef_AudioRecording_WASAPIAudio___IPlotDataReadyEventStatics).Item2(value);
            }
        }

        /// <summary>
        /// A zero pointer maps to null. Any other pointer is resolved by MarshalInspectable, which
        /// may return an already registered wrapper.
        /// </summary>
        public static PlotDataReadyEvent FromAbi(nint thisPtr) => thisPtr == default ? null : (PlotDataReadyEvent)global::WinRT.MarshalInspectable<PlotDataReadyEvent>.FromAbi(thisPtr);
        /// <summary>
        /// The caller's reference is not stored. Only the result of the query for the class
        /// interface is kept, so a failed query leaves no object built.
        /// </summary>
        internal PlotDataReadyEvent(global::WinRT.IObjectReference objRef)
        {
            _inner = objRef.As(new global::System.Guid(global::IidData.PlotDataReadyEventIid()));
        }

        #region Equality

        /// <summary>
        /// Identity is the native pointer, not managed reference equality. Two wrappers over the
        /// same pointer are equal, two nulls are equal, and null equals a live object only if that
        /// object's pointer is zero.
        /// </summary>
        public static unsafe bool operator ==(PlotDataReadyEvent x, PlotDataReadyEvent y) => (x is null ? default(nint) : x.ThisPtr) == (y is null ? default(nint) : y.ThisPtr);
        public static unsafe bool operator !=(PlotDataReadyEvent x, PlotDataReadyEvent y) => !(x == y);
        public unsafe bool Equals(PlotDataReadyEvent other) => this == other;
        public override unsafe bool Equals(object obj) => obj is PlotDataReadyEvent other && this == other;
        /// <summary>
        /// The hash comes from the same pointer as ==, so equal wrappers always hash alike.
        /// </summary>
        public override unsafe int GetHashCode() => ThisPtr.GetHashCode();

        #endregion

        #region IWinRTObject

        /// <summary>
        /// The class reports that its native object can be unwrapped, which lets the runtime reach
        /// _inner directly when marshaling.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;

        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;

        /// <summary>
        /// CompareExchange installs the new dictionary only if the field is still null. A losing
        /// thread's dictionary is dropped, and every caller returns the one actually stored.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference>(), null);
            return _queryInterfaceCache;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();
        /// <summary>
        /// This follows the same lazy, single-winner creation as the query cache above.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object>(), null);
            return _additionalTypeData;
        }
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        #endregion

        #region IDynamicInterfaceCastable implementation

        /// <summary>
        /// This always returns false, so the check in GetInterface never excludes anything beyond
        /// IInspectable.
        /// </summary>
        private bool IsOverridableInterface(global::System.Guid iid)
            => false;

        /// <summary>
        /// Any query for IInspectable is left to the runtime's default handling. Every other
        /// interface is tried on the native object. A non-negative result from TryAs counts as
        /// success and hands back the native pointer in ppv. A negative result leaves the query
        /// unhandled.
        /// </summary>
        global::System.Runtime.InteropServices.CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref global::System.Guid iid, out nint ppv)
        {
            // ppv must be assigned on every path, so it starts at zero before any early return.
            ppv = default;

            if (IsOverridableInterface(iid) || global::WinRT.InterfaceIIDs.IInspectable_IID == iid)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
            }

            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.Handled;
            }

            return global::System.Runtime.InteropServices.CustomQueryInterfaceResult.NotHandled;
        }

        #endregion
    }
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// This interface gives instance-level access to the current device state through a method,
    /// instead of through event arguments.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::System.Runtime.InteropServices.GuidAttribute("61605FDB-16D3-3578-8F0A-F73EB2A398F2")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.WASAPIAudio.__IDeviceStateChangedEventPublicNonVirtuals))]
    internal interface __IDeviceStateChangedEventPublicNonVirtuals
    {
        global::AudioRecording.DeviceState GetState();
    }
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// This is the statics interface for device state changes, with a single static event using the
    /// DeviceStateChangedHandler delegate.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::System.Runtime.InteropServices.GuidAttribute("FD07E3EB-9F83-3BB2-9C55-D4930D7422D0")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.WASAPIAudio.__IDeviceStateChangedEventStatics))]
    internal interface __IDeviceStateChangedEventStatics
    {
        event DeviceStateChangedHandler StateChangedEvent;
    }
    #pragma warning restore CA1416

    #pragma warning disable CA1416
    /// <summary>
    /// This is the statics interface whose identifier the PlotDataReadyEvent statics factory
    /// requests to reach the PlotDataReady event.
    /// </summary>
    [global::WinRT.WindowsRuntimeTypeAttribute("AudioRecording")]
    [global::System.Runtime.InteropServices.GuidAttribute("83DBF8F6-F8C2-3D78-B227-565791612366")]
    [global::WinRT.WindowsRuntimeHelperTypeAttribute(typeof(ABI.AudioRecording.WASAPIAudio.__IPlotDataReadyEventStatics))]
    internal interface __IPlotDataReadyEventStatics
    {
        event PlotDataReadyHandler PlotDataReady;
    }
    #pragma warning restore CA1416
}

namespace WinRT
{
    #pragma warning disable CA1416
    /// <summary>
    /// The struct holds a single pointer-sized field, so reading it at a native object's address
    /// yields that object's function table pointer.
    /// </summary>
    internal struct VftblPtr
    {
        public nint Vftbl;
    }
    #pragma warning restore CA1416
}

namespace WinRT.Interop
{
    #pragma warning disable CA1416
    /// <summary>
    /// The field order is the slot order of the native table: the IUnknown entries come first and
    /// Invoke follows them. Reordering the fields would call the wrong slot.
    /// </summary>
    internal unsafe struct IDelegateVftbl
    {
        public global::WinRT.Interop.IUnknownVftbl IUnknownVftbl;
        public nint Invoke;
    }
    #pragma warning restore CA1416
}
