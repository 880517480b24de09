/*
 * Tapping the dwell or switch row asks the view model to change the selection type, and tapping
 * any other tagged row opens a sub-editor. The view model's SelectionType and SubEditorViewModel
 * flow back into this page through a one-way binding context built in InitializeBindings. The
 * SelectionType setter then shows the checkmark adornment and follow-up row that fit the chosen
 * type. Each tapped row is deselected, so the same row can be tapped again, and Dispose unhooks
 * the list handler and releases the binding context.
 */
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Access.BasicAccess;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access
{
    /// <summary>
    /// Source code implementation for the mouse dwell selection type page of the SNAP Editor.
    /// This page lets the user choose between dwell and switch selection.
    /// </summary>
    public sealed partial class MouseDwellSelectionTypeView : ParentEditorPage
    {
        /// <summary>
        /// Maps each page property to the view-model property it mirrors; this one static
        /// description is shared by every instance of the page.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<MouseDwellSelectionTypeView, MouseDwellSelectionTypeViewModel> BindingDescription =
            new()
            {
                {x=>x.SubEditorViewModel, vm=>vm.SubEditorViewModel},
                {x=>x.SelectionType, vm=>vm.SelectionType}
            };

        /// <summary>
        /// Rebuilt on each InitializeBindings call; null before the first call and after disposal.
        /// </summary>
        private SimpleOneWayBindingContext<MouseDwellSelectionTypeView, MouseDwellSelectionTypeViewModel> _bindingContext;

        private MouseDwellSelectType _selectionType;

        /// <summary>
        /// Class constructor
        /// </summary>
        public MouseDwellSelectionTypeView()
        {
            InitializeComponent();
            
            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        /// <summary>
        /// Gets the ViewModel for this View.
        /// Has a slightly different generic return signature than does the BaseView.
        /// </summary>
        public MouseDwellSelectionTypeViewModel ViewModel => (MouseDwellSelectionTypeViewModel)DataContext;

        /// <summary>
        /// Only Dwell and Switch change visibility; any other value is stored and leaves the
        /// controls as they were.
        /// </summary>
        public MouseDwellSelectType SelectionType
        {
            get => _selectionType;
            set
            {
                _selectionType = value;
                if (_selectionType == MouseDwellSelectType.Dwell)
                {
                    DwellListItem.RightAdornmentVisibility = Microsoft.UI.Xaml.Visibility.Visible;
                    SwitchListItem.RightAdornmentVisibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                    DwellTImeListItem.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                    SwitchInputListItem.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;

                }
                else if (_selectionType == MouseDwellSelectType.Switch)
                {
                    DwellListItem.RightAdornmentVisibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                    SwitchListItem.RightAdornmentVisibility = Microsoft.UI.Xaml.Visibility.Visible;
                    DwellTImeListItem.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                    SwitchInputListItem.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                }
            }
        }
        
        
        

        protected override void InitializeBindings()
        {
            // Disposing the previous context first keeps a repeated call from leaving two bindings
            // writing into this page.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<MouseDwellSelectionTypeView, MouseDwellSelectionTypeViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ListView.SelectionChanged -= ListViewSelectionChanged;
                
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only an added ListViewItem is handled, so a deselection event with no added items
            // returns here, including the one raised by clearing the selection below.
            if (e.AddedItems?.FirstOrDefault() is not ListViewItem item) return;

            if (item == DwellListItem)
            {
                // The write is skipped when the value already matches, so tapping the current
                // choice again changes nothing.
                if (SelectionType != MouseDwellSelectType.Dwell)
                {
                    ViewModel.SelectionType = MouseDwellSelectType.Dwell;
                }
            }
            else if (item == SwitchListItem)
            {
                if (SelectionType != MouseDwellSelectType.Switch)
                {
                    ViewModel.SelectionType = MouseDwellSelectType.Switch;
                }
            }
            else if (item.Tag is not null)
            {

                // The cast requires the tag to be a MouseDwellSelectionSubEditorType; any other
                // non-null tag throws here.
                ViewModel.ShowSubEditor((MouseDwellSelectionSubEditorType)item.Tag);
            }
            
            // Clearing the selection lets the same row raise SelectionChanged again on the next
            // tap.
            item.IsSelected = false;
        }
    }
}
