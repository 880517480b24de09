/*
 * Supplies the shared pointer, binding, highlight and accessibility behavior for grid element
 * views backed by a ButtonViewModelBase. The pointer and drag callbacks are sealed: each first
 * offers the event to a virtual On... hook, and only when that hook returns false does it update
 * Pressed or run the view model's commands. InitializeBindings pushes the page background color,
 * Highlighted, access highlight info and search highlight state from the view model into this
 * view. The setters of Pressed, PageBackgroundColor and HighlightedForSearch then start the press
 * animation or rebuild the search highlight, but only once the view has rendered. The search and
 * access highlights are shape visuals created on demand, kept sized to Bounds during layout, and
 * disposed on reset or when views are disposed; a nested automation peer exposes the element to UI
 * Automation as an invokable button.
 */
using Snap.Windows.WinUI.Common;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Documents;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using Windows.Foundation;
using Briteza.Access;
using Briteza.DataStructures;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public abstract class ButtonViewBase<TViewModel, TModel> : AccessibleElementViewBase<TViewModel>
        where TViewModel : ButtonViewModelBase<TModel> where TModel : class, IElement
    {
        #region Low-Level Variables

        /// <summary>
        /// Passed as the inner border factor when the two-border search visual is created.
        /// </summary>
        private static float SearchBorderPercentage = 0.6f;

        /// <summary>
        /// Recreated by every InitializeBindings call and disposed with the views.
        /// PerformSearchHighlight reads the corner radius through its Source, so bindings must be
        /// initialized before a search highlight can be built.
        /// </summary>
        private SimpleOneWayBindingContext<ButtonViewBase<TViewModel, TModel>, ButtonViewModelBase<TModel>> _baseViewModelBindingContext;

        /// <summary>
        /// Read when building the search inner color and the access highlight style.
        /// </summary>
        private BritezaColor _backgroundColor;
        private BritezaColor _pageBackgroundColor;
        private bool _pressed;
        private bool _highlightedForSearch;

        /// <summary>
        /// Null means no search visual exists yet. PerformSearchHighlight creates it only while
        /// HighlightedForSearch is true, and several paths null it so that the next call rebuilds
        /// it with current colors and bounds.
        /// </summary>
        private CompositionShapeVisual _searchVisual;

        //used for selection and highlight in the access overlay
        private CompositionShapeVisual _accessHighlightVisual;

        #endregion

        #region Public Properties

        /// <summary>
        /// Set from the view model's Highlighted through the binding, by the pointer and drag
        /// handlers, and by PerformAccessHighlight.
        /// </summary>
        public bool Pressed
        {
            get { return _pressed; }
            set
            {
                // Only a real change reaches the animation, so repeated PointerMoved calls inside
                // the bounds do not restart the scale animation.
                if (_pressed != value)
                {
                    _pressed = value;
                    if (HasRendered)
                    {
                        AnimatePress();
                    }
                }
            }
        }

        /// <summary>
        /// The setter discards the search visual even when the color is unchanged. It does not
        /// rebuild the visual; the next PerformSearchHighlight or GetSearchHighlightCutout call
        /// does.
        /// </summary>
        protected virtual BritezaColor BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                ResetSearchHighlight();
            }
        }

        protected BritezaColor PageBackgroundColor
        {
            get { return _pageBackgroundColor; }
            private set
            {
                // Colors are compared by their ARGB value, so a new color instance with the same
                // value does not rebuild the highlight.
                if (
                    !SnapUtils.SafeEqualityCheck(_pageBackgroundColor, value,
                        (c, v) => c.ARGB == v.ARGB))
                {
                    _pageBackgroundColor = value;
                    if (HasRendered)
                    {
                        PageBackgroundColorChanged();
                    }
                }
            }
        }

        protected bool HighlightedForSearch
        {
            get { return _highlightedForSearch; }
            // Private, so it changes only through the view model binding.
            private set
            {
                if (_highlightedForSearch != value)
                {
                    _highlightedForSearch = value;
                    if (HasRendered)
                    {
                        PerformSearchHighlight();
                    }
                }
            }
        }

        #endregion

        protected ButtonViewBase(ICompositionFactory composition, GridElementView parent, TViewModel viewModel) :
            base(composition, parent, viewModel)
        {
        }

        /// <summary>
        /// Returns true only when the hook consumed the event. Otherwise Pressed becomes true only
        /// if the point is inside Bounds and Tapped can execute.
        /// </summary>
        public sealed override bool PointerPressed(Point position)
        {
            if (OnPointerPressed(position))
            {
                return true;
            }

            Pressed = CanTap(position);

            return false;
        }

        /// <summary>
        /// Dragging outside Bounds clears Pressed, and moving back inside sets it again, because
        /// CanTap is re-evaluated for every move.
        /// </summary>
        public sealed override bool PointerMoved(Point position)
        {
            if (OnPointerMoved(position))
            {
                return true;
            }

            Pressed = CanTap(position);

            return false;
        }

        public sealed override bool PointerReleased(Point position)
        {
            if (OnPointerReleased(position))
            {
                return true;
            }

            // Pressed is cleared before the command runs, whether or not the tap succeeds.
            Pressed = false;

            // CanTap also covers a null Tapped command, so Execute below is reached only with a
            // non-null command that reports it can execute.
            if (CanTap(position))
            {
                ViewModel.Tapped.Execute(null);
            }
            
            return false;
        }

        public sealed override bool DoubleTapped(Point position)
        {
            if (OnDoubleTapped(position))
            {
                return true;
            }

            // Unlike the single tap, this does not check bounds or CanExecute; it only skips a
            // null command.
            ViewModel.DoubleTapped?.Execute(null);

            return false;
        }

        public sealed override void PointerCancelled()
        {
            if (OnPointerCancelled())
            {
                return;
            }

            // A cancelled pointer never produces a tap; it only drops the pressed look.
            Pressed = false;
        }

        public sealed override void DidBeginDragMoving()
        {
            if (OnDidBeginDragMoving())
            {
                return;
            }

            // Starting a drag ends the press, so the later release cannot show a pressed state.
            Pressed = false;
        }

        public sealed override void DidEndDragMoving(bool cancelled)
        {
            if (OnDidEndDragMoving(cancelled))
            {
                return;
            }

            Pressed = false;
        }

        /// <summary>
        /// Can be called repeatedly. Unsubscribing first prevents a duplicate handler, and the
        /// previous binding context is disposed before a new one replaces it.
        /// </summary>
        public sealed override void InitializeBindings()
        {
            ViewModel.DoAccessSelectionSharpen -=
                OnDoAccessSelectionSharpen;

            _baseViewModelBindingContext?.Dispose();
            _baseViewModelBindingContext = null;
            _baseViewModelBindingContext =
                new SimpleOneWayBindingContext<ButtonViewBase<TViewModel, TModel>, ButtonViewModelBase<TModel>>(this,
                    ViewModel, BaseViewModelBindingDescription);
            

            ViewModel.DoAccessSelectionSharpen +=
                OnDoAccessSelectionSharpen;

            // The derived hook runs last, after the base bindings and event subscription are in
            // place.
            OnInitializeBindings();
        }

        /// <summary>
        /// Each pair binds a view property, on the left, to a view model property, on the right.
        /// The view's Pressed follows the view model's Highlighted.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonViewBase<TViewModel, TModel>, ButtonViewModelBase<TModel>>
            BaseViewModelBindingDescription =
                new SimpleOneWayBindingDescription
                    <ButtonViewBase<TViewModel, TModel>, ButtonViewModelBase<TModel>>
                    {
                        {
                            v => v.PageBackgroundColor,
                            vm => vm.PageBackgroundColor
                        },
                        {
                            v => v.Pressed,
                            vm => vm.Highlighted
                        },
                        {
                            v => v.AccessHighlightInfo,
                            vm => vm.AccessHighlightInfo
                        },
                        {
                            v => v.HighlightedForSearch,
                            vm => vm.HighlightedForSearch
                        }
                    };

        /// <summary>
        /// A point outside Bounds is rejected before the command is consulted. A null Tapped
        /// command yields false.
        /// </summary>
        protected bool CanTap(Point position)
        {
            if (!Bounds.Contains(position))
            {
                return false;
            }

            return ViewModel.Tapped?.CanExecute(null) ?? false;
        }

        protected void ResetSearchHighlight()
        {
            _searchVisual?.Dispose();
            _searchVisual = null;
        }

        protected void ResetAccessHighlight()
        {
            _accessHighlightVisual?.Dispose();
            _accessHighlightVisual = null;
        }

        /// <summary>
        /// Builds the search visual on demand. When the element is not highlighted for search, it
        /// returns null and no visual is created.
        /// </summary>
        public CanvasGeometry GetSearchHighlightCutout(ICanvasResourceCreator resourceCreator, BritezaRect frame)
        {
            if (_searchVisual == null)
            {
                PerformSearchHighlight();
            }

            return HighlightedForSearch ? _searchVisual?.CreateCutoutGeometry(resourceCreator, frame) : null;
        }

        protected override void OnVisualTreeCreated()
        {
            // Applies any search highlight state that was set before rendering, when the setter
            // skipped PerformSearchHighlight because HasRendered was false.
            PerformSearchHighlight();

            base.OnVisualTreeCreated();
        }

        /// <summary>
        /// Keeps both highlight visuals aligned with the current Bounds whenever the view lays out.
        /// </summary>
        protected override void OnLayoutSubVisuals()
        {
            if (_searchVisual != null)
            {
                _searchVisual.Frame = Bounds;
            }

            if (_accessHighlightVisual != null)
            {
                _accessHighlightVisual.Frame = Bounds;
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ButtonElementViewAutomationPeer(this);
        }
        

        #region Overrides/Overriddables

        /// <summary>
        /// The pressed look follows the Secondary highlight option. The access visual is created
        /// once, with no corners, fill or border, and the helper then applies the actual style.
        /// </summary>
        protected sealed override void PerformAccessHighlight(SnapHighlightInfo oldValue, SnapHighlightInfo newValue)
        {
            Pressed = newValue.Options.HasFlag(HighlightOptions.Secondary);

            if (_accessHighlightVisual == null)
            {
                _accessHighlightVisual = CreateShapeVisual(Bounds, 0.0f, BritezaColors.Clear, 0.0f, BritezaColors.Clear);
            }

            AccessHighlightHelper.DoAccessHighlight(newValue, Parent.AccessZoomHandler, _accessHighlightVisual, Root, GetAccessHighlightStyle());
        }

        /// <summary>
        /// Virtual method that allows derived classes to provide their own custom style for access highlighting.
        /// </summary>
        protected virtual AccessHighlightStyle GetAccessHighlightStyle()
        {
            // Outline thickness scales with the element's size. The fill colors let the highlight
            // match both the element and the page behind it.
            return new AccessHighlightStyle
            {
                OutlineThickness = global::Snap.Core.ViewModels.Content.GridLayoutValues.ComputeOutlineThickness(Bounds.Size),
                TargetCornerRadius = ViewModel.CornerRadius,
                TargetFillColor = BackgroundColor,
                TargetParentFillColor = PageBackgroundColor
            };
        }
        

        /// <summary>
        /// The seven On... hooks below let a derived view consume an event by returning true, which
        /// skips the base pressed and command handling.
        /// </summary>
        protected virtual bool OnPointerPressed(Point position)
        {
            return false;
        }

        protected virtual bool OnPointerMoved(Point position)
        {
            return false;
        }

        protected virtual bool OnPointerReleased(Point position)
        {
            return false;
        }

        protected virtual bool OnDoubleTapped(Point position)
        {
            return false;
        }

        protected virtual bool OnPointerCancelled()
        {
            return false;
        }

        protected virtual bool OnDidBeginDragMoving()
        {
            return false;
        }

        protected virtual bool OnDidEndDragMoving(bool cancelled)
        {
            return false;
        }

        protected virtual void OnInitializeBindings()
        {
            
        }

        #endregion

        protected override void Dispose(bool views, bool viewmodels)
        {
            // The event handler, binding context and both visuals are released only when views are
            // disposed; the viewmodels flag is left to the base class.
            if (views) //Dispose both types of objects if the view is being disposed
            {
                ViewModel.DoAccessSelectionSharpen -=
                    OnDoAccessSelectionSharpen;

                _baseViewModelBindingContext?.Dispose();
                _baseViewModelBindingContext = null;

                _searchVisual?.Dispose();
                _searchVisual = null;

                _accessHighlightVisual?.Dispose();
                _accessHighlightVisual = null;
            }

            base.Dispose(views, viewmodels);
        }

        private void OnDoAccessSelectionSharpen(object sender, AccessSelectionSharpenEventArgs e)
        {
            // Uses the same size-based outline thickness as the access highlight style, so the
            // sharpen effect lines up with the highlight.
            float outlineThickness = global::Snap.Core.ViewModels.Content.GridLayoutValues.ComputeOutlineThickness(Bounds.Size);
            PerformAccessSelectionSharpen(ViewModel.CornerRadius, outlineThickness, e.Color);
        }

        /// <summary>
        /// Builds the search visual if it is needed and missing, then always asks the helper to run
        /// or stop the pulse according to HighlightedForSearch.
        /// </summary>
        private void PerformSearchHighlight()
        {
            //Compute how brilliant the color will be in the given frame and color.
            BritezaColor ComputeSearchInnerColor()
            {
                BritezaColor color = BackgroundColor;

                // A null or fully transparent background falls back to the page background color.
                if (color == null || color.A == 0)
                {
                    color = PageBackgroundColor;
                }
  
                // When Berry's luma is not at least 50 below this color's luma, Berry's saturation
                // is lowered by 60 if it is above 60. For example, a saturation of 80 becomes 20,
                // while 50 is left unchanged.
                if (color != null && BritezaColors.Berry.Luma() > color.Luma() - 50)
                {
                    BritezaColors.Berry.ToHSV(out int h, out int s, out int v);
                    if (s > 60)
                    {
                        s -= 60;
                    }

                    return BritezaColor.FromHSV(h, s, v);
                }

                return BritezaColors.Berry;
            }

            //Compute how brilliant the color will be in the given frame and color.
            BritezaColor ComputeSearchOuterColor()
            {
                BritezaColor color = PageBackgroundColor;

                // When the page background's luma is within 50 of PureWhite's, the HSV value is
                // reduced by 80, but only if it stays above zero. For example, a value of 200
                // becomes 120, while 80 or less is left unchanged.
                if (color != null && Math.Abs(BritezaColors.PureWhite.Luma() - color.Luma()) < 50)
                {
                    BritezaColors.PureWhite.ToHSV(out int h, out int s, out int v);
                    if (v - 80 > 0)
                    {
                        v -= 80;
                    }

                    return BritezaColor.FromHSV(h, s, v);
                }

                return BritezaColors.PureWhite;
            }

            if (HighlightedForSearch && _searchVisual == null)
            {
                float SearchVisualStroke = CompositionHelpers.ComputeSearchVisualStroke(Bounds.Size);
                // Half the stroke width is added to the view model's radius. For example, a radius
                // of 8 with a stroke of 4 gives 10.
                float cornerRadius = _baseViewModelBindingContext.Source.CornerRadius + SearchVisualStroke * 0.5f;
                _searchVisual = CreateShapeVisual(Bounds, cornerRadius, BritezaColors.Clear,
                   
                    ComputeSearchOuterColor(), ComputeSearchInnerColor(),
                    SearchVisualStroke, SearchBorderPercentage);

                CompositionHelpers.ConfigureSearchVisual(Composition, _searchVisual.Visual);
                // Inserted at the top of Root's children so it draws over the element's other
                // visuals.
                Root.Children.InsertAtTop(_searchVisual.Visual);
            }

            // The lambda reads _searchVisual.Frame, so it depends on the visual existing when the
            // helper invokes it.
            CompositionHelpers.AnimateSearchVisual(_searchVisual?.Visual, HighlightedForSearch, () =>
            {
                BritezaRect frame = _searchVisual.Frame;

                //compute the scaled sizes for the base search animation
                float maxDimension = Math.Min(frame.Width, frame.Height);
                float langleOffset = maxDimension * 0.1f;
                float sizeOffset = langleOffset * 0.65f;

                float scaledWidth = frame.Width + sizeOffset;
                float scaledHeight = frame.Height + sizeOffset;

                // A zero-width or zero-height frame falls back to a scale of 1 instead of dividing
                // by zero.
                float scaleX = frame.Width > 0 ? scaledWidth / frame.Width : 1.0f;
                float scaleY = frame.Height > 0 ? scaledHeight / frame.Height : 1.0f;

                //compute the scaled sizes for the bounce animation after search
                float resetSizeLangle = langleOffset * 2;
                // Twice the base offset. For the 100x200 frame this gives 120/100 = 1.2 and
                // 220/200 = 1.1.
                float resetSizeOffset = langleOffset * 2;

                float secondaryScaledWidth = frame.Width + resetSizeLangle;
                float secondaryScaledHeight = frame.Height + resetSizeOffset;

                float secondaryScaleX = frame.Width > 0 ? secondaryScaledWidth / frame.Width : 1.0f;
                float secondaryScaleY = frame.Height > 0 ? secondaryScaledHeight / frame.Height : 1.0f;


                Vector3KeyFrameAnimation animation = Composition.Compositor.CreateVector3KeyFrameAnimation();
                // Plays forever and alternates direction, so the scale pulses between the two key
                // frames every 600 ms.
                animation.IterationBehavior = AnimationIterationBehavior.Forever;
                animation.Direction = AnimationDirection.AlternateReverse;
                animation.Duration = TimeSpan.FromMilliseconds(600);

                animation.InsertKeyFrame(0.0f, new Vector3(scaleX, scaleY, 0));

                animation.InsertKeyFrame(1.0f, new Vector3(secondaryScaleX, secondaryScaleY, 0),
                    Composition.Compositor.CreateLinearEasingFunction());

                return animation;
            });
        }

        private void PageBackgroundColorChanged()
        {
            // Both search colors can depend on the page background, so the visual is discarded and
            // rebuilt before the derived hook runs.
            ResetSearchHighlight();
            PerformSearchHighlight();
            OnPageBackgroundColorChanged();
        }

        protected virtual void OnPageBackgroundColorChanged()
        {

        }

        protected virtual void AnimatePress()
        {
            float _scaleX = 1;
            float _scaleY = 1;
            // When released, the scale goes back to 1. When pressed, the target comes from the 0.9
            // factor and the parent's grid span.
            if (Pressed)
            {
                GridLayoutValues.ComputeHighlightScaleValues(0.9f, Parent.ViewModel.GridSpan,
                    out _scaleX, out _scaleY);
            }

            Root.StartAnimation("Scale", FactoryScaleAnimation(_scaleX, _scaleY));
        }

        /// <summary>
        /// A single-border rounded rectangle, used for the access highlight.
        /// </summary>
        protected virtual CompositionShapeVisual CreateShapeVisual(BritezaRect frame, float cornerRadius,
            BritezaColor backgroundColor, float borderWidth,
            BritezaColor borderColor)
        {
            return new CompositionRoundRectVisual(Composition, frame, cornerRadius,
                backgroundColor, borderWidth, borderColor);
        }

        /// <summary>
        /// A two-border rounded rectangle, used for the search highlight.
        /// </summary>
        protected virtual CompositionShapeVisual CreateShapeVisual(BritezaRect frame, float cornerRadius,
            BritezaColor backgroundColor, BritezaColor outerBorderColor, BritezaColor innerBorderColor, float outerBorderWidth,
            float innerBorderFactor)
        {
            return new CompositionRoundRectTwoBorderVisual(Composition, frame, cornerRadius,
                backgroundColor, outerBorderColor, innerBorderColor, outerBorderWidth, innerBorderFactor);
        }

        private class ButtonElementViewAutomationPeer : AutomationPeer, IInvokeProvider
        {
            private readonly ButtonViewBase<TViewModel, TModel> _owner;

            public ButtonElementViewAutomationPeer(ButtonViewBase<TViewModel, TModel> owner)
                : base()
            {
                _owner = owner;
            }

            #region IInvokeProvider Members

            /// <summary>
            /// Invokes SingleTappedCommand rather than the Tapped command used by pointer taps, and
            /// does nothing without a view model or command, or when the command cannot execute.
            /// </summary>
            public void Invoke()
            {
                TViewModel viewModel = _owner.ViewModel;
                if (viewModel == null)
                {
                    return;
                }

                if (viewModel.SingleTappedCommand == null)
                {
                    return;
                }

                if (viewModel.SingleTappedCommand.CanExecute())
                {
                    viewModel.SingleTappedCommand.Execute();
                }
            }

            #endregion

            protected override string GetNameCore()
            {
                TViewModel viewModel = _owner.ViewModel;
                if (viewModel == null)
                {
#pragma warning disable CS8603 // Possible null reference return.
                    return null;
#pragma warning restore CS8603 // Possible null reference return.
                }               

                // A non-blank Message wins over Label. When both are blank or whitespace, the peer
                // has no name.
                if (string.IsNullOrWhiteSpace(viewModel.Message))
                {
                    if (string.IsNullOrWhiteSpace(viewModel.Label))
                    {
#pragma warning disable CS8603 // Possible null reference return.
                        return null;
#pragma warning restore CS8603 // Possible null reference return.
                    }
                    else
                    {
                        return viewModel.Label;
                    }
                }
                else
                {
                    return viewModel.Message;
                }
            }

            protected override object GetPatternCore(PatternInterface patternInterface)
            {
                // Invoke is the only pattern supported.
                if (patternInterface == PatternInterface.Invoke)
                {
                    return this;
                }

#pragma warning disable CS8603 // Possible null reference return.
                return null;
#pragma warning restore CS8603 // Possible null reference return.
            }

            protected override bool IsControlElementCore()
            {
                return true;
            }

            protected override bool IsContentElementCore()
            {
                return true;
            }

            protected override AutomationControlType GetAutomationControlTypeCore()
            {
                return AutomationControlType.Button;
            }

            protected override Rect GetBoundingRectangleCore()
            {
                // Without a view model, the peer reports an empty rectangle.
                if (_owner.ViewModel == null)
                {
                    return Rect.Empty;
                }

                BritezaAccessRect accessibilityBounds = _owner.ViewModel.AccessibilityBounds;
                return new Rect(accessibilityBounds.Left, accessibilityBounds.Top,
                    accessibilityBounds.Width, accessibilityBounds.Height);
            }

            protected override bool IsOffscreenCore()
            {
                TViewModel viewModel = _owner.ViewModel;
                if (viewModel == null)
                {
                    return true;
                }

                // Only a ButtonElementViewModel in the Hidden state counts as offscreen. Any other
                // view model type is always reported on screen, and a missing view model is always
                // offscreen.
                ButtonElementViewModel buttonViewModel = (object)viewModel as ButtonElementViewModel;
                return buttonViewModel != null && buttonViewModel.ButtonVisibilityState == ButtonVisibilityState.Hidden;
            }

            protected override bool IsEnabledCore()
            {
                TViewModel viewModel = _owner.ViewModel;
                if (viewModel == null)
                {
                    return false;
                }

                // Enabled only in the Active accessibility state; no view model means disabled.
                return viewModel.AccessibilityState == AccessibilityState.Active;
            }
        }

    }
}
