/*
 * Declares an internal, data-free attribute that can be applied only to assemblies.
 */
using System;

namespace ObjCRuntime
{
	[AttributeUsage (AttributeTargets.Assembly)]
	internal class DelayedRegistrationAttribute : System.Attribute
	{
		public DelayedRegistrationAttribute() {}
	}
}
