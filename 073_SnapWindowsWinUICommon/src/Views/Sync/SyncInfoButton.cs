/*
 * Defines a button whose short info text is a dependency property, so XAML bindings and templates
 * can set and read it.
 */
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Controls;
using SkiaSharp.Views.Windows;

namespace Snap.Windows.WinUI.Common.Views.Sync
{
    public class SyncInfoButton : Button
    {
        /// <summary>
        ///     Gets or sets the InfoShortText of the <see cref="SyncInfoButton" />.
        /// </summary>
        public string InfoShortText
        {
            // A value that is not a string makes this cast throw; null passes through.
            get => (string)GetValue(InfoShortTextProperty);
            set => SetValue(InfoShortTextProperty, value);
        }

        /// <summary>
        /// Registered through the shared helper under the property's name.
        /// </summary>
        public static readonly DependencyProperty InfoShortTextProperty = DependencyPropertyHelper.CreateDependencyProperty<SyncInfoButton>(nameof(InfoShortText));
    }
}
