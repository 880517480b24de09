/*
 * Declares an empty marker attribute that can be applied only to assemblies.
 */
namespace ObjCRuntime {
	[System.AttributeUsage (System.AttributeTargets.Assembly)]
	internal class DelayedRegistrationAttribute : System.Attribute
	{
		public DelayedRegistrationAttribute ()
		{
		}
	}
}
