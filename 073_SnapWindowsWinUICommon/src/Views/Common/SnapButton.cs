/*
 * Extends the WinUI Button with a long-hold command, a configurable press-scale ratio, a corner
 * radius hook and optional forwarding of pointer events to the parent. A press starts a 500 ms
 * timer. If the timer ticks before release, exit, cancel or capture loss, LongHoldCommand runs and
 * the following release is swallowed. The press animations come from the template, so
 * HighlightRatio is pushed into them both when it changes and when the template is applied.
 */
using System;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Style = Microsoft.UI.Xaml.Style;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class SnapButton : Button
    {
        /// <summary>
        /// Changes call HandleCornerRadiusChanged, which subclasses can override.
        /// </summary>
        public static readonly DependencyProperty SnapCornerRadiusProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapButton>("SnapCornerRadius",
                OnCornerRadiusChanged);

        public static readonly DependencyProperty LongHoldCommandProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapButton>("LongHoldCommand", null);

        public static readonly DependencyProperty IsLongHoldEnabledProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapButton>("IsLongHoldEnabled", null);

        /// <summary>
        /// The default of 0.9 becomes the target value of both press-scale animations.
        /// </summary>
        public static readonly DependencyProperty HighlightRatioProperty =
            DependencyPropertyHelper.CreateDependencyProperty<SnapButton>("HighlightRatio", 0.9,
                OnHighlightRatioChanged);

        /// <summary>
        /// Set when the long-hold command runs, so OnPointerReleased swallows the release; a new
        /// press, exit, cancel or capture loss clears it.
        /// </summary>
        protected bool _longPressCommandWasJustExecuted;
        private DoubleAnimation _buttonPressedScaleXAnimation;
        private DoubleAnimation _buttonPressedScaleYAnimation;
        private DispatcherTimer _longHoldTimer;

        public SnapButton() : this("SnapButtonStyle")
        {
        }

        public SnapButton(string styleKey)
        {
            if (string.IsNullOrEmpty(styleKey))
            {
                throw new ArgumentNullException(nameof(styleKey));
            }

            // The style comes from application resources; a resource that is not a Style leaves
            // Style null.
            Style = Application.Current.Resources[styleKey] as Style;
        }

        public CornerRadius SnapCornerRadius
        {
            get { return (CornerRadius) GetValue(SnapCornerRadiusProperty); }
            set { SetValue(SnapCornerRadiusProperty, value); }
        }

        public ICommand LongHoldCommand
        {
            get { return (ICommand) GetValue(LongHoldCommandProperty); }
            set { SetValue(LongHoldCommandProperty, value); }
        }

        public bool IsLongHoldEnabled
        {
            get { return (bool) GetValue(IsLongHoldEnabledProperty); }
            set { SetValue(IsLongHoldEnabledProperty, value); }
        }

        public double HighlightRatio
        {
            get { return (double) GetValue(HighlightRatioProperty); }
            set { SetValue(HighlightRatioProperty, value); }
        }

        public bool ForwardPointerEventsToParent { get; set; }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Either animation may be null when the template has no element of that name;
            // UpdateHighlightRatio checks for this.
            _buttonPressedScaleXAnimation =
                GetTemplateChild("PressedScaleXAnimation") as DoubleAnimation;
            _buttonPressedScaleYAnimation =
                GetTemplateChild("PressedScaleYAnimation") as DoubleAnimation;

            // A ratio set before the template loaded is applied here.
            UpdateHighlightRatio();
        }

        protected override void OnPointerPressed(PointerRoutedEventArgs e)
        {
            // Clears the flag before the base handler runs, so each press starts fresh.
            _longPressCommandWasJustExecuted = false;
            base.OnPointerPressed(e);

            if (ForwardPointerEventsToParent)
            {
                // Button marks press events as handled; unmarking them lets parents still receive
                // them.
                e.Handled = false;
            }

            BeginLongPress();
        }

        protected override void OnPointerMoved(PointerRoutedEventArgs e)
        {
            base.OnPointerMoved(e);
            if (ForwardPointerEventsToParent)
            {
                e.Handled = false;
            }
        }

        protected override void OnPointerReleased(PointerRoutedEventArgs e)
        {
            // Skipping base.OnPointerReleased keeps the Button from treating this release as a
            // click; the tick has already stopped the timer.
            if (_longPressCommandWasJustExecuted)
            {
                e.Handled = true;
                return;
            }

            base.OnPointerReleased(e);
            if (ForwardPointerEventsToParent)
            {
                e.Handled = false;
            }

            CancelLongPress();
        }

        protected override void OnPointerExited(PointerRoutedEventArgs e)
        {
            _longPressCommandWasJustExecuted = false;
            base.OnPointerExited(e);
            CancelLongPress();
        }

        protected override void OnPointerCanceled(PointerRoutedEventArgs e)
        {
            _longPressCommandWasJustExecuted = false;
            base.OnPointerCanceled(e);
            CancelLongPress();
        }

        protected override void OnPointerCaptureLost(PointerRoutedEventArgs e)
        {
            _longPressCommandWasJustExecuted = false;
            base.OnPointerCaptureLost(e);
            CancelLongPress();
        }

        protected void BeginLongPress()
        {
            if (!IsLongHoldEnabled)
                return;

            // Stops any earlier timer so that only one long hold is pending.
            _longHoldTimer?.Stop();
            _longHoldTimer = new DispatcherTimer();
            _longHoldTimer.Interval = TimeSpan.FromMilliseconds(500);
            _longHoldTimer.Tick += (sender, o) =>
            {
                // Stops the timer first, so the command runs at most once per press.
                CancelLongPress();

                // If we have a command and we can execute it, execute it.
                if (LongHoldCommand != null && LongHoldCommand.CanExecute(this))
                {
                    LongHoldCommand.Execute(this);

                    // Make sure when we release the long press, that command is not executed.
                    _longPressCommandWasJustExecuted = true;
                }
            };
            _longHoldTimer.Start();
        }

        protected void CancelLongPress()
        {
            _longHoldTimer?.Stop();
            // Dropping the reference lets a later BeginLongPress create a fresh timer.
            _longHoldTimer = null;
        }

        protected virtual void HandleCornerRadiusChanged()
        {
        }

        private static void OnHighlightRatioChanged(SnapButton sender,
            DependencyPropertyChangedEventArgs args)
        {
            sender.UpdateHighlightRatio();
        }

        private static void OnCornerRadiusChanged(SnapButton sender,
            DependencyPropertyChangedEventArgs args)
        {
            sender.HandleCornerRadiusChanged();
        }

        private void UpdateHighlightRatio()
        {
            // Guards against templates without the named animations and against calls made before
            // OnApplyTemplate.
            if (_buttonPressedScaleXAnimation != null)
            {
                _buttonPressedScaleXAnimation.To = HighlightRatio;
            }

            if (_buttonPressedScaleYAnimation != null)
            {
                _buttonPressedScaleYAnimation.To = HighlightRatio;
            }
        }
    }
}
