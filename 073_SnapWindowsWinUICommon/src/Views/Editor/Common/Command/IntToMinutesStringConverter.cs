/*
 * Binding converter that turns an int into a minutes string through VisualTimer and parses edited
 * text back to an int.
 */
using Microsoft.UI.Xaml.Data;
using Snap.Core.Commands;
using System;

namespace Snap.Windows.WinUI.Common.Views.Editor.Common.Command;

public class IntToMinutesStringConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, string language)
  {
    return VisualTimer.GetMinutesStringIncludingMinutes((int)value);
  }

  public object ConvertBack(object value, Type targetType, object parameter, string language)
  {
    // Unparsable or null text yields 0, because TryParse sets the output to 0 when it fails.
    int.TryParse((string)value, out int intValue);

    return intValue;
  }
}
