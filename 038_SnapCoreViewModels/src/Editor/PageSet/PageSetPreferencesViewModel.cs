/*
 * Exposes the page set's interface preferences to an editor view: message bar visibility, toolbar
 * location and rows, message window language and scan group order. Every value is read straight
 * from the editor's current page set, and every setter writes straight back to it. Each write then
 * calls Refresh, which raises a change for all properties so dependent flags and labels are
 * re-read together. Setting Editor swaps a weak subscription to the page set, whose own changes
 * also refresh the panel, and Dispose drops it. ShowSubEditor opens pickers that write back
 * through this class's property names.
 */
using System;
using System.ComponentModel;
using System.Linq;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Utilities;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    /// <summary>
    /// Editor panel for the page set's interface preferences: message bar, toolbar location and
    /// rows, the message window language settings and the scan group order. Values are read from
    /// and written to the current page set directly; every change of the page set refreshes the
    /// panel.
    /// </summary>
    public class PageSetPreferencesViewModel : SnapViewModelBase, IParentEditorViewModel, IDisposable
    {
        private IPageSetEditor _editor;
        private IDisposable _pageSetSubscription;
        private IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// Assigning through Editor rather than the field runs the subscription and refresh in its
        /// setter; Localize then fills the titles.
        /// </summary>
        public PageSetPreferencesViewModel(IPageSetEditor editor)
        {
            Editor = editor;
            Localize();
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                // Setting the same editor again is a no-op, so the existing subscription is kept
                // rather than recreated.
                if (Equals(_editor, value))
                    return;

                // The old subscription is dropped first so changes on the previous page set stop
                // refreshing this panel.
                _pageSetSubscription?.Dispose();
                _pageSetSubscription = null;

                _editor = value;
                RaisePropertyChanged(() => Editor);

                // Subscribes to the page set the editor holds at this moment. With a null editor
                // or page set nothing is subscribed, and every value falls back to its empty
                // default.
                if (PageSet != null)
                    _pageSetSubscription = PageSet.SafeWeakSubscribe(OnPageSetPropertyChanged);

                Refresh();
            }
        }

        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value))
                    return;

                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        public bool ShowInterfaceSection => CanToggleMessageBar || HasToolbar;

        public bool CanToggleMessageBar => PageSet?.HasMessageBarCapability == true;

        public bool MessageBarOn
        {
            get => PageSet?.MessageBarVisible == true;
            set
            {
                // Without a page set the write is ignored, and writing the current value raises
                // nothing.
                if (PageSet == null || MessageBarOn == value)
                    return;

                PageSet.MessageBarVisible = value;
                // Refresh raises a change for every property, so MessageBarWarningLabel and
                // ShowInterfaceSection are re-read along with MessageBarOn.
                Refresh();
            }
        }

        /// <summary>
        /// Empty unless the bar is on but cannot be shown, as in the page editor's message bar
        /// panel.
        /// </summary>
        public string MessageBarWarningLabel
        {
            get
            {
                if (!MessageBarOn)
                    return string.Empty;
                // PageSet is not null here, since MessageBarOn is false without a page set. A grid
                // that is too small is reported before a page that lacks message bar support.
                if (!PageSet.SufficientGridSizeToDisplayMessageBar)
                    return Strings.MessageBarNotShownWarning;
                if (!PageSet.ActivePageSupportsMessageBar)
                    return Strings.MessageBarNotShownPageMessageWindowWarning;
                return string.Empty;
            }
        }

        public bool HasToolbar => PageSet?.HasToolBarCapability == true;

        /// <summary>
        /// Written by the toolbar location picker through its property name.
        /// </summary>
        public ToolbarLocation ToolbarLocation
        {
            get => PageSet?.ToolbarLocation ?? ToolbarLocation.Off;
            set
            {
                if (PageSet == null || ToolbarLocation == value)
                    return;

                PageSet.ToolbarLocation = value;
                Refresh();
            }
        }

        public bool ToolbarOn => HasToolbar && ToolbarLocation != ToolbarLocation.Off;

        /// <summary>
        /// ToolbarOn implies HasToolbar, which is false without a page set, so PageSet is not null
        /// when the grid size is checked.
        /// </summary>
        public bool ShowWarningLabel => ToolbarOn && !PageSet.SufficientGridSizeToDisplayToolBar;

        /// <summary>
        /// A page set without its own toolbar grid dimension uses the rows of its page grid.
        /// Turning the default off starts from those rows.
        /// </summary>
        public bool ToolBarRowsUsesDefault
        {
            get => PageSet?.ToolBarGridDimension == null;
            set
            {
                if (PageSet == null || ToolBarRowsUsesDefault == value)
                    return;

                // Turning the default off copies the whole page grid dimension, columns and rows,
                // so the toolbar starts at the same size. Turning it on clears the dimension
                // again.
                PageSet.ToolBarGridDimension = value ? null : PageSet.GridDimension;
                Refresh();
            }
        }

        public bool ShowToolBarRowSelection => ToolbarOn && !ToolBarRowsUsesDefault;

        /// <summary>
        /// Written by the rows picker through its property name. The toolbar keeps its columns.
        /// </summary>
        public int ToolBarRows
        {
            // Reads the toolbar's own rows, else the page grid's rows, else 0 when there is no
            // page set or no grid dimension.
            get => (PageSet?.ToolBarGridDimension ?? PageSet?.GridDimension)?.Rows ?? 0;
            set
            {
                if (PageSet == null || ToolBarRows == value)
                    return;

                // Example: with no toolbar dimension and a page grid of 6 columns and 4 rows,
                // setting 2 stores GridDimension(6, 2), which also makes ToolBarRowsUsesDefault
                // false.
                var current = PageSet.ToolBarGridDimension ?? PageSet.GridDimension;
                PageSet.ToolBarGridDimension = new GridDimension(current.Columns, value);
                Refresh();
            }
        }

        public string EffectiveRowsText => ToolBarRows.ToString();

        /// <summary>
        /// Shows the page grid's row count, the value the toolbar falls back to while
        /// ToolBarRowsUsesDefault is true.
        /// </summary>
        public string ToolBarRowsUsesDefaultLabel =>
            PageSet == null ? null : string.Format(Strings.MatchPageSetFormatWithValue, PageSet.GridDimension.Rows);

        public string LanguageSettingsValue =>
            PageSet?.Language == null ? null : new LanguageInfo(PageSet.Language).GetDisplayNameForTargetLanguage();

        /// <summary>
        /// The three scan groups by their scan order, e.g. "Page, Toolbar, Message Bar".
        /// </summary>
        public string PageSetScanGroupOrderString
        {
            get
            {
                if (PageSet == null)
                    return null;

                var converter = new PageSetScanGroupTypeValueConverter();
                // Missing groups are skipped and the rest sorted by ScanOrder, so fewer than three
                // names can appear; with none, the result is an empty string.
                var names = new[] { PageSet.PagePageSetScanGroup, PageSet.ToolbarPageSetScanGroup, PageSet.MessageBarPageSetScanGroup }
                    .Where(group => group != null)
                    .OrderBy(group => group.ScanOrder)
                    .Select(group => (string)converter.Convert(group.PageSetScanGroupType, null, ValueConverterOption.Name, Strings.Culture));
                return string.Join(", ", names);
            }
        }

        public string UIElementsTitle { get; private set; }
        public string MessageBarOnTitle { get; private set; }
        public string ToolbarLocationTitle { get; private set; }
        public string ToolbarWarningLabel { get; private set; }
        public string ToolBarRowsTitle { get; private set; }
        public string RowsTitle { get; private set; }
        public string MessageWindowTitle { get; private set; }
        public string LanguageSettingsTitle { get; private set; }
        public string PageSetScanGroupsTitle { get; private set; }

        private IPageSet PageSet => _editor?.PageSet;

        public void Localize()
        {
            UIElementsTitle = Strings.Interface;
            MessageBarOnTitle = Strings.MessageBarVisibleTitle;
            ToolbarLocationTitle = Strings.ToolbarLocationTitle;
            ToolbarWarningLabel = Strings.ToolbarNotShownWarning;
            ToolBarRowsTitle = Strings.ToolbarRows;
            RowsTitle = Strings.Rows;
            MessageWindowTitle = Strings.MessageWindow;
            LanguageSettingsTitle = Strings.LanguageSettingsTitle;
            PageSetScanGroupsTitle = Strings.PageSetScanGroupsTitle;
            // An empty property name tells listeners that every property changed, so all titles
            // update at once.
            RaisePropertyChanged(string.Empty);
            SubEditorViewModel?.TryLocalize();
        }

        /// <summary>
        /// The triangle and square buttons belong to the adaptive buttons panel, so they open
        /// nothing here.
        /// </summary>
        public void ShowSubEditor(PageSetPreferencesSubEditorType subEditor)
        {
            if (PageSet == null)
                return;

            // Every sub-editor gets the preferences category as its parent title key, passed as a
            // resource name rather than a translated string.
            var parentTitleKey = nameof(Strings.PageSetSettingsCategory_Preferences);
            // Values without a case fall through the switch and leave SubEditorViewModel
            // unchanged.
            switch (subEditor)
            {
                case PageSetPreferencesSubEditorType.ToolbarLocation:
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(ToolbarLocation), nameof(Strings.ToolbarLocationTitle),
                        parentTitleKey, null, new ToolbarLocationValueConverter());
                    break;
                case PageSetPreferencesSubEditorType.ToolBarRows:
                    SubEditorViewModel = new GridDimensionCustomPickerViewModel(_editor, this, nameof(ToolBarRows), nameof(Strings.ToolbarRows),
                        parentTitleKey);
                    break;
                case PageSetPreferencesSubEditorType.LanguageSettings:
                    SubEditorViewModel = new PageSetLanguageSettingsViewModel(this, parentTitleKey);
                    break;
                case PageSetPreferencesSubEditorType.PageSetScanGroup:
                    SubEditorViewModel = new PageSetScanGroupSettingsViewModel(this);
                    break;
            }
        }

        /// <summary>
        /// Only the page set subscription is released; the editor and any open sub-editor are left
        /// as they are.
        /// </summary>
        public void Dispose()
        {
            _pageSetSubscription?.Dispose();
            _pageSetSubscription = null;
        }

        /// <summary>
        /// Any property change of the page set, whatever its name, refreshes the whole panel.
        /// </summary>
        private void OnPageSetPropertyChanged(object sender, PropertyChangedEventArgs e) => Refresh();

        /// <summary>
        /// All derived values are re-read by the view at once.
        /// </summary>
        private void Refresh() => RaisePropertyChanged(string.Empty);
    }
}
