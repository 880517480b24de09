/*
 * Shows an element only for folder items: Folder and GlobalPlayFolder both map to Visible, and
 * every other type maps to Collapsed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Atlas;
using System;
using Windows.UI.Popups;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command
{
    public class ItemTypeIsFolderToVisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The first unboxing throws on null or non-enum input, before any comparison is made.
            return (AtlasLibraryItemType)value == AtlasLibraryItemType.Folder || (AtlasLibraryItemType)value == AtlasLibraryItemType.GlobalPlayFolder ? Visibility.Visible : Visibility.Collapsed;

        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
