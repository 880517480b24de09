using System;
using Microsoft.UI.Xaml.Data;
using static Snap.Core.ViewModels.Editor.PageSet.CreatePageSetPickerViewModel;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Maps the page set source to the index of its tab, in the page's order: file is 0, user is 1
    /// and preinstalled is 2. Any other index reads back as preinstalled.
    /// </summary>
    public class PageSetSourceToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            switch ((PageSetSource)value)
            {
                case PageSetSource.File:
                    return 0;
                case PageSetSource.User:
                    return 1;
                default:
                    return 2;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            switch ((int)value)
            {
                case 0:
                    return PageSetSource.File;
                case 1:
                    return PageSetSource.User;
                default:
                    return PageSetSource.Preinstalled;
            }
        }
    }
}
