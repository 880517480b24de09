/*
 * A settings page for choosing how an access method is highlighted: none, outline, overlay or
 * invert. A tap on a list row is written to the view model. The view model's HighlightType and
 * SubEditorViewModel then flow back through a one-way binding context. The HighlightType setter
 * updates which option row shows its right adornment and which colour or thickness rows are
 * visible. The colour and thickness rows instead ask the view model to open a sub-editor named by
 * the row's Tag. The binding context is rebuilt in InitializeBindings and released, together with
 * the selection handler, in Dispose.
 */
using Windows.UI.Core;
using Microsoft.UI.Xaml.Controls;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.Access
{
    public sealed partial class AccessMethodSettingHighlightView : ParentEditorPage
    {
        #region Fields

        /// <summary>
        /// Shared by every instance, this description maps view model properties onto same-named
        /// view properties, so the page's HighlightType changes only when the view model's does.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessMethodSettingHighlightView, AccessMethodSettingHighlightViewModel> BindingDescription = new SimpleOneWayBindingDescription<AccessMethodSettingHighlightView, AccessMethodSettingHighlightViewModel>()
            .Add(v => v.SubEditorViewModel, vm => vm.SubEditorViewModel)
            .Add(v => v.HighlightType, vm => vm.HighlightType);

        /// <summary>
        /// Owned by this page, created in InitializeBindings and disposed in Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<AccessMethodSettingHighlightView, AccessMethodSettingHighlightViewModel> _bindingContext;
        private AccessMethodHighlightType _highlightType;

        #endregion // Fields

        #region Constructors

        public AccessMethodSettingHighlightView()
        {
            InitializeComponent();

            ListView.SelectionChanged += ListViewSelectionChanged;
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// A DataContext of any other type makes this cast throw.
        /// </summary>
        public AccessMethodSettingHighlightViewModel ViewModel => (AccessMethodSettingHighlightViewModel)DataContext;

        public AccessMethodHighlightType HighlightType {
            get => _highlightType;
            set
            {
                _highlightType = value;

                // Colour applies only to Outline and Overlay, e.g. Overlay shows the colour row
                // while Invert hides it.
                HighlightColorListItem.Visibility = _highlightType != AccessMethodHighlightType.None && _highlightType != AccessMethodHighlightType.Invert
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                // Thickness applies only to Outline, so Overlay shows colour but hides thickness.
                HighlightThicknessListItem.Visibility = _highlightType == AccessMethodHighlightType.Outline
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                // In each handled case, exactly one option row shows its right adornment. A value
                // outside the four cases leaves the adornments as they were.
                switch (_highlightType)
                {
                    case AccessMethodHighlightType.None:
                        NoneListItem.RightAdornmentVisibility = Visibility.Visible;
                        OutlineListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OverlayListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        InvertListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        return;

                    case AccessMethodHighlightType.Outline:
                        NoneListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OutlineListItem.RightAdornmentVisibility = Visibility.Visible;
                        OverlayListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        InvertListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        return;

                    case AccessMethodHighlightType.Overlay:
                        NoneListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OutlineListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OverlayListItem.RightAdornmentVisibility = Visibility.Visible;
                        InvertListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        return;

                    case AccessMethodHighlightType.Invert:
                        NoneListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OutlineListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        OverlayListItem.RightAdornmentVisibility = Visibility.Collapsed;
                        InvertListItem.RightAdornmentVisibility = Visibility.Visible;
                        return;
                }
            }
        }

        #endregion // Properties

        #region Methods

        protected override void InitializeBindings()
        {
            // Any earlier context is disposed before a new one is built for the current ViewModel,
            // so repeated calls leave a single context.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingHighlightView, AccessMethodSettingHighlightViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pairs with the subscription made in the constructor.
                ListView.SelectionChanged -= ListViewSelectionChanged;

                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselections, which have no added items, and non-ListViewItem additions return here.
            // This includes the SelectionChanged raised when the selection is cleared at the end
            // of this method.
            if (e.AddedItems?.FirstOrDefault() is not ListViewItem selectedItem)
            {
                return;
            }

            // Option rows only set the view model; the visible state follows when the binding
            // pushes HighlightType back into this page.
            if (selectedItem == NoneListItem)
            {
                ViewModel.HighlightType = AccessMethodHighlightType.None;
            }
            else if (selectedItem == OutlineListItem)
            {
                ViewModel.HighlightType = AccessMethodHighlightType.Outline;
            }
            else if (selectedItem == OverlayListItem)
            {
                ViewModel.HighlightType = AccessMethodHighlightType.Overlay;
            }
            else if (selectedItem == InvertListItem)
            {
                ViewModel.HighlightType = AccessMethodHighlightType.Invert;
            }
            else if (selectedItem == HighlightColorListItem)
            {
                // The row's Tag must hold an AmsHighlightSubEditorType or this cast throws.
                ViewModel.ShowSubEditor((AmsHighlightSubEditorType)selectedItem.Tag);
            }
            else if (selectedItem == HighlightThicknessListItem)
            {
                ViewModel.ShowSubEditor((AmsHighlightSubEditorType)selectedItem.Tag);
            }

            // Clearing the selection lets each row act like a button, so tapping the same row
            // again raises SelectionChanged again.
            selectedItem.IsSelected = false;
        }

        #endregion // Methods
    }
}
