using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp.Views.Windows;

namespace Snap.Windows.WinUI.Common.Views.Sync
{
    /// <summary>
    /// Button that carries an image and a label for a sync action, both exposed as dependency
    /// properties so they can be bound.
    /// </summary>
    public class SyncActionButton : Button
    {
        /// <summary>
        /// Gets or sets the <see cref="IBritezaImage" /> shown on the <see cref="SyncActionButton" />.
        /// </summary>
        public IBritezaImage ActionImage
        {
            // A value that is not an IBritezaImage makes this cast throw; null passes through.
            get => (IBritezaImage)GetValue(ActionImageProperty);
            set => SetValue(ActionImageProperty, value);
        }

        public static readonly DependencyProperty ActionImageProperty = DependencyPropertyHelper.CreateDependencyProperty<SyncActionButton>(nameof(ActionImage));

        /// <summary>
        ///     Gets or sets the ActionText of the <see cref="SyncActionButton" />.
        /// </summary>
        public string ActionText
        {
            get => (string)GetValue(ActionTextProperty);
            set => SetValue(ActionTextProperty, value);
        }

        public static readonly DependencyProperty ActionTextProperty = DependencyPropertyHelper.CreateDependencyProperty<SyncActionButton>(nameof(ActionText));
    }
}
