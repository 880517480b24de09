#pragma warning disable 1591

using System.Linq;
using Snap.Windows.WinUI.Common.Views.Editor;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public sealed partial class ColorInfoPickerView : EditorPage
    {
        private static readonly global::Snap.Core.Common.SimpleOneWayBindingDescription
        <global::Snap.Windows.WinUI.Common.Views.Common.ColorInfoPickerView, global::Snap.Core.ViewModels.Common.ColorInfoPickerViewModel> 
        BindingDescription;
        private global::Snap.Core.Common.SimpleOneWayBindingContext
        <global::Snap.Windows.WinUI.Common.Views.Common.ColorInfoPickerView, global::Snap.Core.ViewModels.Common.ColorInfoPickerViewModel> 
        _bindingContext;
        public global::Snap.Core.ViewModels.Common.ColorInfoPickerViewModel ViewModel => (global::Snap.Core.ViewModels.Common.ColorInfoPickerViewModel)DataContext;

        private global::Microsoft.UI.Xaml.Controls.MenuFlyout _customColorEditMenuView;
        private global::Snap.Core.ViewModels.Common.CustomColorEditMenuViewModel _customColorEditMenuViewModel;
        private global::Microsoft.UI.Xaml.FrameworkElement _customColorElementToEdit;

        private global::Snap.Core.ViewModels.Common.IColorInfo _selectedColor;

        static ColorInfoPickerView()
        {
            var description = new global::Snap.Core.Common.SimpleOneWayBindingDescription
                <global::Snap.Windows.WinUI.Common.Views.Common.ColorInfoPickerView, global::Snap.Core.ViewModels.Common.ColorInfoPickerViewModel>();
            description.Add(v => v.SelectedColorInfo, vm => vm.Value);
            description.Add(v => v.CustomColorEditMenuViewModel, vm => vm.CustomColorEditMenuViewModel);
            BindingDescription = description;
        }

        public ColorInfoPickerView()
        {
            InitializeComponent();
            ColorsGridView.ItemClick += OnGridViewItemClick;
            ColorsGridView.RightTapped += OnGridViewItemRightClick;
            ColorsGridView.Holding += OnGridViewItemHolding;
            PresetColorsGridView.ItemClick += OnGridViewItemClick;
        }

        public global::Snap.Core.ViewModels.Common.IColorInfo SelectedColorInfo 
        {
            get => _selectedColor;

            set
            {
                HighlightItem(FindItem(_selectedColor), false);
                _selectedColor = value;
                HighlightItem(FindItem(_selectedColor), true);
            }
        }

        public global::Snap.Core.ViewModels.Common.CustomColorEditMenuViewModel CustomColorEditMenuViewModel => _customColorEditMenuViewModel;

        /// <summary>
        /// <see cref="EditorPage.InitializeBindings"/>
        /// </summary>
        protected override void InitializeBindings()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new global::Snap.Core.Common.SimpleOneWayBindingContext
                <global::Snap.Windows.WinUI.Common.Views.Common.ColorInfoPickerView, global::Snap.Core.ViewModels.Common.ColorInfoPickerViewModel
                >(this, ViewModel, BindingDescription, true);
            PresetColorsGridView.ContainerContentChanging += OnContainerContentChanging;
            ColorsGridView.ContainerContentChanging += OnContainerContentChanging;
        }

        /// <summary>
        /// <see cref="EditorPage.Dispose"/>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ColorsGridView.ItemClick -= OnGridViewItemClick;
                ColorsGridView.RightTapped -= OnGridViewItemRightClick;
                ColorsGridView.Holding -= OnGridViewItemHolding;
                PresetColorsGridView.ItemClick -= OnGridViewItemClick;
                PresetColorsGridView.ContainerContentChanging -= OnContainerContentChanging;
                ColorsGridView.ContainerContentChanging -= OnContainerContentChanging;
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void OnGridViewItemClick(object sender, global::Microsoft.UI.Xaml.Controls.ItemClickEventArgs args)
        {
            if (args.ClickedItem is global::Snap.Core.ViewModels.Common.IColorInfo clickedItem)
            {
                ViewModel.ColorInfo = clickedItem;
            }
        }

        private void OnGridViewItemRightClick(object sender, global::Microsoft.UI.Xaml.Input.RightTappedRoutedEventArgs args)
        {
            if (args.PointerDeviceType == global::Microsoft.UI.Input.PointerDeviceType.Touch)
            {
                return;
            }
            EditColorElement(args.OriginalSource as global::Microsoft.UI.Xaml.FrameworkElement);
        }

        private void OnGridViewItemHolding(object sender, global::Microsoft.UI.Xaml.Input.HoldingRoutedEventArgs args)
        {
            if (args.HoldingState != global::Microsoft.UI.Input.HoldingState.Completed)
            {
                return;
            }
            EditColorElement(args.OriginalSource as global::Microsoft.UI.Xaml.FrameworkElement);
        }

        private void EditColorElement(global::Microsoft.UI.Xaml.FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                return;
            }
            if (!(frameworkElement.DataContext is global::Snap.Core.ViewModels.Common.IColorInfo colorInfo) )
            {
                return;
            }

            _customColorElementToEdit = frameworkElement;
            ViewModel.EditCustomColorCommand.Execute(colorInfo);
        }

        private global::Microsoft.UI.Xaml.Controls.GridViewItem FindItem(global::Snap.Core.ViewModels.Common.IColorInfo color)
        {
            if (PresetColorsGridView.Items == null || ColorsGridView.Items == null || color == null)
            {
                return null;
            }

            int i = 0;
            foreach (global::Snap.Core.ViewModels.Common.IColorInfo item in PresetColorsGridView.Items.OfType<global::Snap.Core.ViewModels.Common.IColorInfo>())
            {
                if (item.Equals(color))
                {
                    return PresetColorsGridView.ContainerFromIndex(i) as global::Microsoft.UI.Xaml.Controls.GridViewItem;
                }
                i++;
            }
            i = 0;
            foreach (global::Snap.Core.ViewModels.Common.IColorInfo item in ColorsGridView.Items.OfType<global::Snap.Core.ViewModels.Common.IColorInfo>())
            {
                if (item.Equals(color))
                {
                    return ColorsGridView.ContainerFromIndex(i) as global::Microsoft.UI.Xaml.Controls.GridViewItem;
                }
                i++;
            }

            return null;
        }

        private void HighlightItem(global::Microsoft.UI.Xaml.Controls.GridViewItem gridItem, bool highlight)
        {
            if ((gridItem?.FindChild("HighlightElement")) is  global::Microsoft.UI.Xaml.Shapes.Ellipse ellipse)
            {
                ellipse.Visibility = highlight
                    ? global::Microsoft.UI.Xaml.Visibility.Visible
                    : global::Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }

        private void OnContainerContentChanging(
            global::Microsoft.UI.Xaml.Controls.ListViewBase sender,
            global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            if (args.ItemContainer is global::Microsoft.UI.Xaml.Controls.GridViewItem gridItem)
            {
                if (args.Item is global::Snap.Core.ViewModels.Common.IColorInfo pickingItem)
                {
                    var vis = (pickingItem != null &&
                        _selectedColor != null &&
                        pickingItem.Equals(_selectedColor));
                    HighlightItem(gridItem, vis);
                }
            }
        }

        private void OnCustomColorEditMenuClosed(object sender, object args)
        {
            _customColorEditMenuViewModel?.CancelCommand?.Execute(null);
        }
    }

    public sealed class ColorInfoTemplateSelector : global::Microsoft.UI.Xaml.Controls.DataTemplateSelector
    {
        public global::Microsoft.UI.Xaml.DataTemplate ImageColorTemplate { get; set; }

        public global::Microsoft.UI.Xaml.DataTemplate ConcreteColorTemplate { get; set; }

        public global::Microsoft.UI.Xaml.DataTemplate NoColorTemplate { get; set; }

        public global::Microsoft.UI.Xaml.DataTemplate NewColorTemplate { get; set; }

        protected override global::Microsoft.UI.Xaml.DataTemplate SelectTemplateCore(object item)
        {
            switch (item)
            {
                case global::Snap.Core.ViewModels.Common.NoColor _:
                    return NoColorTemplate;
                case global::Snap.Core.ViewModels.Common.NewColor _:
                    return NewColorTemplate;
                case global::Snap.Core.ViewModels.Common.ConcreteColor _:
                    return ConcreteColorTemplate;
                case global::Snap.Core.ViewModels.Common.ImageColor _:
                    return ImageColorTemplate;
                default:
                    return base.SelectTemplateCore(item);
            }
        }

        protected override global::Microsoft.UI.Xaml.DataTemplate SelectTemplateCore(object item, global::Microsoft.UI.Xaml.DependencyObject container)
        {
            return SelectTemplateCore(item);
        }
    }
}

#pragma warning restore 1591
