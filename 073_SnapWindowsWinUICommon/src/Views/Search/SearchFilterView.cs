/*
 * Builds the search filter panel in code: a title, one toggle switch for each filter item the view
 * model provides, and a warning text. The title, warning text and warning visibility come one way
 * from the view model through the binding description. Each switch starts from its item's
 * IsChecked and writes every toggle back to that item, which it finds through the switch-to-item
 * map. Dispose unhooks the switches before clearing the map, then releases the binding context and
 * the data context handler.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Search;

namespace Snap.Windows.WinUI.Common.Views.Search;

/// <summary>
/// The button-search options shown in the search dialog's pop-up: one switch per filter item,
/// each writing straight back to its item, and the warning while the view model shows it.
/// </summary>
public sealed class SearchFilterView : StackPanel, IDisposable, IDataContextHandlerOwner
{
    private static readonly SimpleOneWayBindingDescription<SearchFilterView, SearchFilterViewModel> BindingDescription =
        new SimpleOneWayBindingDescription<SearchFilterView, SearchFilterViewModel>
        {
            { v => v.ButtonSearchTitle, vm => vm.ButtonSearchTitle },
            { v => v.ButtonSearchWarning, vm => vm.ButtonSearchWarning },
            { v => v.ButtonSearchWarningVisible, vm => vm.ButtonSearchWarningVisible },
        };

    private readonly TextBlock _titleTextBlock = new() { Style = Application.Current.Resources["SubtitleTextBlockStyle"] as Style };
    /// <summary>
    /// Starts collapsed, so the warning stays hidden until ButtonSearchWarningVisible is set to
    /// true.
    /// </summary>
    private readonly TextBlock _warningTextBlock = new() { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };
    /// <summary>
    /// Keyed by switch, so an item passed twice would get two switches, both writing to it.
    /// </summary>
    private readonly Dictionary<ToggleSwitch, SearchFilterItem> _switches = new();

    private SimpleOneWayBindingContext<SearchFilterView, SearchFilterViewModel>? _bindingContext;

    public SearchFilterView(SearchFilterViewModel viewModel)
    {
        Padding = new Thickness(12);
        Spacing = 8;
        Children.Add(_titleTextBlock);
        AddSwitch(viewModel.AllowDuplicateMatchesItem);
        AddSwitch(viewModel.ShowHiddenPathsItem);
        AddSwitch(viewModel.SearchPathIsAccessibleItem);
        Children.Add(_warningTextBlock);

        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    public SearchFilterViewModel ViewModel => (SearchFilterViewModel)DataContext;

    public DataContextHandler DataContextHandler { get; }

    public string? ButtonSearchTitle
    {
        get => _titleTextBlock.Text;
        set => _titleTextBlock.Text = value ?? string.Empty;
    }

    public string? ButtonSearchWarning
    {
        get => _warningTextBlock.Text;
        set => _warningTextBlock.Text = value ?? string.Empty;
    }

    public bool ButtonSearchWarningVisible
    {
        get => _warningTextBlock.Visibility == Visibility.Visible;
        set => _warningTextBlock.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    public void HandleNewDataContext()
    {
        _bindingContext?.Dispose();
        _bindingContext = null;
        // Disposes the previous context before binding the new view model, so only one context is
        // held at a time.
        _bindingContext = new SimpleOneWayBindingContext<SearchFilterView, SearchFilterViewModel>(this, ViewModel, BindingDescription, true);
    }

    public void Dispose()
    {
        foreach (var toggleSwitch in _switches.Keys)
        {
            toggleSwitch.Toggled -= OnToggled;
        }

        // Handlers are removed before the map is cleared. The switches themselves stay in
        // Children.
        _switches.Clear();
        _bindingContext?.Dispose();
        _bindingContext = null;
        DataContextHandler.Dispose();
    }

    /// <summary>
    /// An item the view model has not made gets no switch.
    /// </summary>
    private void AddSwitch(SearchFilterItem? item)
    {
        if (item == null)
            return;

        // IsOn is read once here. Nothing in this view copies later changes of the item's
        // IsChecked into the switch.
        var toggleSwitch = new ToggleSwitch { Header = item.Label, IsOn = item.IsChecked };
        toggleSwitch.Toggled += OnToggled;
        _switches.Add(toggleSwitch, item);
        Children.Add(toggleSwitch);
    }

    private void OnToggled(object sender, RoutedEventArgs e)
    {
        // A sender that is not in the map, as after Dispose clears it, changes nothing.
        if (sender is ToggleSwitch toggleSwitch && _switches.TryGetValue(toggleSwitch, out var item))
        {
            item.IsChecked = toggleSwitch.IsOn;
        }
    }
}
