using System;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    public sealed partial class FirstThenDialogView : global::Snap.Windows.WinUI.Common.Views.Content.BaseBehaviorSupportDialogView
    {
        public FirstThenDialogView(global::Snap.Core.ViewModels.Content.BehaviorSupportDialogViewModelBase viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        public global::Snap.Core.ViewModels.Content.FirstThenDialogViewModel ViewModel => (global::Snap.Core.ViewModels.Content.FirstThenDialogViewModel)DataContext;

        protected override void HandleSizeChanged()
        {
            base.HandleSizeChanged();
            UpdateSizing();
        }

        private void UpdateSizing()
        {
            var maxButtonPanelWidth = Math.Min(RootElement.ActualWidth, MaxButtonPanelWidth);
            ButtonWidth = ButtonWidthPercentage * maxButtonPanelWidth;
            var buttonMargin = FirstButton.Margin.Left;

            var arrowMargin = Math.Min((maxButtonPanelWidth - 2 * (ButtonWidth + buttonMargin)) / 2, MaxArrowHorizontalSpacing);
            ArrowMargin = new Thickness(arrowMargin, 0, arrowMargin, 0);

            ButtonHeight = ButtonHeightPercentage * RootElement.ActualHeight;
            SmartSymFontSize = Core.ViewModels.Common.GridLayoutHelper.GetSuggestedFontSize(new Briteza.DataStructures.BritezaSize((float)ButtonWidth, (float)ButtonHeight));
        }

        protected override void OnUpdateAccessibilityBounds()
        {
            base.OnUpdateAccessibilityBounds();
            ViewModel.FirstButtonData.AccessibilityBounds = FirstButton.ToApplicationRect().ToBritezaAccessRect();
            ViewModel.ThenButtonData.AccessibilityBounds = ThenButton.ToApplicationRect().ToBritezaAccessRect();
            ViewModel.ExitButtonData.AccessibilityBounds = CloseButton.ToApplicationRect().ToBritezaAccessRect();
        }

        private const double ButtonHeightPercentage = 0.6;
        private const double ButtonWidthPercentage = 0.35;
        private const double MaxArrowHorizontalSpacing = 40;
        private const double MaxButtonPanelWidth = 1500;

        /// <summary>
        /// WithBinding ButtonWidth dependency property
        /// </summary>
        public static readonly DependencyProperty ButtonWidthProperty = DependencyPropertyHelper.CreateDependencyProperty<FirstThenDialogView>(nameof(ButtonWidth));
        public double ButtonWidth{ get => (double)GetValue(ButtonWidthProperty); set => SetValue(ButtonWidthProperty, value); }

        /// <summary>
        /// WithBinding ButtonHeight dependency property
        /// </summary>
        public static readonly DependencyProperty ButtonHeightProperty = DependencyPropertyHelper.CreateDependencyProperty<FirstThenDialogView>(nameof(ButtonHeight));
        public double ButtonHeight{ get => (double)GetValue(ButtonHeightProperty); set => SetValue(ButtonHeightProperty, value); }

        /// <summary>
        /// WithBinding ArrowMargin dependency property
        /// </summary>
        public static readonly DependencyProperty ArrowMarginProperty = DependencyPropertyHelper.CreateDependencyProperty<FirstThenDialogView>(nameof(ArrowMargin));
        public Thickness ArrowMargin{ get => (Thickness)GetValue(ArrowMarginProperty); set => SetValue(ArrowMarginProperty, value); }

        /// <summary>
        /// WithBinding SmartSymFontSize dependency property
        /// </summary>
        public static readonly DependencyProperty SmartSymFontSizeProperty = DependencyPropertyHelper.CreateDependencyProperty<FirstThenDialogView>(nameof(SmartSymFontSize), (float)24, null);
        public float SmartSymFontSize{ get => (float)GetValue(SmartSymFontSizeProperty); set => SetValue(SmartSymFontSizeProperty, value); }
    }
}
