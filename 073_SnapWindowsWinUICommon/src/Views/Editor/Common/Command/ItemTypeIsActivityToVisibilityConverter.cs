/*
 * Maps a library item type to Visible when it is Activity and to Collapsed for every other type,
 * for use in XAML bindings.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Atlas;
using System;
using Windows.UI.Popups;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
    public class ItemTypeIsActivityToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The unboxing cast needs a boxed AtlasLibraryItemType; null or any other type throws.
            return (AtlasLibraryItemType)value == AtlasLibraryItemType.Activity ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
