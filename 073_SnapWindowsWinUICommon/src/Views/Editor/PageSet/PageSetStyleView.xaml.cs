/*
 * A WinUI editor page that keeps its SubEditorViewModel in step with the view model's, one way,
 * and turns list picks into sub-editor requests. Picking a tagged list item asks the view model to
 * show that sub-editor, then the item is unselected so the same entry can be picked again.
 */
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Xaml.Controls;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet;

public sealed partial class PageSetStyleView : ParentEditorPage
{
   private static readonly SimpleOneWayBindingDescription<
      PageSetStyleView, PageSetStyleViewModel
   > BindingDescription = new SimpleOneWayBindingDescription<
      PageSetStyleView, PageSetStyleViewModel
   >
   {
      {
         v => v.SubEditorViewModel,
         vm => vm.SubEditorViewModel
      }
   };

   private SimpleOneWayBindingContext<PageSetStyleView, PageSetStyleViewModel>
      _bindingContext;

   public PageSetStyleView()
   {
      InitializeComponent();
      ListView.SelectionChanged +=
         ListViewSelectionChanged;
   }

   /// <summary>
   /// The cast throws if DataContext holds another type.
   /// </summary>
   public PageSetStyleViewModel ViewModel => (PageSetStyleViewModel)DataContext;

   protected override void InitializeBindings()
   {
      // Releases any earlier context first, so repeated calls leave only one binding, to the
      // current view model.
      _bindingContext?.Dispose();
      _bindingContext = null;
      _bindingContext = new
         SimpleOneWayBindingContext<PageSetStyleView, PageSetStyleViewModel>(
            this, ViewModel, BindingDescription, true
         );
   }

   protected override void Dispose(bool disposing)
   {
      if(disposing)
      {
         ListView.SelectionChanged -=
            ListViewSelectionChanged;
         _bindingContext?.Dispose();
         _bindingContext = null;
      }
      base.Dispose(disposing);
   }

   private void ListViewSelectionChanged(
      object sender,
      SelectionChangedEventArgs e
   )
   {
      // Events with no added items, such as the deselection below, end here.
      if(e.AddedItems?.FirstOrDefault() is not ListViewItem listViewItem)
      {
         return;
      }

      if(listViewItem.Tag is not null)
      {
         // The Tag must box a PageSetStyleSubEditorType, or unboxing throws.
         ViewModel.ShowSubEditor(
            (PageSetStyleSubEditorType)listViewItem.Tag);
      }

      listViewItem.IsSelected = false;
   }
}
