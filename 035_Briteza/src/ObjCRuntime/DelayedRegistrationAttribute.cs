/*
 * Declares an internal marker attribute in ObjCRuntime that applies only to assemblies and carries
 * no data.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObjCRuntime
{
	[AttributeUsage(AttributeTargets.Assembly)]
  internal class DelayedRegistrationAttribute : Attribute
  {
    public DelayedRegistrationAttribute() { }
  }
}
