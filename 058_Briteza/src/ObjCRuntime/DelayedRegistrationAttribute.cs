/*
 * Declares an empty marker attribute that can only be applied to assemblies.
 */
namespace ObjCRuntime
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly)]
    internal class DelayedRegistrationAttribute : Attribute
    {
    }
}
