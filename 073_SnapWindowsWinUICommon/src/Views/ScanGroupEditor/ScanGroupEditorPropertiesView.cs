/*
 * Shows the properties of scan groups in WinUI. It hosts a grid of groups and sends a clicked
 * group to the view model's SelectGroup. It marks the current group by showing an ellipse named
 * "HighlightElement" inside that group's container. A static binding description copies the view
 * model's CurrentGroup, AudioCueViewModel and ColorPickerViewModel into this view's properties,
 * using a one-way binding context that HandleNewDataContext rebuilds. Dispose unhooks the grid
 * events and disposes the binding context and the data context handler.
 */
using System;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Views.Common;
using Button = Microsoft.UI.Xaml.Controls.Button;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor {
    public sealed partial class ScanGroupEditorPropertiesView : IDisposable, IDataContextHandlerOwner {
        /// <summary>
        /// The two grid events subscribed here are removed again in Dispose.
        /// </summary>
        public ScanGroupEditorPropertiesView(ScanGroupEditorPropertiesViewModel viewModel) {
            InitializeComponent();
            GroupGridView.ItemClick += OnGroupClicked;
            GroupGridView.ContainerContentChanging += GroupGridViewOnContainerContentChanging;
            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        /// <summary>
        /// This is a direct cast of DataContext, so a data context of any other type throws
        /// InvalidCastException.
        /// </summary>
        public ScanGroupEditorPropertiesViewModel ViewModel => (ScanGroupEditorPropertiesViewModel)DataContext;

#pragma warning disable CA1721 // Property names should not match get methods
        public ScanGroup? CurrentGroup {
            get => _currentGroup;
            set {
                // The old group's ring is cleared before the field changes, because the container
                // lookup needs the previous item; if no container exists, HighlightItem does
                // nothing.
                if (_currentGroup is not null) {
                    HighlightItem(GroupGridView.ContainerFromItem(_currentGroup), false);
                }
                _currentGroup = value;
                if (_currentGroup is null) {
                    return;
                }
                // A group whose container is not realized is scrolled to by the next container
                // change.
                var container = GroupGridView.ContainerFromItem(_currentGroup);
                // For example, if the grid has not yet realized the new group's container,
                // container is null and the flag becomes true. HighlightItem then does nothing
                // until GroupGridViewOnContainerContentChanging finds the container.
                _scrollToCurrentGroup = container is null;
                HighlightItem(container, true);
            }
        }
#pragma warning restore CA1721 // Property names should not match get methods

        public TextOrSoundViewModel AudioCueViewModel {
            // The getter reads straight from the view model, while the setter only rebuilds the
            // hosted child view when the binding pushes a value.
            get => ViewModel.AudioCueViewModel;
            set {
                // The old child view is removed and disposed before a new one is added, so the
                // panel holds at most one audio cue view.
                if (_audioCueView is not null) {
                    AudioCueRecordingViewContainer.Children.Remove(_audioCueView);
                    _audioCueView?.Dispose();
                    _audioCueView = null;
                }
                // A null view model leaves the panel empty.
                if (value is null) {
                    return;
                }
                _audioCueView = new TextOrSoundView(value);
                AudioCueRecordingViewContainer.Children.Add(_audioCueView);
            }
        }
        public ScanGroupEditorColorPickerViewModel ColorPickerViewModel {
            get => ViewModel.ColorPickerViewModel;
            set {
                // This follows the same replace-and-dispose pattern as AudioCueViewModel, for the
                // color picker flyout panel.
                if (_colorPickerView is not null) {
                    ColorPickerFlyoutContainer.Children.Remove(_colorPickerView);
                    _colorPickerView?.Dispose();
                    _colorPickerView = null;
                }
                if (value is null) {
                    return;
                }
                _colorPickerView = new ScanGroupEditorColorPickerView(value);
                ColorPickerFlyoutContainer.Children.Add(_colorPickerView);
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext() {
            // The previous binding is disposed first so the old view model stops pushing into this
            // view; updateImmediately copies the current values at once.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<ScanGroupEditorPropertiesView, ScanGroupEditorPropertiesViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            // Only the managed cleanup is done here, so a call with false does nothing.
            if (!disposing) {
                return;
            }

            GroupGridView.ItemClick -= OnGroupClicked;
            GroupGridView.ContainerContentChanging -= GroupGridViewOnContainerContentChanging;

            _bindingContext?.Dispose();
            _bindingContext = null;
            DataContextHandler?.Dispose();
        }

        private void OnGroupClicked(object sender, ItemClickEventArgs e) {
            // Clicks on items that are not a ScanGroup are ignored; the highlight changes only
            // when the bound CurrentGroup changes.
            if (e.ClickedItem is not ScanGroup group) {
                return;
            }
            ViewModel.SelectGroup(group);
        }

        private static void HighlightItem(DependencyObject? parent, bool highlight) {
            // A null container, a missing element, or an element that is not an Ellipse is left
            // untouched.
            if (parent?.FindChild("HighlightElement") is Microsoft.UI.Xaml.Shapes.Ellipse ellipse) {
                ellipse.Visibility = highlight
                    ? Microsoft.UI.Xaml.Visibility.Visible
                    : Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Containers are created and recycled lazily, so ContainerFromItem returns null until the
        /// current group's container exists. Container changes scroll to the current group only until
        /// its container is realized, so the user can then scroll away, and re-highlight it so the
        /// ring appears once its container is realized.
        /// </summary>
        private void GroupGridViewOnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args) {
            // Recycled containers and containers holding another item have their ring hidden,
            // because a reused container may have shown the current group before.
            HighlightItem(args.ItemContainer, !args.InRecycleQueue && _currentGroup is not null && Equals(args.Item, _currentGroup));
            if (_currentGroup is null) {
                return;
            }
            if (_scrollToCurrentGroup) {
                GroupGridView.ScrollIntoView(_currentGroup);
            }
            // Once the current group's container exists, the flag clears, so later container
            // changes no longer pull the grid back to it.
            var container = GroupGridView.ContainerFromItem(_currentGroup);
            if (container is not null) {
                _scrollToCurrentGroup = false;
            }
            HighlightItem(container, true);
        }

        private ScanGroup? _currentGroup;
        /// <summary>
        /// True while the current group has no realized container.
        /// </summary>
        private bool _scrollToCurrentGroup;
        private ScanGroupEditorColorPickerView? _colorPickerView;
        private TextOrSoundView? _audioCueView;
        private SimpleOneWayBindingContext<ScanGroupEditorPropertiesView, ScanGroupEditorPropertiesViewModel>? _bindingContext;
        private static readonly SimpleOneWayBindingDescription<ScanGroupEditorPropertiesView, ScanGroupEditorPropertiesViewModel> BindingDescription;

        /// <summary>
        /// Builds the binding description once for all instances; each entry pairs a view property
        /// with the view model property it mirrors.
        /// </summary>
        static ScanGroupEditorPropertiesView() {
            var desc = new SimpleOneWayBindingDescription<ScanGroupEditorPropertiesView, ScanGroupEditorPropertiesViewModel>();
            desc.Add(v => v.CurrentGroup, vm => vm.CurrentGroup);
            desc.Add(v => v.AudioCueViewModel, vm => vm.AudioCueViewModel);
            desc.Add(v => v.ColorPickerViewModel, vm => vm.ColorPickerViewModel);
            BindingDescription = desc;
        }
    }
}
