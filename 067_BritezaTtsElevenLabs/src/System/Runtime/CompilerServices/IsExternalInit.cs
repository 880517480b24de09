#pragma warning disable SA1649 // File name should match first type name
namespace System.Runtime.CompilerServices;

/// <summary>
/// Enables support for Init Only args on net da.
/// </summary>
// ReSharper disable once UnusedType.Global
internal class IsExternalInit;

/// <summary>
/// Enables support for Required Members on net da.
/// </summary>
[System.AttributeUsage(
    validOn: System.AttributeTargets.All,
    AllowMultiple = true,
    Inherited = false)]
internal sealed class CompilerFeatureRequiredAttribute : Attribute
{
    /// <summary>
    /// The required-members feature.
    /// </summary>
    public const string RequiredMembers = nameof(RequiredMembers);

    /// <summary>
    /// The type contains reference struct types.
    /// </summary>
    public const string RefStructs = nameof(RefStructs);

    /// <summary>
    /// Initializes a new instance of the <see cref="CompilerFeatureRequiredAttribute"/> class.
    /// </summary>
    /// <param name="featureName">The name of the required feature.</param>
    #pragma warning disable SA1611 // CommentOnAttributeProperty
    public CompilerFeatureRequiredAttribute(string featureName)
    #pragma warning restore SA1611 // CommentOnAttributeProperty
    {
        // The compiler puts this attribute, naming RequiredMembers, on constructors of types with
        // required members, so compilers without the feature will not call those constructors.
        FeatureName = featureName;
    }

    /// <summary>
    /// Gets the name of the required feature.
    /// </summary>
    public string FeatureName { get; }

    /// <summary>
    /// Gets or sets if the feature is optional and can be safely ignored.
    /// </summary>
    public bool IsOptional { get; init; }
}

/// <summary>
/// The compiler needs a type with this name to accept `required` members, such as
/// ElevenLabsOptions.ApiKey, because .NET Standard 2.0 does not supply it.
/// </summary>
[System.AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Struct |
    AttributeTargets.Field |
    AttributeTargets.Property,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class RequiredMemberAttribute : Attribute;
#pragma warning restore SA1649 // File name should match first type name
