#pragma warning disable 1591

using MvvmCross.Base;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page
{
    public sealed partial class PageImportExportView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<PageImportExportView, global::Snap.Core.ViewModels.Editor.Page.PageImportExportViewModel> BindingDescription;
        private global::Snap.Core.Common.SimpleOneWayBindingContext<PageImportExportView, global::Snap.Core.ViewModels.Editor.Page.PageImportExportViewModel> _bindingContext;
        private global::Microsoft.UI.Xaml.Controls.MenuFlyout _exportDestinationChooserView;
        private global::Snap.Core.ViewModels.Editor.ImportExport.ExportPackageDestinationChooserViewModel _exportDestinationChooserViewModel;
        private global::Microsoft.UI.Xaml.Controls.MenuFlyout _importSourceChooserView;
        private global::Snap.Core.ViewModels.Editor.Page.ImportPagesSourceChooserViewModel _importSourceChooserViewModel;

        public PageImportExportView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets the ViewModel object.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.Page.PageImportExportViewModel ViewModel {
            get {
                return (global::Snap.Core.ViewModels.Editor.Page.PageImportExportViewModel)base.DataContext;
            }
        }
        
        /// <summary>
        /// Gets or sets the ImportSourceChooserViewModel object.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.Page.ImportPagesSourceChooserViewModel ImportSourceChooserViewModel {
            get {
                return _importSourceChooserViewModel;
            }
            set {
                if (_importSourceChooserViewModel == value) {
                    return;
                }
                this._importSourceChooserView?.Hide();
                this._importSourceChooserView = null;
                this._importSourceChooserViewModel = value;
                if (_importSourceChooserViewModel is null) {
                    return;
                }
                this._importSourceChooserView = new global::Microsoft.UI.Xaml.Controls.MenuFlyout();
                this._importSourceChooserView.Items.Add(new global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem() {
                    Text = _importSourceChooserViewModel.MyTobiiPeltemexLabel,
                    Command = _importSourceChooserViewModel.MyTobiiPeltemexCommand,
                });
                this._importSourceChooserView.Items.Add(new global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem() {
                    Text = _importSourceChooserViewModel.LocalLabel,
                    Command = _importSourceChooserViewModel.LocalCommand,
                });
                this._importSourceChooserView.Items.Add(new global::Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator());
                this._importSourceChooserView.Items.Add(new global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem() {
                    Text = _importSourceChooserViewModel.CancelLabel,
                    Command = _importSourceChooserViewModel.CancelCmd,
                });
                _importSourceChooserView.Closed += (sender, o) => {
                    _importSourceChooserViewModel?.CancelCmd?.Execute(null);
                };
                this._importSourceChooserView.ShowAt(ImportButton);
            }
        }
        
        /// <summary>
        /// Gets or sets the ExportDestinationChooserViewModel object.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.ImportExport.ExportPackageDestinationChooserViewModel ExportDestinationChooserViewModel {
            get {
                return _exportDestinationChooserViewModel;
            }
            set {
                if (_exportDestinationChooserViewModel == value) {
                    return;
                }
                this._exportDestinationChooserView?.Hide();
                this._exportDestinationChooserView = null;
                this._exportDestinationChooserViewModel = value;
                if (_exportDestinationChooserViewModel is null) {
                    return;
                }
                this._exportDestinationChooserView = new global::Microsoft.UI.Xaml.Controls.MenuFlyout();
                foreach (var item in value.ValueOptions) {
                this._exportDestinationChooserView.Items.Add(new global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem() {
                    Text = item.FriendlyName,
                    Command = value.SelectItemCommand,
                    CommandParameter = item,
                });
                }
                this._exportDestinationChooserView.Items.Add(new global::Microsoft.UI.Xaml.Controls.MenuFlyoutSeparator());
                this._exportDestinationChooserView.Items.Add(new global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem() {
                    Text = _exportDestinationChooserViewModel.CancelLabel,
                    Command = _exportDestinationChooserViewModel.CancelCommand,
                });
                _exportDestinationChooserView.Closed += (sender, o) => {
                    _exportDestinationChooserViewModel?.CancelCommand?.Execute(null);
                };
                this._exportDestinationChooserView.ShowAt(ExportButton);
            }
        }
        protected override void InitializeBindings() {
            base.InitializeBindings();
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<PageImportExportView, global::Snap.Core.ViewModels.Editor.Page.PageImportExportViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                this._importSourceChooserView?.Hide();
                this._importSourceChooserView = null;
                this._importSourceChooserViewModel?.DisposeIfDisposable();
                this._importSourceChooserViewModel = null;
                this._exportDestinationChooserView?.Hide();
                this._exportDestinationChooserView = null;
                this._exportDestinationChooserViewModel?.DisposeIfDisposable();
                this._exportDestinationChooserViewModel = null;
                this._bindingContext?.Dispose();
                this._bindingContext = null;
            }
            base.Dispose(disposing);
        }

        static PageImportExportView()
        {
            global::Snap.Core.Common.SimpleOneWayBindingDescription<PageImportExportView, global::Snap.Core.ViewModels.Editor.Page.PageImportExportViewModel> bindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<PageImportExportView, global::Snap.Core.ViewModels.Editor.Page.PageImportExportViewModel>();
            bindingDescription.Add(v => v.ImportSourceChooserViewModel, vm => vm.ImportSourceChooserViewModel);
            bindingDescription.Add(v => v.ExportDestinationChooserViewModel, vm => vm.ExportDestinationChooserViewModel);
            BindingDescription = bindingDescription;
        }
    }
}
