/*
 * Backs the content developer settings panel of the page set editor. It shows a title, a grid-size
 * summary and the page set's language, and opens sub-editors for grid sizes and language. Data
 * arrives through two chained one-way bindings. The editor binding copies the editor's PageSet
 * into the PageSet property, and that setter builds a second binding for Language,
 * PreferredGridDimensions and HasDynamicGridCapability. Language edits flow back to the page set
 * from the PageSetLanguage setter. The grid-size summary is rebuilt when the dimension collection
 * is replaced and when a sub-editor closes, and Dispose releases both binding contexts.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Briteza.LanguageModel.Core;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    using PageSet = Snap.Core.EntityModel.PageSet;

    public class PageSetContentDeveloperViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        /// <summary>
        /// Both static descriptions are built once in the static constructor. Each instance only
        /// creates contexts that apply them.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<PageSetContentDeveloperViewModel, IPageSetEditor> EditorBindingDescription;
        static readonly SimpleOneWayBindingDescription<PageSetContentDeveloperViewModel, PageSet> PageSetBindingDescription;

        readonly ILanguageService _languageService;
        /// <summary>
        /// Localization key for the parent screen's title, resolved again on each Localize call.
        /// </summary>
        readonly string _parentTitleKey;

        IPageSetEditor _editor;
        SimpleOneWayBindingContext<PageSetContentDeveloperViewModel, IPageSetEditor> _editorBindingContext;

        PageSet _pageSet;
        SimpleOneWayBindingContext<PageSetContentDeveloperViewModel, PageSet> _pageSetBindingContext;
        string _pageSetLanguage;
        ObservableCollection<GridDimensionInfo> _preferredGridDimensions;
        string _titleText;
        string _parentTitle;
        string _gridSizesTitleText;
        string _editPreferredGridSizesLabel;
        string _preferredGridSizeSummary;
        string _languageTitle;
        string _languageText;
        bool _showOptimizedGridSizes;
        IMvxViewModel _subEditorViewModel;

        public PageSetContentDeveloperViewModel(IPageSetEditor editor, string parentTitleKey)
        {
            // Editor is set first through its setter, which creates the editor binding context.
            // Localize must come after _parentTitleKey is stored because it resolves that key.
            Editor = editor;
            _parentTitleKey = parentTitleKey;
            _languageService = CoreIoc.Provider.Resolve<ILanguageService>();
            Localize();
        }

        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal))
                    return;
                _titleText = value;
                RaisePropertyChanged(() => TitleText);
            }
        }

        public string ParentTitle
        {
            get => _parentTitle;
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                    return;
                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public string GridSizesTitleText
        {
            get => _gridSizesTitleText;
            private set
            {
                if (string.Equals(_gridSizesTitleText, value, StringComparison.Ordinal))
                    return;
                _gridSizesTitleText = value;
                RaisePropertyChanged(() => GridSizesTitleText);
            }
        }

        public string EditPreferredGridSizes
        {
            get => _editPreferredGridSizesLabel;
            private set
            {
                if (string.Equals(_editPreferredGridSizesLabel, value, StringComparison.Ordinal))
                    return;
                _editPreferredGridSizesLabel = value;
                RaisePropertyChanged(() => EditPreferredGridSizes);
            }
        }

        public string PreferredGridSizeSummary
        {
            get => _preferredGridSizeSummary;
            private set
            {
                if (string.Equals(_preferredGridSizeSummary, value, StringComparison.Ordinal))
                    return;
                _preferredGridSizeSummary = value;
                RaisePropertyChanged(() => PreferredGridSizeSummary);
            }
        }

        /// <summary>
        /// Bound one-way from the page set's HasDynamicGridCapability.
        /// </summary>
        public bool ShowOptimizedGridSizes
        {
            get => _showOptimizedGridSizes;
            set
            {
                if (_showOptimizedGridSizes == value)
                    return;
                _showOptimizedGridSizes = value;
                RaisePropertyChanged(() => ShowOptimizedGridSizes);
            }
        }

        public ObservableCollection<GridDimensionInfo> PreferredGridDimensions
        {
            get => _preferredGridDimensions;
            set
            {
                // Equals on the collection compares references here. Only a replaced collection
                // rebuilds the summary, not changes made inside it.
                if (Equals(_preferredGridDimensions, value))
                    return;

                _preferredGridDimensions = value;
                RaisePropertyChanged(() => PreferredGridDimensions);

                UpdatePreferredGridDimensions();
            }
        }

        public string LanguageTitle
        {
            get => _languageTitle;
            private set
            {
                if (string.Equals(_languageTitle, value, StringComparison.Ordinal))
                    return;
                _languageTitle = value;
                RaisePropertyChanged(() => LanguageTitle);
            }
        }

        public string PageSetLanguage
        {
            get => _pageSetLanguage;
            set
            {
                if (string.Equals(_pageSetLanguage, value, StringComparison.Ordinal))
                    return;

                _pageSetLanguage = value;
                RaisePropertyChanged(() => PageSetLanguage);

                // Written back only when it differs ignoring case. A value that came from the page
                // set itself, or differs only in casing, leaves the page set untouched. This step
                // needs a non-null editor with a page set.
                if (!string.Equals(_editor.PageSet.Language, _pageSetLanguage, StringComparison.OrdinalIgnoreCase))
                    _editor.PageSet.Language = _pageSetLanguage;

                // Taken from the page set's stored language. If TryGetCultureInfo finds no
                // culture, the text becomes null.
                LanguageText = LanguageUtilities.TryGetCultureInfo(_editor.PageSet.Language, false)?.NativeName;
            }
        }

        public string LanguageText
        {
            get => _languageText;
            private set
            {
                if (string.Equals(_languageText, value, StringComparison.Ordinal))
                    return;
                _languageText = value;
                RaisePropertyChanged(() => LanguageText);
            }
        }

        public PageSet PageSet
        {
            get => _pageSet;
            set
            {
                if (Equals(_pageSet, value))
                    return;

                // The old context is disposed before the swap so the previous page set stops
                // feeding this view model. A null page set leaves no context at all.
                _pageSetBindingContext?.Dispose();
                _pageSetBindingContext = null;

                _pageSet = value;
                RaisePropertyChanged(() => PageSet);

                if (_pageSet == null)
                    return;

                _pageSetBindingContext = new SimpleOneWayBindingContext<PageSetContentDeveloperViewModel, PageSet>(
                    this,
                    _pageSet,
                    PageSetBindingDescription);
            }
        }

        public void Dispose()
        {
            // Contexts are nulled after disposal so repeated calls do nothing further.
            _editorBindingContext?.Dispose();
            _editorBindingContext = null;

            _pageSetBindingContext?.Dispose();
            _pageSetBindingContext = null;

            GC.SuppressFinalize(this);
        }

        public IPageSetEditor Editor
        {
            get => _editor;
            set
            {
                if (Equals(_editor, value))
                    return;

                // As in the PageSet setter, the old binding is released before the new editor is
                // bound.
                _editorBindingContext?.Dispose();
                _editorBindingContext = null;

                _editor = value;
                RaisePropertyChanged(() => Editor);

                if (_editor == null)
                    return;

                _editorBindingContext = new SimpleOneWayBindingContext<PageSetContentDeveloperViewModel, IPageSetEditor>(
                    this,
                    _editor,
                    EditorBindingDescription);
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
                // Closing a sub-editor rebuilds the summary, because edits made inside the
                // existing dimension collection do not pass through the PreferredGridDimensions
                // setter.
                if (value == null)
                    UpdatePreferredGridDimensions();
            }
        }

        public void Localize()
        {
            TitleText = Strings.ContentDeveloperSettingsTitle;
            // Resolved through Localizer rather than a Strings property because the key is
            // supplied by the caller.
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
            GridSizesTitleText = Strings.GridSizesTitle;
            EditPreferredGridSizes = Strings.SetOptimizedGridSizesLabel;
            LanguageTitle = Strings.LanguageSettingTitle;

            SubEditorViewModel?.TryLocalize();
        }

        public void ShowSubEditor(PageSetContentDeveloperSubEditorType subEditorType)
        {
            switch (subEditorType)
            {
                case PageSetContentDeveloperSubEditorType.None:
                    // Setting null also triggers UpdatePreferredGridDimensions through the
                    // SubEditorViewModel setter.
                    SubEditorViewModel = null;
                    break;

                case PageSetContentDeveloperSubEditorType.PreferredGridSizes:
                    SubEditorViewModel =
                        new PageSetPreferredGridDimensionViewModel(Editor, "SetOptimizedGridSizesLabel", "ContentDeveloperSettingsTitle");
                    break;

                case PageSetContentDeveloperSubEditorType.Language:
                    // The picker receives this view model and the property name "PageSetLanguage"
                    // as a plain string, not through nameof, so renaming that property does not
                    // update it.
                    var vm = new LanguagePickerViewModel(this,
                        "PageSetLanguage",
                        _languageService.GetAllLanguages(),
                        "LanguageSettingTitle",
                        "ContentDeveloperSettingsTitle");
                    SubEditorViewModel = vm;
                    break;
            }
        }

        void UpdatePreferredGridDimensions()
        {
            // A null collection is treated as empty, which yields the none-chosen text.
            var preferredGridDimensions = _preferredGridDimensions?.ToList() ?? new System.Collections.Generic.List<GridDimensionInfo>();
            if (preferredGridDimensions.Any())
            {
                // The first entry is always listed, even if IsEmpty, while later entries are
                // listed only when not empty, and spaces are stripped from each name. Entries "4 x
                // 4", an empty one and "5 x 6" give "4x4, 5x6". Each += goes through the setter,
                // so a notification may fire for every appended entry.
                PreferredGridSizeSummary = preferredGridDimensions.First().Name?.Replace(" ", string.Empty);
                foreach (var dimension in preferredGridDimensions.Skip(1).Where(info => !info.IsEmpty))
                    PreferredGridSizeSummary += ", " + dimension.Name.Replace(" ", string.Empty);
            }
            else
            {
                PreferredGridSizeSummary = Strings.PageSetGridSizesNoneChosen;
            }
        }

        /// <summary>
        /// Runs before any instance exists, so both descriptions are ready when the Editor and
        /// PageSet setters create contexts from them.
        /// </summary>
        static PageSetContentDeveloperViewModel()
        {
            var editorBindingDescription = new SimpleOneWayBindingDescription<PageSetContentDeveloperViewModel, IPageSetEditor>();
            editorBindingDescription.Add(vm => vm.PageSet, m => m.PageSet);
            EditorBindingDescription = editorBindingDescription;

            var pageSetBindingDescription = new SimpleOneWayBindingDescription<PageSetContentDeveloperViewModel, PageSet>();
            // When this binding assigns PageSetLanguage, its setter also refreshes LanguageText.
            pageSetBindingDescription.Add(vm => vm.PageSetLanguage, m => m.Language);
            // When this binding assigns the collection, its setter also rebuilds the grid-size
            // summary.
            pageSetBindingDescription.Add(vm => vm.PreferredGridDimensions, m => m.PreferredGridDimensions);
            pageSetBindingDescription.Add(vm => vm.ShowOptimizedGridSizes, m => m.HasDynamicGridCapability);
            PageSetBindingDescription = pageSetBindingDescription;
        }
    }
}
