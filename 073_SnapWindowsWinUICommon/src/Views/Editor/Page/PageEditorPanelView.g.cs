using System;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page
{
    /// <summary>
    /// PageEditorPanelView
    /// </summary>
    public sealed partial class PageEditorPanelView : global::Microsoft.UI.Xaml.Controls.UserControl, global::System.IDisposable, global::Snap.Windows.WinUI.Common.IDataContextHandlerOwner
    {
        /// <summary>
        /// The view-model containing the data for the UI
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.Page.PageEditorPanelViewModel ViewModel
        {
              get => (global::Snap.Core.ViewModels.Editor.Page.PageEditorPanelViewModel)DataContext;
        }

        public global::Snap.Core.ViewModels.Editor.IEditorViewModel EditorViewModel
        {
              get
              {
                  return ViewModel.EditorViewModel;
              }

              set
              {
                  if (_activeCategoryView != null)
                  {
                      PageEditorContainerFrame.Content = null;
                      _activeCategoryView.Dispose();
                      _activeCategoryView = null;

                }


                  if (value != null)
                  {
                      var categoryPanelType = Snap.Windows.WinUI.Common.Common.PanelLoadingViewHelper.GetViewTypeFromViewModel(value);

                  if (categoryPanelType != null)
                  {
                      PageEditorContainerFrame.Navigate(categoryPanelType, value, new Microsoft.UI.Xaml.Media.Animation.SuppressNavigationTransitionInfo());

                      _activeCategoryView = PageEditorContainerFrame.Content as IDisposable;


                  }

                } 
              }
        }

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<PageEditorPanelView, Snap.Core.ViewModels.Editor.Page.PageEditorPanelViewModel>(this, ViewModel, BindingDescription, updateImmediately: true);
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
                _bindingContext?.Dispose();
                _bindingContext = null;

                PageEditorContainerFrame.Content = null;
            
                global::System.IDisposable  __activeCategoryViewLocal = _activeCategoryView;
                if (__activeCategoryViewLocal != null)
                {
                    _activeCategoryView = null;
                    __activeCategoryViewLocal.Dispose();
                }
                this.DataContextHandler?.Dispose();

            }
        }

        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<PageEditorPanelView, global::Snap.Core.ViewModels.Editor.Page.PageEditorPanelViewModel> BindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<PageEditorPanelView, global::Snap.Core.ViewModels.Editor.Page.PageEditorPanelViewModel>()
        {
            // Property Paths
            { v => v.EditorViewModel, vm => vm.EditorViewModel },
        };

        private global::System.IDisposable _activeCategoryView;
        private Snap.Core.Common.SimpleOneWayBindingContext<PageEditorPanelView, Snap.Core.ViewModels.Editor.Page.PageEditorPanelViewModel> _bindingContext;

    public PageEditorPanelView(global::Snap.Core.ViewModels.Editor.Page.PageEditorPanelViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContextHandler = new global::Snap.Windows.WinUI.Common.DataContextHandler(this, viewModel);
    }

    }
}
