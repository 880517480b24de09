using System;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Converters
{
    /// <summary>
    /// Maps the page picker's sort to the index of its tab, in the page's order: recently opened
    /// is 0 and all is 1. Any other index reads back as all.
    /// </summary>
    public class PageSortToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (PageSort)value == PageSort.RecentlyOpened ? 0 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return (int)value == 0 ? PageSort.RecentlyOpened : PageSort.All;
        }
    }
}
