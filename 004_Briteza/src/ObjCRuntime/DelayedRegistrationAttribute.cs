/*
 * Internal assembly-level marker attribute with no members.
 */
using System;

namespace ObjCRuntime {
	[AttributeUsage (AttributeTargets.Assembly)]
	internal class DelayedRegistrationAttribute : Attribute {
	}
}
