/*
 * Declares an empty marker attribute that can be applied only to an assembly.
 */
using System;

namespace ObjCRuntime
{
	[AttributeUsage (AttributeTargets.Assembly)]
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	class DelayedRegistrationAttribute : Attribute { }
}
