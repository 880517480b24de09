/*
 * Declares an empty marker attribute, applicable only to assemblies, carrying no data.
 */
using System;

namespace ObjCRuntime
{
	[AttributeUsage (AttributeTargets.Assembly)]
	internal class DelayedRegistrationAttribute : Attribute
	{
		public DelayedRegistrationAttribute ()
		{
		}
	}
}
