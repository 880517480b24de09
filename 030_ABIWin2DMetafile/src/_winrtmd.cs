/*
 * Two Windows Runtime classes are bridged here: a metafile that exposes bounds, DPI and source
 * bounds, and a class whose statics draw such a metafile into a Win2D drawing session. Each class
 * has a public ABI struct whose static helpers turn managed instances and arrays into native
 * interface pointers and back. Each projected class wraps one IObjectReference, compares instances
 * by native pointer and answers COM interface queries from that native object. Static calls go
 * through activation-factory references that are cached per class and fetched again once the
 * cached one is no longer usable in the current context. The internal interfaces record the native
 * IIDs and overload names, and the two layout structs describe native vtable memory.
 */
namespace ABI.Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    /// <summary>
    /// Marshaling helpers for CanvasMetafile, hidden from the editor; each member is a one-line
    /// forward to the WinRT marshaling library or to the projected class.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct CanvasMetafile {
        /// <summary>
        /// Null input gives a null reference and no native work; otherwise the object is marshaled
        /// as the interface with the class IID, so native code receives that interface and not bare
        /// IUnknown.
        /// </summary>
        public static unsafe global::WinRT.IObjectReference CreateMarshaler(global::Win2DMetafile.CanvasMetafile obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Win2DMetafile.CanvasMetafile>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(
            obj,
            new Guid(IIDs.CanvasMetafileIID()),
            true) : null;
        /// <summary>
        /// Unlike CreateMarshaler there is no null test here, so null handling is whatever
        /// MarshalInspectable.CreateMarshaler2 does; FromManaged and the array helpers screen or
        /// pass elements through this method.
        /// </summary>
        public static ObjectReferenceValue CreateMarshaler2(global::Win2DMetafile.CanvasMetafile obj) => MarshalInspectable<object>.CreateMarshaler2(
            obj,
            new Guid(IIDs.CanvasMetafileIID()),
            true);

        /// <summary>
        /// A null reference maps to IntPtr.Zero, so callers can pass the result of CreateMarshaler
        /// straight through for a null argument.
        /// </summary>
        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : IntPtr.Zero;
        /// <summary>
        /// Forwards to the projected class, whose FromAbi turns a zero pointer into null.
        /// </summary>
        public static global::Win2DMetafile.CanvasMetafile FromAbi(IntPtr thisPtr) => global::Win2DMetafile.CanvasMetafile.FromAbi(thisPtr);
        /// <summary>
        /// Null gives IntPtr.Zero; otherwise Detach takes the raw pointer out of the
        /// ObjectReferenceValue so it is handed to the caller and not left with the temporary
        /// value.
        /// </summary>
        public static IntPtr FromManaged(global::Win2DMetafile.CanvasMetafile obj) => obj is not null ? CreateMarshaler2(obj).Detach() : IntPtr.Zero;
        /// <summary>
        /// Each element is marshaled through CreateMarshaler2, so the whole array uses the same
        /// class IID as single values; the returned MarshalerArray is what DisposeMarshalerArray
        /// takes back.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafile>.MarshalerArray CreateMarshalerArray(global::Win2DMetafile.CanvasMetafile[] array) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafile>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafile>.GetAbiArray(box);
        /// <summary>
        /// Passes FromAbi as the element converter, so zero entries in the native array become null
        /// elements in the managed array.
        /// </summary>
        public static global::Win2DMetafile.CanvasMetafile[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafile>.FromAbiArray(box, FromAbi);
        /// <summary>
        /// Uses FromManaged per element, so a null element becomes IntPtr.Zero in the native buffer
        /// instead of failing the whole array.
        /// </summary>
        public static unsafe (int length, IntPtr data) FromManagedArray(global::Win2DMetafile.CanvasMetafile[] array) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafile>.FromManagedArray(array, (o) => FromManaged(o));

        /// <summary>
        /// The release helpers below are the counterparts of the creation helpers above: marshaler
        /// for CreateMarshaler, marshaler array for CreateMarshalerArray, ABI pointer and ABI array
        /// for the raw forms.
        /// </summary>
        public static void DisposeMarshaler(IObjectReference value) => MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafile>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafile>.DisposeMarshalerArray(array);
        public static void DisposeAbi(IntPtr abi) => MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    /// <summary>
    /// Class Win2DMetafile.CanvasMetafile.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Win2DMetafile")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Win2DMetafile.CanvasMetafile))]
    [global::WinRT.ProjectedRuntimeClass(typeof(__ICanvasMetafilePublicNonVirtuals))]
    [global::WinRT.ObjectReferenceWrapper(nameof(_inner))]
    public sealed class CanvasMetafile :
        global::WinRT.IWinRTObject,
        global::System.Runtime.InteropServices.ICustomQueryInterface,
        global::System.Runtime.InteropServices.IDynamicInterfaceCastable,
        global::System.IEquatable<CanvasMetafile>
    {
        /// <summary>
        /// The one native reference this wrapper holds, already narrowed to the class IID by the
        /// internal constructor; the instance properties, equality and QueryInterface all read it.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;
        /// <summary>
        /// The public-nonvirtuals interface is reached through the same reference as the class
        /// itself, so property calls need no extra QueryInterface.
        /// </summary>
        private global::WinRT.IObjectReference _objRef_global__Win2DMetafile___ICanvasMetafilePublicNonVirtuals => _inner;
        /// <summary>
        /// The native pointer used for identity; both branches reach _inner, because NativeObject
        /// below returns _inner as well.
        /// </summary>
        private IntPtr ThisPtr => _inner is not null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        /// <summary>
        /// Returns an object that can be used to call static methods on <see cref="CanvasMetafile"/>.
        /// </summary>
        public static I As<I>() => ActivationFactory.Get("Win2DMetafile.CanvasMetafile").AsInterface<I>();
        /// <summary>
        /// Cached factory reference for the statics interface; volatile so that a reference stored
        /// by one thread is seen by others on their next read.
        /// </summary>
        private static volatile global::WinRT.FactoryObjectReference<global::WinRT.Interop.IUnknownVftbl> ___objRef_global__Win2DMetafile___ICanvasMetafileStatics;
        /// <summary>
        /// Reuses the cached reference only while it is non-null and still valid in the calling
        /// context; otherwise it fetches the factory for the statics IID again and stores it. There
        /// is no lock, so two threads may both fetch, and the later store replaces the earlier one.
        /// </summary>
        private static global::WinRT.FactoryObjectReference<global::WinRT.Interop.IUnknownVftbl> _objRef_global__Win2DMetafile___ICanvasMetafileStatics => ___objRef_global__Win2DMetafile___ICanvasMetafileStatics is not null && ___objRef_global__Win2DMetafile___ICanvasMetafileStatics.IsObjectInContext() ? ___objRef_global__Win2DMetafile___ICanvasMetafileStatics : (___objRef_global__Win2DMetafile___ICanvasMetafileStatics = global::WinRT.ActivationFactory.Get<global::WinRT.Interop.IUnknownVftbl>("Win2DMetafile.CanvasMetafile", ABI.Win2DMetafile.__ICanvasMetafileStaticsMethods.IID));

        /// <summary>
        /// Dispatches to native through the statics factory; the bool result and the out metafile
        /// both come from that native call.
        /// </summary>
        public static unsafe bool TryLoad(global::Microsoft.Graphics.Canvas.ICanvasResourceCreator resourceCreator, global::Windows.Storage.Streams.IRandomAccessStream stream, out global::Win2DMetafile.CanvasMetafile metafile) => global::ABI.Win2DMetafile.__ICanvasMetafileStaticsMethods.TryLoad(_objRef_global__Win2DMetafile___ICanvasMetafileStatics, resourceCreator, stream, out metafile);
        /// <summary>
        /// Takes the same resource creator and stream as TryLoad but only returns the native yes/no
        /// answer and produces no metafile.
        /// </summary>
        public static unsafe bool IsMetafile(global::Microsoft.Graphics.Canvas.ICanvasResourceCreator resourceCreator, global::Windows.Storage.Streams.IRandomAccessStream stream) => global::ABI.Win2DMetafile.__ICanvasMetafileStaticsMethods.IsMetafile(_objRef_global__Win2DMetafile___ICanvasMetafileStatics, resourceCreator, stream);
        /// <summary>
        /// Creates a <see cref="CanvasMetafile"/> from the native handle.
        /// </summary>
        /// <param name="thisPtr">The native handle of the object.</param>
        public static global::Win2DMetafile.CanvasMetafile FromAbi(IntPtr thisPtr) => thisPtr == IntPtr.Zero ? null : global::WinRT.MarshalInspectable<global::Win2DMetafile.CanvasMetafile>.FromAbi(thisPtr);
        /// <summary>
        /// Only reached from marshaling (FromAbi and friends); objRef may point to any interface of
        /// the native object.
        /// </summary>
        internal CanvasMetafile(global::WinRT.IObjectReference objRef)
        {
            // Queries for the class IID, so _inner and ThisPtr always refer to the same interface;
            // this is what makes pointer equality in the operators meaningful.
            _inner = objRef.As(new Guid(IIDs.CanvasMetafileIID()));
        }
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="x">The left operand.</param>
        /// <param name="y">The right operand.</param>
        public static bool operator ==(global::Win2DMetafile.CanvasMetafile x, global::Win2DMetafile.CanvasMetafile y) => (x is not null ? x.ThisPtr : IntPtr.Zero) == (y is not null ? y.ThisPtr : IntPtr.Zero);
        /// <summary>
        /// Determines whether the specified object is not equal to the current object.
        /// </summary>
        /// <param name="x">The left operand.</param>
        /// <param name="y">The right operand.</param>
        public static bool operator !=(global::Win2DMetafile.CanvasMetafile x, global::Win2DMetafile.CanvasMetafile y) => !(x == y);
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare.</param>
        public bool Equals(global::Win2DMetafile.CanvasMetafile other) => this == other;
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        public override bool Equals(object obj) => obj is global::Win2DMetafile.CanvasMetafile that && this == that;
        /// <summary>
        /// Returns a hash code for the current object.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        /// <summary>
        /// Tells the WinRT runtime that _inner can be unwrapped back to a native object when this
        /// wrapper is marshaled again.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;

        /// <summary>
        /// Lazy creation of the per-instance cache of interface references keyed by type handle.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // CompareExchange installs the new dictionary only if the field is still null, so when
            // two threads race only one dictionary survives and the other is discarded.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            // Returns the field and not the local new dictionary, so every racing thread gets the
            // instance that won.
            return _queryInterfaceCache;
        }

        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        /// <summary>
        /// Each read after the first skips MakeQueryInterfaceCache because the field is already
        /// set.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        /// <summary>
        /// Both the IWinRTObject helpers and ThisPtr resolve to this same reference.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Same race-safe first-writer-wins pattern as the interface cache.
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }

        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
        /// <summary>
        /// Storage the runtime can attach per type; created on first use with the same race-safe
        /// pattern.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        /// <summary>
        /// Each of these three getters makes a fresh native call on every read; nothing is cached
        /// on the managed side.
        /// </summary>
        public unsafe global::Windows.Foundation.Rect Bounds => global::ABI.Win2DMetafile.__ICanvasMetafilePublicNonVirtualsMethods.get_Bounds(_objRef_global__Win2DMetafile___ICanvasMetafilePublicNonVirtuals);
        public unsafe global::Windows.Foundation.Point Dpi => global::ABI.Win2DMetafile.__ICanvasMetafilePublicNonVirtualsMethods.get_Dpi(_objRef_global__Win2DMetafile___ICanvasMetafilePublicNonVirtuals);
        /// <summary>
        /// SourceBounds is a separate native getter from Bounds, so the two values can differ.
        /// </summary>
        public unsafe global::Windows.Foundation.Rect SourceBounds => global::ABI.Win2DMetafile.__ICanvasMetafilePublicNonVirtualsMethods.get_SourceBounds(_objRef_global__Win2DMetafile___ICanvasMetafilePublicNonVirtuals);
        /// <summary>
        /// Since this returns false for every IID, only the IInspectable test in GetInterface
        /// decides whether a query is left to the default handling.
        /// </summary>
        private bool IsOverridableInterface(Guid iid)
        {
            return false;
        }

        /// <summary>
        /// Called by the runtime when native code queries this managed object for an interface.
        /// </summary>
        CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr ppv)
        {
            // Set first because ppv is an out parameter and must hold zero on every NotHandled
            // path.
            ppv = IntPtr.Zero;
            // IInspectable is left to the runtime's own implementation and is never forwarded to
            // the wrapped object.
            if (IsOverridableInterface(iid) || global::WinRT.InterfaceIIDs.IInspectable_IID == iid)
            {
                return CustomQueryInterfaceResult.NotHandled;
            }

            // TryAs returns an HRESULT; any value of zero or more counts as success and ppv holds
            // the native pointer for the requested IID.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                // Handled means the pointer from the wrapped native object is returned as is, so
                // the caller talks straight to that object.
                return CustomQueryInterfaceResult.Handled;
            }

            // A failed TryAs lets the default query path run; ppv stays zero as set above.
            return CustomQueryInterfaceResult.NotHandled;
        }
    }

}
namespace Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    /// <summary>
    /// Statics interface of CanvasMetafile; its Guid attribute marks the interface identity and the
    /// helper type attribute ties it to the ABI methods class.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Win2DMetafile")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Win2DMetafile.__ICanvasMetafileStatics))]
    [Guid("1DAE59CB-4CFF-3A3F-9BCD-4C2DE5AA9B0A")]
    internal interface __ICanvasMetafileStatics
    {
        /// <summary>
        /// Same signature as the public static TryLoad on the projected class, which forwards to
        /// the ABI methods and not to this interface.
        /// </summary>
        unsafe bool TryLoad(global::Microsoft.Graphics.Canvas.ICanvasResourceCreator resourceCreator, global::Windows.Storage.Streams.IRandomAccessStream stream, out global::Win2DMetafile.CanvasMetafile metafile);
        unsafe bool IsMetafile(global::Microsoft.Graphics.Canvas.ICanvasResourceCreator resourceCreator, global::Windows.Storage.Streams.IRandomAccessStream stream);
    }
    /// <summary>
    /// Instance interface whose three getters back Bounds, Dpi and SourceBounds on the projected
    /// class.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Win2DMetafile")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Win2DMetafile.__ICanvasMetafilePublicNonVirtuals))]
    [Guid("B5E74164-39E1-311F-B96D-3762E699519A")]
    internal interface __ICanvasMetafilePublicNonVirtuals
    {
        /// <summary>
        /// Only getters are declared, so all three values are read-only from managed code.
        /// </summary>
        global::Windows.Foundation.Rect SourceBounds
        {
            get;
        }
        global::Windows.Foundation.Point Dpi
        {
            get;
        }
        global::Windows.Foundation.Rect Bounds
        {
            get;
        }
    }
}
namespace ABI.Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    /// <summary>
    /// Same marshaling helpers as for CanvasMetafile, built on the CanvasMetafileDrawingSession
    /// class IID.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public struct CanvasMetafileDrawingSession {
        /// <summary>
        /// A null object gives a null reference; otherwise it is marshaled as the interface with
        /// this class's IID.
        /// </summary>
        public static unsafe global::WinRT.IObjectReference CreateMarshaler(global::Win2DMetafile.CanvasMetafileDrawingSession obj) => obj is not null ? global::WinRT.MarshalInspectable<global::Win2DMetafile.CanvasMetafileDrawingSession>.CreateMarshaler<global::WinRT.Interop.IUnknownVftbl>(
            obj,
            new Guid(IIDs.CanvasMetafileDrawingSessionIID()),
            true) : null;
        /// <summary>
        /// As with the metafile helper, null handling is left to the library call.
        /// </summary>
        public static ObjectReferenceValue CreateMarshaler2(global::Win2DMetafile.CanvasMetafileDrawingSession obj) => MarshalInspectable<object>.CreateMarshaler2(
            obj,
            new Guid(IIDs.CanvasMetafileDrawingSessionIID()),
            true);

        /// <summary>
        /// A null reference maps to IntPtr.Zero.
        /// </summary>
        public static IntPtr GetAbi(global::WinRT.IObjectReference value) => value is not null ? global::WinRT.MarshalInterfaceHelper<object>.GetAbi(value) : IntPtr.Zero;
        /// <summary>
        /// Forwards to the projected class, where a zero pointer yields null.
        /// </summary>
        public static global::Win2DMetafile.CanvasMetafileDrawingSession FromAbi(IntPtr thisPtr) => global::Win2DMetafile.CanvasMetafileDrawingSession.FromAbi(thisPtr);
        /// <summary>
        /// Null gives IntPtr.Zero; otherwise the detached raw pointer is handed to the caller.
        /// </summary>
        public static IntPtr FromManaged(global::Win2DMetafile.CanvasMetafileDrawingSession obj) => obj is not null ? CreateMarshaler2(obj).Detach() : IntPtr.Zero;
        /// <summary>
        /// Per-element marshaling through CreateMarshaler2 with this class's IID.
        /// </summary>
        public static global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafileDrawingSession>.MarshalerArray CreateMarshalerArray(global::Win2DMetafile.CanvasMetafileDrawingSession[] array) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafileDrawingSession>.CreateMarshalerArray2(array, (o) => CreateMarshaler2(o));
        public static (int length, IntPtr data) GetAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafileDrawingSession>.GetAbiArray(box);
        /// <summary>
        /// Zero entries in the native array come back as null elements.
        /// </summary>
        public static global::Win2DMetafile.CanvasMetafileDrawingSession[] FromAbiArray(object box) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafileDrawingSession>.FromAbiArray(box, FromAbi);
        /// <summary>
        /// Null elements become IntPtr.Zero in the native buffer via FromManaged.
        /// </summary>
        public static unsafe (int length, IntPtr data) FromManagedArray(global::Win2DMetafile.CanvasMetafileDrawingSession[] array) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafileDrawingSession>.FromManagedArray(array, (o) => FromManaged(o));

        /// <summary>
        /// Release counterparts of the creation helpers above, one for each marshaled form.
        /// </summary>
        public static void DisposeMarshaler(IObjectReference value) => MarshalInspectable<object>.DisposeMarshaler(value);
        public static void DisposeMarshalerArray(global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafileDrawingSession>.MarshalerArray array) => global::WinRT.MarshalInterfaceHelper<global::Win2DMetafile.CanvasMetafileDrawingSession>.DisposeMarshalerArray(array);
        public static void DisposeAbi(IntPtr abi) => MarshalInspectable<object>.DisposeAbi(abi);
        public static void DisposeAbiArray(object box) => MarshalInspectable<object>.DisposeAbiArray(box);
    }
}
namespace Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    /// <summary>
    /// Class Win2DMetafile.CanvasMetafileDrawingSession.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Win2DMetafile")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Win2DMetafile.CanvasMetafileDrawingSession))]
    [global::WinRT.ProjectedRuntimeClass(typeof(__ICanvasMetafileDrawingSessionPublicNonVirtuals))]
    [global::WinRT.ObjectReferenceWrapper(nameof(_inner))]
    public sealed class CanvasMetafileDrawingSession :
        global::WinRT.IWinRTObject,
        global::System.Runtime.InteropServices.ICustomQueryInterface,
        global::System.Runtime.InteropServices.IDynamicInterfaceCastable,
        global::System.IEquatable<CanvasMetafileDrawingSession>
    {
        /// <summary>
        /// The native reference narrowed to the class IID; the public-nonvirtuals reference and
        /// ThisPtr both resolve to it.
        /// </summary>
        private readonly global::WinRT.IObjectReference _inner;
        private global::WinRT.IObjectReference _objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionPublicNonVirtuals => _inner;
        /// <summary>
        /// Both branches reach _inner, since NativeObject returns it.
        /// </summary>
        private IntPtr ThisPtr => _inner is not null ? _inner.ThisPtr : ((global::WinRT.IWinRTObject)this).NativeObject.ThisPtr;
        /// <summary>
        /// Cached activation factory used by the public constructor, kept apart from the statics
        /// reference below because it is typed for activation.
        /// </summary>
        private static volatile global::WinRT.FactoryObjectReference<global::WinRT.Interop.IActivationFactoryVftbl> ___objRef_global__Win2DMetafile_CanvasMetafileDrawingSession;
        /// <summary>
        /// Reused only while non-null and in context; otherwise the factory is fetched by class
        /// name and stored, and concurrent fetches simply overwrite each other.
        /// </summary>
        private static global::WinRT.FactoryObjectReference<global::WinRT.Interop.IActivationFactoryVftbl> _objRef_global__Win2DMetafile_CanvasMetafileDrawingSession => ___objRef_global__Win2DMetafile_CanvasMetafileDrawingSession is not null && ___objRef_global__Win2DMetafile_CanvasMetafileDrawingSession.IsObjectInContext() ? ___objRef_global__Win2DMetafile_CanvasMetafileDrawingSession : (___objRef_global__Win2DMetafile_CanvasMetafileDrawingSession = global::WinRT.ActivationFactory.Get("Win2DMetafile.CanvasMetafileDrawingSession"));
        /// <summary>
        /// Creates a new <see cref="CanvasMetafileDrawingSession"/>.
        /// </summary>
        public unsafe CanvasMetafileDrawingSession() : this((global::WinRT.IObjectReference)global::WinRT.IActivationFactoryMethods.ActivateInstance<global::WinRT.Interop.IUnknownVftbl>(_objRef_global__Win2DMetafile_CanvasMetafileDrawingSession))
        {
            // Runs after the chained constructor has set _inner, so ThisPtr is valid here; it maps
            // the new native pointer to this managed object.
            global::WinRT.ComWrappersSupport.RegisterObjectForInterface(this, ThisPtr);
            // Passes the freshly activated reference to the ComWrappers helper once registration
            // has taken place.
            global::WinRT.ComWrappersHelper.Init(_inner, false);
        }
        /// <summary>
        /// Returns an object that can be used to call static methods on <see cref="CanvasMetafileDrawingSession"/>.
        /// </summary>
        public static I As<I>() => ActivationFactory.Get("Win2DMetafile.CanvasMetafileDrawingSession").AsInterface<I>();
        /// <summary>
        /// Cached factory reference for the drawing statics interface, checked for context on every
        /// use.
        /// </summary>
        private static volatile global::WinRT.FactoryObjectReference<global::WinRT.Interop.IUnknownVftbl> ___objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics;
        /// <summary>
        /// Fetched with the statics IID so the five DrawMetafile calls reach that interface
        /// directly.
        /// </summary>
        private static global::WinRT.FactoryObjectReference<global::WinRT.Interop.IUnknownVftbl> _objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics => ___objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics is not null && ___objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics.IsObjectInContext() ? ___objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics : (___objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics = global::WinRT.ActivationFactory.Get<global::WinRT.Interop.IUnknownVftbl>("Win2DMetafile.CanvasMetafileDrawingSession", ABI.Win2DMetafile.__ICanvasMetafileDrawingSessionStaticsMethods.IID));

        /// <summary>
        /// Each DrawMetafile overload forwards to the ABI overload with the same parameters,
        /// through the cached statics reference.
        /// </summary>
        public static unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile) => global::ABI.Win2DMetafile.__ICanvasMetafileDrawingSessionStaticsMethods.DrawMetafile(_objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics, drawingSession, metafile);
        /// <summary>
        /// Point variant; among the two three-argument overloads this is the default one.
        /// </summary>
        public static unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Point offset) => global::ABI.Win2DMetafile.__ICanvasMetafileDrawingSessionStaticsMethods.DrawMetafile(_objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics, drawingSession, metafile, offset);
        public static unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, float x, float y) => global::ABI.Win2DMetafile.__ICanvasMetafileDrawingSessionStaticsMethods.DrawMetafile(_objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics, drawingSession, metafile, x, y);
        /// <summary>
        /// Rect variant with three arguments; it has the same arity as the Point variant but is not
        /// the default.
        /// </summary>
        public static unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Rect destinationRect) => global::ABI.Win2DMetafile.__ICanvasMetafileDrawingSessionStaticsMethods.DrawMetafile(_objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics, drawingSession, metafile, destinationRect);
        /// <summary>
        /// The only overload taking both a destination and a source rectangle.
        /// </summary>
        public static unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Rect destinationRect, global::Windows.Foundation.Rect sourceRect) => global::ABI.Win2DMetafile.__ICanvasMetafileDrawingSessionStaticsMethods.DrawMetafile(_objRef_global__Win2DMetafile___ICanvasMetafileDrawingSessionStatics, drawingSession, metafile, destinationRect, sourceRect);
        /// <summary>
        /// Creates a <see cref="CanvasMetafileDrawingSession"/> from the native handle.
        /// </summary>
        /// <param name="thisPtr">The native handle of the object.</param>
        public static global::Win2DMetafile.CanvasMetafileDrawingSession FromAbi(IntPtr thisPtr) => thisPtr == IntPtr.Zero ? null : global::WinRT.MarshalInspectable<global::Win2DMetafile.CanvasMetafileDrawingSession>.FromAbi(thisPtr);
        /// <summary>
        /// Used when a native pointer is wrapped; objRef may be any interface of the native object.
        /// </summary>
        internal CanvasMetafileDrawingSession(global::WinRT.IObjectReference objRef)
        {
            // Narrowing to the class IID keeps equality and hashing on one consistent pointer.
            _inner = objRef.As(new Guid(IIDs.CanvasMetafileDrawingSessionIID()));
        }
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="x">The left operand.</param>
        /// <param name="y">The right operand.</param>
        public static bool operator ==(global::Win2DMetafile.CanvasMetafileDrawingSession x, global::Win2DMetafile.CanvasMetafileDrawingSession y) => (x is not null ? x.ThisPtr : IntPtr.Zero) == (y is not null ? y.ThisPtr : IntPtr.Zero);
        /// <summary>
        /// Determines whether the specified object is not equal to the current object.
        /// </summary>
        /// <param name="x">The left operand.</param>
        /// <param name="y">The right operand.</param>
        public static bool operator !=(global::Win2DMetafile.CanvasMetafileDrawingSession x, global::Win2DMetafile.CanvasMetafileDrawingSession y) => !(x == y);
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare.</param>
        public bool Equals(global::Win2DMetafile.CanvasMetafileDrawingSession other) => this == other;
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        public override bool Equals(object obj) => obj is global::Win2DMetafile.CanvasMetafileDrawingSession that && this == that;
        /// <summary>
        /// Returns a hash code for the current object.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode() => ThisPtr.GetHashCode();

        /// <summary>
        /// Lets the runtime unwrap _inner when this wrapper is marshaled again.
        /// </summary>
        bool global::WinRT.IWinRTObject.HasUnwrappableNativeObject => true;

        /// <summary>
        /// Lazy per-instance interface cache; the first successful store wins.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> MakeQueryInterfaceCache()
        {
            // Only replaces a null field, so racing threads all end up with the same dictionary.
            global::System.Threading.Interlocked.CompareExchange(ref _queryInterfaceCache, new(), null);
            return _queryInterfaceCache;
        }

        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> _queryInterfaceCache;
        /// <summary>
        /// After the first call the field is set and this reads it directly.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, global::WinRT.IObjectReference> global::WinRT.IWinRTObject.QueryInterfaceCache => _queryInterfaceCache ?? MakeQueryInterfaceCache();

        /// <summary>
        /// This is the reference that GetInterface and ThisPtr query.
        /// </summary>
        global::WinRT.IObjectReference global::WinRT.IWinRTObject.NativeObject => _inner;
        private global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> MakeAdditionalTypeData()
        {
            // Same first-writer-wins creation as above.
            global::System.Threading.Interlocked.CompareExchange(ref _additionalTypeData, new(), null);
            return _additionalTypeData;
        }

        private volatile global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> _additionalTypeData;
        /// <summary>
        /// Created on first use and kept for the wrapper's lifetime.
        /// </summary>
        global::System.Collections.Concurrent.ConcurrentDictionary<global::System.RuntimeTypeHandle, object> global::WinRT.IWinRTObject.AdditionalTypeData => _additionalTypeData ?? MakeAdditionalTypeData();

        /// <summary>
        /// Returns false for every IID, so no interface is treated as overridable.
        /// </summary>
        private bool IsOverridableInterface(Guid iid)
        {
            return false;
        }

        /// <summary>
        /// The runtime calls this when native code queries the managed wrapper.
        /// </summary>
        CustomQueryInterfaceResult global::System.Runtime.InteropServices.ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr ppv)
        {
            // Cleared first so that every NotHandled return leaves a zero pointer.
            ppv = IntPtr.Zero;
            // IInspectable stays with the runtime and is not forwarded.
            if (IsOverridableInterface(iid) || global::WinRT.InterfaceIIDs.IInspectable_IID == iid)
            {
                return CustomQueryInterfaceResult.NotHandled;
            }

            // An HRESULT of zero or more means the native object supports the IID and ppv now
            // holds it.
            if (((global::WinRT.IWinRTObject)this).NativeObject.TryAs(iid, out ppv) >= 0)
            {
                return CustomQueryInterfaceResult.Handled;
            }

            // Falls back to default handling when the native object rejects the IID.
            return CustomQueryInterfaceResult.NotHandled;
        }
    }

}
namespace Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    /// <summary>
    /// Statics interface for drawing a metafile into a Win2D drawing session, listing five
    /// overloads.
    /// </summary>
    [global::WinRT.WindowsRuntimeType("Win2DMetafile")]
    [global::WinRT.WindowsRuntimeHelperType(typeof(global::ABI.Win2DMetafile.__ICanvasMetafileDrawingSessionStatics))]
    [Guid("49DDC5A7-E542-316E-8D00-CD494FDA1D96")]
    internal interface __ICanvasMetafileDrawingSessionStatics
    {
        /// <summary>
        /// Each Overload name gives one variant a distinct name for languages without overloading
        /// by type; this two-argument form is the only one of its arity, so it needs no default
        /// marker.
        /// </summary>
        [global::Windows.Foundation.Metadata.Overload("DrawMetafile5")]
        unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile);
        /// <summary>
        /// Both this overload and DrawMetafile2 take three parameters; DefaultOverload makes this
        /// Point form the one such languages get by default.
        /// </summary>
        [global::Windows.Foundation.Metadata.Overload("DrawMetafile4"), global::Windows.Foundation.Metadata.DefaultOverload]
        unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Point offset);
        /// <summary>
        /// Four parameters, the same arity as DrawMetafile1, which carries the default marker; this
        /// float x, y form is reached by its own name.
        /// </summary>
        [global::Windows.Foundation.Metadata.Overload("DrawMetafile3")]
        unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, float x, float y);
        /// <summary>
        /// Rect destination with three parameters; it loses to the Point form as the default for
        /// that arity.
        /// </summary>
        [global::Windows.Foundation.Metadata.Overload("DrawMetafile2")]
        unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Rect destinationRect);
        /// <summary>
        /// Default among the four-parameter overloads, chosen ahead of the x, y form.
        /// </summary>
        [global::Windows.Foundation.Metadata.Overload("DrawMetafile1"), global::Windows.Foundation.Metadata.DefaultOverload]
        unsafe void DrawMetafile(global::Microsoft.Graphics.Canvas.CanvasDrawingSession drawingSession, global::Win2DMetafile.CanvasMetafile metafile, global::Windows.Foundation.Rect destinationRect, global::Windows.Foundation.Rect sourceRect);
    }
}
namespace ABI.Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    internal static partial class __ICanvasMetafileStaticsMethods {
        /// <summary>
        /// IID of the metafile statics interface, built from a 16-byte array and passed to
        /// ActivationFactory.Get by the static factory property.
        /// </summary>
        internal static Guid IID { get; } = new Guid(new byte[] { 203, 89, 174, 29, 255, 76, 63, 58, 155, 205, 76, 45, 229, 170, 155, 10 });
    }
    internal static partial class __ICanvasMetafilePublicNonVirtualsMethods {
        internal static Guid IID { get; }
    }
}
namespace ABI.Win2DMetafile {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    internal static partial class __ICanvasMetafileDrawingSessionStaticsMethods {
        /// <summary>
        /// IID of the drawing statics interface, built the same way and used when fetching its
        /// factory reference.
        /// </summary>
        internal static Guid IID { get; } = new Guid(new byte[] { 167, 197, 221, 73, 66, 229, 110, 49, 141, 0, 205, 73, 79, 218, 29, 150 });
    }
    internal static class __ICanvasMetafileDrawingSessionPublicNonVirtualsMethods {
        internal static Guid IID { get; }
    }
}
namespace WinRT.Interop {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
#pragma warning disable CA2020
    /// <summary>
    /// Sequential layout keeps the fields in declared order, as a native delegate vtable needs: the
    /// IUnknown slots first, then Invoke.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IDelegateVftbl
    {
        /// <summary>
        /// Embedded by value so its slots take the first positions of the table.
        /// </summary>
        public WinRT.Interop.IUnknownVftbl IUnknownVftbl;
        /// <summary>
        /// Function pointer for the delegate's Invoke method, placed right after the IUnknown
        /// slots.
        /// </summary>
        public IntPtr Invoke;
    }
#pragma warning restore CA2020
}
namespace WinRT {
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Runtime.CompilerServices;
    using global::System.ComponentModel;
    using global::System.Collections;
    using global::System.Collections.Specialized;
    using global::WinRT;
    /// <summary>
    /// Describes the start of a COM object in memory, whose first field is the pointer to its
    /// vtable; reading a native object pointer as this struct gives that vtable address.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct VftblPtr
    {
        /// <summary>
        /// The only field, so it sits at offset zero as the COM layout requires.
        /// </summary>
        public IntPtr Vftbl;
    }
}
