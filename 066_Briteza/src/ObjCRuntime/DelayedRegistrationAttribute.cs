/*
 * Declares an empty attribute class usable only on an assembly.
 */
namespace ObjCRuntime
{
    [System.AttributeUsage(System.AttributeTargets.Assembly)]
    class DelayedRegistrationAttribute : System.Attribute { }
}
