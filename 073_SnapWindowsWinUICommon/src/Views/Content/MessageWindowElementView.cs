using System;
using System.Linq.Expressions;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Common;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.Access;
using WinUIPoint = global::Windows.Foundation.Point;
using WinUIRect = global::Windows.Foundation.Rect;

namespace Snap.Windows.WinUI.Common.Views.Content;

/// <summary>
/// Message Window View.
/// </summary>
public class MessageWindowElementView : AccessibleElementViewBase<MessageWindowElementViewModel>
{
    /// <summary>
    /// There are two bindings. This one tracks which message-window view model the element holds,
    /// and the next one follows that inner view model's highlight info.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<MessageWindowElementView, MessageWindowElementViewModel>
        ViewModelBindingDescription;

    private static readonly SimpleOneWayBindingDescription<MessageWindowElementView, MessageWindowViewModel>
        MessageWindowBindingDescription;

    private CompositionShapeVisual? _accessHighlightVisual;
    private MessageWindowViewModel? _messageWindowViewModel;
    private SimpleOneWayBindingContext<MessageWindowElementView, MessageWindowViewModel>? _messageWindowBindingContext;
    /// <summary>
    /// Null until a message-window view model is bound and the factory recognises its type.
    /// </summary>
    protected MessageWindowView? MessageWindowView { get; private set; }
    private bool _pressed;
    private SimpleOneWayBindingContext<MessageWindowElementView, MessageWindowElementViewModel>? _viewModelBindingContext;

    /// <summary>
    /// Class constructor.
    /// </summary>
    /// <param name="composition">Composition factory</param>
    /// <param name="parent">The parent GridElementView</param>
    /// <param name="viewModel">Specified MessageWindowElementViewModel</param>
    public MessageWindowElementView(ICompositionFactory composition, GridElementView parent, MessageWindowElementViewModel viewModel) : base(composition, parent, viewModel)
    {
    }

    /// <summary>
    /// A swap tears down the old binding and view before the new ones are built, so no visuals or
    /// bindings from the old view model linger.
    /// </summary>
    private MessageWindowViewModel MessageWindowViewModel
    {
        get => _messageWindowViewModel;
        set
        {
            if (_messageWindowViewModel == value)
            {
                return;
            }

            _messageWindowBindingContext?.Dispose();
            _messageWindowBindingContext = null;

            if (MessageWindowView != null)
            {
                // The background visual is taken out of Root before disposal, so Root never keeps
                // a disposed visual.
                Root.Children.Remove(MessageWindowView.BackgroundVisual.Visual);
                MessageWindowView.Dispose();
                MessageWindowView = null;
            }

            _messageWindowViewModel = value;
            if (value == null)
            {
                return;
            }

            _messageWindowBindingContext =
                new SimpleOneWayBindingContext<MessageWindowElementView, MessageWindowViewModel>(this,
                    _messageWindowViewModel, MessageWindowBindingDescription);

            MessageWindowView = FactoryMessageWindowView();
            MessageWindowView.InitializeBindings();

            // Before the first render, OnCreateVisualTree builds and inserts these visuals. Doing
            // it here as well would insert them twice.
            if (HasRendered)
            {
                MessageWindowView.CreateVisualTree();
                Root.Children.InsertAtTop(MessageWindowView.BackgroundVisual.Visual);
            }
        }
    }

    /// <summary>
    /// Returns true if this is being pressed. False otherwise.
    /// </summary>
    public bool Pressed
    {
        get => _pressed;
        // The value is always stored, but it is animated only after rendering. Released returns to
        // a scale of 1.
        set
        {
            if (_pressed != value)
            {
                _pressed = value;
                if (HasRendered)
                {
                    float scx = 1f, scy = 1f;
                    if (Pressed)
                    {
                        // The pressed scale aims at 95%, with per-axis values adjusted for the
                        // element's grid span.
                        GridLayoutValues.ComputeHighlightScaleValues(0.95f, Parent.ViewModel.GridSpan, out scx, out scy);
                    }

                    Root.StartAnimation("Scale", FactoryScaleAnimation(scx, scy));
                }
            }
        }
    }

    /// <inheritdoc />
    public override void InitializeBindings()
    {
        _viewModelBindingContext?.Dispose();
        _viewModelBindingContext = null;

        _viewModelBindingContext = new SimpleOneWayBindingContext<MessageWindowElementView, MessageWindowElementViewModel>(this, ViewModel, ViewModelBindingDescription);
    }

    /// <inheritdoc />
    public override bool PointerPressed(WinUIPoint position)
    {
        // The inner message view gets first claim on the press. If it handles the press, this
        // element does not enter the pressed state.
        if (MessageWindowView.PointerPressed(position))
        {
            return true;
        }

        // Returning false lets the event continue even when the element shows as pressed.
        Pressed = CanTap(position);

        return false;
    }

    /// <inheritdoc />
    public override bool PointerMoved(WinUIPoint position)
    {
        if (Pressed)
        {
            // Dragging outside the bounds drops the press. Moving back in does not restore it,
            // because only a new press sets it again.
            Pressed = CanTap(position);
        }

        return false;
    }

    /// <inheritdoc />
    public override bool PointerReleased(WinUIPoint position)
    {
        if (Pressed)
        {
            Pressed = false;
            // Tapped runs only when the release lands inside the bounds, so dragging off cancels
            // the tap.
            if (CanTap(position))
            {
                ViewModel.Tapped?.Execute(null);
            }
        }

        return false;
    }

    /// <inheritdoc />
    public override bool DoubleTapped(WinUIPoint position)
    {
        // A double tap runs whatever the pressed state is.
        ViewModel.DoubleTapped?.Execute(null);

        return false;
    }

    /// <inheritdoc />
    public override void PointerCancelled()
    {
        // A cancel clears the pressed scale without running Tapped.
        Pressed = false;
    }

    /// <inheritdoc />
    public override void DidBeginDragMoving()
    {
        // Starting a drag-move ends the press, so the release that follows cannot count as a tap.
        Pressed = false;
    }

    /// <inheritdoc />
    protected override IVisualCreator? OnCreateVisualTree(bool animate)
    {
        MessageWindowView.CreateVisualTree();
        Root.Children.InsertAtTop(MessageWindowView.BackgroundVisual.Visual);

        // The fade-in plays only when the caller asks for an animated creation.
        if (animate)
        {
            Root.StartAnimation("Opacity", Composition.FastFadeInAnimation);
        }
        return null;
    }

    /// <inheritdoc />
    protected override void OnLayoutSubVisuals()
    {
        // The highlight visual is created lazily on the first highlight, so it may still be null
        // during layout.
        if (_accessHighlightVisual != null)
        {
            _accessHighlightVisual.Frame = Bounds;
        }

        MessageWindowView.LayoutVisuals();
    }

    /// <inheritdoc />
    protected override void PerformAccessHighlight(SnapHighlightInfo oldvalue, SnapHighlightInfo newValue)
    {
        // Highlights that arrive before rendering, or with no message view, are ignored.
        if (HasRendered && MessageWindowView != null)
        {
            // A selection highlight gives the same shrink as a finger press.
            Pressed = newValue.Options.HasFlag(HighlightOptions.Selection);

            // Created once with a clear fill and no border, then reused. DoAccessHighlight applies
            // the real styling each time.
            _accessHighlightVisual ??= new CompositionRoundRectVisual(
                Composition,
                Bounds,
                0,
                BritezaColors.Clear, 0, BritezaColors.Clear);

            AccessHighlightHelper.DoAccessHighlight(
                newValue,
                Parent.AccessZoomHandler,
                _accessHighlightVisual,
                Root,
                GetAccessHighlightStyle());
        }
    }

    /// <summary>
    /// The style copies the message window's corners, colours and border, so the highlight follows
    /// its shape. The page colour falls back to clear.
    /// </summary>
    private AccessHighlightStyle GetAccessHighlightStyle()
    {
        return new AccessHighlightStyle()
        {
            OutlineThickness = GridLayoutValues.ComputeOutlineThickness(),
            TargetCornerRadius = MessageWindowViewModel.CornerRadius,
            TargetFillColor = MessageWindowViewModel.BackgroundColor,
            TargetParentFillColor = GridView.ViewModel.BackgroundColor ?? BritezaColors.Clear,
            TargetBorderColor = MessageWindowView.BorderColor,
            TargetBorderThickness = MessageWindowView.BorderThickness
        };
    }

    /// <inheritdoc />
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new MessageWindowElementViewAutomationPeer(this);
    }

    /// <inheritdoc />
    protected override void Dispose(bool views, bool viewmodels)
    {
        if (views)
        {
            _accessHighlightVisual?.Dispose();
            _accessHighlightVisual = null;

            _viewModelBindingContext?.Dispose();
            _viewModelBindingContext = null;

            _messageWindowBindingContext?.Dispose();
            _messageWindowBindingContext = null;
        }

        var bothViewsAndViewModels = views && viewmodels;
        MessageWindowView.MaybeUnconventionalDispose(!bothViewsAndViewModels);

        base.Dispose(views, viewmodels);
    }

    private MessageWindowView? FactoryMessageWindowView()
    {
        if (MessageWindowViewModel is PlaintextMessageWindowViewModel plainTextVm)
        {
            return new PlaintextMessageWindowView(Composition, this, plainTextVm);
        }
        if (MessageWindowViewModel is SymbolMessageWindowViewModel symbolVm)
        {
            return new SymbolMessageWindowView(Composition, this, symbolVm);
        }
        return null;
    }

    /// <summary>
    /// A tap needs a position inside Bounds and an executable Tapped command. A null command counts
    /// as not tappable.
    /// </summary>
    private bool CanTap(WinUIPoint position)
    {
        if (!Bounds.Contains(position))
        {
            return false;
        }

        return ViewModel.Tapped?.CanExecute(null) ?? false;
    }

    static MessageWindowElementView()
    {
        var bindingBuilder =
            new SimpleOneWayBindingDescription<MessageWindowElementView,
                MessageWindowElementViewModel>();
        {
            bindingBuilder.Add(v => v.MessageWindowViewModel, vm => vm.MessageWindowViewModel);

            ViewModelBindingDescription = bindingBuilder;
        }

        var messageWindowBindingBuilder =
            new SimpleOneWayBindingDescription<MessageWindowElementView, MessageWindowViewModel>();
        {
            messageWindowBindingBuilder.Add(v => v.AccessHighlightInfo, vm => vm.AccessHighlightInfo);

            MessageWindowBindingDescription = messageWindowBindingBuilder;
        }
    }

    /// <summary>
    /// This peer presents the element to screen readers as a Text control with the Invoke pattern,
    /// so it can be named and activated.
    /// </summary>
    class MessageWindowElementViewAutomationPeer : AutomationPeer, IInvokeProvider
    {
        private readonly MessageWindowElementView _owner;

        public MessageWindowElementViewAutomationPeer(MessageWindowElementView owner)
        {
            _owner = owner;
        }

        #region IInvokeProvider implementation

        public void Invoke()
        {
            // Handle the case where VM's been disposed
            if (_owner.ViewModel == null)
            {
                return;
            }

            // Invoke behaves like a tap and runs only when the command can execute.
            if (_owner.ViewModel.Tapped?.CanExecute(null) ?? false)
            {
                _owner.ViewModel.Tapped.Execute(null);
            }
        }

        #endregion IInvokeProvider implementation

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override string GetNameCore()
        {
            // The accessible name is the message window's label. It is null once either view model
            // is gone.
            return _owner.ViewModel?.MessageWindowViewModel?.Label;
        }

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override object GetPatternCore(PatternInterface patternInterface)
        {
            // Invoke is the only pattern supported. Every other pattern returns null.
            return patternInterface == PatternInterface.Invoke ? this : null;
        }

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return true;
        }

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override bool IsContentElementCore()
        {
            return true;
        }

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Text;
        }

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override WinUIRect GetBoundingRectangleCore()
        {
            // Handle the case where VM's been disposed
            if (_owner.ViewModel == null)
            {
                return WinUIRect.Empty;
            }

            // The bounds come from the view model's accessibility rectangle, copied field by
            // field.
            BritezaAccessRect rect = _owner.ViewModel.AccessibilityBounds;
            return new WinUIRect(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override bool IsOffscreenCore()
        {
            // The element is always reported as on screen.
            return false;
        }

        /// <summary>
        /// This is a special case, because MessageWindow is not a control.  If it
        /// were child class of Control, this would not be needed.
        /// </summary>
        protected override bool IsEnabledCore()
        {
            // Handle the case where VM's been disposed
            return _owner.ViewModel != null && (_owner.ViewModel.AccessibilityState == AccessibilityState.Active);
        }
    }
}
