/*
 * Shows the page-set preferences editor: each list item's Tag names a sub-editor type, and picking
 * an item asks the view model to open that sub-editor. A one-way binding copies the view model's
 * SubEditorViewModel onto the view. InitializeBindings rebuilds that binding, and Dispose removes
 * the event handler and the binding.
 */
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public sealed partial class PageSetPreferencesView : 
        global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage
    {
        /// <summary>
        /// Shared by every instance and filled once by the static constructor, so each binding
        /// context reuses the same mapping.
        /// </summary>
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetPreferencesView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetPreferencesViewModel> BindingDescription = new();

        private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetPreferencesView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetPreferencesViewModel> _bindingContext;

        static PageSetPreferencesView()
        {
            BindingDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
        }

        public PageSetPreferencesView()
        {
            this.InitializeComponent();
            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        public global::Snap.Core.ViewModels.Editor.PageSet.PageSetPreferencesViewModel ViewModel => (global::Snap.Core.ViewModels.Editor.PageSet.PageSetPreferencesViewModel)DataContext;

        protected override void InitializeBindings()
        {
            // Disposes the previous context before replacing it, so rebinding to a new DataContext
            // leaves no subscription to the old view model.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext<PageSetPreferencesView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetPreferencesViewModel>(
                this, 
                ViewModel, 
                BindingDescription, 
                updateImmediately: true);
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;
                _bindingContext?.Dispose();
                _bindingContext = null;
            }
            base.Dispose(disposing);
        }

        protected override global::System.Type? GetViewTypeFromViewModel(global::MvvmCross.ViewModels.IMvxViewModel viewModel)
        {
            // Exact type match, so subclasses of EditorCommandViewModel fall through to the base
            // lookup.
            if(viewModel.GetType() == typeof(global::Snap.Core.ViewModels.Editor.Common.EditorCommandViewModel))
            {
                return typeof(global::Snap.Windows.WinUI.Common.Views.Editor.Common.EditorCommandView);
            }
            else
            {
                return base.GetViewTypeFromViewModel(viewModel);
            }
        }

        void ListViewSelectionChanged(object sender, global::Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Only the first added item counts, and anything that is not a ListViewItem becomes
            // null and is ignored.
            var item = e.AddedItems?.FirstOrDefault() as global::Microsoft.UI.Xaml.Controls.ListViewItem;
            if(item == null)
                return;
                
            // Items without a Tag are just deselected. A non-null Tag of another type makes the
            // cast throw.
            if(item.Tag != null)
            {
                ViewModel.ShowSubEditor((global::Snap.Core.ViewModels.Editor.PageSet.PageSetPreferencesSubEditorType)item.Tag);
            }
            
            // Clearing the selection lets the same item be picked again. The selection change this
            // causes has no added items, so the handler returns early.
            item.IsSelected = false;
        }
    }
}
