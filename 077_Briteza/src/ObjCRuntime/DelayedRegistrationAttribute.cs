/*
 * Marker attribute allowed only on assemblies, with no stored values.
 */
using System;

namespace ObjCRuntime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : System.Attribute
    {
        public DelayedRegistrationAttribute()
        {
        }
    }
}
