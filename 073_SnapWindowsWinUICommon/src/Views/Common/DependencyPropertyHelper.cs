namespace Snap.Windows.WinUI.Common.Views.Common;

using Microsoft.UI.Xaml;
using System;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Registers a dependency property from its owner and the name of the owner's CLR property: the
/// property type is read from the owner, the default value is made to fit that type, and the
/// changed callback receives the owner typed.
/// </summary>
public static class DependencyPropertyHelper
{
    public static DependencyProperty CreateDependencyProperty<TOwner>(string name,
        Action<TOwner, DependencyPropertyChangedEventArgs> changed = null)
    {
        return CreateDependencyProperty(name, null, changed);
    }

    public static DependencyProperty CreateDependencyProperty<TOwner>(string name, object defaultValue,
        Action<TOwner, DependencyPropertyChangedEventArgs> changed = null)
    {
        var propertyType = FindPropertyType(typeof(TOwner), name);
        var metadata = changed == null
            ? new PropertyMetadata(ToPropertyType(defaultValue, propertyType))
            : new PropertyMetadata(ToPropertyType(defaultValue, propertyType),
                (owner, args) => changed((TOwner)(object)owner, args));

        return DependencyProperty.Register(name, propertyType, typeof(TOwner), metadata);
    }

    /// <summary>
    /// The most derived declaration wins, so a property hidden with new gives its own type. A name
    /// the owner does not declare registers as object.
    /// </summary>
    private static Type FindPropertyType(Type ownerType, string name)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                                   BindingFlags.Static | BindingFlags.DeclaredOnly;
        for (var type = ownerType; type != null; type = type.BaseType)
        {
            var property = type.GetProperty(name, flags);
            if (property != null)
                return property.PropertyType;
        }

        return typeof(object);
    }

    /// <summary>
    /// A missing default becomes the type's own default, so value-type properties never read back
    /// null; a number or enum given in another type is converted.
    /// </summary>
    private static object ToPropertyType(object value, Type propertyType)
    {
        var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        if (value == null)
            return propertyType.IsValueType && type == propertyType ? Activator.CreateInstance(propertyType) : null;

        if (type.IsInstanceOfType(value))
            return value;

        if (type.IsEnum)
            return Enum.ToObject(type, value);

        return value is IConvertible && typeof(IConvertible).IsAssignableFrom(type)
            ? Convert.ChangeType(value, type, CultureInfo.InvariantCulture)
            : value;
    }
}
