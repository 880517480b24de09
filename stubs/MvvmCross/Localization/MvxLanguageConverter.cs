// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MvvmCross.Localization
{
    /// <summary>
    /// Gives the text that the bound language binder holds for the key passed as parameter.
    /// </summary>
    public class MvxLanguageConverter : MvxValueConverter<IMvxLanguageBinder, string>
    {
        protected override string Convert(IMvxLanguageBinder value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.GetText(parameter as string);
        }
    }
}
