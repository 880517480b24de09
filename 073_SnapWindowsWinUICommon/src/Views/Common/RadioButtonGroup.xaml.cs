/*
 * Shows a group of radio-style choices as a list view, and records the clicked choice in a
 * RadioButtonGroupViewModel. The constructor subscribes to the list view's item clicks, and
 * Dispose removes that handler. Each click that carries an EnumItem<Enum> different from the
 * current one becomes the view model's SelectedItem. After every click the list view's own
 * selection is cleared, so the chosen value is kept only in the view model. The dependency
 * properties hold layout and brush settings for the control.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Snap.Core.ViewModels.Common;

// ReSharper disable once CheckNamespace
// ReSharper disable PartialTypeWithSinglePart

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class RadioButtonGroup: DataContextControl
    {
        /// <summary>
        /// The default stacks the items vertically; ItemLayout is a separate setting with its own
        /// default.
        /// </summary>
        public static DependencyProperty OrientationProperty = DependencyPropertyHelper
            .CreateDependencyProperty<RadioButtonGroup>(
                nameof(Orientation), Orientation.Vertical);
        
        /// <summary>
        /// Kept apart from Orientation, with a horizontal default, so the group's direction and
        /// each item's layout can be set independently.
        /// </summary>
        public static DependencyProperty ItemLayoutProperty = DependencyPropertyHelper
            .CreateDependencyProperty<RadioButtonGroup>(
                nameof(ItemLayout), Orientation.Horizontal);

        /// <summary>
        /// Margin to use for each item in the list.
        /// </summary>
        public static DependencyProperty ItemMarginProperty = DependencyPropertyHelper
            .CreateDependencyProperty<RadioButtonGroup>(
                nameof(ItemMargin), new Thickness(0, 0, 5, 0));

        /// <summary>
        /// Indicating the minimum width of the items in a RadioButtonGroup.
        /// </summary>
        public static DependencyProperty MinItemWidthProperty = DependencyPropertyHelper
            .CreateDependencyProperty<RadioButtonGroup>(
                nameof(MinItemWidth), 60);

        /// <summary>
        /// Indicating the maximum width of the items in a RadioButtonGroup.
        /// </summary>
        public static DependencyProperty MaxItemWidthProperty = DependencyPropertyHelper
            .CreateDependencyProperty<RadioButtonGroup>(
                nameof(MaxItemWidth), 200);

        /// <summary>
        /// No default is passed here, which is why the CheckedBrush property below is nullable.
        /// </summary>
        public static DependencyProperty CheckedBrushProperty = DependencyPropertyHelper
            .CreateDependencyProperty<RadioButtonGroup>(
                nameof(CheckedBrush));

        public static DependencyProperty DotBackgroundBrushProperty = DependencyPropertyHelper
            .CreateDependencyProperty<RadioButtonGroup>(
                nameof(DotBackgroundBrush), new SolidColorBrush(Microsoft.UI.Colors.White));
        
        public RadioButtonGroup()
        {
            // RadioListView is created from the XAML here, so this call must run before the
            // handler is attached.
            InitializeComponent();
            RadioListView.ItemClick += OnRadioItemClicked;
        }

        public RadioButtonGroupViewModel? ViewModel
        {
            // A direct cast, so a data context of any other type throws InvalidCastException
            // instead of returning null.
            get => (RadioButtonGroupViewModel?)DataContextHandler.DataContext;
            set => DataContextHandler.DataContext = value;
        }

        public Orientation Orientation
        {
            get => (Orientation) GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public Thickness ItemMargin
        {
            get => (Thickness)GetValue(ItemMarginProperty);
            set => SetValue(ItemMarginProperty, value);
        }

        public double MinItemWidth
        {
            get => (double)GetValue(MinItemWidthProperty);
            set => SetValue(MinItemWidthProperty, value);
        }

        public double MaxItemWidth
        {
            get => (double)GetValue(MaxItemWidthProperty);
            set => SetValue(MaxItemWidthProperty, value);
        }

        public Orientation ItemLayout
        {
            get => (Orientation)GetValue(ItemLayoutProperty);
            set => SetValue(ItemLayoutProperty, value);
        }

        public SolidColorBrush? CheckedBrush
        {
            get => (SolidColorBrush?)GetValue(CheckedBrushProperty);
            set => SetValue(CheckedBrushProperty, value);
        }

        public SolidColorBrush DotBackgroundBrush
        {
            get => (SolidColorBrush)GetValue(DotBackgroundBrushProperty);
            set => SetValue(DotBackgroundBrushProperty, value);
        }

        protected override void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            if (disposing)
            {
                // Detaches the handler attached in the constructor before base disposal runs.
                RadioListView.ItemClick -= OnRadioItemClicked;
            }
            base.Dispose(disposing, unconventionalDispose);
        }

        private void OnRadioItemClicked(object sender, ItemClickEventArgs e)
        {
            // Other item types are ignored, and clicking the item that is already selected writes
            // nothing. A view model must be assigned before a matching item is clicked.
            if (e.ClickedItem is EnumItem<Enum> item && !item.Equals(ViewModel!.SelectedItem))
            {
                ViewModel.SelectedItem = item;
            }

            // Runs on every click, even an ignored one, so the list view never keeps a selection
            // of its own.
            RadioListView.SelectedIndex = -1;
        }
    }
}
