/*
 * Maps a boolean availability flag to a foreground brush taken by key from the application's
 * resources.
 */
using System;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access;

/// <summary>
/// Converter that converts a boolean "IsAvailable" TO the corresponding foreground brush.
/// </summary>
public class IsAvailableToForegroundColorConverter : Microsoft.UI.Xaml.Data.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // True selects the list item foreground brush, false the disabled one; a null or
        // non-boolean value fails the cast.
        return (bool)value ? Microsoft.UI.Xaml.Application.Current.Resources["BritezaListViewItemForeground"] : Microsoft.UI.Xaml.Application.Current.Resources["ListBoxItemDisabledForegroundThemeBrush"] ;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Returns null for any input.
        return null;
    }
}
