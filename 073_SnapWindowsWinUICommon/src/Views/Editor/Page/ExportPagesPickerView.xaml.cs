/*
 * Hosts a page-picker wizard page that builds a child PagesPickerView from the view model's
 * PagesPickerViewModel and places it in PagesPickerContainer. A static one-way binding description
 * feeds that view model value into the PagesPickerViewModel property, whose setter swaps the child
 * view. After navigation to the page, a low-priority dispatcher step puts a select-all checkbox
 * into the enclosing SnapDialog's bottom-left slot, bound to the picker view model. Navigation
 * away takes the checkbox out of that slot again. Disposal releases the binding context and the
 * child view.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using System.Linq.Expressions;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;
using SnapDialog = Snap.Windows.WinUI.Common.Views.Common.SnapDialog;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page
{
    public sealed partial class ExportPagesPickerView : WizardPageBase
    {
        #region Classic BindingDescription

        //--------------------------------------------------------------
        private static readonly Core.Common.SimpleOneWayBindingDescription<ExportPagesPickerView, ExportPagesPickerViewModel> BindingDescription;
        private Core.Common.SimpleOneWayBindingContext<ExportPagesPickerView, ExportPagesPickerViewModel> _bindingContext;

        //--------------------------------------------------------------
        static ExportPagesPickerView()
        {
            var bindingDescription = new Core.Common.SimpleOneWayBindingDescription<ExportPagesPickerView, ExportPagesPickerViewModel>();
            // Maps the view model's PagesPickerViewModel onto this view's property of the same
            // name; the context built in InitializeBindings applies it, which runs the setter
            // below.
            bindingDescription.Add(v => v.PagesPickerViewModel, vm => vm.PagesPickerViewModel);

            BindingDescription = bindingDescription;
        }

        #endregion

        /// <summary>
        /// Owned by this page and disposed when replaced or when the page is disposed.
        /// </summary>
        PagesPickerView _pagesPickerView;
        /// <summary>
        /// Created on the first show and reused on later navigations, so its bindings are set up
        /// only once.
        /// </summary>
        CheckBox _selectAllCheckBox;
        public ExportPagesPickerView()
        {
            InitializeComponent();
        }

        public ExportPagesPickerViewModel ViewModel => (ExportPagesPickerViewModel)DataContext;

        /// <summary>
        /// The getter reads straight from the view model, while the setter only rebuilds the child
        /// view and never writes back.
        /// </summary>
        public PagesPickerViewModel PagesPickerViewModel
        {
            get => ViewModel?.PagesPickerViewModel;
            set
            {
                // Removing and disposing the old view first keeps at most one picker view in the
                // container.
                if (_pagesPickerView is not null)
                {
                    PagesPickerContainer.Children.Remove(_pagesPickerView);
                    _pagesPickerView.UnconventionalDispose();
                    _pagesPickerView = null;
                }

                // A null value just leaves the container empty.
                if (value == null)
                {
                    return;
                }

                _pagesPickerView = new PagesPickerView(value);
                PagesPickerContainer.Children.Add(_pagesPickerView);
            }
        }

        protected override void InitializeBindings()
        {
            base.InitializeBindings();

            // Disposes any earlier context so that a repeated call does not keep an older context
            // alive beside the new one.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new(this, ViewModel, BindingDescription, true);
        }

        protected override void UnconventionalDispose(bool disposing)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
                _pagesPickerView?.UnconventionalDispose();
                _pagesPickerView = null;
            }
            base.UnconventionalDispose(disposing);
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Queued at low priority instead of running inline, so it runs after work already
            // queued at higher priority on the dispatcher.
            await DispatcherQueue.RunTaskAsync(ShowSelectAllIfNecessary, DispatcherQueuePriority.Low);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            HideSelectAllIfNecessary();
        }

        void ShowSelectAllIfNecessary()
        {
            // Only pickers that ask for select-all get the checkbox.
            if (!ViewModel!.PagesPickerViewModel.ShowSelectAll)
            {
                return;
            }

            // Without an enclosing SnapDialog there is no slot to place the checkbox in.
            if (this.FindAncestor<SnapDialog>() is not { } snapDialog)
            {
                return;
            }

            if (_selectAllCheckBox == null)
            {
                _selectAllCheckBox = new CheckBox();

                // IsChecked is one-way, so the shown state comes from ShowSelectAllCheckmark, and
                // a click acts only through SelectAllCommand. The paths are resolved from
                // ViewModel as in "PagesPickerViewModel.ShowSelectAllCheckmark".
                var isCheckedBinding = new Binding { Source = ViewModel, Path = new PropertyPath(nameof(ViewModel.PagesPickerViewModel) + "." + nameof(PagesPickerViewModel.ShowSelectAllCheckmark)), Mode = BindingMode.OneWay };
                _selectAllCheckBox.SetBinding(ToggleButton.IsCheckedProperty, isCheckedBinding);

                var commandBinding = new Binding { Source = ViewModel, Path = new PropertyPath(nameof(ViewModel.PagesPickerViewModel) + "." + nameof(PagesPickerViewModel.SelectAllCommand)), Mode = BindingMode.OneWay };
                _selectAllCheckBox.SetBinding(ButtonBase.CommandProperty, commandBinding);

                var textBinding = new Binding { Source = ViewModel, Path = new PropertyPath(nameof(ViewModel.PagesPickerViewModel) + "." + nameof(PagesPickerViewModel.SelectAllText)), Mode = BindingMode.OneWay };
                _selectAllCheckBox.SetBinding(ContentControl.ContentProperty, textBinding);
            }

            // Assigned on every show so the checkbox returns after HideSelectAllIfNecessary
            // cleared the slot.
            snapDialog.BottomLeftContent = _selectAllCheckBox;
        }

        void HideSelectAllIfNecessary()
        {
            if (_selectAllCheckBox != null)
            {
                if (this.FindAncestor<SnapDialog>() is not { } snapDialog)
                {
                    return;
                }

                // Clears the slot only if it still holds this checkbox, so content another page
                // put there is left alone.
                if (snapDialog.BottomLeftContent == _selectAllCheckBox)
                {
                    snapDialog.BottomLeftContent = null;
                }
            }
        }
    }
}
