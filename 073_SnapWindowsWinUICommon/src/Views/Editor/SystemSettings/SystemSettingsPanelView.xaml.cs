/*
 * Hosts a system settings panel whose frame shows a category view chosen from the editor view
 * model. A one-way binding, rebuilt in HandleNewDataContext, pairs this view's EditorViewModel
 * with the view model's. The setter tears down the previous category view before navigating to the
 * view type resolved for the new value. Dispose releases the binding, the hosted view and the data
 * context handler.
 */
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.SystemSettings
{
    public sealed partial class SystemSettingsPanelView : IDisposable, IDataContextHandlerOwner
    {
        /// <summary>
        /// Each entry pairs a view property with the view model property it mirrors; here only
        /// EditorViewModel.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SystemSettingsPanelView, SystemSettingsPanelViewModel> ViewModelBindingDescription = new()
        {
            {v => v.EditorViewModel, vm => vm.EditorViewModel}
        };

        /// <summary>
        /// Page in the frame, kept only when it implements IDisposable so the setter and Dispose
        /// can release it.
        /// </summary>
        private IDisposable _activeCategoryView;

        private SimpleOneWayBindingContext<SystemSettingsPanelView, SystemSettingsPanelViewModel> _viewModelBindingContext;

        public SystemSettingsPanelView(SystemSettingsPanelViewModel viewModel)
        {
            InitializeComponent();

            DataContextHandler = new DataContextHandler(this, viewModel);
        }

        public SystemSettingsPanelViewModel ViewModel => (SystemSettingsPanelViewModel)DataContext;

        public Core.ViewModels.Editor.IEditorViewModel EditorViewModel
        {
            // The getter reads the view model, while the setter only swaps the hosted view and
            // stores nothing.
            get => ViewModel.EditorViewModel;
            set
            {
                if (_activeCategoryView is not null)
                {
                    // Content is detached before disposal so the frame never holds a disposed
                    // page.
                    SystemSettingsContainerFrame.Content = null;

                    _activeCategoryView.Dispose();
                    _activeCategoryView = null;
                }

                if (value is not null)
                {
                    var viewType = PanelLoadingViewHelper.GetViewTypeFromViewModel(value);
                    // With no matching view type the frame stays empty.
                    if (viewType is not null)
                    {
                        SystemSettingsContainerFrame.Navigate(viewType, value, new Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo());

                        _activeCategoryView = SystemSettingsContainerFrame.Content as IDisposable;
                    }
                }
            }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            // The old context is disposed first so the previous view model stops feeding this
            // view.
            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;
            _viewModelBindingContext = new SimpleOneWayBindingContext<SystemSettingsPanelView, SystemSettingsPanelViewModel>(this, ViewModel, ViewModelBindingDescription, true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _viewModelBindingContext?.Dispose();
                _viewModelBindingContext = null;

                // Same order as the setter: detach content, then dispose it.
                SystemSettingsContainerFrame.Content = null;
                _activeCategoryView?.Dispose();
                _activeCategoryView = null;

                DataContextHandler?.Dispose();
            }
        }
    }
}
