using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor
{
    /// <summary>
    /// Toggle flyout item that also carries an IBritezaImage through ImageProperty; null means no
    /// image.
    /// </summary>
    public class VisibilityToggleMenuFlyoutItem : ToggleMenuFlyoutItem
    {
        public static readonly DependencyProperty ImageProperty
            = Snap.Windows.WinUI.Common.Views.Common.DependencyPropertyHelper.CreateDependencyProperty<VisibilityToggleMenuFlyoutItem>(nameof(Image));

        public IBritezaImage? Image
        {
            get => (IBritezaImage?)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
    }
}
