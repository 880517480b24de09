/*
 * Defines a list view item that exposes title and value text, right adornment visibility, text
 * trimming and two label styles as dependency properties, so that templates, styles and bindings
 * can drive them. Its constructor applies the "StandardListViewItemStyle" style from application
 * resources.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// The part names are the literal strings shown, and the code in this class does not itself
    /// look up these parts.
    /// </summary>
    [TemplatePart(Name = "TitleLabelPartName", Type = typeof(TextBlock))]
    [TemplatePart(Name = "ValueLabelPartName", Type = typeof(TextBlock))]
    [TemplatePart(Name = "RightAdornmentPartName", Type = typeof(SymbolIcon))]
    class StandardListViewItem : ListViewItem
    {
        /// <summary>
        /// Title and value labels start as null until they are set or bound.
        /// </summary>
        public static readonly DependencyProperty TitleLabelProperty = DependencyProperty.Register("TitleLabel", typeof(string),
            typeof(StandardListViewItem), new PropertyMetadata(null));

        public static readonly DependencyProperty ValueLabelProperty = DependencyProperty.Register("ValueLabel", typeof(string),
            typeof(StandardListViewItem), new PropertyMetadata(null));

        /// <summary>
        /// The adornment is shown by default, so it must be collapsed explicitly to hide it.
        /// </summary>
        public static readonly DependencyProperty RightAdornmentVisibilityProperty = DependencyProperty.Register("RightAdornmentVisibility", typeof(Visibility),
            typeof(StandardListViewItem), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// By default, no trimming is applied to the text.
        /// </summary>
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register("TextTrimming", typeof(TextTrimming),
            typeof(StandardListViewItem), new PropertyMetadata(TextTrimming.None));

        public static readonly DependencyProperty TitleLabelStyleProperty = DependencyPropertyHelper.CreateDependencyProperty<StandardListViewItem>(nameof(TitleLabelStyle));

        public static readonly DependencyProperty ValueLabelStyleProperty = DependencyPropertyHelper.CreateDependencyProperty<StandardListViewItem>(nameof(ValueLabelStyle));

        public StandardListViewItem()
            : base()
        {
            // Application.Current must exist when this runs, and the "as" cast leaves Style null
            // if the resource is not a Style.
            Style = Application.Current.Resources["StandardListViewItemStyle"] as Style;
        }

        /// <summary>
        /// Each wrapper below goes through GetValue and SetValue, so values set by bindings or
        /// styles are read and written the same way.
        /// </summary>
        public string TitleLabel
        {
            get => (string)GetValue(TitleLabelProperty);
            set => SetValue(TitleLabelProperty, value);
        }

        public string ValueLabel
        {
            get => (string)GetValue(ValueLabelProperty);
            set => SetValue(ValueLabelProperty, value);
        }

        public Visibility RightAdornmentVisibility
        {
            get => (Visibility)GetValue(RightAdornmentVisibilityProperty);
            set => SetValue(RightAdornmentVisibilityProperty, value);
        }

        public TextTrimming TextTrimming
        {
            get => (TextTrimming)GetValue(TextTrimmingProperty);
            set => SetValue(TextTrimmingProperty, value);
        }

        public Style? TitleLabelStyle
        {
            get => (Style?)GetValue(TitleLabelStyleProperty);
            set => SetValue(TitleLabelStyleProperty, value);
        }

        public Style? ValueLabelStyle
        {
            get => (Style?)GetValue(ValueLabelStyleProperty);
            set => SetValue(ValueLabelStyleProperty, value);
        }
    }
}
