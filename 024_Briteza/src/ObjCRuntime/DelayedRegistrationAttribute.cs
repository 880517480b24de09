/*
 * Declares a marker attribute, applicable only to assemblies, carrying no data.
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
