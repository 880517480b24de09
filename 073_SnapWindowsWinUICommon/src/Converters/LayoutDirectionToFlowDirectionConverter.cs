/*
 * Ignores the bound value and reads the shared layout direction when the binding converts.
 * RightToLeft maps to RightToLeft and every other value to LeftToRight. A later change to that
 * setting shows only when the binding converts again, and ConvertBack sends nothing back.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Converters
{
    public class LayoutDirectionToFlowDirectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            var flowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            return flowDirection;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
