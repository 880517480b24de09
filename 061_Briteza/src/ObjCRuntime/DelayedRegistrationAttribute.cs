/*
 * Assembly-level marker attribute with no members or behavior of its own.
 */
using System;

namespace ObjCRuntime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : Attribute
    {
    }
}
