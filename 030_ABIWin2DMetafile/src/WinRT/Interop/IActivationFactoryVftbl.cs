/*
 * Vtable layout with the IInspectable slots first and the ActivateInstance slot after them, and
 * the field order has to match the native table.
 */
using System;
using System.Runtime.InteropServices;
namespace WinRT.Interop
{
    [Guid("00000035-0000-0000-C000-000000000046")]
    internal unsafe struct IActivationFactoryVftbl
    {
        public global::WinRT.IInspectable.Vftbl IInspectableVftbl;
        /// <summary>
        /// Stored as an untyped pointer, and the ActivateInstance property casts it to a stdcall
        /// function pointer.
        /// </summary>
        private void* _ActivateInstance;
        public delegate* unmanaged[Stdcall]<IntPtr, IntPtr*, int> ActivateInstance => (delegate* unmanaged[Stdcall]<IntPtr, IntPtr*, int>)_ActivateInstance;
        internal static readonly global::System.Guid IID = global::System.Guid.Parse("00000035-0000-0000-C000-000000000046");
    }
}
