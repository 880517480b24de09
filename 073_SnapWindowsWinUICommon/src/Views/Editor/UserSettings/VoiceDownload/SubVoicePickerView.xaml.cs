/*
 * Shows a voice picker page with two lists, the full voice list and the search results, and only
 * one of them is visible at a time depending on the view model's IsSearching flag. A shared
 * binding description copies the view model's Value into SelectedVoice. The SelectedVoice setter
 * then moves the check mark in both lists. Selection, container and delete events from either list
 * are passed to VoicePickerCommonImpl, and width changes go to VoicePickerLayout.
 * InitializeBindings rebuilds the binding and the PropertyChanged subscription each time it runs,
 * and Dispose unhooks all of them.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Windows.WinUI.Common.Views.Common;
using System.ComponentModel;
using System.Windows.Input;
using Briteza.Tts;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.VoiceDownload
{
    public sealed partial class SubVoicePickerView : EditorPage
    {
        /// <summary>
        /// Static, so every instance of the page shares it. It pairs the view's SelectedVoice with
        /// the view model's Value.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SubVoicePickerView, VoicePickerViewModel>
            BindingDescription = new SimpleOneWayBindingDescription<SubVoicePickerView, VoicePickerViewModel>()
                .Add(v => v.SelectedVoice, vm => vm.Value);

        /// <summary>
        /// Created anew on each InitializeBindings call and disposed both there and in Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<SubVoicePickerView, VoicePickerViewModel> _bindingContext = null;

        private TtsVoiceInfo _selectedVoice = null;

        /// <summary>
        /// Holds the exact view model instance the PropertyChanged handler was attached to. This
        /// lets the handler be removed from that instance after DataContext has changed, since
        /// unsubscribing through ViewModel would target the new object.
        /// </summary>
        private VoicePickerViewModel _subscribedViewModel;

        public SubVoicePickerView()
        {
            InitializeComponent();
            VoicePickerList.SelectionChanged += OnSelectionChanged;
            VoicePickerList.ContainerContentChanging += OnContainerContentChanging;
            VoicePickerList.SizeChanged += OnVoiceListSizeChanged;

            VoiceSearchResultsList.SelectionChanged += OnSearchResultSelectionChanged;
            VoiceSearchResultsList.ContainerContentChanging += OnSearchResultContainerContentChanging;
            VoiceSearchResultsList.SizeChanged += OnSearchResultListSizeChanged;
            // The command receives the list item's content and forwards it to OnDeleteClicked.
            DeleteCommand = new MvxCommand<DeletableListViewItemContent>(OnDeleteClicked);
        }

        public VoicePickerViewModel ViewModel => (VoicePickerViewModel)DataContext;

        public ICommand DeleteCommand { get; }

        public TtsVoiceInfo SelectedVoice
        {
            get => _selectedVoice;
            set
            {
                // The check is cleared on the old voice in both lists before the field changes,
                // and the new voice is then checked in both. That way at most one voice is
                // checked, and switching between the lists shows the same voice already marked.
                VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoicePickerList, false);
                VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoiceSearchResultsList, false);
                _selectedVoice = value;
                VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoicePickerList, true);
                VoicePickerCommonImpl.SetCheckVisibility(_selectedVoice, VoiceSearchResultsList, true);
            }
        }

        protected override void InitializeBindings()
        {
            // Old bindings and handlers are removed first so that repeated calls never stack
            // duplicate subscriptions.
            _bindingContext?.Dispose();
            _bindingContext = null;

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

            // Created only after the PropertyChanged subscription exists, so Value and IsSearching
            // changes are both observed from the start.
            _bindingContext = new SimpleOneWayBindingContext<SubVoicePickerView, VoicePickerViewModel>(
                this, ViewModel, BindingDescription, updateImmediately: true);
            // UpdateSearchVisibility reads ViewModel.IsSearching, so it runs only when a view
            // model is present.
            if (_subscribedViewModel is not null)
            {
                UpdateSearchVisibility();
            }
            base.InitializeBindings();
        }

        #region protected

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                VoicePickerList.SelectionChanged -= OnSelectionChanged;
                VoicePickerList.ContainerContentChanging -= OnContainerContentChanging;
                VoicePickerList.SizeChanged -= OnVoiceListSizeChanged;
                // Removes the handlers the common helper attached to the list items, for each
                // list.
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

        #endregion

        #region private
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VoicePickerCommonImpl.OnSelectionChanged(sender, e, VoicePickerList, ViewModel);
        }

        private void OnSearchResultSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VoicePickerCommonImpl.OnSelectionChanged(sender, e, VoiceSearchResultsList, ViewModel);
        }

        private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            VoicePickerCommonImpl.OnContainerContentChanging(sender, args, SelectedVoice);
        }

        private void OnSearchResultContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            VoicePickerCommonImpl.OnContainerContentChanging(sender, args, SelectedVoice);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsSearching changes affect which list is shown; all other properties are
            // ignored here.
            if (e.PropertyName == nameof(VoicePickerViewModel.IsSearching))
            {
                UpdateSearchVisibility();
            }
        }

        private void UpdateSearchVisibility()
        {
            // Each list is set opposite to the other: when searching, the full list collapses and
            // the results list shows; otherwise the reverse.
            VoicePickerList.Visibility = ViewModel.IsSearching ? Visibility.Collapsed : Visibility.Visible;
            VoiceSearchResultsList.Visibility = ViewModel.IsSearching ? Visibility.Visible : Visibility.Collapsed;

            // Both lists get their item widths recomputed from their current ActualWidth after the
            // visibility switch.
            SetResponsiveItemWidth(VoicePickerList, VoicePickerList.ActualWidth);
            SetResponsiveItemWidth(VoiceSearchResultsList, VoiceSearchResultsList.ActualWidth);
        }

        private void OnSearchTextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            // Passes the box's text straight to the view model, which decides what the search
            // does.
            ViewModel.SearchText = sender.Text;
        }

        private void OnDeleteClicked(DeletableListViewItemContent voiceInfo)
        {
            // Deletion is always handled against VoicePickerList, whichever list raised the
            // command.
            VoicePickerCommonImpl.OnDeleteClicked(VoicePickerList, voiceInfo);
        }

        private void OnVoiceListSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the new width from the event arguments rather than reading ActualWidth.
            SetResponsiveItemWidth(VoicePickerList, e.NewSize.Width);
        }

        private void OnSearchResultListSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetResponsiveItemWidth(VoiceSearchResultsList, e.NewSize.Width);
        }

        /// <summary>
        /// Both lists and both visibility paths share this one width rule.
        /// </summary>
        private static void SetResponsiveItemWidth(ListView listView, double availableWidth)
        {
            VoicePickerLayout.SetResponsiveItemWidth(listView, availableWidth);
        }
        #endregion

    }
}
