/*
 * Editor list rows built as ListViewItem subclasses, plus two converters for their templates. Each
 * row class sets its own Style from application resources in its constructor. In OnApplyTemplate
 * it looks up named template parts and restyles, shows, hides or wires them. The switch and button
 * rows pass the inner ToggleSwitch's Toggled events out through their own Toggled event, and the
 * button row runs a bound command on click. The text box row joins a focus scheme through
 * IFocusHandler and reports the width of its title part.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor;

/// <summary>
/// Disclosure list view item used for Editor that includes disclosure arrow.
/// </summary>
internal class DisclosureListViewItem : StandardListViewItem
{
	/// <summary>
	/// Runs after the template is applied, so the PART_ children exist; items derived from this
	/// class get the same arrow.
	/// </summary>
	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// A template without a SymbolIcon named PART_RightAdornment leaves the item unchanged.
		if (GetTemplateChild("PART_RightAdornment") is not SymbolIcon rightAdornment)
			return;

		// The arrow style follows the app-wide layout direction at the moment the template is
		// applied, so right-to-left layouts get a mirrored arrow.
		rightAdornment.Style = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
			? Application.Current.Resources["EditorDisclosureSymbolIconRightToLeftStyle"] as Style
			: Application.Current.Resources["EditorDisclosureSymbolIconStyle"] as Style;
		// Visibility is set here because the section header and footer rows collapse this same
		// part.
		rightAdornment.Visibility = Visibility.Visible;
	}
}

/// <summary>
/// List View Item with checkmark symbol icon in place of disclosure.
/// </summary>
internal class CheckListViewItem : StandardListViewItem
{
	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		if (GetTemplateChild("PART_RightAdornment") is not SymbolIcon rightAdornment)
			return;

		// Only the style changes; visibility is left as the template or the base class sets it.
		rightAdornment.Style = Application.Current.Resources["EditorCheckedSymbolIconStyle"] as Style;
	}
}

/// <summary>
/// List View Item for section header with header specific styles.
/// </summary>
internal class SectionHeaderListViewItem : StandardListViewItem
{
	public SectionHeaderListViewItem()
	{
		// Set in the constructor, so the template lookups in OnApplyTemplate run against this
		// header style's template.
		Style = Application.Current.Resources["EditorListViewItemSectionHeaderStyle"] as Style;
	}

	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// Both lookups stop at the first missing part: without PART_TitleLabel the adornment is
		// not collapsed either.
		if (GetTemplateChild("PART_TitleLabel") is not TextBlock titleLabel)
			return;

		titleLabel.Style = Application.Current.Resources["EditorListViewItemSectionHeaderTitleStyle"] as Style;

		if (GetTemplateChild("PART_RightAdornment") is not SymbolIcon rightAdornment)
			return;

		// Collapsed rather than Hidden, so the header reserves no space for an arrow.
		rightAdornment.Visibility = Visibility.Collapsed;
	}
}

/// <summary>
/// List View Item for item footer.
/// </summary>
internal class ItemFooterListViewItem : StandardListViewItem
{
	public ItemFooterListViewItem()
	{
		Style = Application.Current.Resources["EditorListViewItemFooterStyle"] as Style;
	}

	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		// Same order as the section header: a missing title part also skips hiding the adornment.
		if (GetTemplateChild("PART_TitleLabel") is not TextBlock titleLabel)
			return;

		titleLabel.Style = Application.Current.Resources["EditorListViewItemFooterTextStyle"] as Style;

		if (GetTemplateChild("PART_RightAdornment") is not SymbolIcon rightAdornment)
			return;

		rightAdornment.Visibility = Visibility.Collapsed;
	}
}

/// <summary>
/// View item for color swatch.
/// </summary>
[TemplatePart(Name = "ColorSwatchPartName", Type = typeof(Ellipse))]
internal class ColorSwatchListViewItem : DisclosureListViewItem
{
	/// <summary>
	/// Brush shown by the swatch in ColorSwatchListViewItemStyle; the default is null.
	/// </summary>
	public static readonly DependencyProperty ColorProperty =
		DependencyProperty.Register(
			nameof(Color),
			typeof(Brush),
			typeof(ColorSwatchListViewItem),
			new PropertyMetadata(null));

	/// <summary>
	/// Lets a binding hide the swatch while the row and its inherited disclosure arrow stay shown;
	/// the default is Visible.
	/// </summary>
	public static readonly DependencyProperty SwatchVisibilityProperty =
		DependencyProperty.Register(
			nameof(SwatchVisibility),
			typeof(Visibility),
			typeof(ColorSwatchListViewItem),
			new PropertyMetadata(Visibility.Visible));

	public ColorSwatchListViewItem()
	{
		// Runs after any base constructors, so this style replaces any style they set.
		Style = Application.Current.Resources["ColorSwatchListViewItemStyle"] as Style;
	}

	public Brush Color
	{
		get => (Brush)GetValue(ColorProperty);
		set => SetValue(ColorProperty, value);
	}

	public Visibility SwatchVisibility
	{
		get => (Visibility)GetValue(SwatchVisibilityProperty);
		set => SetValue(SwatchVisibilityProperty, value);
	}
}

/// <summary>
/// List View Item Containing, Title Label, Switch, and a Button.
/// </summary>
[TemplatePart(Name = "TitleLabelPartName", Type = typeof(TextBlock))]
[TemplatePart(Name = "SwitchPartName", Type = typeof(ToggleSwitch))]
[TemplatePart(Name = "ButtonPartName", Type = typeof(SnapButton))]
[TemplatePart(Name = "ButtonLabelPartName", Type = typeof(TextBlock))]
internal class SwitchListWithButtonViewItem : ListViewItem
{
	/// <summary>
	/// Raised with the inner ToggleSwitch as sender, not this item, so handlers must read the
	/// switch state from the sender or from SwitchValue.
	/// </summary>
	public event RoutedEventHandler Toggled;

	public static readonly DependencyProperty TitleLabelProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(TitleLabel));

	public static readonly DependencyProperty ValueLabelProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(ValueLabel));

	public static readonly DependencyProperty SwitchValueProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(SwitchValue));

	public static readonly DependencyProperty ValueLabelStyleProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(ValueLabelStyle));

	/// <summary>
	/// The only registration in this class given a second argument, true.
	/// </summary>
	public static readonly DependencyProperty SwitchEnabledProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(SwitchEnabled), true);

	public static readonly DependencyProperty ButtonCommandProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(ButtonCommand));

	public static readonly DependencyProperty ButtonLabelProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(ButtonLabel));

	/// <summary>
	/// Typed bool, unlike the Visibility-typed SwatchVisibility above.
	/// </summary>
	public static readonly DependencyProperty ButtonVisibilityProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(ButtonVisibility));

	public static readonly DependencyProperty ButtonAlignmentProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListWithButtonViewItem>(
			nameof(ButtonAlignment));

	public SwitchListWithButtonViewItem()
	{
		Style = Application.Current.Resources["SwitchListWithButtonViewItemStyle"] as Style;
	}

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

	public bool SwitchValue
	{
		get => (bool)GetValue(SwitchValueProperty);
		set => SetValue(SwitchValueProperty, value);
	}

	public Style ValueLabelStyle
	{
		get => (Style)GetValue(ValueLabelStyleProperty);
		set => SetValue(ValueLabelStyleProperty, value);
	}

	public bool SwitchEnabled
	{
		get => (bool)GetValue(SwitchEnabledProperty);
		set => SetValue(SwitchEnabledProperty, value);
	}

	public IMvxCommand ButtonCommand
	{
		get => (IMvxCommand)GetValue(ButtonCommandProperty);
		set => SetValue(ButtonCommandProperty, value);
	}

	public string ButtonLabel
	{
		get => (string)GetValue(ButtonLabelProperty);
		set => SetValue(ButtonLabelProperty, value);
	}

	public bool ButtonVisibility
	{
		get => (bool)GetValue(ButtonVisibilityProperty);
		set => SetValue(ButtonVisibilityProperty, value);
	}

	public HorizontalAlignment ButtonAlignment
	{
		get => (HorizontalAlignment)GetValue(ButtonAlignmentProperty);
		set => SetValue(ButtonAlignmentProperty, value);
	}

	/// <summary>
	/// The Toggled and Click handlers are attached to the parts of each applied template.
	/// </summary>
	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		// The button is wired only when the switch part is found, because this early return comes
		// before the button lookup.
		if (GetTemplateChild("PART_Switch") is not ToggleSwitch switchControl)
			return;

		switchControl.Toggled += ToggleSwitchOnToggled;

		if (GetTemplateChild("PART_Button") is not SnapButton buttonControl)
			return;

		buttonControl.Click += ButtonOnClick;
	}

	private void ToggleSwitchOnToggled(object sender, RoutedEventArgs routedEventArgs)
	{
		Toggled?.Invoke(sender, routedEventArgs);
	}

	private void ButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
	{
		// Runs the command with no parameter; with no command bound, a click does nothing.
		ButtonCommand?.Execute();
	}
}

/// <summary>
/// List View Item Containing, Title Label and a Switch.
/// </summary>
[TemplatePart(Name = "TitleLabelPartName", Type = typeof(TextBlock))]
[TemplatePart(Name = "SwitchPartName", Type = typeof(ToggleSwitch))]
internal class SwitchListViewItem : ListViewItem
{
	public event RoutedEventHandler Toggled;

	public static readonly DependencyProperty TitleLabelProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListViewItem>(
			nameof(TitleLabel));

	public static readonly DependencyProperty ValueLabelProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListViewItem>(
			nameof(ValueLabel));

	public static readonly DependencyProperty SwitchValueProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListViewItem>(
			nameof(SwitchValue));

	public static readonly DependencyProperty ValueLabelStyleProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListViewItem>(
			nameof(ValueLabelStyle));

	/// <summary>
	/// As in the button row, the only registration in this class given a second argument, true.
	/// </summary>
	public static readonly DependencyProperty SwitchEnabledProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchListViewItem>(
			nameof(SwitchEnabled), true);

	public SwitchListViewItem()
	{
		Style = Application.Current.Resources["SwitchListViewItemStyle"] as Style;
	}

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

	public bool SwitchValue
	{
		get => (bool)GetValue(SwitchValueProperty);
		set => SetValue(SwitchValueProperty, value);
	}

	public Style ValueLabelStyle
	{
		get => (Style)GetValue(ValueLabelStyleProperty);
		set => SetValue(ValueLabelStyleProperty, value);
	}

	public bool SwitchEnabled
	{
		get => (bool)GetValue(SwitchEnabledProperty);
		set => SetValue(SwitchEnabledProperty, value);
	}

	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();
		// Without a ToggleSwitch named PART_Switch, Toggled is never raised.
		if (GetTemplateChild("PART_Switch") is not ToggleSwitch switchControl)
			return;

		switchControl.Toggled += ToggleSwitchOnToggled;
	}

	private void ToggleSwitchOnToggled(object sender, RoutedEventArgs routedEventArgs)
	{
		// Passes the switch's sender and arguments through unchanged.
		Toggled?.Invoke(sender, routedEventArgs);
	}
}

/// <summary>
/// List View Item Containing, Title Label, Info Label, Info, and a  Switch.
/// </summary>
internal class SwitchInfoListViewItem : SwitchListViewItem
{
	public static readonly DependencyProperty InfoLabelProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchInfoListViewItem>(
			nameof(InfoLabel));

	public static readonly DependencyProperty InfoIconProperty = DependencyPropertyHelper
		.CreateDependencyProperty<SwitchInfoListViewItem>(
			nameof(InfoIcon));

	public SwitchInfoListViewItem()
	{
		// Replaces SwitchListViewItemStyle, which the base constructor has just set, so this row
		// shows the info label and icon parts of its own template.
		Style = Application.Current.Resources["SwitchInfoListViewItemStyle"] as Style;
	}

	public string InfoLabel
	{
		get => (string)GetValue(InfoLabelProperty);
		set => SetValue(InfoLabelProperty, value);
	}

	public IBritezaImage InfoIcon
	{
		get => (IBritezaImage)GetValue(InfoIconProperty);
		set => SetValue(InfoIconProperty, value);
	}
}

/// <summary>
/// List View Item Containing, Title Label, Text Label, and  a TextBox.
/// </summary>
[TemplatePart(Name = "TitleLabelPartName", Type = typeof(TextBlock))]
[TemplatePart(Name = "TextPartName", Type = typeof(SnapTextBox))]
internal class TextBoxListViewItem : ListViewItem, IFocusHandler
{
	public static readonly DependencyProperty TitleLabelProperty = DependencyPropertyHelper
		.CreateDependencyProperty<TextBoxListViewItem>(
			nameof(TitleLabel));

	public static readonly DependencyProperty TextProperty = DependencyPropertyHelper
		.CreateDependencyProperty<TextBoxListViewItem>(
			nameof(Text));

	public static readonly DependencyProperty PlaceholderTextProperty = DependencyPropertyHelper
		.CreateDependencyProperty<TextBoxListViewItem>(
			nameof(PlaceholderText));

	public static readonly DependencyProperty TitleMinWidthProperty = DependencyPropertyHelper
		.CreateDependencyProperty<TextBoxListViewItem>(
			nameof(TitleMinWidth));

	public static readonly DependencyProperty MaxTextInputLengthProperty = DependencyPropertyHelper
		.CreateDependencyProperty<TextBoxListViewItem>(
			nameof(MaxTextInputLength));

	public static readonly DependencyProperty IsSpellCheckEnabledProperty = DependencyPropertyHelper
		.CreateDependencyProperty<TextBoxListViewItem>(
			nameof(IsSpellCheckEnabled));

	public TextBoxListViewItem()
	{
		Style = Application.Current.Resources["TextBoxListViewItemStyle"] as Style;

		// Hooks Loaded so the row can join the focus scheme once it has a XamlRoot, which is not
		// there at construction.
		Loaded += OnLoaded;
	}

	public string TitleLabel
	{
		get => (string)GetValue(TitleLabelProperty);
		set => SetValue(TitleLabelProperty, value);
	}

	public double TitleMinWidth
	{
		get => (double)GetValue(TitleMinWidthProperty);
		set => SetValue(TitleMinWidthProperty, value);
	}

	public string Text
	{
		get => (string)GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	public string PlaceholderText
	{
		get => (string)GetValue(PlaceholderTextProperty);
		set => SetValue(PlaceholderTextProperty, value);
	}

	public int MaxTextInputLength
	{
		get => (int)GetValue(MaxTextInputLengthProperty);
		set => SetValue(MaxTextInputLengthProperty, value);
	}

	public bool IsSpellCheckEnabled
	{
		get => (bool)GetValue(IsSpellCheckEnabledProperty);
		set => SetValue(IsSpellCheckEnabledProperty, value);
	}

	/// <summary>
	/// Focus goes to the inner TextBox named TitleTextBox; if the template lacks it, the call does
	/// nothing.
	/// </summary>
	public void HandleFocus(FocusState focusState)
	{
		if (GetTemplateChild("TitleTextBox") is not TextBox titleTextBox)
			return;

		titleTextBox.SafeFocus(focusState);
	}

	private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
	{
		// XamlRoot is passed so the focus helper can work with the UI tree this row is loaded in.
		this.OnFocusHandlerLoaded(XamlRoot);
	}

	/// <summary>
	/// Lets callers line up title columns across rows: before the template gives a TitleLabel part,
	/// the bound TitleMinWidth is returned instead.
	/// </summary>
	public double GetTitleWidth()
	{
		if (GetTemplateChild("TitleLabel") is not FrameworkElement titleLabel)
			return TitleMinWidth;

		// ActualWidth is 0 until layout has run, so a call made before the first layout returns 0,
		// not the min width.
		return titleLabel.ActualWidth;
	}
}

/// <summary>
/// Negates a double for bindings such as offsets; 12.5 becomes -12.5, and ConvertBack negates again
/// so -12.5 returns to 12.5.
/// </summary>
public class NegativeDoubleConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		// The value must be a boxed double; a boxed int or null makes the unboxing cast throw.
		return (double)value * -1;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		return (double)value * -1;
	}
}

/// <summary>
/// List view item used for Editor that includes an icon in the left and a disclosure icon.
/// </summary>
[TemplatePart(Name = "PART_Icon", Type = typeof(IBritezaImage))]
internal class IconDisclosureListViewItem : DisclosureListViewItem
{
	public static readonly DependencyProperty IconProperty = DependencyPropertyHelper
		.CreateDependencyProperty<IconDisclosureListViewItem>(
			nameof(Icon));

	public IconDisclosureListViewItem()
	{
		// Replaces any style set by the base constructors; the disclosure arrow from
		// DisclosureListViewItem still applies after template application.
		Style = Application.Current.Resources["IconDisclosureListViewItemStyle"] as Style;
	}

	public IBritezaImage Icon
	{
		get => (IBritezaImage)GetValue(IconProperty);
		set => SetValue(IconProperty, value);
	}
}

/// <summary>
/// Ignores the bound value and returns the arrow symbol for the current layout direction: Previous
/// in right-to-left, Next otherwise.
/// </summary>
public class EditorDisclosureSymbolDirectionConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		return SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
			? Symbol.Previous
			: Symbol.Next;
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		// Tells the binding there is no value to write back, so a two-way binding leaves its
		// source unchanged.
		return DependencyProperty.UnsetValue;
	}
}
