/*
 * Presents a page editor screen whose list turns a tap on the grid size item into a request to
 * open that sub-editor, and keeps the view's SubEditorViewModel in step with the view model's
 * one-way. The static constructor builds one binding description shared by every instance.
 * InitializeBindings pairs it with the current view model in a per-instance context, and Dispose
 * unhooks the list handler and releases that context.
 */
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page
{
    public sealed partial class PageEditorGridSizeView : global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage
    {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorGridSizeView, Snap.Core.ViewModels.Editor.Page.PageEditorGridSizeViewModel> BindingDescription;
        private global::Snap.Core.Common.SimpleOneWayBindingContext<Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorGridSizeView, Snap.Core.ViewModels.Editor.Page.PageEditorGridSizeViewModel> _bindingContext;

        /// <summary>
        /// Casts DataContext on every read, so it yields null while DataContext is null and throws
        /// if it holds another type.
        /// </summary>
        public Snap.Core.ViewModels.Editor.Page.PageEditorGridSizeViewModel ViewModel => (Snap.Core.ViewModels.Editor.Page.PageEditorGridSizeViewModel)this.DataContext;

        public PageEditorGridSizeView()
        {
            this.InitializeComponent();
            this.ListView.SelectionChanged += this.ListViewSelectionChanged;
        }

        protected override void InitializeBindings()
        {
            // Disposing the old context first stops it from still tracking a view model that has
            // since been replaced.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new Snap.Core.Common.SimpleOneWayBindingContext<Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorGridSizeView, Snap.Core.ViewModels.Editor.Page.PageEditorGridSizeViewModel>(this, this.ViewModel, BindingDescription, updateImmediately: true);
        }

        protected override void Dispose(System.Boolean disposing)
        {
            if (disposing)
            {
                this.ListView.SelectionChanged -= this.ListViewSelectionChanged;
            _bindingContext?.Dispose();
            _bindingContext = null;
            }
            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Only the first added item counts; entries that aren't ListViewItem containers give
            // null and are ignored.
            var selectedItem = e.AddedItems?.FirstOrDefault() as Microsoft.UI.Xaml.Controls.ListViewItem;
            if (selectedItem == null)
                return;

            if (selectedItem == (Microsoft.UI.Xaml.Controls.ListViewItem)GridSizeListViewItem)
                this.ViewModel.ShowGridSizeSubEditor();

            // Deselecting lets the same item be tapped again; the resulting SelectionChanged has
            // no added items and returns early.
            selectedItem.IsSelected = false;
        }

        static PageEditorGridSizeView()
        {
            global::Snap.Core.Common.SimpleOneWayBindingDescription<Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorGridSizeView, Snap.Core.ViewModels.Editor.Page.PageEditorGridSizeViewModel> simpleOneWayBindingDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<Snap.Windows.WinUI.Common.Views.Editor.Page.PageEditorGridSizeView, Snap.Core.ViewModels.Editor.Page.PageEditorGridSizeViewModel>();
            simpleOneWayBindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
            BindingDescription = simpleOneWayBindingDescription;
        }
    }
}
