/*
 * Defines an attribute with no data that can be applied only to an assembly.
 */
using System;
using System.Reflection;

namespace ObjCRuntime
{
    [System.AttributeUsage(System.AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : System.Attribute
    {
        /// <summary>
        /// It takes no arguments, so applying it records only that it is present.
        /// </summary>
        public DelayedRegistrationAttribute()
        {

        }
    }
}
