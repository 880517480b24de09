using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;  // ParentEditorPage

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet
{
   public sealed partial class PageSetSettingsView : ParentEditorPage
   {
      // Extract the data binding to the PageSetSettingsViewModel from our UserPageView.
      private static readonly SimpleOneWayBindingDescription<PageSetSettingsView, PageSetSettingsViewModel>
         ViewModelBindingDescription = new()
         {
            { v => v.SubEditorViewModel, vm => vm.SubEditorViewModel },
         };

      private SimpleOneWayBindingContext<PageSetSettingsView, PageSetSettingsViewModel> _viewModelBinding;

      public PageSetSettingsView()
      {
         InitializeComponent();
         ListView.SelectionChanged += OnSelectionChanged;
      }

      public PageSetSettingsViewModel ViewModel => (PageSetSettingsViewModel)DataContext;

      protected override void InitializeBindings()
      {
         // Release any earlier binding first so only one stays attached to the view model.
         _viewModelBinding?.Dispose();
         _viewModelBinding = null;
         _viewModelBinding = new SimpleOneWayBindingContext<PageSetSettingsView, PageSetSettingsViewModel>(this, ViewModel, ViewModelBindingDescription, true);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            _viewModelBinding?.Dispose();
            _viewModelBinding = null;

            ListView.SelectionChanged -= OnSelectionChanged;
         }

         base.Dispose(disposing);
      }

      private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // The colder of the code for handling cursor resets and when to show sub pages was taken from SnapConfigurator's
         // IntitializeButtonsForSubPages.  See that for more documentation.
         // NOTE:
         //    There is no need to restore the cursor to stylus here.
         if (e.AddedItems?.FirstOrDefault() is ListViewItem lvia && lvia.Tag is not null)
         {
            // Only disclosure items carry a sub-editor type in Tag; section headers have none and
            // are ignored.
            ViewModel.ShowSubEditor((PageSetSettingsSubEditorType)lvia.Tag);
            // Clearing the selection lets the same entry be tapped again; the SelectionChanged
            // this raises has no added item, so the check above skips it.
            lvia.IsSelected = false;
         }
      }
   }
}
