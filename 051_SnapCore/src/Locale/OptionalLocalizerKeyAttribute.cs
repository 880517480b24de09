using System;

namespace Snap.Core.Locale
{
    /// <summary>
    /// Marks a parameter that takes a localization key of the given table, or null for none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class OptionalLocalizerKeyAttribute : Attribute
    {
        public OptionalLocalizerKeyAttribute(LocalizerType localizerType)
        {
            LocalizerType = localizerType;
        }

        public LocalizerType LocalizerType { get; }
    }
}
