#pragma warning disable 1591

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// A badge alert indicator.
    /// </summary>

    public sealed partial class BadgeAlertIndicator : Microsoft.UI.Xaml.Controls.Grid
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BadgeAlertIndicator" /> class.
        /// </summary>
        public BadgeAlertIndicator()
        {
            // Builds the ellipse and text block declared in the XAML and wires their one-way
            // bindings to the properties below. Both children share the grid's single cell, so the
            // text is drawn on top of the circle.
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the indicator text.
        /// </summary>
        public string IndicatorText
        {
            get { return (string)GetValue(IndicatorTextProperty); }
            // Storing through SetValue is what lets the one-way binding on the text block pick up
            // a change; a plain field would not refresh the badge.
            set { SetValue(IndicatorTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the indicator font size.
        /// </summary>
        public double IndicatorFontSize
        {
            // The cast unboxes, so the stored value must be a boxed double; a boxed int or other
            // numeric type throws InvalidCastException here.
            get { return (double)GetValue(IndicatorFontSizeProperty); }
            set { SetValue(IndicatorFontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the indicator color brush.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush IndicatorColorBrush
        {
            // A reference cast, so null passes through and the ellipse then draws no fill.
            get { return (Microsoft.UI.Xaml.Media.Brush)GetValue(IndicatorColorBrushProperty); }
            set { SetValue(IndicatorColorBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the indicator border brush.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush IndicatorBorderBrush
        {
            // A null brush here leaves the circle without a visible border.
            get { return (Microsoft.UI.Xaml.Media.Brush)GetValue(IndicatorBorderBrushProperty); }
            set { SetValue(IndicatorBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the indicator border thickness.
        /// </summary>
        public double IndicatorBorderThickness
        {
            // Unboxes like the font size, so only a boxed double may be stored; it becomes the
            // ellipse's stroke thickness.
            get { return (double)GetValue(IndicatorBorderThicknessProperty); }
            set { SetValue(IndicatorBorderThicknessProperty, value); }
        }

        /// <summary>
        /// The indicator text property.
        /// </summary>
        public static readonly Microsoft.UI.Xaml.DependencyProperty IndicatorTextProperty =
            DependencyPropertyHelper.CreateDependencyProperty<BadgeAlertIndicator>(nameof(IndicatorText), (System.Action<BadgeAlertIndicator, Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs>)null);

        /// <summary>
        /// The indicator font size property.
        /// </summary>
        public static readonly Microsoft.UI.Xaml.DependencyProperty IndicatorFontSizeProperty =
            DependencyPropertyHelper.CreateDependencyProperty<BadgeAlertIndicator>(nameof(IndicatorFontSize), (System.Action<BadgeAlertIndicator, Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs>)null);

        /// <summary>
        /// The indicator color brush property.
        /// </summary>
        public static readonly Microsoft.UI.Xaml.DependencyProperty IndicatorColorBrushProperty =
            DependencyPropertyHelper.CreateDependencyProperty<BadgeAlertIndicator>(nameof(IndicatorColorBrush), (System.Action<BadgeAlertIndicator, Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs>)null);

        /// <summary>
        /// The indicator border brush property.
        /// </summary>
        public static readonly Microsoft.UI.Xaml.DependencyProperty IndicatorBorderBrushProperty =
            DependencyPropertyHelper.CreateDependencyProperty<BadgeAlertIndicator>(nameof(IndicatorBorderBrush), (System.Action<BadgeAlertIndicator, Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs>)null);

        /// <summary>
        /// The indicator border thickness property.
        /// </summary>
        public static readonly Microsoft.UI.Xaml.DependencyProperty IndicatorBorderThicknessProperty =
            DependencyPropertyHelper.CreateDependencyProperty<BadgeAlertIndicator>(nameof(IndicatorBorderThickness), (System.Action<BadgeAlertIndicator, Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs>)null);
    }
}

#pragma warning restore 1591
