/*
 * A Button that carries a text label and a Symbol as dependency properties, so a template can show
 * either or both without changing the button's own content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class NavigationBarButton : Button
{
    public static readonly DependencyProperty TextProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBarButton>(nameof(Text));
    public static readonly DependencyProperty SymbolProperty = DependencyPropertyHelper.CreateDependencyProperty<NavigationBarButton>(nameof(Symbol));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public Symbol Symbol
    {
        get => (Symbol)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }
}
