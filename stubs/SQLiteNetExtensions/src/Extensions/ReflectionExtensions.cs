// Replacement of SQLiteNetExtensions written for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>
    /// Reflection helpers for mapped properties.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The property's attribute of type T (or derived from it), inherited ones included; null
        /// when it has none.
        /// </summary>
        public static T GetAttribute<T>(this MemberInfo member) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(member, typeof(T), true);
        }

        /// <summary>
        /// The entity type a relationship property refers to: the element type of an array or a
        /// generic collection, else the property's own type.
        /// </summary>
        public static Type GetEntityType(this PropertyInfo property, out EnclosedType enclosedType)
        {
            var type = property.PropertyType;

            if (type.IsArray)
            {
                enclosedType = EnclosedType.Array;
                return type.GetElementType();
            }

            if (type != typeof(string) && type.IsGenericType)
            {
                var enumerable = type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                    ? type
                    : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
                if (enumerable != null)
                {
                    enclosedType = EnclosedType.List;
                    return enumerable.GetGenericArguments()[0];
                }
            }

            enclosedType = EnclosedType.None;
            return type;
        }

        /// <summary>
        /// The column name SQLite.Net maps the property to: [Column]'s name, else the property name.
        /// </summary>
        public static string GetColumnName(this PropertyInfo property)
        {
            var column = property.GetAttribute<ColumnAttribute>();
            return string.IsNullOrEmpty(column?.Name) ? property.Name : column.Name;
        }
    }
}
