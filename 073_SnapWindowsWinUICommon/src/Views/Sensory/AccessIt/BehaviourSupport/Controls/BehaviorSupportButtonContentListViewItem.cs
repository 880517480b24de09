/*
 * A list view item for behavior support button content that takes its look from an
 * application-wide style and exposes a title, a value, an image, an edit image and a minimum title
 * width as dependency properties that the style's template can bind to. Callers can read the
 * title's rendered width through GetTitleWidth, which depends on the template having been applied
 * and laid out.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Sensory.AccessIt.BehaviourSupport.Controls
{
    [TemplatePart(Name = "TitleLabelPartName", Type = typeof(Microsoft.UI.Xaml.Controls.TextBlock))]
    internal class BehaviorSupportButtonContentListViewItem : ListViewItem
    {
        public BehaviorSupportButtonContentListViewItem()
        {
            // Every instance gets the same shared style from application resources; if that
            // resource is not a Style, the as-cast leaves Style null.
            Style = Application.Current.Resources["BehaviorSupportButtonContentListViewItemStyle"] as Style;
        }

        public static readonly DependencyProperty TitleLabelProperty =
            Common.DependencyPropertyHelper.CreateDependencyProperty<BehaviorSupportButtonContentListViewItem>(
                nameof(TitleLabel));

        public string TitleLabel { get => (string)GetValue(TitleLabelProperty); set => SetValue(TitleLabelProperty, value); }

        public static readonly DependencyProperty ImageProperty =
            Common.DependencyPropertyHelper.CreateDependencyProperty<BehaviorSupportButtonContentListViewItem>(
                nameof(Image));

        public IBritezaImage Image { get => (IBritezaImage)GetValue(ImageProperty); set => SetValue(ImageProperty, value); }

        public static readonly DependencyProperty ValueLabelProperty =
            Common.DependencyPropertyHelper.CreateDependencyProperty<BehaviorSupportButtonContentListViewItem>(
                nameof(ValueLabel));

        public string ValueLabel
        {
            get => (string)GetValue(ValueLabelProperty);
            set => SetValue(ValueLabelProperty, value);
        }

        public static readonly DependencyProperty EditImageProperty =
            Common.DependencyPropertyHelper.CreateDependencyProperty<BehaviorSupportButtonContentListViewItem>(
                nameof(EditImage));

        public IBritezaImage EditImage
        {
            get => (IBritezaImage)GetValue(EditImageProperty);
            set => SetValue(EditImageProperty, value);
        }

        /// <summary>
        /// Serves as the fallback width when the title part cannot be measured.
        /// </summary>
        public static readonly DependencyProperty TitleMinWidthProperty =
            Common.DependencyPropertyHelper.CreateDependencyProperty<BehaviorSupportButtonContentListViewItem>(
                nameof(TitleMinWidth));

        public double TitleMinWidth
        {
            get => (double)GetValue(TitleMinWidthProperty);
            set => SetValue(TitleMinWidthProperty, value);
        }

        /// <summary>
        /// Returns the ActualWidth of the template part named PART_TitleLabel; before the template
        /// is applied, or if no such FrameworkElement exists, it returns TitleMinWidth instead.
        /// ActualWidth stays 0 until layout runs, so an early call can return 0 rather than the
        /// minimum.
        /// </summary>
        public double GetTitleWidth() => 
            (GetTemplateChild("PART_TitleLabel") as FrameworkElement)?.ActualWidth ?? TitleMinWidth;

    }
}
