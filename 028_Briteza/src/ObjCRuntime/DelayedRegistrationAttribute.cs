/*
 * Declares an empty marker attribute allowed only on assemblies, with no settings.
 */
using System;

namespace ObjCRuntime {

	[AttributeUsage (AttributeTargets.Assembly)]
	internal class DelayedRegistrationAttribute : Attribute
	{
		public DelayedRegistrationAttribute ()
		{
		}
	}
}
