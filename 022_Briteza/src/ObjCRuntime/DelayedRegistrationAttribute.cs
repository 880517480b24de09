using System;

namespace ObjCRuntime {
	/// Assemblies should be marked with this attributes if their static registrar must be initialized before any managed code runs.
	[AttributeUsage (AttributeTargets.Assembly)]
	class DelayedRegistrationAttribute : Attribute {
	}
}
