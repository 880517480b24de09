// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Globalization;

namespace MvvmCross.Converters
{
    /// <summary>
    /// Typed value converter: the object calls cast the value (null gives the default) and hand it
    /// to the typed overrides. A direction a subclass does not override is not supported.
    /// </summary>
    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value == null ? default : (TFrom)value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack(value == null ? default : (TTo)value, targetType, parameter, culture);
        }

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException($"{GetType().Name} does not convert {typeof(TFrom).Name} values.");
        }

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException($"{GetType().Name} does not convert {typeof(TTo).Name} values back.");
        }
    }
}
