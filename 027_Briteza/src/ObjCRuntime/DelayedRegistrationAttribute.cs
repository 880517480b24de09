/*
 * Declares an assembly-level marker attribute that has no members or arguments.
 */
namespace ObjCRuntime
{
    [System.AttributeUsage(System.AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : System.Attribute
    {
        public DelayedRegistrationAttribute() { }
    }
}
