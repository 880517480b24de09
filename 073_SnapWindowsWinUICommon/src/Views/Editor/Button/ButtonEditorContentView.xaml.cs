/*
 * Hosts the button editor's content panel. A one-way binding context copies the view model's
 * content-type editor and sub-editor view models onto this view, and setting the content-type
 * editor swaps in a matching child view inside ContentTypeEditorContainer. Picking a tagged list
 * item asks the view model to open that sub-editor, then clears the selection so the same item can
 * be picked again. Dispose unhooks the list handler and releases the binding context and the
 * loaded child view.
 */
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Base;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button
{
    public sealed partial class ButtonEditorContentView
    {
        /// <summary>
        /// Each entry pairs a view property with the view model property whose value is pushed into
        /// it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorContentView, ButtonEditorContentViewModel> ViewModelBindingDescription
            = new SimpleOneWayBindingDescription<ButtonEditorContentView, ButtonEditorContentViewModel>
            {
                { v => v.ContentTypeEditorViewModel, vm => vm.ContentTypeEditorViewModel },
                { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel }
            };

        private UserControl _contentTypeEditorView;
        private BaseButtonEditorViewModel _contentTypeEditorViewModel;
        private SimpleOneWayBindingContext<ButtonEditorContentView, ButtonEditorContentViewModel> _viewModelBindingContext;

        public ButtonEditorContentView()
        {
            this.InitializeComponent();
            MainListView.SelectionChanged += ListViewSelectionChanged;
        }

        /// <summary>
        /// The cast is direct, so a DataContext of another type throws instead of yielding null.
        /// </summary>
        public ButtonEditorContentViewModel ViewModel => (ButtonEditorContentViewModel)DataContext;


        public BaseButtonEditorViewModel ContentTypeEditorViewModel
        {
            get => _contentTypeEditorViewModel;
            set
            {
                _contentTypeEditorViewModel = value;

                // The returned view is kept so Dispose can release whichever child view is
                // current.
                _contentTypeEditorView = PanelLoadingViewHelper
                    .ChangeEditorViewBasedOnViewModel(
                        _contentTypeEditorViewModel,
                        ContentTypeEditorContainer);
            }
        }

        protected override System.Type GetViewTypeFromViewModel(IMvxViewModel viewModel)
        {
            if (viewModel is ICommandParametersEditorViewModel commandParametersEditorViewModel)
            {
                // Command parameter editors are matched to a view by ActualViewModelType rather
                // than by their own type; all other view models use the base lookup.
                return PanelLoadingViewHelper.GetViewTypeFromViewModelType(commandParametersEditorViewModel.ActualViewModelType);
            }

            return base.GetViewTypeFromViewModel(viewModel);
        }

        protected override void InitializeBindings()
        {
            // Disposing any earlier context first keeps repeated initialization from leaving two
            // contexts pushing values into this view.
            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;

            _viewModelBindingContext = new SimpleOneWayBindingContext<ButtonEditorContentView, ButtonEditorContentViewModel>(
                this, ViewModel, ViewModelBindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                MainListView.SelectionChanged -= ListViewSelectionChanged;
                _viewModelBindingContext?.Dispose();
                _viewModelBindingContext = null;
                _contentTypeEditorView?.DisposeIfDisposable();
                _contentTypeEditorView = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts; an empty addition, such as the one caused by the
            // deselection below, returns early.
            if (e.AddedItems?.FirstOrDefault() is not ListViewItem selectedItem)
            {
                return;
            }

            if (selectedItem.Tag != null)
            {
                // Tag must hold a ButtonEditorContentSubEditorType, or the unboxing cast throws;
                // untagged items are only deselected.
                ViewModel.ShowSubEditor((ButtonEditorContentSubEditorType)selectedItem.Tag);
            }

            selectedItem.IsSelected = false;
        }
    }
}
