/*
 * Declares a module-level attribute, allowed once per module and not inherited, that records one
 * integer version.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
sealed partial class RefSafetyRulesAttribute : Attribute
{
    /// <summary>
    /// Stores the given number in Version without any range check.
    /// </summary>
    public RefSafetyRulesAttribute(int version) => Version = version;
}
