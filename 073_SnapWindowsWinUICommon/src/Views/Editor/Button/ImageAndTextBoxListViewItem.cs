using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button
{
    /// <summary>
    /// A text box list item that also shows an image beside its title and can have its text box
    /// disabled.
    /// </summary>
    internal class ImageAndTextBoxListViewItem : TextBoxListViewItem
    {
        public static readonly DependencyProperty LabelImageProperty =
            DependencyPropertyHelper.CreateDependencyProperty<ImageAndTextBoxListViewItem>(nameof(LabelImage));

        public static readonly DependencyProperty TextIsEnabledProperty =
            DependencyPropertyHelper.CreateDependencyProperty<ImageAndTextBoxListViewItem>(nameof(TextIsEnabled), true);

        public IBritezaImage LabelImage
        {
            get => (IBritezaImage)GetValue(LabelImageProperty);
            set => SetValue(LabelImageProperty, value);
        }

        public bool TextIsEnabled
        {
            get => (bool)GetValue(TextIsEnabledProperty);
            set => SetValue(TextIsEnabledProperty, value);
        }
    }
}
