/*
 * Declares an empty, sealed marker attribute for assemblies, modules and every type kind listed.
 */
namespace Microsoft.CodeAnalysis;

/// <summary>
/// Because Inherited is false, a class derived from a marked class does not carry the marker.
/// </summary>
[global::System.AttributeUsage(global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Module | global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate, Inherited = false)]
sealed class EmbeddedAttribute : global::System.Attribute
{
}
