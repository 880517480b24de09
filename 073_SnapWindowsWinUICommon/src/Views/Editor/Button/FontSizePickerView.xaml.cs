/*
 * Shows a list of font sizes, marks the current one with a check icon and sends a tapped size back
 * to the view model. A one-way binding copies the view model's EffectiveFontSize into
 * SelectedFontSize, whose setter moves the check from the old item's container to the new one.
 * List containers are created and recycled lazily, so ContainerContentChanging re-applies the
 * check to each container as it is filled, and OnLoaded applies it once the visual tree exists.
 * Selection serves only as a tap signal: it writes the size, then clears itself.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.ViewModels;
using static Snap.Windows.WinUI.Common.Views.Common.DependencyObjectExtensions;

namespace Snap.Windows.WinUI.Common.Views.Editor.Button
{
    public sealed partial class FontSizePickerView : EditorPage
    {
        /// <summary>
        /// View-model-to-view only; changes in the view reach the view model through
        /// ListViewSelectionChanged instead.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<FontSizePickerView, FontSizePickerViewModel> BindingDescription = new SimpleOneWayBindingDescription<FontSizePickerView, FontSizePickerViewModel>()
            .Add(v => v.SelectedFontSize, vm => vm.EffectiveFontSize);

        private SimpleOneWayBindingContext<FontSizePickerView, FontSizePickerViewModel> _bindingContext;

        private float _selectedFontSize;

        public FontSizePickerView()
        {
            InitializeComponent();

            FontSizePickerList.ContainerContentChanging += OnContainerContentChanging;
            FontSizePickerList.SelectionChanged += ListViewSelectionChanged;
        }

        public FontSizePickerViewModel ViewModel => (FontSizePickerViewModel)DataContext;
        public float SelectedFontSize
        {
            get => _selectedFontSize;
            set
            {
                // Must run before the field is overwritten, since the old value locates the
                // container to uncheck; an unrealized container yields null and is handled later
                // by OnContainerContentChanging.
                SetCheckVisibility(FindItemByValue(_selectedFontSize), false);
                _selectedFontSize = value;
                SetCheckVisibility(FindItemByValue(_selectedFontSize), true);
            }
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            SetCheckVisibility(FindItemByValue(_selectedFontSize), true);
        }

        protected override void InitializeBindings()
        {
            // Disposing the previous context keeps a repeated call from leaving two contexts
            // updating this view.
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext = new SimpleOneWayBindingContext<FontSizePickerView, FontSizePickerViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detached so the list stops calling into a disposed page.
                FontSizePickerList.ContainerContentChanging -= OnContainerContentChanging;
                FontSizePickerList.SelectionChanged -= ListViewSelectionChanged;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FontSizePickerList.SelectedItem is not FontSizeInfo selectedFontSize)
            {
                return;
            }

            ViewModel.EffectiveFontSize = selectedFontSize.Size;
            // Clearing the selection lets the same size be tapped again; this raises
            // SelectionChanged once more with no selected item, which the type check above
            // ignores.
            FontSizePickerList.SelectedIndex = -1;
        }

        private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            var item = args.ItemContainer as ListViewItem;
            var fontSizeInfo = args.Item as FontSizeInfo;
            // Recomputed for every filled container, because a recycled container may still show a
            // check from its previous item.
            var visible = fontSizeInfo is not null &&
                          Math.Abs(fontSizeInfo.Size - _selectedFontSize) < float.Epsilon;

            SetCheckVisibility(item, visible);
        }

        private static void SetCheckVisibility(ListViewItem listViewItem, bool visible)
        {
            // Does nothing for a null container or one without a SymbolIcon named CheckIcon.
            if (listViewItem?.FindChild("CheckIcon") is SymbolIcon checkIcon)
            {
                checkIcon.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private ListViewItem FindItemByValue(float fontSize)
        {
            if (FontSizePickerList.Items == null)
            {
                return null;
            }

            // Every item must be a FontSizeInfo or the cast throws; ContainerFromItem returns null
            // for items with no realized container.
            var fontSizeInfo = FontSizePickerList.Items
                .FirstOrDefault(fs => Math.Abs(((FontSizeInfo)fs).Size - fontSize) < float.Epsilon) as FontSizeInfo;

            return FontSizePickerList.ContainerFromItem(fontSizeInfo) as ListViewItem;
        }
    }
}
