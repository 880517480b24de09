using System;
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner.ListEditor;

/// <summary>
/// A valid word is black and an invalid one red, the colours the vocabulary planner's search box
/// gives its words.
/// </summary>
public class ValidWordToForegroundColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        return new SolidColorBrush(value is true ? Colors.Black : Colors.Red);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
