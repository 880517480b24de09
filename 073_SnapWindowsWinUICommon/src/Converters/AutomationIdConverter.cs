/*
 * Builds a snake_case automation identifier from the binding parameter as a prefix and the bound
 * value. The two parts are joined by an underscore, and then spaces and hyphens are collapsed,
 * case and digit boundaries are split, the result is lowercased, and extra underscores are
 * trimmed. For example, parameter "SaveButton" with value "Main Window" gives
 * "save_button_main_window". A parameter that is not a string counts as an empty prefix. In that
 * case the leading underscore is trimmed, and the result is just the converted value.
 */
using MvvmCross.Converters;
using System;
using System.Text.RegularExpressions;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Wraps the generic converter with object as the value type, so any bound value is converted
    /// with ToString.
    /// </summary>
    public sealed class AutomationIdConverter : WinUiNativeValueConverter<AccessibilityIdentifierConverter<object>>
    {
        public AutomationIdConverter()
        {
        }
    }

    public class AccessibilityIdentifierConverter<T> : MvxValueConverter<T, string>
    {
        protected override string Convert(T value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var prefix = parameter as string;
            if (!(parameter is string))
            {
                prefix = string.Empty;
            }

            // A null value becomes an empty string, so the result is built from the prefix alone.
            var responseValue = value?.ToString() ?? string.Empty;
            var withPrefix = prefix + "_" + responseValue;
            var snakeCasedString = SnakeCaseConverter.ToSnakeCase(withPrefix);
            return snakeCasedString;
        }

        private static class SnakeCaseConverter
        {
            public static string ToSnakeCase(string input)
            {
                if (string.IsNullOrWhiteSpace(input))
                {
                    return string.Empty; // Return empty string for null or empty input
                }

                // Replace spaces and hyphens with underscores
                var snakeCase = Regex.Replace(input, @"[\s-]+", "_");

                // Insert underscores before uppercase letters (for PascalCase)
                snakeCase = Regex.Replace(snakeCase, @"([A-Z]+)([A-Z][a-z])", "$1_$2");
                // Splits lower-to-upper and digit-to-upper boundaries, so "SaveButton" becomes
                // "Save_Button".
                snakeCase = Regex.Replace(snakeCase, @"([a-z\d])([A-Z])", "$1_$2");

                // Insert underscores between letters and numbers
                snakeCase = Regex.Replace(snakeCase, @"([a-zA-Z])([0-9])", "$1_$2");
                // Together with the step above this isolates numbers: "Item2Go" first becomes
                // "Item2_Go" and then "Item_2_Go", and finally "item_2_go".
                snakeCase = Regex.Replace(snakeCase, @"([0-9])([a-zA-Z])", "$1_$2");

                // Convert to lowercase
                snakeCase = snakeCase.ToLowerInvariant();

                // Remove any duplicate underscores
                snakeCase = Regex.Replace(snakeCase, @"_{2,}", "_");

                // Remove leading and trailing underscores
                return snakeCase.Trim('_');
            }
        }
    }
}
