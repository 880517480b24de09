/*
 * Parameterless marker attribute that can be applied only to assemblies.
 */
using System;

namespace ObjCRuntime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : Attribute
    {
        public DelayedRegistrationAttribute() { }
    }
}
