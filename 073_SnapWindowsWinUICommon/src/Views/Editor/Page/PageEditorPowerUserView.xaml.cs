/*
 * Code-behind for an editor page that copies the user's choices from two list controls into the
 * page's view model. The constructor subscribes one handler to each list's SelectionChanged event,
 * and Dispose(true) removes the same two handlers. Each handler takes the first newly selected
 * string and assigns it to its own view model property.
 */
using System.Linq;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page
{
    public sealed partial class PageEditorPowerUserView : global::Snap.Windows.WinUI.Common.Views.Common.EditorPage
    {
                public PageEditorPowerUserView()
                {
                    this.InitializeComponent();
                    
                    // Subscribing must follow InitializeComponent, because that call creates the
                    // named list controls.
                    this.TagTypeList.SelectionChanged += TagTypeList_OnSelectionChanged;               
                    this.TagAttrList.SelectionChanged += TagAttrList_OnSelectionChanged;               
                }

        /// <summary>
        /// This is a direct cast of DataContext, so a DataContext of any other type throws
        /// InvalidCastException.
        /// </summary>
        public global::Snap.Core.ViewModels.Editor.Page.PageEditorPowerUserViewModel ViewModel { get { return (global::Snap.Core.ViewModels.Editor.Page.PageEditorPowerUserViewModel)base.DataContext; } }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.TagTypeList.SelectionChanged -= TagTypeList_OnSelectionChanged;               
                this.TagAttrList.SelectionChanged -= TagAttrList_OnSelectionChanged;               
            }
            
            base.Dispose(disposing);
        } 

                private void TagTypeList_OnSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
                {
                    // OfType skips non-string items. When AddedItems is empty, as on a pure
                    // deselection, the result is null and SelectedTag keeps its value.
                    string selectedTagAttribute = e.AddedItems.OfType<string>().FirstOrDefault();

                    if (selectedTagAttribute == null)
                        return;

                    ViewModel.SelectedTag = selectedTagAttribute;
                }

                private void TagAttrList_OnSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
                {
                    // Uses the same filtering as the tag list, but writes to SelectedTagAttribute.
                    string selectedTagAttribute = e.AddedItems.OfType<string>().FirstOrDefault();

                    if (selectedTagAttribute == null)
                        return;

                    ViewModel.SelectedTagAttribute = selectedTagAttribute;
                }
    }
}
