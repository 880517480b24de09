/*
 * A WinUI navigation bar control whose content is described entirely by dependency properties: a
 * title, a back button, two right-hand buttons and a select-button visibility flag. Each button is
 * split into text, symbol and command values, so a style or template can bind to whichever parts
 * it shows. The constructor applies an application-wide style, and that style supplies the bar's
 * appearance.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Windows.Input;

namespace Snap.Windows.WinUI.Common.Views.Common;

internal class NavigationBar : ContentControl
{
    /// <summary>
    /// Every property is registered through the same helper with only the owner type and name; none
    /// has a change callback, so values only flow into bindings.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(Title));
    public static readonly DependencyProperty BackButtonTextProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(BackButtonText));
    public static readonly DependencyProperty BackButtonCommandProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(BackButtonCommand));
    public static readonly DependencyProperty RightButtonTextProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(RightButtonText));
    public static readonly DependencyProperty RightButtonSymbolProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(RightButtonSymbol));
    public static readonly DependencyProperty RightButtonCommandProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(RightButtonCommand));
    public static readonly DependencyProperty RightButton2TextProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(RightButton2Text));
    public static readonly DependencyProperty RightButton2SymbolProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(RightButton2Symbol));
    public static readonly DependencyProperty RightButton2CommandProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(RightButton2Command));
    public static readonly DependencyProperty IsSelectButtonVisibleProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBar>(nameof(IsSelectButtonVisible));

    public NavigationBar()
    {
        // The style is looked up by key in the application's resources, so an application must be
        // running. If the entry is not a Style, the "as" cast yields null and the control is left
        // unstyled.
        Style = Application.Current.Resources["DefaultNavigationBarStyle"] as Style;
    }

    public string BackButtonText
    {
        get => (string)GetValue(BackButtonTextProperty);
        set => SetValue(BackButtonTextProperty, value);
    }

    public ICommand BackButtonCommand
    {
        get => (ICommand)GetValue(BackButtonCommandProperty);
        set => SetValue(BackButtonCommandProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string RightButtonText
    {
        get => (string)GetValue(RightButtonTextProperty);
        set => SetValue(RightButtonTextProperty, value);
    }

    public Symbol RightButtonSymbol
    {
        // The getter unboxes the stored value, so the property must hold a Symbol when read.
        get => (Symbol)GetValue(RightButtonSymbolProperty);
        set => SetValue(RightButtonSymbolProperty, value);
    }

    public ICommand RightButtonCommand
    {
        get => (ICommand)GetValue(RightButtonCommandProperty);
        set => SetValue(RightButtonCommandProperty, value);
    }

    /// <summary>
    /// The second right-hand button repeats the first one's text, symbol and command trio under
    /// separate properties, so the two buttons can be bound independently.
    /// </summary>
    public string RightButton2Text
    {
        get => (string)GetValue(RightButton2TextProperty);
        set => SetValue(RightButton2TextProperty, value);
    }

    public Symbol RightButton2Symbol
    {
        get => (Symbol)GetValue(RightButton2SymbolProperty);
        set => SetValue(RightButton2SymbolProperty, value);
    }

    public ICommand RightButton2Command
    {
        get => (ICommand)GetValue(RightButton2CommandProperty);
        set => SetValue(RightButton2CommandProperty, value);
    }

    public bool IsSelectButtonVisible
    {
        // The getter unboxes the stored value, so the property must hold a bool when read.
        get => (bool)GetValue(IsSelectButtonVisibleProperty);
        set => SetValue(IsSelectButtonVisibleProperty, value);
    }
}
