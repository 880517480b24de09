/*
 * Declares an empty attribute that can be applied only to assemblies.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObjCRuntime
{
	[System.AttributeUsage (System.AttributeTargets.Assembly)]
	class DelayedRegistrationAttribute : Attribute {
	}
}
