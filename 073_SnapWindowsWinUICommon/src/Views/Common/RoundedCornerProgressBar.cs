/*
 * A progress bar that shapes and sizes its indicator itself. The indicator's corners follow
 * SnapCornerRadius, not CornerRadius, and its width is set directly from Value. OnApplyTemplate
 * finds the indicator part and applies the radius. Later changes to the radius go through the same
 * helper.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class RoundedCornerProgressBar : ProgressBar
{
    public static readonly DependencyProperty SnapCornerRadiusProperty = DependencyPropertyHelper.CreateDependencyProperty<RoundedCornerProgressBar>("SnapCornerRadius", OnCornerRadiusChanged);

    private FrameworkElement _progressBarIndicator;

    public RoundedCornerProgressBar() : base()
    {
        // If the application resources hold no Style under this key, the `as` cast yields null.
        Style = Application.Current.Resources["RoundedCornerProgressBarStyle"] as Style;
    }

    /// <summary>
    /// Corner radius to actually use. Internal member, not CornerRadius due to ProgressBar calculations
    /// in its OnApplyTemplate
    /// </summary>
    public CornerRadius SnapCornerRadius
    {
        get => (CornerRadius)GetValue(SnapCornerRadiusProperty);
        set => SetValue(SnapCornerRadiusProperty, value);
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _progressBarIndicator = GetTemplateChild("ProgressBarIndicator") as FrameworkElement;
        UpdateIndicatorCornerRadius(_progressBarIndicator, SnapCornerRadius);
    }

    protected override void OnValueChanged(double oldValue, double newValue)
    {
        // The indicator is null until the template is applied. A Maximum of zero or less would
        // make the ratio below meaningless.
        if (_progressBarIndicator == null || Maximum <= 0)
        {
            return;
        }

        var width = ActualWidth - _progressBarIndicator.Margin.Left - _progressBarIndicator.Margin.Right;
        
        // Example: ActualWidth 200 and margins of 2 and 2 give a track of 196; Value 30 of Maximum
        // 120 sets the width to 49.
        _progressBarIndicator.Width = width * (newValue / Maximum);
    }

    private static void OnCornerRadiusChanged(RoundedCornerProgressBar progressBar, DependencyPropertyChangedEventArgs args)
    {
        // Before the template is applied the field is null, so the helper does nothing;
        // OnApplyTemplate applies the stored radius later.
        UpdateIndicatorCornerRadius(progressBar._progressBarIndicator, (CornerRadius)args.NewValue);
    }

    private static void UpdateIndicatorCornerRadius(FrameworkElement indicator, CornerRadius snapCornerRadius)
    {
        // Only a Border has a CornerRadius to set; any other indicator element is left unchanged.
        if (indicator is not Border indicatorBorder)
        {
            return;
        }

        // We want the outer corner radius (the actual SnapCornerRadius) and have to take the
        // margin into account, in there the "inner" corner radius is always 0
        var topLeft = snapCornerRadius.TopLeft - indicatorBorder.Margin.Top;
        // Example: an outer TopLeft radius of 6 and a top margin of 2 give the indicator a corner
        // of 4.
        var topRight = snapCornerRadius.TopRight - indicatorBorder.Margin.Top;
        var bottomLeft = snapCornerRadius.BottomLeft - indicatorBorder.Margin.Bottom;
        var bottomRight = snapCornerRadius.BottomRight - indicatorBorder.Margin.Bottom;
        // The CornerRadius constructor takes topLeft, topRight, bottomRight, bottomLeft in that
        // order.
        indicatorBorder.CornerRadius = new CornerRadius(topLeft, topRight, bottomRight, bottomLeft);
    }
}
