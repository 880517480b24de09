using System;

namespace WinRT
{
    /// <summary>
    /// Calls of the IActivationFactory interface.
    /// </summary>
    internal static class IActivationFactoryMethods
    {
        /// <summary>
        /// Creates an instance through the factory's ActivateInstance slot; the returned reference
        /// owns the new object.
        /// </summary>
        public static unsafe ObjectReference<T> ActivateInstance<T>(IObjectReference factory) where T : unmanaged
        {
            var thisPtr = factory.ThisPtr;
            IntPtr instance = IntPtr.Zero;
            ExceptionHelpers.ThrowExceptionForHR((*(global::WinRT.Interop.IActivationFactoryVftbl**)thisPtr)->ActivateInstance(thisPtr, &instance));
            try
            {
                return ComWrappersSupport.GetObjectReferenceForInterface<T>(instance);
            }
            finally
            {
                MarshalInspectable<object>.DisposeAbi(instance);
            }
        }
    }
}
