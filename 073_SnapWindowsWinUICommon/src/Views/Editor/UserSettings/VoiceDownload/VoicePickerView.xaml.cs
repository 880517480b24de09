/*
 * A WinUI page that shows a list of text-to-speech voices and a separate list of search results,
 * and shows one or the other depending on the view model's IsSearching flag. Both lists send their
 * selection, container-recycling and resize events to the shared helpers VoicePickerCommonImpl and
 * VoicePickerLayout. A one-way binding pushes the view model's Value into SelectedVoice, and that
 * setter moves the check mark in both lists. InitializeBindings rebuilds the binding and the
 * view-model subscription each time it runs, and Dispose removes the constructor's handlers and
 * that subscription.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Tts;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload;

public sealed partial class VoicePickerView : ParentEditorPage
{
  /// <summary>
  /// Shared by all instances: maps the view model's Value to SelectedVoice and its
  /// SubEditorViewModel to the page's property of the same name.
  /// </summary>
  private static readonly SimpleOneWayBindingDescription<VoicePickerView, VoicePickerViewModel>
    BindingDescription =
      new SimpleOneWayBindingDescription<VoicePickerView, VoicePickerViewModel>
      {
        { v => v.SelectedVoice, vm => vm.Value },
        { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel },
      };

  /// <summary>
  /// Rebuilt on every InitializeBindings call and disposed first, so a replaced view model no
  /// longer pushes values into this page.
  /// </summary>
  private SimpleOneWayBindingContext<VoicePickerView, VoicePickerViewModel> _bindingContext;

  // Used to deselect the currently selected item when a new item is selected
  private TtsVoiceInfo _selectedVoice;

  // Viewmodel subscription tracking
  private VoicePickerViewModel _subscribedViewModel;

  public VoicePickerView()
  {
    InitializeComponent();

    // The handlers are attached after InitializeComponent because the lists it creates do not
    // exist before that call.
    VoicePickerList.SelectionChanged += OnSelectionChanged;
    VoicePickerList.ContainerContentChanging += OnContainerContentChanging;
    VoicePickerList.SizeChanged += OnVoiceListSizeChanged;

    VoiceSearchResultsList.SelectionChanged += OnSearchResultSelectionChanged;
    VoiceSearchResultsList.ContainerContentChanging += OnSearchResultContainerContentChanging;
    VoiceSearchResultsList.SizeChanged += OnSearchResultListSizeChanged;


    // Delete always acts on VoicePickerList, whichever list raised the command.
    DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
  }

  public new VoicePickerViewModel ViewModel => (VoicePickerViewModel)DataContext;
  public IMvxCommand DeleteCommand { get; }


  public TtsVoiceInfo SelectedVoice
  {
    get => _selectedVoice;
    set
    {
      // The old voice's check is hidden before the field is overwritten, because afterwards that
      // voice can no longer be found. Both lists are updated because either may hold a container
      // for it.
      VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoicePickerList, false);
      VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoiceSearchResultsList, false);
      _selectedVoice = value;
      VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoicePickerList, true);
      VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoiceSearchResultsList, true);
    }
  }
  protected override void InitializeBindings()
  {
    // Disposing the old context first stops the previous view model from writing into this page.
    _bindingContext?.Dispose();
    _bindingContext = null;

    // Unsubscribe from previous viewmodel property changes
    if (_subscribedViewModel is not null)
    {
      _subscribedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
      _subscribedViewModel = null;
    }

    _subscribedViewModel = ViewModel;
    if (_subscribedViewModel is not null)
    {
      _subscribedViewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    _bindingContext = new SimpleOneWayBindingContext<VoicePickerView, VoicePickerViewModel>(this, ViewModel, BindingDescription, true);

    // Called here so both lists match IsSearching when the page is first bound, not only after the
    // property next changes.
    if (_subscribedViewModel is not null)
    {
      UpdateSearchVisibility();
    }

    base.InitializeBindings();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      VoicePickerList.SelectionChanged -= OnSelectionChanged;
      VoicePickerList.ContainerContentChanging -= OnContainerContentChanging;
      VoicePickerList.SizeChanged -= OnVoiceListSizeChanged;

      VoicePickerCommonImpl.UnhookDeletableListViewItemEvents(VoicePickerList);

      VoiceSearchResultsList.SelectionChanged -= OnSearchResultSelectionChanged;
      VoiceSearchResultsList.ContainerContentChanging -= OnSearchResultContainerContentChanging;
      VoiceSearchResultsList.SizeChanged -= OnSearchResultListSizeChanged;

      VoicePickerCommonImpl.UnhookDeletableListViewItemEvents(VoiceSearchResultsList);

      if (_subscribedViewModel is not null)
      {
        _subscribedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        _subscribedViewModel = null;
      }
      _bindingContext?.Dispose();
      _bindingContext = null;
    }

    base.Dispose(disposing);
  }

  /// <summary>
  /// Sub-editors whose view model is a VoicePickerViewModel are shown with SubVoicePickerView. All
  /// other view models use the base mapping.
  /// </summary>
  protected override Type GetViewTypeFromViewModel(IMvxViewModel viewModel) =>
    viewModel is VoicePickerViewModel ? typeof(SubVoicePickerView) : base.GetViewTypeFromViewModel(viewModel);

  private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Only IsSearching is handled here. The other bound properties reach the page through the
    // binding context.
    if (e.PropertyName == nameof(VoicePickerViewModel.IsSearching))
    {
      UpdateSearchVisibility();
    }
  }

  private void UpdateSearchVisibility()
  {
    // Exactly one of the two lists is visible at any time.
    VoicePickerList.Visibility = ViewModel.IsSearching ? Visibility.Collapsed : Visibility.Visible;
    VoiceSearchResultsList.Visibility = ViewModel.IsSearching ? Visibility.Visible : Visibility.Collapsed;
    // Widths are reapplied for both lists from their current ActualWidth right after the swap,
    // without waiting for a SizeChanged event.
    SetResponsiveItemWidth(VoicePickerList, VoicePickerList.ActualWidth);
    SetResponsiveItemWidth(VoiceSearchResultsList, VoiceSearchResultsList.ActualWidth);
  }

  private void OnSearchTextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs e)
  {
    // Each text change is sent straight to the view model.
    ViewModel.SearchText = sender.Text;
  }

  private void OnSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
  {
    VoicePickerCommonImpl.OnSelectionChanged(sender, e, VoicePickerList, ViewModel);
  }

  private void OnSearchResultSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
  {
    VoicePickerCommonImpl.OnSelectionChanged(sender, e, VoiceSearchResultsList, ViewModel);
  }

  private void OnContainerContentChanging(Microsoft.UI.Xaml.Controls.ListViewBase sender, Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
  {
    // The current SelectedVoice is passed in so that a recycled container shows the check only for
    // the selected voice.
    VoicePickerCommonImpl.OnContainerContentChanging(sender, args, SelectedVoice);
  }

  private void OnSearchResultContainerContentChanging(Microsoft.UI.Xaml.Controls.ListViewBase sender, Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
  {
    VoicePickerCommonImpl.OnContainerContentChanging(sender, args, SelectedVoice);
  }
  
  private void OnDeleteClicked(DeletableListViewItemContent content)
  {
    VoicePickerCommonImpl.OnDeleteClicked(VoicePickerList, content);
  }

  private void OnVoiceListSizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
  {
    // Uses the new width from the event arguments to size the items.
    SetResponsiveItemWidth(VoicePickerList, e.NewSize.Width);
  }

  private void OnSearchResultListSizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
  {
    SetResponsiveItemWidth(VoiceSearchResultsList, e.NewSize.Width);
  }

  /// <summary>
  /// Kept as a single entry point so both the resize handlers and UpdateSearchVisibility size items
  /// the same way.
  /// </summary>
  private static void SetResponsiveItemWidth(Microsoft.UI.Xaml.Controls.ListView listView, double availableWidth)
  {
    VoicePickerLayout.SetResponsiveItemWidth(listView, availableWidth);
  }
}
