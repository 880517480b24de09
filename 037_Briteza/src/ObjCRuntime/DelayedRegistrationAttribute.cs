/*
 * Assembly-level marker attribute with no properties or constructor arguments.
 */
using System;

namespace ObjCRuntime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class DelayedRegistrationAttribute : Attribute
    {
        public DelayedRegistrationAttribute() { }
    }
}
