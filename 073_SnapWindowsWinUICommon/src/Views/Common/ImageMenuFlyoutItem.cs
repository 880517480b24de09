/*
 * Declares a toggle menu flyout item with a bindable Image dependency property, registered through
 * DependencyPropertyHelper with a null default, so a menu entry can carry an IBritezaImage
 * alongside its toggle state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class ImageMenuFlyoutItem : ToggleMenuFlyoutItem
    {
        public static readonly DependencyProperty ImageProperty = DependencyPropertyHelper.CreateDependencyProperty<ImageMenuFlyoutItem>(
            nameof(Image),
            null);

        public IBritezaImage Image
        {
            get => (IBritezaImage)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }
    }
}
