/*
 * Declares an empty marker attribute that can only be applied to assemblies.
 */
using System;

namespace ObjCRuntime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : Attribute
    {
    }
}
