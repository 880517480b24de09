/*
 * Provides a settings page for gaze-selection feedback: the feedback style, the feedback size and
 * a highlighting entry. Values flow one way from the view model into this view's properties
 * through the binding context, and each setter stores the value and updates item visibility or
 * right adornments. User taps flow the other way: the SelectionChanged handler maps the tapped
 * item to a new value and writes it onto the view model. The stored activation method decides
 * which group of style items is shown and which group the handler checks.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MvvmCross.Commands;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Core.Common;
using Briteza.Access.BasicAccess;
using WinRT;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access
{
    public sealed partial class GazeSelectionFeedbackView
    {
        /// <summary>
        /// Backing fields for the bound properties, also read by the selection handler and by
        /// UpdateSubEditorVisibility to decide what to write and what to hide.
        /// </summary>
        private GazeSelectionActivationMethod _activationMethod;
        private DwellFeedbackType _dwellFeedbackType;
        private double _feedbackRadius;
        private StaticFeedbackType _staticFeedbackType;

        /// <summary>
        /// Each entry pairs a view property with the view model property that feeds it, so every
        /// view model change lands in one of the setters below.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<GazeSelectionFeedbackView, GazeSelectionFeedbackViewModel> BindingDescription =
            new SimpleOneWayBindingDescription<GazeSelectionFeedbackView, GazeSelectionFeedbackViewModel>
            {
                { v => v.SubEditorViewModel,
                    vm => vm.SubEditorViewModel },
                { v => v.ActivationMethod,
                    vm => vm.GazeSelectionActivationMethod },
                { v => v.StaticFeedbackType,
                    vm => vm.GazeSelectionStaticFeedbackType },
                { v => v.DwellFeedbackType,
                    vm => vm.GazeSelectionDwellFeedbackType },
                { v => v.FeedbackRadius,
                    vm => vm.GazeSelectionFeedbackRadius }
            };


        /// <summary>
        /// Rebuilt in InitializeBindings and released in Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<GazeSelectionFeedbackView, GazeSelectionFeedbackViewModel> _bindingContext;

        public GazeSelectionFeedbackView()
        {
            InitializeComponent();

            // Unsubscribed in Dispose, so this handler lives exactly as long as the view is
            // undisposed.
            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        public GazeSelectionFeedbackViewModel ViewModel
        {
            // Direct cast: a DataContext of another type throws, and a null DataContext yields
            // null.
            get { return (GazeSelectionFeedbackViewModel)DataContext; }
        }


        public GazeSelectionActivationMethod ActivationMethod
        {
            get => _activationMethod;

            set
            {
                _activationMethod = value;

                // WellInside shows the three dwell items and hides the two static ones, while
                // Leaving and Timer do the reverse; any other value leaves all five visibilities
                // as they were.
                if(_activationMethod == GazeSelectionActivationMethod.WellInside)
                {
                    ShrinkingDotListItem.Visibility = Visibility.Visible;
                    ClockListItem.Visibility = Visibility.Visible;
                    PulsatingDotListItem.Visibility = Visibility.Collapsed;
                    DwellInvisibleListItem.Visibility = Visibility.Visible;
                    StaticInvisibleListItem.Visibility = Visibility.Collapsed;
                }
                else if(_activationMethod == GazeSelectionActivationMethod.Leaving ||
                        _activationMethod == GazeSelectionActivationMethod.Timer)
                {
                    ShrinkingDotListItem.Visibility = Visibility.Collapsed;
                    ClockListItem.Visibility = Visibility.Collapsed;
                    PulsatingDotListItem.Visibility = Visibility.Visible;
                    DwellInvisibleListItem.Visibility = Visibility.Collapsed;
                    StaticInvisibleListItem.Visibility = Visibility.Visible;
                }
            }
        }

        public DwellFeedbackType DwellFeedbackType
        {
            get => _dwellFeedbackType;

            set
            {
                _dwellFeedbackType = value;

                // Exactly one dwell item gets its right adornment for the three known values; any
                // other value leaves the adornments unchanged.
                if(_dwellFeedbackType == DwellFeedbackType.ShrinkingDot)
                {
                    ShrinkingDotListItem.RightAdornmentVisibility = Visibility.Visible;
                    ClockListItem.RightAdornmentVisibility = Visibility.Collapsed;
                    DwellInvisibleListItem.RightAdornmentVisibility = Visibility.Collapsed;
                }
                else if(_dwellFeedbackType == DwellFeedbackType.Clock)
                {
                    ShrinkingDotListItem.RightAdornmentVisibility = Visibility.Collapsed;
                    ClockListItem.RightAdornmentVisibility = Visibility.Visible;
                    DwellInvisibleListItem.RightAdornmentVisibility = Visibility.Collapsed;
                }
                else if(_dwellFeedbackType == DwellFeedbackType.Invisible)
                {
                    ShrinkingDotListItem.RightAdornmentVisibility = Visibility.Collapsed;
                    ClockListItem.RightAdornmentVisibility = Visibility.Collapsed;
                    DwellInvisibleListItem.RightAdornmentVisibility = Visibility.Visible;
                }

                // Choosing Invisible hides the size and highlighting sections, so visibility is
                // recomputed after every change of style.
                UpdateSubEditorVisibility();
            }
        }

        public StaticFeedbackType StaticFeedbackType
        {
            get => _staticFeedbackType;

            set
            {
                _staticFeedbackType = value;

                // Same scheme as the dwell items, over the two static items.
                if(_staticFeedbackType == StaticFeedbackType.PulsatingDot)
                {
                    PulsatingDotListItem.RightAdornmentVisibility = Visibility.Visible;
                    StaticInvisibleListItem.RightAdornmentVisibility = Visibility.Collapsed;
                }
                else if(_staticFeedbackType == StaticFeedbackType.Invisible)
                {
                    PulsatingDotListItem.RightAdornmentVisibility = Visibility.Collapsed;
                    StaticInvisibleListItem.RightAdornmentVisibility = Visibility.Visible;
                }

                UpdateSubEditorVisibility();
            }
        }

        public double FeedbackRadius
        {
            get => _feedbackRadius;

            set
            {
                _feedbackRadius = value;

                // Lower bounds pick the item, checked from largest down: 45 or more marks Large,
                // 30 marks Medium, and 10 or any negative value marks Small. The handler writes
                // 10, 25 and 45, so each choice maps back to its own item.
                if(_feedbackRadius >= 45)
                {
                    FeedbackSizeSmall.RightAdornmentVisibility = Visibility.Collapsed;
                    FeedbackSizeMedium.RightAdornmentVisibility = Visibility.Collapsed;
                    FeedbackSizeLarge.RightAdornmentVisibility = Visibility.Visible;
                }
                else if(_feedbackRadius >= 25)
                {
                    FeedbackSizeSmall.RightAdornmentVisibility = Visibility.Collapsed;
                    FeedbackSizeMedium.RightAdornmentVisibility = Visibility.Visible;
                    FeedbackSizeLarge.RightAdornmentVisibility = Visibility.Collapsed;
                }
                else{
                    FeedbackSizeSmall.RightAdornmentVisibility = Visibility.Visible;
                    FeedbackSizeMedium.RightAdornmentVisibility = Visibility.Collapsed;
                    FeedbackSizeLarge.RightAdornmentVisibility = Visibility.Collapsed;
                }
            }
        }

        protected override void InitializeBindings()
        {
            // Disposing the previous context first keeps an older binding from going on pushing
            // values into the setters once a new one exists.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new SimpleOneWayBindingContext<GazeSelectionFeedbackView, GazeSelectionFeedbackViewModel>(this, ViewModel, BindingDescription, true);
        }


        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Detaching here stops the handler from writing to a view model after disposal.
                ListView.SelectionChanged -= ListViewSelectionChanged;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Only the first newly added item is used; an empty AddedItems or an item that is not
            // a ListViewItem ends the handler without changes.
            var selectedItem = e.AddedItems?.FirstOrDefault() as ListViewItem;

            if(selectedItem == null)
                return;

            // The stored activation method decides which style group is checked, matching the
            // group that the ActivationMethod setter left visible.
            if(_activationMethod == GazeSelectionActivationMethod.WellInside)
            {
                var DwellFeedbackType = this.DwellFeedbackType;
                var NewDwellFeedbackType = DwellFeedbackType;
                
                if(selectedItem == ShrinkingDotListItem)
                {
                    NewDwellFeedbackType = Snap.Core.Common.DwellFeedbackType.ShrinkingDot;
                }
                else if(selectedItem == ClockListItem)
                {
                    NewDwellFeedbackType = Snap.Core.Common.DwellFeedbackType.Clock;
                }
                else if(selectedItem == DwellInvisibleListItem)
                {
                    NewDwellFeedbackType = Snap.Core.Common.DwellFeedbackType.Invisible;
                }

                // The view model is written only when the value changes. The displayed adornment
                // updates when the binding carries the new value back into the DwellFeedbackType
                // setter.
                if(DwellFeedbackType != NewDwellFeedbackType)
                {
                    ViewModel.GazeSelectionDwellFeedbackType = NewDwellFeedbackType;
                }
            }
            else if(_activationMethod == GazeSelectionActivationMethod.Leaving || _activationMethod == GazeSelectionActivationMethod.Timer)
            {
                // Mirrors the dwell branch for the static style items.
                var StaticFeedbackType = this.StaticFeedbackType;
                var NewStaticFeedbackType = StaticFeedbackType;
                
                if(selectedItem == PulsatingDotListItem)
                {
                    NewStaticFeedbackType = Snap.Core.Common.StaticFeedbackType.PulsatingDot;
                }
                else if(selectedItem == StaticInvisibleListItem)
                {
                    NewStaticFeedbackType = Snap.Core.Common.StaticFeedbackType.Invisible;
                }

                // Same write-only-on-change rule as the dwell branch.
                if(StaticFeedbackType != NewStaticFeedbackType)
                {
                    ViewModel.GazeSelectionStaticFeedbackType = NewStaticFeedbackType;
                }
            }

            // Feedback size.
            if(selectedItem == FeedbackSizeSmall)
            {
                // These radii equal the thresholds used by FeedbackRadius, so each size item shows
                // as selected once the value comes back.
                ViewModel.GazeSelectionFeedbackRadius = 10;
            }
            else if(selectedItem == FeedbackSizeMedium)
            {
                ViewModel.GazeSelectionFeedbackRadius = 25;
            }
            else if(selectedItem == FeedbackSizeLarge)
            {
                ViewModel.GazeSelectionFeedbackRadius = 45;
            }

                                    
            // Sub Editors
            if(selectedItem.Tag != null)
                ViewModel.ShowSubEditor((GazeFeedbackSubEditorType)selectedItem.Tag);

            // Clear the selected state.
            selectedItem.IsSelected = false;
        }

        /// <summary>
        /// Shows or hides the feedback size header and items and the highlighting header and item.
        /// They are hidden when the chosen style for the current activation method is Invisible:
        /// WellInside with Invisible dwell hides them, and Timer with PulsatingDot shows them. The
        /// style items themselves are skipped, and the same six controls are set on every remaining
        /// pass, so one non-style item is enough. If the list holds only style items, nothing
        /// changes.
        /// </summary>
        private void UpdateSubEditorVisibility()
        {
            // Guards against a list that has no Items collection, as can happen when a setter runs
            // before the list is ready.
            if(ListView.Items == null)
                return;

            foreach(object item in ListView.Items)
            {
                ListViewItem listViewItem = item as ListViewItem;

                if((listViewItem == null)||
                   (listViewItem == ShrinkingDotListItem)||
                   (listViewItem == ClockListItem)||
                   (listViewItem == DwellInvisibleListItem)||
                   (listViewItem == PulsatingDotListItem)||
                   (listViewItem == StaticInvisibleListItem)) 
                    continue;
                
                Visibility Visibility;
                // The result depends only on the three stored fields, not on the item in the
                // current pass.
                if((_activationMethod == GazeSelectionActivationMethod.WellInside && _dwellFeedbackType == DwellFeedbackType.Invisible)||
                    ((_activationMethod == GazeSelectionActivationMethod.Timer || _activationMethod == GazeSelectionActivationMethod.Leaving) &&
                    _staticFeedbackType == StaticFeedbackType.Invisible))
                {
                    Visibility = Visibility.Collapsed;
                }
                else{
                    Visibility = Visibility.Visible;
                }

                // The computed value goes to the fixed size and highlighting controls, not to the
                // item being iterated.
                FeedbackSizeHeader.Visibility = Visibility;
                FeedbackSizeSmall.Visibility = Visibility;
                FeedbackSizeMedium.Visibility = Visibility;
                FeedbackSizeLarge.Visibility = Visibility;
                HighlightingHeader.Visibility = Visibility;
                HighlightingListItem.Visibility = Visibility;                
            }
        }
    }
}
