using System;
using System.Reflection;

namespace Snap.Core.ViewModels.Common;

/// <summary>
/// An extension of PropertyViewModel that manages value as a specific type instead
/// of an object.  This prevents typecasting confusion and allows a user or an
/// implementation to know which type of property to expect.
/// </summary>
public class PropertyViewModel<TPropertyType> : PropertyViewModel
{
    /// <summary>
    /// The type check runs in both constructors, so a wrong TPropertyType fails when the object is
    /// built, not on the first read of Value.
    /// </summary>
    public PropertyViewModel(object ownerInstance, string propertyName) : base(ownerInstance, propertyName)
    {
        ValidateType();
    }

    public PropertyViewModel(object ownerInstance, PropertyInfo propertyInfo) : base(ownerInstance, propertyInfo)
    {
        ValidateType();
    }

    public new TPropertyType Value
    {
        // If the stored value is null and TPropertyType is a non-nullable value type, this
        // unboxing cast throws.
        get => (TPropertyType)base.Value;
        // ReSharper disable once PropertyCanBeMadeInitOnly.Global
        set => base.Value = value;
    }

    private void ValidateType()
    {
        // The property's type must be TPropertyType itself or derive from or implement it, so
        // TPropertyType may be a base class or interface.
        if (!typeof(TPropertyType).IsAssignableFrom(_propertyInfo.PropertyType))
        {
            throw new ArgumentException(
                $"{_propertyOwner.GetType().Name}.{_propertyInfo.Name} does not return a propery type of " +
                $"{typeof(TPropertyType)}");
        }
    }
}
