// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Globalization;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Turns the object parameter a view hands to a command into the command's parameter type.
    /// </summary>
    internal static class MvxCommandParameter
    {
        /// <summary>
        /// Null gives the type's default; a view's text parameter (for example "2") is converted to
        /// an enum or number type.
        /// </summary>
        internal static T Convert<T>(object parameter)
        {
            if (parameter == null)
            {
                return default;
            }

            if (parameter is T typed)
            {
                return typed;
            }

            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return parameter is string name
                    ? (T)Enum.Parse(type, name)
                    : (T)Enum.ToObject(type, parameter);
            }

            return (T)System.Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
        }
    }
}
