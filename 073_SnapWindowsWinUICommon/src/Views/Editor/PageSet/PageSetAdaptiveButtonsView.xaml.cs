/*
 * Shows a list of sub-editor choices and passes the picked one to the view model. The constructor
 * hooks the list's selection event, InitializeBindings rebuilds a one-way binding that copies the
 * view model's SubEditorViewModel into the view, and Dispose unhooks the event and releases that
 * binding before the base class cleans up. EditorCommandViewModel gets its own view type.
 */
using System;
using System.Linq;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor.Common;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    /// <summary>
    /// Page set adaptive button editor view.
    /// </summary>
    public sealed partial class PageSetAdaptiveButtonsView : ParentEditorPage
    {
        #region OneWayBindings

        // Fixed One-way bindings.
        private static readonly SimpleOneWayBindingDescription<PageSetAdaptiveButtonsView, PageSetAdaptiveButtonsViewModel> BindingDescription =
            new SimpleOneWayBindingDescription<PageSetAdaptiveButtonsView, PageSetAdaptiveButtonsViewModel>()
                .Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel)
            ;

        /// <summary>
        /// Null until the first InitializeBindings call and again after disposal.
        /// </summary>
        private SimpleOneWayBindingContext<PageSetAdaptiveButtonsView, PageSetAdaptiveButtonsViewModel> _bindingContext;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Create a new <see cref="PageSetAdaptiveButtonsView"/>.
        /// </summary>
        public PageSetAdaptiveButtonsView()
        {
            InitializeComponent();
            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        /// <summary>
        /// See: <see cref="PageSetAdaptiveButtonsViewModel"/>.
        /// </summary>
        public new PageSetAdaptiveButtonsViewModel ViewModel => (PageSetAdaptiveButtonsViewModel)base.DataContext;

        /// <inheritdoc />
        protected override void InitializeBindings()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            // The old context is disposed first so only one binding feeds SubEditorViewModel into
            // the view.
            _bindingContext = new SimpleOneWayBindingContext<PageSetAdaptiveButtonsView, PageSetAdaptiveButtonsViewModel>(this, ViewModel, BindingDescription, true);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;

                // Cleanup resources here.
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing); //dispose parent last
        }
        
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
          // Only a ListViewItem as the first added item is handled; the deselection below raises
          // this event again with nothing added, which returns here.
          if (e.AddedItems?.FirstOrDefault() is not ListViewItem item) 
            return;
          
          // The Tag is cast to PageSetAdaptiveButtonsSubEditorType; an item without a Tag is only
          // deselected.
          if (item.Tag != null) 
            ViewModel.ShowSubEditor((PageSetAdaptiveButtonsSubEditorType)item.Tag);
 
          // Clearing the selection lets the same item fire again when it is clicked next.
          item.IsSelected = false;
        }
        #endregion

        #region ViewModel handling

        /// <inheritdoc />
        protected override Type GetViewTypeFromViewModel(IMvxViewModel viewModel)
        {
            // An exact type match, so a subclass of EditorCommandViewModel falls through to the
            // base mapping.
            if (viewModel.GetType() == typeof(EditorCommandViewModel))
                return typeof(EditorCommandView);

            return base.GetViewTypeFromViewModel(viewModel);
        }

        #endregion
    }
}
