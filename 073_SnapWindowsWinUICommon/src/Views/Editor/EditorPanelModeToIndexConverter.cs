/*
 * Maps EditorPanelMode values to zero-based indices for XAML bindings, and back, by shifting the
 * underlying integer down or up by one.
 */
using System;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor;

public class EditorPanelModeToIndexConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // A mode whose underlying value is 1 becomes index 0.
        return (int)(EditorPanelMode)value - 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Index 0 becomes the mode whose underlying value is 1.
        return (EditorPanelMode)((int)value + 1);
    }
}
