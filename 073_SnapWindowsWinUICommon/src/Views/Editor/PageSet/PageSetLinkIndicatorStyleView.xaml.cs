/*
 * Code-behind for an editor page where the user picks the link indicator style for a page set and,
 * for the corner-tab style, its color and opacity. A static one-way binding description maps three
 * view-model properties onto view properties. InitializeBindings builds a binding context from
 * that description, and each value it pushes updates the list checkmarks, shows or hides the
 * corner-tab controls, or moves the slider. User input goes the other way: list selections and
 * slider moves are written straight to the view model, not through the bindings. Dispose detaches
 * both event handlers and releases the binding context.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.PageSet;

namespace Snap.Windows.WinUI.Common.Views.Editor.PageSet {
    /// <summary>
    /// PageSetLinkIndicatorStyleView
    /// </summary>
    public sealed partial class PageSetLinkIndicatorStyleView : global::Snap.Windows.WinUI.Common.Views.Common.ParentEditorPage
    {
        /// <summary>
        /// Built once in the static constructor and shared by every instance, because the mapping
        /// from view-model properties to view properties does not depend on any instance.
        /// </summary>
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLinkIndicatorStyleView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetLinkIndicatorStyleViewModel> BindingDescription;
        private global::Snap.Core.Common.SimpleOneWayBindingContext<global::Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLinkIndicatorStyleView, global::Snap.Core.ViewModels.Editor.PageSet.PageSetLinkIndicatorStyleViewModel> _bindingContext;
        /// <summary>
        /// These backing fields keep the last values pushed from the view model, so the getters
        /// return them without reading the controls.
        /// </summary>
        private float _cornerTabOpacity;
        private global::Snap.Core.Common.LinkIndicatorStyle _indicatorStyleType;

        static PageSetLinkIndicatorStyleView()
        {
            var bindingsDescription = new global::Snap.Core.Common.SimpleOneWayBindingDescription<Snap.Windows.WinUI.Common.Views.Editor.PageSet.PageSetLinkIndicatorStyleView, Snap.Core.ViewModels.Editor.PageSet.PageSetLinkIndicatorStyleViewModel>();
            // The view's SubEditorViewModel receives the view model's property of the same name,
            // alongside the two style properties handled in this class.
            bindingsDescription.Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel);
            bindingsDescription.Add(v => v.IndicatorStyleType, vm => vm.LinkIndicatorStyle);
            bindingsDescription.Add(v => v.CornerTabOpacity, vm => vm.CornerTabOpacity);
            BindingDescription = bindingsDescription;
        }
        
        public PageSetLinkIndicatorStyleView()
        {
            InitializeComponent();
            // The handlers are attached after InitializeComponent, because the named XAML controls
            // exist only after that call.
            ListView.SelectionChanged += ListViewSelectionChanged;
            OpacitySlider.ValueChanged += OpacitySliderValueChanged;
        }

        public global::Snap.Core.ViewModels.Editor.PageSet.PageSetLinkIndicatorStyleViewModel ViewModel
        {
            // This is a plain cast of DataContext. Another view-model type throws
            // InvalidCastException, and a null DataContext yields null.
            get => (global::Snap.Core.ViewModels.Editor.PageSet.PageSetLinkIndicatorStyleViewModel)this.DataContext;
        }

        /// <summary>
        /// Link Indicator Style
        /// </summary>
        public global::Snap.Core.Common.LinkIndicatorStyle IndicatorStyleType
        {
            get => _indicatorStyleType;
            set
            {
                _indicatorStyleType = value;
                // The three corner-tab-only controls are shown only for CornerTab. For example,
                // choosing Folders collapses the separator, the color item and the opacity slider
                // item.
                this.CornerTabColorSeparator.Visibility = _indicatorStyleType == LinkIndicatorStyle.CornerTab ? Visibility.Visible : Visibility.Collapsed;
                this.CornerTabColorListItem.Visibility = _indicatorStyleType == LinkIndicatorStyle.CornerTab ? Visibility.Visible : Visibility.Collapsed;
                this.OpacitySliderItem.Visibility = _indicatorStyleType == LinkIndicatorStyle.CornerTab ? Visibility.Visible : Visibility.Collapsed;
                // Exactly one of the four style items shows its right adornment, which marks the
                // current choice. The default branch returns and leaves the adornments unchanged,
                // but the corner-tab visibility above has already been updated.
                switch (_indicatorStyleType)
                {
                    case LinkIndicatorStyle.None:
                        NoneListItem.RightAdornmentVisibility = Visibility.Visible;
                        IconListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        FoldersListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        CornerTabListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        break;
                    case LinkIndicatorStyle.Icons:
                        NoneListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        IconListItem.RightAdornmentVisibility = Visibility.Visible;
                        FoldersListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        CornerTabListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        break;
                    case LinkIndicatorStyle.Folders:
                        NoneListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        IconListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        FoldersListItem.RightAdornmentVisibility = Visibility.Visible;
                        CornerTabListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        break;
                    case LinkIndicatorStyle.CornerTab:
                        NoneListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        IconListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        FoldersListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        CornerTabListItem.RightAdornmentVisibility = Visibility.Visible;
                        break;
                    default:
                        return;
                }
            }
        }

        public float CornerTabOpacity
        {
            get => _cornerTabOpacity;
            set
            {
                _cornerTabOpacity = value;
                // Setting both Value and IntermediateValue keeps the committed position and the
                // in-drag position in agreement. Changing Value can raise ValueChanged, which
                // sends the value back to the view model as an int.
                OpacitySlider.Value = _cornerTabOpacity;
                OpacitySlider.IntermediateValue = _cornerTabOpacity;
            }
        }

        protected override void InitializeBindings()
        {
            // Disposing the previous context first means a repeated call does not leave an older
            // context still pushing values into this view.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new Snap.Core.Common.SimpleOneWayBindingContext<PageSetLinkIndicatorStyleView, Snap.Core.ViewModels.Editor.PageSet.PageSetLinkIndicatorStyleViewModel>(this, ViewModel, BindingDescription, true);
        }

        /// <summary> 
        /// Dispose of the resources (if any) owned by PageSetLinkIndicatorStyleView. 
        /// </summary> 
        /// <remarks> 
        /// Note that this class will not automatically clean up references it has made to "external" objects, because these objects may be referenced elsewhere. 
        /// For this reason, we rely on the application to tell us (a particular PageSetLinkIndicatorStyleView instance) that it is no longer needed. 
        /// Therefore, it is necessary to call the Dispose method on instances of this type when you are done with them. 
        /// </remarks> 
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when Dispose is called explicitly. The handlers are
            // removed so the controls no longer call into a disposed view.
            if (disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;
                OpacitySlider.ValueChanged -= OpacitySliderValueChanged;
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            // The base cleanup runs after this class's own, so it happens in both the disposing
            // and the finalizing path.
            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The method returns early when nothing was added or the added item is not a
            // ListViewItem. This covers the SelectionChanged raised by the deselection at the end
            // of this method, since that event only removes an item.
            if (e.AddedItems?.FirstOrDefault() is not ListViewItem selectedItem) return;
            if (selectedItem == NoneListItem)
            {
                ViewModel.LinkIndicatorStyle = LinkIndicatorStyle.None;
            }
            else if (selectedItem == IconListItem)
            {
                ViewModel.LinkIndicatorStyle = LinkIndicatorStyle.Icons;
            }
            else if (selectedItem == FoldersListItem)
            {
                ViewModel.LinkIndicatorStyle = LinkIndicatorStyle.Folders;
            }
            else if (selectedItem == CornerTabListItem)
            {
                ViewModel.LinkIndicatorStyle = LinkIndicatorStyle.CornerTab;
            }
            else if (selectedItem == CornerTabColorListItem)
            {
                // The color item opens a sub-editor instead of setting a style. Its Tag must hold
                // a LinkIndicatorSubEditorType, or the cast throws. An item that matches no branch
                // is still deselected, so any item can be tapped again.
                ViewModel.ShowSubEditor((LinkIndicatorSubEditorType)selectedItem.Tag);
            }
            
            //Deselect the selected list item
            selectedItem.IsSelected = false;
        }

        private void OpacitySliderValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            // The cast truncates rather than rounds. For example, a slider value of 37.9 stores
            // 37.
            ViewModel.CornerTabOpacity = (int)e.NewValue;
        }
    }
}
