using System;

namespace WinRT
{
    /// <summary>
    /// An activation factory (or one of its statics interfaces) fetched for a projected runtime
    /// class, together with the COM context it was fetched in. A cached factory is reused only
    /// while <see cref="IsObjectInContext"/> is true.
    /// </summary>
    internal sealed class FactoryObjectReference<T> where T : unmanaged
    {
        private readonly IObjectReference _objRef;
        private readonly IntPtr _contextToken;

        public FactoryObjectReference(IObjectReference objRef)
        {
            _objRef = objRef;
            _contextToken = ComContext.GetToken();
        }

        public IntPtr ThisPtr => _objRef.ThisPtr;

        /// <summary>
        /// True while the current COM context is the one the factory was fetched in.
        /// </summary>
        public bool IsObjectInContext() => _contextToken == ComContext.GetToken();

        public I AsInterface<I>() => _objRef.AsInterface<I>();

        public static implicit operator FactoryObjectReference<T>(IObjectReference objRef) => objRef is null ? null : new FactoryObjectReference<T>(objRef);

        public static implicit operator IObjectReference(FactoryObjectReference<T> factory) => factory?._objRef;
    }
}
