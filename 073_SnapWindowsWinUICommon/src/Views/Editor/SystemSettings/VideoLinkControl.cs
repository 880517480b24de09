/*
 * Defines a content control that keeps a video thumbnail URI string, a title and a play image as
 * dependency properties, so XAML and bindings can set them.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings;

public class VideoLinkControl : ContentControl
{
    /// <summary>
    /// Each registration passes the wrapper's name through nameof, which keeps it tied to the
    /// wrapper below.
    /// </summary>
    public static readonly DependencyProperty VideoThumbnailUriStringProperty = DependencyPropertyHelper
        .CreateDependencyProperty<VideoLinkControl>(nameof(VideoThumbnailUriString), null);

    public static readonly DependencyProperty VideoTitleProperty = DependencyPropertyHelper
        .CreateDependencyProperty<VideoLinkControl>(nameof(VideoTitle), null);

    public static readonly DependencyProperty VideoPlayImageProperty = DependencyPropertyHelper
        .CreateDependencyProperty<VideoLinkControl>(nameof(VideoPlayImage), null);

    /// <summary>
    /// Each wrapper only calls GetValue and SetValue, and no value is cached in fields.
    /// </summary>
    public string VideoThumbnailUriString
    {
        get => (string)GetValue(VideoThumbnailUriStringProperty);
        set => SetValue(VideoThumbnailUriStringProperty, value);
    }

    public string VideoTitle
    {
        get => (string)GetValue(VideoTitleProperty);
        set => SetValue(VideoTitleProperty, value);
    }

    public IBritezaImage? VideoPlayImage
    {
        // A stored null casts to null.
        get => (IBritezaImage)GetValue(VideoPlayImageProperty);
        set => SetValue(VideoPlayImageProperty, value);
    }
}
