/*
 * Content dialog for editing a page-set descriptor; it gives the passed view model to
 * DataContextHandler after building its XAML, and moves keyboard focus to the name box once
 * loaded.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
    public sealed partial class PageSetDescriptorEditorDialogView : SnapDialog
    {
        public PageSetDescriptorEditorDialogView(PageSetDescriptorEditorDialogViewModel viewModel)
            : base("SnapContentDialogStyle")
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
        }

        public PageSetDescriptorEditorDialogViewModel ViewModel => (PageSetDescriptorEditorDialogViewModel)DataContext;

        protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The base loading logic runs first, and only then does focus move to the name box.
            base.OnLoaded(sender, routedEventArgs);
            NameTextBox.SafeFocus(FocusState.Programmatic);
        }
    }
}
