/*
 * Declares an empty attribute allowed once, only on an assembly.
 */
using System;

namespace ObjCRuntime {
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	class DelayedRegistrationAttribute : Attribute {}
}
