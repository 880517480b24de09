/*
 * A WinUI user control that shows the settings panel for whichever editor view model its own view
 * model currently holds. The DataContextHandler calls HandleNewDataContext when the data context
 * changes. That call rebuilds a one-way binding which feeds the view model's EditorViewModel into
 * this view's EditorViewModel setter. The setter tears down any panel already shown, then
 * navigates the frame to a view type resolved from the new value. Dispose releases the binding,
 * the hosted panel and the handler.
 */
using System;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Windows.WinUI.Common.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings
{
    public sealed partial class UserSettingsPanelView : UserControl, IDisposable, IDataContextHandlerOwner
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<UserSettingsPanelView, UserSettingsPanelViewModel> BindingDescription;

        /// <summary>
        /// Set only when the page in the frame implements IDisposable; otherwise stays null and
        /// that page is never disposed here.
        /// </summary>
        private IDisposable _activeCategoryView;

        private SimpleOneWayBindingContext<UserSettingsPanelView, UserSettingsPanelViewModel> _bindingContext;

        public UserSettingsPanelView(UserSettingsPanelViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContextHandler = new DataContextHandler(this, viewModel);
        }

        /// <summary>
        /// Casts base.DataContext, so it is null before a data context exists and throws if the
        /// context is another type.
        /// </summary>
        public UserSettingsPanelViewModel ViewModel => (UserSettingsPanelViewModel)base.DataContext;

        public IEditorViewModel EditorViewModel
        {
            get
            {
                // The getter reads through the view model and never returns the value last
                // assigned to the setter.
                return this.ViewModel.EditorViewModel;
            }
            set
            {
                // If we have an existing view, dispose of it.
                if (_activeCategoryView != null)
                {
                    // The frame is emptied before disposal so it never keeps showing a disposed
                    // page.
                    this.UserSettingsContainerFrame.Content = null;
                    _activeCategoryView.Dispose();
                    _activeCategoryView = null;
                }

                // If a new editor was supplied, load it's panel view.
                if (value != null)
                {
                    // When no view type is found, the frame is simply left empty.
                    var viewType = PanelLoadingViewHelper.GetViewTypeFromViewModel(value);

                    if (viewType != null)
                    {
                        UserSettingsContainerFrame.Navigate(
                            viewType,
                            value,
                            new SuppressNavigationTransitionInfo()
                        );
                        _activeCategoryView = this.UserSettingsContainerFrame.Content as IDisposable;
                    }
                }
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // Disposing the previous context first stops the old view model from still driving
            // this view.
            _bindingContext?.Dispose();
            _bindingContext = null;

            // Setup any bindings that apply to this view model.
            _bindingContext = new SimpleOneWayBindingContext<UserSettingsPanelView, UserSettingsPanelViewModel>(
                this,
                this.ViewModel,
                UserSettingsPanelView.BindingDescription,
                true
            );
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The view was disposed of, remove all binding handles to the view model.
                _bindingContext?.Dispose();
                _bindingContext = null;

                // Uses the same order as the setter: detach the content from the frame, then
                // dispose the panel.
                UserSettingsContainerFrame.Content = null;
                _activeCategoryView?.Dispose();
                _activeCategoryView = null;
                DataContextHandler?.Dispose();
            }
        }

        static UserSettingsPanelView()
        {
            var bindingDescription = new SimpleOneWayBindingDescription<UserSettingsPanelView, UserSettingsPanelViewModel>();
            // For example, when the view model's EditorViewModel changes, the binding assigns it
            // here, which swaps the panel in the frame.
            bindingDescription.Add(view => view.EditorViewModel, vm => vm.EditorViewModel);
            BindingDescription = bindingDescription;
        }
    }
}
