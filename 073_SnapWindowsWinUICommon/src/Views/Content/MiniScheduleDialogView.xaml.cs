/*
 * Lays out a dialog row of up to four schedule steps, each made of a button, a label, a spacer
 * and, for every step but the final one, an arrow. Once the view has loaded, only the groups whose
 * button model carries content are shown, and they are chained left to right in a RelativePanel,
 * with arrows drawn only between visible steps. Size changes recompute the button, spacer, arrow
 * and font values into dependency properties that the markup can bind to. Accessibility refreshes
 * copy each visible button's on-screen rectangle back into its view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;
using Snap.Core.Common;
using Briteza.LanguageModel.Core;
using Snap.Core.ViewModels.Common;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public sealed partial class MiniScheduleDialogView : BaseBehaviorSupportDialogView
    {
        /// <summary>
        /// Buttons take this share of the dialog height and arrows this share of the button height;
        /// the Max constants cap the button size and the width used for the whole row.
        /// </summary>
        const double ButtonHeightPercentage = 0.4;
        const double ArrowHeightPercentage = 0.5;
        const double MaxButtonWidth = 250;
        const double MaxButtonHeight = 300;
        const double MaxButtonPanelWidth = 1500;

        /// <summary>
        /// Stays null until OnLoaded fills it, so the sizing and lookup paths check for null; the
        /// list order is the left-to-right order on screen.
        /// </summary>
        List<ButtonGroup> _buttonGroups;

        public MiniScheduleDialogView(BehaviorSupportDialogViewModelBase viewModel)
            : base(viewModel)
        {
            InitializeComponent();
        }

        public MiniScheduleDialogViewModel ViewModel => (MiniScheduleDialogViewModel) DataContext;

        /// <summary>
        /// Every group is hidden first, so a group that has become empty since the last pass does
        /// not stay visible, and then only non-empty groups are shown again.
        /// </summary>
        void UpdateLayoutConstraints()
        {
            // Reset others
            foreach (var item in _buttonGroups)
            {
                item.Hide();
            }

            // Set layout from left
            var visibleGroups = GetVisibleButtonGroups();
            // With no visible groups, everything stays collapsed and no anchors are set.
            if (!visibleGroups.Any())
            {
                return;
            }

            ButtonGroup beforeGroup = null;
            for (var i = 0; i < visibleGroups.Count; i++)
            {
                var group = visibleGroups[i];

                // The first visible group anchors to the leading spacer, and each later one
                // anchors to the previous visible group's spacer, so hidden groups leave no gap in
                // the chain.
                if (beforeGroup == null)
                {
                    group.SetRightOf(Spacer0);
                }
                else
                {
                    group.SetRightOf(beforeGroup.Spacer);
                }

                // Only visible groups other than the rightmost get an arrow; the last list entry
                // is never given true here, so its null Arrow is never reached by Show.
                var showArrow = i < visibleGroups.Count - 1;
                group.Show(showArrow);

                beforeGroup = group;
            }

            // Force layout update
            ButtonPanel.UpdateLayout();
        }

        protected override void OnUpdateAccessibilityBounds()
        {
            base.OnUpdateAccessibilityBounds();

            // Update buttons
            var visibleGroups = GetVisibleButtonGroups();
            foreach (var group in visibleGroups)
            {
                group.UpdateAccessibilityBounds();
            }

            // Update exit button
            ViewModel.ExitButtonData.AccessibilityBounds = CloseButton.ToApplicationRect().ToBritezaAccessRect();
        }

        protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The list must exist before UpdateLayoutConstraints runs, because that method walks
            // it without a null check.
            _buttonGroups = new List<ButtonGroup>
            {
                new ButtonGroup(FirstButton, FirstLabel, Spacer1, Arrow1),
                new ButtonGroup(NextButton, NextLabel, Spacer2, Arrow2),
                new ButtonGroup(ThenButton, ThenLabel, Spacer3, Arrow3),
                new ButtonGroup(LastButton, LastLabel, Spacer4),
            };

            UpdateLayoutConstraints();

            base.OnLoaded(sender, routedEventArgs);
        }

        protected override void HandleSizeChanged()
        {
            base.HandleSizeChanged();

            UpdateSizing();
        }

        void UpdateSizing()
        {
            // Size changes can arrive before OnLoaded has built the groups.
            if (_buttonGroups == null)
            {
                return;
            }

            var visibleGroups = GetVisibleButtonGroups();
            if (!visibleGroups.Any())
            {
                return;
            }

            // The row width is split into one share per visible button plus one more, and that
            // share is capped at MaxButtonWidth. Example: with a width of 1200 and 3 visible
            // groups, each share is 1200 / 4 = 300, which gives ButtonWidth = 250. With
            // ActualHeight 600, ButtonHeight = min(240, 300) = 240 and ArrowHeight = 120.
            var panelWidth = Math.Min(RootElement.ActualWidth, MaxButtonPanelWidth);
            var widthPerButton = panelWidth / (visibleGroups.Count + 1);
            ButtonWidth = Math.Min(widthPerButton, MaxButtonWidth);
            ButtonHeight = Math.Min(ButtonHeightPercentage * ActualHeight, MaxButtonHeight);
            ArrowHeight = ArrowHeightPercentage * ButtonHeight;

            var spacerCount = visibleGroups.Count + 1;
            // Whatever width the buttons leave is spread over one more spacer than there are
            // buttons; continuing the example, the spacers get (1200 - 3 * 250) / 4 = 112.5 each.
            SpacerWidth = (panelWidth - ButtonWidth * visibleGroups.Count) / spacerCount;

            // The font size is derived from the final button box, so it follows both the width cap
            // and the height cap.
            SmartSymFontSize = GridLayoutHelper.GetSuggestedFontSize(new BritezaSize((float) ButtonWidth, (float) ButtonHeight), 1f);
        }

        List<ButtonGroup> GetVisibleButtonGroups()
        {
            if (_buttonGroups == null)
            {
                return new List<ButtonGroup>(0);
            }

            // Visibility is worked out again from the view models on each call rather than cached.
            return _buttonGroups.Where(group => !group.IsEmpty()).ToList();
        }

        public double ButtonWidth
        {
            get => (double) GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }

        public double ButtonHeight
        {
            get => (double) GetValue(ButtonHeightProperty);
            set => SetValue(ButtonHeightProperty, value);
        }

        public double SpacerWidth
        {
            get => (double) GetValue(SpacerWidthProperty);
            set => SetValue(SpacerWidthProperty, value);
        }

        public double ArrowHeight
        {
            get => (double) GetValue(ArrowHeightProperty);
            set => SetValue(ArrowHeightProperty, value);
        }

        public float SmartSymFontSize
        {
            get => (float) GetValue(SmartSymFontSizeProperty);
            set => SetValue(SmartSymFontSizeProperty, value);
        }

        /// <summary>
        /// These properties are created with no change callback, so setting them only updates
        /// whatever binds to them.
        /// </summary>
        public static readonly DependencyProperty ButtonWidthProperty =
            DependencyPropertyHelper.CreateDependencyProperty<MiniScheduleDialogView>(
                nameof(ButtonWidth),
                (Action<MiniScheduleDialogView, DependencyPropertyChangedEventArgs>) null);

        public static readonly DependencyProperty ButtonHeightProperty =
            DependencyPropertyHelper.CreateDependencyProperty<MiniScheduleDialogView>(
                nameof(ButtonHeight),
                (Action<MiniScheduleDialogView, DependencyPropertyChangedEventArgs>) null);

        public static readonly DependencyProperty SpacerWidthProperty =
            DependencyPropertyHelper.CreateDependencyProperty<MiniScheduleDialogView>(
                nameof(SpacerWidth),
                (Action<MiniScheduleDialogView, DependencyPropertyChangedEventArgs>) null);

        public static readonly DependencyProperty ArrowHeightProperty =
            DependencyPropertyHelper.CreateDependencyProperty<MiniScheduleDialogView>(
                nameof(ArrowHeight),
                (Action<MiniScheduleDialogView, DependencyPropertyChangedEventArgs>) null);

        /// <summary>
        /// Starts at 24 until UpdateSizing first runs with at least one visible group.
        /// </summary>
        public static readonly DependencyProperty SmartSymFontSizeProperty =
            DependencyPropertyHelper.CreateDependencyProperty<FirstThenDialogView>(
                nameof(SmartSymFontSize),
                24f,
                (Action<FirstThenDialogView, DependencyPropertyChangedEventArgs>) null);

        /// <summary>
        /// Bundles the controls of one step so they can be shown, hidden and positioned together;
        /// Spacer and Arrow are optional in the constructor.
        /// </summary>
        private class ButtonGroup
        {
            public ButtonGroup(
                AccessibleButton button,
                TextBlock label,
                Rectangle spacer = default,
                CompositionImage arrow = default
            )
            {
                Button = button;
                Label = label;
                Spacer = spacer;
                Arrow = arrow;
            }

            public AccessibleButton Button { get; }
            public TextBlock Label { get; }
            public Rectangle Spacer { get; }
            public CompositionImage Arrow { get; }

            /// <summary>
            /// A group counts as empty only when its button has a view model whose label and
            /// message are both null or empty and whose image is null.
            /// </summary>
            public bool IsEmpty()
            {
                var viewModel = Button.ViewModel;
                return viewModel != null &&
                       string.IsNullOrEmpty(viewModel.Label) &&
                       string.IsNullOrEmpty(viewModel.Message) &&
                       viewModel.Image == null;
            }

            public void Hide()
            {
                Button.Visibility = Visibility.Collapsed;
                Label.Visibility = Visibility.Collapsed;
                Spacer.Visibility = Visibility.Collapsed;
                // The final group is built without an arrow, so Arrow can be null here.
                if (Arrow != null)
                {
                    Arrow.Visibility = Visibility.Collapsed;
                }
            }

            public void Show(bool showArrow)
            {
                Button.Visibility = Visibility.Visible;
                Label.Visibility = Visibility.Visible;
                Spacer.Visibility = Visibility.Visible;
                // A false value leaves the arrow in its current state, which relies on Hide having
                // collapsed it earlier in the same pass.
                if (showArrow)
                {
                    Arrow.Visibility = Visibility.Visible;
                }
            }

            public void SetRightOf(Rectangle spacer)
            {
                // Only the button is anchored here; the group's spacer is what the next visible
                // group anchors to.
                RelativePanel.SetRightOf(Button, spacer);
            }

            public void UpdateAccessibilityBounds()
            {
                var viewModel = Button.ViewModel;
                // Without a view model there is nowhere to store the bounds.
                if (viewModel == null)
                {
                    return;
                }

                viewModel.AccessibilityBounds = Button.ToApplicationRect().ToBritezaAccessRect();
            }
        }
    }
}
