/*
 * Defines an attribute with no data, which may be applied only to assemblies.
 */
namespace ObjCRuntime
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : Attribute
    {
        public DelayedRegistrationAttribute()
        {
        }
    }
}
