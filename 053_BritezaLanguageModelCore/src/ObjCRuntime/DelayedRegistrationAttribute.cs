using System;

// This is a workaround for xamarin build failures on ios, currently reported to devs here:
// https://github.com/xamarin/xamarin-macios/issues/7024

namespace ObjCRuntime
{
    // apparently necessary for xamarin builds and tests to work, sets the main assembly
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class DelayedRegistrationAttribute : Attribute { }
}
