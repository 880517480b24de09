/*
 * Declares an empty marker attribute that can only be applied to assemblies.
 */
using System;
using System.Runtime.CompilerServices;
using ObjCRuntime;

namespace ObjCRuntime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class DelayedRegistrationAttribute : Attribute
    {
    }
    
}
