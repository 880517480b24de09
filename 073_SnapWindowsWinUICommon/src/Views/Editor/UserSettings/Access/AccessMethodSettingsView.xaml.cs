/*
 * Shows the access-method settings list, hides the entries that do not belong to the current
 * access method, and opens a sub-editor when an entry is selected. A one-way binding context is
 * built in InitializeBindings and disposed in Dispose. It pushes the view model's
 * SubEditorViewModel and AccessMethodType into the view. Setting AccessMethodType walks the
 * ListView items and recomputes each one's Visibility from its element name. Two gaze-selection
 * buttons are kept at a shared width once their containers report a size.
 */
using System;
using System.Linq;
using MvvmCross;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Editor.Button;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq.Expressions;
using Microsoft.UI.Xaml.Media;
namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access
{
    public sealed partial class AccessMethodSettingsView : ParentEditorPage
    {
        public AccessMethodSettingsView()
        {
            InitializeComponent();
            // Selection works as a click: the handler opens the sub-editor and then clears the
            // selection.
            ListView.SelectionChanged += ListViewSelectionChanged;
            GazeSelection_ShowTrackStatus.SizeChanged += GazeSelectionFacShowTrackStatusSizeChanged;
            GazeSelection_Calibrate.SizeChanged += GazeSelectionAllCalibrateSizeChanged;
        }

        public AccessMethodSettingsViewModel ViewModel => (AccessMethodSettingsViewModel)DataContext;

        private AccessMethodType _accessMethodType;

        public AccessMethodType AccessMethodType
        {
            get => _accessMethodType;
            set
            {
                _accessMethodType = value;
                // VisibilityFromAccessMethod reads ViewModel, so DataContext must already hold an
                // AccessMethodSettingsViewModel when this setter runs.
                foreach (var item in ListView.Items)
                {
                    // Items that are not ListViewItem instances keep whatever visibility they
                    // already have.
                    if (item is not ListViewItem listItem) continue;
                    // set visibility of each item based on access method type
                    listItem.Visibility = VisibilityFromAccessMethod(listItem, _accessMethodType);
                }
            }
        }

        /// <summary>
        /// Shared by every instance; each pair maps a view property to the view model property that
        /// feeds it.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessMethodSettingsView, AccessMethodSettingsViewModel> BindingDescription = new SimpleOneWayBindingDescription<AccessMethodSettingsView, AccessMethodSettingsViewModel>()
        {
            {v => v.SubEditorViewModel, vm => vm.SubEditorViewModel},
            {v => v.AccessMethodType, vm => vm.AccessMethodType}
        };

        private SimpleOneWayBindingContext<AccessMethodSettingsView, AccessMethodSettingsViewModel> _bindingContext;

        protected override void InitializeBindings()
        {
            base.InitializeBindings();
            // Disposes any earlier context so that calling this again does not leave an older
            // binding still updating the view.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingsView, AccessMethodSettingsViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;
                ListView.SelectionChanged -= ListViewSelectionChanged;
                GazeSelection_ShowTrackStatus.SizeChanged -= GazeSelectionFacShowTrackStatusSizeChanged;
                GazeSelection_Calibrate.SizeChanged -= GazeSelectionAllCalibrateSizeChanged;
            }
            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item is used; entries without a Tag, such as headers, are
            // ignored, and a Tag that is not an AmsSubEditorType makes the cast below throw.
            if (e.AddedItems?.FirstOrDefault() is not ListViewItem listItem || listItem.Tag == null) return;
            ViewModel.ShowSubEditor((AmsSubEditorType)listItem.Tag);
            // Deselecting lets the same entry be chosen again; the SelectionChanged this raises
            // has no added items, so the handler returns early.
            listItem.IsSelected = false;
        }

        /// <summary>
        /// A button is widened only after its container has raised SizeChanged at least once.
        /// </summary>
        private bool _gsFacShowTrackStatusSizeReady;
        private void GazeSelectionFacShowTrackStatusSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _gsFacShowTrackStatusSizeReady = true;
            MakeButtonsWidthsConsistent();
        }

        private bool _gsAllCalibrateSizeReady;
        private void GazeSelectionAllCalibrateSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _gsAllCalibrateSizeReady = true;
            MakeButtonsWidthsConsistent();
        }

        private void MakeButtonsWidthsConsistent()
        {
            // For actual widths of 120 and 150, width is 150, so the first button gets Width 150
            // and the second is left unchanged.
            var width = Math.Max(GazeSelection_ShowTrackStatus_Button.ActualWidth, GazeSelection_CalibrateButton.ActualWidth);
            if (_gsFacShowTrackStatusSizeReady && GazeSelection_ShowTrackStatus_Button.ActualWidth < width)
                GazeSelection_ShowTrackStatus_Button.Width = width;

            if (_gsAllCalibrateSizeReady && GazeSelection_CalibrateButton.ActualWidth < width)
                GazeSelection_CalibrateButton.Width = width;
        }

        private Visibility VisibilityFromAccessMethod(ListViewItem listItem, AccessMethodType accessMethodType)
        {
            // the AccessMethodHeader and AccessMethodListViewItem are the only items that are always visible
            if (listItem == AccessMethodHeader || listItem == AccessMethodListViewItem) return Visibility.Visible;

            // hide all items when the access method is invalid
            if (!ViewModel.CurrentAccessMethodIsValid)
            {
                return Visibility.Collapsed;
            }

            // Unnamed items are shown for every valid access method.
            if (string.IsNullOrEmpty(listItem.Name)) return Visibility.Visible;
            // Names follow the pattern MethodType or MethodType_Label; "Touch_NavigationType"
            // splits into "Touch" and "NavigationType".
            var segments = listItem.Name.Split('_');
            switch (segments.Length)
            {
                case 0:
                    return Visibility.Collapsed;
                case <= 2:
                {
                    // we have an Access Method Type label, or an access method type label followed by another label, so show/hide based on access method type
                    var match = segments[0].Equals(accessMethodType.ToString());
                    var text = segments.Length > 1 ? segments[1] : null;
                    // special case for navigation type: the view model decides whether it is visible
                    if (accessMethodType == AccessMethodType.Touch && string.Equals(text, "NavigationType"))
                    {
                        // This overrides the name match, so the item can be hidden even under
                        // Touch.
                        match = ViewModel.ShowTouchNavigationType;
                    }
                    // special case for the Windows control mode: the view model decides whether it is visible
                    if (accessMethodType == AccessMethodType.GazeSelection && string.Equals(text, "WindowsControl"))
                    {
                        match = ViewModel.IsWindowsControlModeVisible;
                    }

                    if (!match)
                    {
                        return Visibility.Collapsed;
                    }
                    return  Visibility.Visible;
                }
                // Names with three or more segments, such as "A_B_C", are always shown.
                default:
                    return Visibility.Visible;
            }
        }
    }
}
