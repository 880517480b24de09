/*
 * Declares an assembly-level attribute that carries no data.
 */
namespace ObjCRuntime {
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    internal class DelayedRegistrationAttribute : Attribute
    {
        public DelayedRegistrationAttribute() { }
    }
}
