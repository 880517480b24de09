/*
 * Assembly-only marker attribute that carries no data; only its presence matters.
 */
namespace ObjCRuntime {
	[System.AttributeUsage (System.AttributeTargets.Assembly)]
	class DelayedRegistrationAttribute : System.Attribute
	{
		public DelayedRegistrationAttribute () { }
	}
}
