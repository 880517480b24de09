/*
 * A wizard page for choosing a voice. The view model's selected voice reaches this view through a
 * one-way binding, and the view marks it by showing a highlight on that voice's list container.
 * Search text and license filter choices are passed to the view model, and clicking a voice runs
 * that voice's select command. Event handlers are attached in the constructor and detached in
 * UnconventionalDispose, which also disposes the binding context and the three selection groups.
 * On load, the view focuses the list, restores saved search text, sizes the radio buttons and
 * scrolls the selection into view.
 */
#nullable enable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardVoiceView
{
    /// <summary>
    /// The default of 60 matches the floor in CalculateRadioButtonWidth, and the setter is private,
    /// so only the load-time measurement changes the value.
    /// </summary>
    public static DependencyProperty RadioButtonWidthProperty =
        DependencyPropertyHelper.CreateDependencyProperty<NewUserWizardVoiceView>(nameof(RadioButtonWidth), 60.0, null);

    /// <summary>
    /// The binding pushes the view model's SelectedVoice into this view's SelectedVoice setter, and
    /// that setter is what moves the highlight.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<NewUserWizardVoiceView, NewUserWizardVoiceViewModel> BindingDescription = new()
    {
        {
            v => v.SelectedVoice,
            vm => vm.SelectedVoice
        }
    };

    private SimpleOneWayBindingContext<NewUserWizardVoiceView, NewUserWizardVoiceViewModel>? _bindingContext;
    private NewUserWizardVoiceItem? _selectedVoice;

    public NewUserWizardVoiceView()
    {
        InitializeComponent();

        LicenseListView.SelectionChanged += OnLicenseSelectionChanged;
        VoicePickerList.ItemClick += OnVoiceListViewItemClick;
        VoicePickerList.ContainerContentChanging += OnVoiceContainerContentChanging;
    }

    public NewUserWizardVoiceViewModel? ViewModel
        => (NewUserWizardVoiceViewModel?)DataContext;

    public NewUserWizardVoiceItem? SelectedVoice
    {
        get => _selectedVoice;
        set
        {
            // The old container is collapsed before the field changes. Containers that are
            // realized later get their highlight from OnVoiceContainerContentChanging.
            NewUserWizardView.SetHighlightVisibility(VoicePickerList.ContainerFromItem(_selectedVoice), Visibility.Collapsed);
            _selectedVoice = value;
            NewUserWizardView.SetHighlightVisibility(VoicePickerList.ContainerFromItem(_selectedVoice), Visibility.Visible);
        }
    }

    public double RadioButtonWidth
    {
        get => (double)GetValue(RadioButtonWidthProperty);
        private set => SetValue(RadioButtonWidthProperty, value);
    }

    protected override void OnLoaded(object sender, RoutedEventArgs e)
    {
        base.OnLoaded(sender, e);

        if (VoicePickerList.Items is not null and { Count: > 0 })
        {
            VoicePickerList.SafeFocus(FocusState.Programmatic);
        }

        var restoredSearchText = ViewModel?.VoiceSelectionViewModel?.SearchText;
        // Text is assigned only when the saved text is non-empty and differs from the box, which
        // skips a redundant assignment.
        if (!string.IsNullOrEmpty(restoredSearchText) && SearchBox.Text != restoredSearchText)
        {
            SearchBox.Text = restoredSearchText;
        }

        // The width is measured here because ActualWidth reflects layout. For items 48, 72 and 55
        // wide, the result is 72; if every item is 60 or narrower, it stays 60.
        RadioButtonWidth = CalculateRadioButtonWidth();

        if (_selectedVoice is not null)
        {
            VoicePickerList.ScrollIntoView(_selectedVoice);
        }
    }

    protected override void InitializeBindings()
    {
        // Any earlier context is disposed first, so calling this again does not leave a second
        // binding attached.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<NewUserWizardVoiceView, NewUserWizardVoiceViewModel>(
            this, ViewModel, BindingDescription, true);
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            LicenseListView.SelectionChanged -= OnLicenseSelectionChanged;
            VoicePickerList.ItemClick -= OnVoiceListViewItemClick;
            VoicePickerList.ContainerContentChanging -= OnVoiceContainerContentChanging;
            _bindingContext?.Dispose();
            _bindingContext = null;
            AllSelectionGroup?.UnconventionalDispose();
            AllSelectionGroup = null;
            GenderSelectionGroup?.UnconventionalDispose();
            GenderSelectionGroup = null;
            AgeSelectionGroup?.UnconventionalDispose();
            AgeSelectionGroup = null;
        }

        base.UnconventionalDispose(disposing);
    }

    private void OnSearchTextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs e)
    {
        ViewModel!.VoiceSelectionViewModel!.SearchText = sender.Text;
    }

    private void OnLicenseSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (LicenseListView.SelectedItem is EnumItem<VoiceLicenseFilter> filter)
        {
            ViewModel!.LicenseFilter = filter;
        }

        // Resetting to -1 lets the same filter be chosen again. That reset raises SelectionChanged
        // once more, but SelectedItem is then null, so the filter is left as it is.
        LicenseListView.SelectedIndex = -1;
    }

    private void OnVoiceListViewItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not NewUserWizardVoiceItem voice)
        {
            return;
        }

        // Checking CanExecute first means a click on a voice that cannot be selected does nothing.
        if (voice.SelectCommand.CanExecute())
        {
            voice.SelectCommand.Execute();
        }
    }

    private void OnVoiceContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        if (args.Item is not NewUserWizardVoiceItem voice)
        {
            return;
        }

        // Containers are recycled, so the highlight is recomputed from the view model each time a
        // container gets new content. Without this, a reused container could keep another voice's
        // highlight.
        NewUserWizardView.SetHighlightVisibility(
            args.ItemContainer as ListViewItem,
            voice.Equals(ViewModel!.SelectedVoice) ? Visibility.Visible : Visibility.Collapsed);
    }

    /// <summary>
    /// Returns the largest ActualWidth among the items of the All, Gender and Age groups, never
    /// less than 60.
    /// </summary>
    private double CalculateRadioButtonWidth()
    {
        var max = 60.0;

        var items = Enumerable
            .Concat(AllSelectionGroup.GetChildren<ListViewItem>(),
                GenderSelectionGroup.GetChildren<ListViewItem>())
            .Concat(AgeSelectionGroup.GetChildren<ListViewItem>());

        foreach (var item in items)
        {
            if (item.ActualWidth > max)
            {
                max = item.ActualWidth;
            }
        }

        return max;
    }
}
