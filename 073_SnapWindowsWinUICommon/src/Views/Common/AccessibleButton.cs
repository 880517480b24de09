using System;
using MvvmCross.Converters;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.Adapter.Contracts;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.Access;
using Briteza.DataStructures;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// A button that shows access highlighting, sharpening and zooming for its view model.
    /// </summary>
    public class AccessibleButton : SnapButton, IReactiveAccessible, IDisposable, IDataContextHandlerOwner, IAccessZoomHandler
    {
        /// <summary>
        /// The ViewModel resource
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyPropertyHelper.CreateDependencyProperty<AccessibleButton>(
                nameof(ViewModel),
                OnViewModelChanged);

        /// <summary>
        /// Forwarded to DataContextHandler.AllowReplacingViewModel by the change callback below.
        /// </summary>
        public static readonly DependencyProperty AllowSwitchingViewModelProperty =
            DependencyPropertyHelper.CreateDependencyProperty<AccessibleButton>(nameof(AllowSwitchingViewModel),
                OnAllowSwitchingViewModelChanged);

        /// <summary>
        /// Shared by all instances and filled once in the static constructor; each instance builds
        /// its own binding context from it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessibleButton, AccessibilitySelectableViewModel>
            BindingDescription;

        /// <summary>
        /// Access Highlight Info Resource
        /// </summary>
        private SnapHighlightInfo _accessHighlightInfo;

        /// <summary>
        /// Access Highlight Visual
        /// </summary>
        private CompositionShapeVisual _accessHighlightVisual;

        /// <summary>
        /// Binding Context for the Property Bindings
        /// </summary>
        private SimpleOneWayBindingContext<AccessibleButton, AccessibilitySelectableViewModel> _bindingContext;

        /// <summary>
        /// Boolean value determine whether this button is highlighted
        /// </summary>
        private bool _highlighted;

        /// <summary>
        /// Host Visual Resource
        /// </summary>
        private Visual _hostVisual;

        /// <summary>
        /// The root grid that holds the SharpenVisual and AccessibilityHighlightVisual
        /// </summary>
        private Grid _rootGrid;

        /// <summary>
        /// Root visual of the view that will be modified
        /// </summary>
        protected ContainerVisual _rootGridVisual;

        /// <summary>
        /// Selection Sharpen Visual resource
        /// </summary>
        private ContainerVisual _selectionSharpenVisual;

        /// <summary>
        /// Sharpen Visual Resource
        /// </summary>
        private ContainerVisual _sharpenVisual;

        /// <summary>
        /// Reference to SnapView
        /// </summary>
        private SnapView _snapView;

        /// <summary>
        /// The default constructor
        /// </summary>
        public AccessibleButton()
        {
            // Reads the style from application resources by key; if the resource is not a Style,
            // the cast leaves Style null.
            Style = Application.Current.Resources["AccessibleButtonStyle"] as Style;
            // Created here because the ViewModel and AllowSwitchingViewModel change callbacks
            // write to it and may run as soon as the properties are set.
            DataContextHandler = new DataContextHandler(this);
        }

        /// <summary>
        /// attempts to find the parent SnapView (null otherwise)
        /// </summary>
        private SnapView SnapView =>
            _snapView ?? (_snapView = this.FindAncestor<SnapView>());

        /// <summary>
        /// The composition visual of this button
        /// </summary>
        private Visual HostVisual
        {
            // Looked up once and cached, so the zoom calls keep using the same composition visual.
            get { return _hostVisual ?? (_hostVisual = ElementCompositionPreview.GetElementVisual(this)); }
        }

        /// <summary>
        /// Whether or not this button is currently highlighted
        /// </summary>
        public bool Highlighted
        {
            // Moves the visual state only on a real change, so setting the same value repeatedly
            // does not restart the animated transition.
            get { return _highlighted; }
            set
            {
                //Change if value is not the current value
                if (_highlighted != value)
                    VisualStateManager.GoToState(this, value ? "Pressed" : "Normal", true);

                _highlighted = value;
            }
        }

        /// <summary>
        /// Access Highlight Information
        /// </summary>
        public SnapHighlightInfo AccessHighlightInfo
        {
            get { return _accessHighlightInfo; }
            private set
            {
                // The new value is stored even before the template is applied, but the visuals
                // only change on a later assignment made after _rootGridVisual exists.
                var oldValue = _accessHighlightInfo;
                var newValue = value;
                _accessHighlightInfo = newValue;
                
                //if we haven't gotten a chance to load our visual, we can't do anything!
                if (_rootGridVisual == null)
                    return;
                
                // Highlight runs before sharpen; it also updates Highlighted from the Active
                // option.
                PerformAccessHighlight(oldValue, newValue);
                PerformAccessSharpen(oldValue, newValue);
            }
        }

        /// <summary>
        /// Get ViewModel.
        /// </summary>
        public AccessibilitySelectableViewModel ViewModel
        {
            get { return (AccessibilitySelectableViewModel) GetValue(ViewModelProperty); }
            set
            {
                // SetValue fires OnViewModelChanged, which unhooks the old view model, so
                // DataContextHandler already holds the new value when the bindings are rebuilt.
                SetValue(ViewModelProperty, value);
                InitializeBindings(value);
            }
        }

        public bool AllowSwitchingViewModel
        {
            get { return (bool) GetValue(AllowSwitchingViewModelProperty); }
            set { SetValue(AllowSwitchingViewModelProperty, value); }
        }

        #region Zoom Implementation

        /// <summary>
        /// The visual argument is not used; the check always uses this button's own visual and its
        /// bounds relative to the enclosing SnapView. Returns false when there is no SnapView
        /// ancestor.
        /// </summary>
        public bool CanAccessZoom(Visual visual)
        {
            if (SnapView == null)
                return false;
            return SnapView.CanAccessZoom(HostVisual, this.ToElementRect(SnapView));
        }

        /// <summary>
        /// Does nothing when there is no SnapView ancestor; bgColor is passed on unchanged.
        /// </summary>
        public void StartZoom(Visual visual, System.Nullable<global::Windows.UI.Color> bgColor)
        {
            if (SnapView == null)
                return;
            SnapView.StartAccessZoom(HostVisual, this.ToElementRect(SnapView), bgColor);
        }

        public void CancelZoom(Visual visual)
        {
            SnapView?.CancelAccessZoom(HostVisual);
        }
        
        #endregion //Zoom Implementation

        #region IDisposable Pattern

        public DataContextHandler DataContextHandler { get; }

        /// <summary>
        /// Rebuilds the bindings against whatever ViewModel currently holds.
        /// </summary>
        public void HandleNewDataContext()
        {
            InitializeBindings(ViewModel);
        }

        /// <summary>
        /// For Garbage Collection and Resource Freeing
        /// </summary>
        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        #endregion //IDisposable Pattern

        #region IReactiveAccessible Implementation

        /// <summary>
        /// <see cref="IReactiveAccessible" />
        /// </summary>
        public virtual IAccessibilitySelectable AccessibilitySelectable => DataContext as AccessibilitySelectableViewModel;

        #endregion //IReactiveAccessible Implementation

        /// <summary>
        /// When the xaml resources and data bindings are finished loading.
        /// </summary>
        protected override void OnApplyTemplate()
        {
            // The base template must be applied first so that the template parts exist.
            base.OnApplyTemplate();

            //the root grid holds the visual that we are going to be modifying
            _rootGrid = GetTemplateChild("PART_RootElement") as Grid;

            // A template without a Grid named PART_RootElement leaves _rootGridVisual null, and
            // highlight changes are then ignored.
            if (_rootGrid != null)
            {
                //attach the visual, so we can modify it!
                _rootGridVisual = _rootGrid.AttachVisual();
            }
        }

        /// <summary>
        /// <see cref="IDisposable.Dispose()"/>
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Nothing is released when disposing is false.
            if (disposing)
            {
                // Dispose of property bindings
                _bindingContext?.Dispose();
                // Cleared so that a later InitializeBindings or Dispose does not dispose it twice.
                _bindingContext = null;
                // Dispose of data context handler
                DataContextHandler?.Dispose();
            }
        }

        /// <summary>
        /// occurs when the user presses this element
        /// </summary>
        internal void OnCaregiverAccessiblePointerPressed(global::Windows.Foundation.Point point)
        {
            //make sure we can execute, before moving visual state to pressed
            if (Command != null && Command.CanExecute(null))
            {
                // Pressed and the long press start only when the command can run; otherwise the
                // button shows Disabled and no long press begins.
                VisualStateManager.GoToState(this, "Pressed", false);

                BeginLongPress();
            }
            else
            {
                VisualStateManager.GoToState(this, "Disabled", false);
            }
        }

        /// <summary>
        /// occurs when the user has moved their touch point
        /// </summary>
        internal void OnCaregiverAccessiblePointerMoved(global::Windows.Foundation.Point point)
        {
            // if we have no view model, we can't check our bounds so we shouldn't continue
            if (ViewModel == null)
                return;
            
            //if the point is contained within the bounds of this element
            if (new BritezaRect(0, 0, ViewModel.AccessibilityBounds.Width, ViewModel.AccessibilityBounds.Height).Contains(point))
            {
                //our state is pressed
                VisualStateManager.GoToState(this, "Pressed", false);
            }
            else // if the point is outside the bounds of the just normal
            {
                // The bounds are the view model's size placed at the origin, so the point is
                // tested in the button's own coordinates. Leaving them cancels the long press, and
                // coming back only restores Pressed without starting it again.
                VisualStateManager.GoToState(this, "Normal", false);

                //if the point is outside the bounds, we cancel the long press
                CancelLongPress();
            }
        }

        /// <summary>
        /// occurs when the user has released their touch point
        /// </summary>
        internal void OnCaregiverAccessiblePointerReleased(global::Windows.Foundation.Point point, out bool releaseHandled)
        {
            //default to mouse is unhanled
            releaseHandled = false;

            // CanExecute is checked again on release because it may have changed since the press;
            // only the visual state depends on it.
            var canExecute = Command != null && Command.CanExecute(null);
            VisualStateManager.GoToState(this, canExecute ? "Normal" : "Disabled", false);

            //stop our long press progress bar
            CancelLongPress();

            // When the long press has already run the command, the release is reported as
            // handled to the caller.
            if (_longPressCommandWasJustExecuted)
            {
                releaseHandled = true;
            }

            // Reset so that the next press starts without a pending long-press result.
            _longPressCommandWasJustExecuted = false;
        }

        /// <summary>
        /// Release resources from the last ViewModel and initialize bindings on the new value
        /// </summary>
        /// <param name="viewModel"></param>
        protected virtual void InitializeBindings(object viewModel)
        {
            //release bindings from the last ViewModel
            if (ViewModel != null)
            {
                //Unhook selection sharpen event
                ViewModel.DoAccessSelectionSharpen -= OnDoAccessSelectionSharpen;
            }

            //release context from the last ViewModel
            _bindingContext?.Dispose();
            _bindingContext = null;

            // A null or unrelated view model leaves the button with no bindings and no sharpen
            // subscription.
            if (!(viewModel is AccessibilitySelectableViewModel accessibilitySelectableViewModel))
                return;

            //establish context on the new ViewModel
            accessibilitySelectableViewModel.DoAccessSelectionSharpen += OnDoAccessSelectionSharpen;
            _bindingContext =
                new SimpleOneWayBindingContext<AccessibleButton, AccessibilitySelectableViewModel>(
                    this,
                    accessibilitySelectableViewModel,
                    BindingDescription, true);
        }

        /// <summary>
        /// Perform the call to the sharpen visual when we get the access highlight info
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private void PerformAccessSharpen(SnapHighlightInfo oldValue, SnapHighlightInfo newValue)
        {
            //Get the sharpen method
            AccessMethodSharpen sharpenMethod = newValue.Sharpen;

            //Create the sharpen visual if it hasn't already been created
            if (_sharpenVisual == null)
                _sharpenVisual = AccessHighlightHelper.CreateSharpenVisual(_rootGridVisual);

            //Set the bounds of the control
            var targetBounds = new BritezaRect(0, 0, (float) ActualWidth, (float) ActualHeight);

            // Sharpen is sized to the button's ActualWidth and ActualHeight, while the highlight
            // is sized to the root grid.
            AccessHighlightHelper.Sharpen(_sharpenVisual, sharpenMethod, targetBounds, newValue.Color.ToWColor());
        }

        /// <summary>
        /// Do the visual updates and changes that will highlight this element
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private void PerformAccessHighlight(SnapHighlightInfo oldValue, SnapHighlightInfo newValue)
        {
            // This overwrites any value that the Highlighted binding has set.
            Highlighted = newValue.Options.HasFlag(HighlightOptions.Active);

            //Create the access highlight visual if it hasn't already been created
            if (_accessHighlightVisual == null)
                _accessHighlightVisual = new CompositionRoundRectVisual(this.GetComposition(), BritezaRect.Empty, 0,
                    BritezaColors.Clear, 0, BritezaColors.Clear);

            //set the bounds of the root grid visual
            var rootGridBounds = new BritezaRect(0, 0, (float) _rootGrid.ActualWidth, (float) _rootGrid.ActualHeight);
            // The visual is created once, but its frame is reset to the root grid size on every
            // call, so size changes show up with the next highlight change.
            _accessHighlightVisual.Frame = new BritezaRect(rootGridBounds.Left, rootGridBounds.Top, rootGridBounds.Width,
                rootGridBounds.Height);

            AccessHighlightHelper.DoAccessHighlight(newValue, this, _accessHighlightVisual, _rootGridVisual,
                GetAccessHighlightStyle());
        }

        /// <summary>
        /// Determine values for the high light style
        /// </summary>
        /// <returns></returns>
        private AccessHighlightStyle GetAccessHighlightStyle()
        {
            //Get the main Grid Bounds/Target Bounds
            var rootGridBounds = new BritezaRect(0, 0, (float) _rootGrid.ActualWidth, (float) _rootGrid.ActualHeight);

            // Only the top-left corner radius and the left border thickness are read, so the
            // outline assumes the grid uses uniform values.
            var targetCornerRadius = (float) _rootGrid.CornerRadius.TopLeft;

            var outlineThickness = GridLayoutValues.ComputeOutlineThickness(rootGridBounds.Size);

            //Get the target fill color of the root grid (default to clear if it's null)
            var targetFillColor = (_rootGrid.Background as SolidColorBrush)?.Color.ToBritezaColor() ?? BritezaColors.Clear;

            //Get the target parent fill color by getting the background color of the parent's best ancestor (default to clear if it's null)
            var targetParentFillColor =
                (Parent as FrameworkElement)?.FindNonTransparentBackgroundColor().ToBritezaColor() ?? BritezaColors.Clear;

            //Get the target border color of the root grid (default to clear if it's null)
            var targetBorderColor = (_rootGrid.BorderBrush as SolidColorBrush)?.Color.ToBritezaColor() ?? BritezaColors.Clear;

            //Get the target border thickness of the root grid
            var targetBorderThickness = (float) _rootGrid.BorderThickness.Left;

            return new AccessHighlightStyle()
            {
                OutlineThickness = outlineThickness,
                TargetCornerRadius = targetCornerRadius,
                TargetFillColor = targetFillColor,
                TargetParentFillColor = targetParentFillColor,
                TargetBorderColor = targetBorderColor,
                TargetBorderThickness = targetBorderThickness
            };
        }

        /// <summary>
        /// Event handler for doing a selection sharpen
        /// </summary>
        private void OnDoAccessSelectionSharpen(object sender, AccessSelectionSharpenEventArgs e)
        {
            //if we haven't gotten a chance to load our visual, we can't do anything!
            if (_rootGrid == null || _rootGridVisual == null)
                return;
            //Create the sharpen visual if it hasn't already been created
            if (_selectionSharpenVisual == null)
                //in order for the selection sharpen to work, it has to be exactly where the regular sharpen is, so add
                // it to the same parent to reduce unsharpnening issues
                _selectionSharpenVisual = AccessHighlightHelper.CreateSelectionSharpenVisual(_rootGridVisual);
            
            //Set the bounds of the control
            var rootGridBounds = new BritezaRect(0, 0, (float)ActualWidth, (float)ActualHeight);
            var cornerRadius = (float)_rootGrid.CornerRadius.TopLeft;

            // Uses the same thickness rule as the access highlight, so that both outlines line up.
            var outlineThickness = GridLayoutValues.ComputeOutlineThickness(rootGridBounds.Size);

            AccessHighlightHelper.SelectionSharpen(_selectionSharpenVisual, rootGridBounds, cornerRadius,
                outlineThickness, e.Color.ToWColor());
        }

        #region Dependency Properties

        /// <summary>
        /// Covers changes made directly through the dependency property, which do not go through
        /// the CLR setter.
        /// </summary>
        private static void OnViewModelChanged(AccessibleButton button, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue is AccessibilitySelectableViewModel old)
                old.DoAccessSelectionSharpen -= button.OnDoAccessSelectionSharpen;
            button.DataContextHandler.DataContext = args.NewValue;
        }

        private static void OnAllowSwitchingViewModelChanged(AccessibleButton button,
            DependencyPropertyChangedEventArgs args)
        {
            button.DataContextHandler.AllowReplacingViewModel = (bool) args.NewValue;
        }

        #endregion //Dependency Properties
        
        /// <summary>
        /// Runs once per type, before any instance uses BindingDescription.
        /// </summary>
        static AccessibleButton()
        {
            BindingDescription =
                new SimpleOneWayBindingDescription<AccessibleButton,
                    AccessibilitySelectableViewModel>();
            // One-way from the view model: highlight info, the tap command and the highlighted
            // flag.
            BindingDescription.Add(v => v.AccessHighlightInfo, vm => vm.AccessHighlightInfo);
            BindingDescription.Add(v => v.Command, vm => vm.SingleTappedCommand);
            BindingDescription.Add(v => v.Highlighted, vm => vm.Highlighted);
        }
    }
}
