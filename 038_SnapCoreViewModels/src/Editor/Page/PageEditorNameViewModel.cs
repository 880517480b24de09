/*
 * A view model for the page editor's name section. It edits a page's title, symbol image, language
 * and vocabulary-planner flag. Three one-way bindings pull values in from the navigator's current
 * page, the page set and the page itself. Edits made by the user are turned into operations on the
 * editor's editing context. `_pageBinding.UpdatingFromSource` is how setters tell a value pushed
 * from the model apart from a user edit. Raw label text flows through `UpdatePageTitle` into
 * `ValidatedPageTitle`. From there it either becomes a title operation or, for model-driven
 * updates, is mirrored back into `Label`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Briteza.AudioOutputDevices;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Page;

public class PageEditorNameViewModel :
    SnapViewModelBase,
    IParentEditorViewModel,
    IButtonContentSubEditorViewModelDelegate,
    ISymbolPickerViewModelDelegate,
    IImageTarget
{
    /// <summary>
    /// Binding descriptions are static, so every instance shares one map of view-model property to
    /// source property; each instance only creates its own binding contexts from them.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<PageEditorNameViewModel, IPageSetNavigator> CurrentPageBindingDescription;
    private static readonly SimpleOneWayBindingDescription<PageEditorNameViewModel, IPageSet> PageSetBindingDescription;
    private static readonly SimpleOneWayBindingDescription<PageEditorNameViewModel, EntityModel.Page> PageBindingDescription;

    private readonly IEditingContextService _editingContextService;
    private readonly ILanguageService _languageService;
    /// <summary>
    /// Names of every other page in the set, used to check a new title for clashes; the page's own
    /// current title is removed so keeping it is not a clash.
    /// </summary>
    private List<string> _otherPageNames = [];
    
    private SimpleOneWayBindingContext<PageEditorNameViewModel, IPageSetNavigator> _currentPageBinding;
    private IPageSetEditor _editor;
    private IBritezaImage _image;
    private EntityModel.Page _page;
    private SimpleOneWayBindingContext<PageEditorNameViewModel, EntityModel.Page> _pageBinding;
    private String _pageLanguage;
    private SimpleOneWayBindingContext<PageEditorNameViewModel, IPageSet> _pageSetBinding;
    private String _pageSetLanguage;
    /// <summary>
    /// Raw text as typed into the label field; `_validatedPageTitle` holds the trimmed, fixed-up
    /// form that is written to the page.
    /// </summary>
    private String _rawPageTitle;
    /// <summary>
    /// Re-entry guard for the `Label` setter while the title is being revalidated.
    /// </summary>
    private Boolean _settingLabelFromUser;
    private String _validatedPageTitle;
    private Boolean _vocabPlannerForcedVisible;
    private Boolean _labelSetByUser;
    private ActiveContentType _activeContentType;
    private Boolean _symbolFollowsSearchTerm;
    private Boolean _symbolAutoSetBySearch;

    static PageEditorNameViewModel()
    {
        // The navigator binding targets `Page`, so when the navigator's current page changes, this
        // editor follows it.
        CurrentPageBindingDescription = new SimpleOneWayBindingDescription<PageEditorNameViewModel, IPageSetNavigator>();
        CurrentPageBindingDescription.Add(vm => vm.Page, m => m.CurrentPage);

        PageSetBindingDescription = new SimpleOneWayBindingDescription<PageEditorNameViewModel, IPageSet>();
        PageSetBindingDescription.Add(vm => vm.DefaultLanguage, m => m.Language);
        PageSetBindingDescription.Add(vm => vm.HasVocabPlannerCapability, m => m.HasVocabPlannerCapability);

        PageBindingDescription = new SimpleOneWayBindingDescription<PageEditorNameViewModel, EntityModel.Page>();
        PageBindingDescription.Add(vm => vm.Image, m => m.Image);
        PageBindingDescription.Add(vm => vm.ValidatedPageTitle, m => m.Title);
        PageBindingDescription.Add(vm => vm.PageLanguage, m => m.Language);
        PageBindingDescription.Add(vm => vm.VocabPlannerForcedVisible, m => m.VocabPlannerForcedVisible);
    }

    public PageEditorNameViewModel(IPageSetEditor editor, EntityModel.Page page)
    {
        // `Editor` is set before `Page` because the page binding can push a title into `Label`.
        // That path runs `UpdatePageTitle`, which reads `_editor.PageSet`.
        Editor = editor;
        Page = page;
        ContentEditorViewModel = new ContentEditorViewModel(editor, this)
        {
            AutoCapitalizeText = true,
        };

        _editingContextService = Ioc.CoreIoc.Provider.Resolve<IEditingContextService>();
        _editingContextService.EditingContextAboutToChange += OnEditingContextAboutToChange;

        _languageService = Ioc.CoreIoc.Provider.Resolve<ILanguageService>();

        // Runs after the services are resolved and the bindings exist, so the first title
        // validation and language label see the bound page and page set.
        Localize();
    }

    #region Methods

    #region Public

    /// <summary>
    /// Detaches all three bindings and the editing-context handler, so neither the models nor the
    /// service keep pushing into this view model afterwards.
    /// </summary>
    public new void Dispose()
    {
        _currentPageBinding?.Dispose();
        _currentPageBinding = null;

        _pageSetBinding?.Dispose();
        _pageSetBinding = null;

        _pageBinding?.Dispose();
        _pageBinding = null;

        _editingContextService.EditingContextAboutToChange -= OnEditingContextAboutToChange;

        GC.SuppressFinalize(this);
    }

    #endregion


    #region Private

    /// <summary>
    /// Normalizes the name: null becomes "" and it is trimmed, e.g. "  Food " becomes "Food". It
    /// validates against the other page names and stores the fixed-up result in
    /// `ValidatedPageTitle`. It then sets the error text from the validation result.
    /// </summary>
    private void UpdatePageTitle(String name)
    {
        if (name == null)
            name = "";
        name = name.Trim();

        // Make sure the page title is valid, assuming its unique name(not checking unique title)
        NameValidationResult nvr = _editor.PageSet.ValidateNewPageName(name, _otherPageNames);
        // The fixed-up name is stored even when validation fails, so the page always receives a
        // usable title while the error text tells the user what was changed.
        ValidatedPageTitle = NameValidator.FixupNameCommon(name, Strings.PageTitle, EntityModel.PageSet.MaxPageNameLength, false, nvr);

        switch (nvr)
        {
            case NameValidationResult.Success:
                PageTitleErrorText = null;
                break;
            case NameValidationResult.NullOrEmpty:
                PageTitleErrorText = NameValidator.ResultToString(nvr);
                break;
            default:
                // Any other failure gets the validator's message plus a note that an adjusted name
                // is being used, separated by two spaces.
                PageTitleErrorText = string.Join("  ", NameValidator.ResultToString(nvr), Strings.ValidatedNameUsed);
                break;
        }
    }

    private void OnEditingContextAboutToChange(Object sender, EditingContextChangeArgs args)
    {
        // Before the editing context switches, the symbol is set to follow the search term only
        // when no image is chosen.
        SymbolFollowsSearchTerm = Image == null;
    }

    /// <summary>
    /// Treats null and "" as equal, e.g. (null, "") gives true; otherwise the comparison is an
    /// exact ordinal match.
    /// </summary>
    private static Boolean StringsAreEqual(String a, String b)
    {
        if (String.IsNullOrEmpty(a))
            return String.IsNullOrEmpty(b);

        return String.Equals(a, b, StringComparison.Ordinal);
    }

    private void SetPageLanguageIfNecessary(String newPageLanguage)
    {
        // Case-insensitive, so a value that merely came back from the page in different casing
        // does not create an operation.
        if (!String.Equals(Page.Language, newPageLanguage, StringComparison.OrdinalIgnoreCase))
            _editor.EditingContext.AddOperation(Page.FactoryChangePageLanguageOperation(newPageLanguage, nameof(Locale.Strings.PageLanguageChangeDescription)), Page, true);
    }

    private void SetPageVocabPlannerForcedVisibleIfNecessary(Boolean newValue)
    {
        // Skips the operation when the page already holds the value, which is the case when the
        // binding itself pushed it in.
        if (Page.VocabPlannerForcedVisible != newValue)
            _editor.EditingContext.AddOperation(Page.FactoryChangePageVocabPlannerForcedVisibleOperation(newValue, nameof(Locale.Strings.PageVocabPlannerForcedVisibleChangeDescription)), Page, true);
    }

    private void UpdateLanguageLabel()
    {
        // The "(Default)" tag shows only when the page has no language of its own and inherits the
        // page set's.
        DefaultPageLanguageTag = PageLanguage == null ? Strings.DefaultWithParens : null;
        
        var languageInfo = new LanguageInfo(EffectivePageLanguage, LanguageSupport.All);
        LanguageLabel = languageInfo.GetDisplayNameForTargetLanguage();
    }

    #endregion

    #endregion

    #region Properties

    #region Public


    public String Title
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => Title);
        }
    }


    public String PageEditorNameSectionHeader
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => PageEditorNameSectionHeader);
        }
    }


    public String PageEditorNameCellLabel
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => PageEditorNameCellLabel);
        }
    }


    public String PageEditorNameCellTextFieldPlaceholder
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => PageEditorNameCellTextFieldPlaceholder);
        }
    }


    public String PageEditorSymbolSectionHeader
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => PageEditorSymbolSectionHeader);
        }
    }


    public String PageEditorTitle
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => PageEditorTitle);
        }
    }


    public String PageTitleErrorText
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => PageTitleErrorText);
        }
    }


    public ContentEditorViewModel ContentEditorViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged(() => ContentEditorViewModel);
        }
    }


    public IEditingContext EditingContext
    {
        get { return Editor.EditingContext; }
    }


    /// <summary>
    /// The page binding writes the page's title here, and `UpdatePageTitle` writes user edits here.
    /// The binding state decides which way the value flows next.
    /// </summary>
    public String ValidatedPageTitle
    {
        get { return _validatedPageTitle; }
        set
        {
            if (String.Equals(_validatedPageTitle, value, StringComparison.Ordinal))
                return;
            // Second check catches null versus "" so switching between them does not raise a
            // change or add an operation.
            if (StringsAreEqual(_validatedPageTitle, value))
                return;

            _validatedPageTitle = value;
            RaisePropertyChanged(() => ValidatedPageTitle);

            // A model-driven or unbound update is mirrored into `Label` so the text field shows
            // the page's title. A user edit instead becomes an operation.
            if (_pageBinding == null || _pageBinding.UpdatingFromSource)
            {
                Label = value;
            }
            else
            {
                var op = nameof(Locale.Strings.PageTitleChangeDescription);
                // While the symbol follows the search term, title and image go into one operation,
                // so undo restores both together.
                if (SymbolFollowsSearchTerm)
                    EditingContext.AddOperation(Page.FactoryChangePageTitleAndImageOperation(value, Image, op), Page, true);
                else
                    EditingContext.AddOperation(Page.FactoryChangePageTitleOperation(value, op), Page, true);
            }
        }
    }


    public String LanguageTitle
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => LanguageTitle);
        }
    }
    
    
    /// <summary>
    /// Bound from the page set's language; it is the fallback used when the page has no language.
    /// </summary>
    public String DefaultLanguage
    {
        get { return _pageSetLanguage; }
        set
        {
            if (String.Equals(_pageSetLanguage, value, StringComparison.Ordinal))
                return;

            _pageSetLanguage = value;
            // `EffectivePageLanguage` depends on this value, so its change is raised too, and the
            // label is refreshed.
            RaisePropertyChanged(() => EffectivePageLanguage);
            RaisePropertyChanged(() => DefaultLanguage);
            UpdateLanguageLabel();
        }
    }


    public String LanguageLabel
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => LanguageLabel);
        }
    }


    /// <summary>
    /// Null means the page inherits the page set language. The setter also pushes the value to the
    /// page, which does nothing when the page already matches.
    /// </summary>
    public String PageLanguage
    {
        get { return _pageLanguage; }
        set
        {
            if (String.Equals(_pageLanguage, value, StringComparison.Ordinal))
                return;

            _pageLanguage = value;
            RaisePropertyChanged(() => EffectivePageLanguage);
            RaisePropertyChanged(() => PageLanguage);
            SetPageLanguageIfNecessary(_pageLanguage);
            UpdateLanguageLabel();
        }
    }


    /// <summary>
    /// The language actually in force, either the page's own or the default. Its name is handed to
    /// the language picker as the property to set.
    /// </summary>
    public String EffectivePageLanguage
    {
        get { return PageLanguage ?? DefaultLanguage; }
        set
        {
            if (String.Equals(EffectivePageLanguage, value, StringComparison.Ordinal))
                return;

            // Choosing the default language stores null so the page keeps following the set's
            // default. E.g. default "en", choosing "EN" stores null; choosing "fr" stores "fr".
            PageLanguage = String.Equals(value, DefaultLanguage, StringComparison.OrdinalIgnoreCase) ? null : value;
            RaisePropertyChanged(() => EffectivePageLanguage);
        }
    }

    /// <summary>
    /// Language editing is off when there is no page or when the navigator is on the dashboard.
    /// </summary>
    public Boolean LanguageEditingEnabled => Page != null && !Page.PageSet.Navigator.IsOnDashboard();


    public String DefaultPageLanguageTag
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => DefaultPageLanguageTag);
        }
    }


    public EntityModel.Page Page
    {
        get { return _page; }
        set
        {
            if (Equals(_page, value))
                return;

            // A null assignment is ignored, so once a page is set `Page` never becomes null again.
            if (value == null)
                return;

            _page = value;
            // `LanguageEditingEnabled` and `LanguageModel` are both read through `Page`, so their
            // changes are raised here.
            RaisePropertyChanged(() => LanguageEditingEnabled);
            RaisePropertyChanged(() => LanguageModel);
            RaisePropertyChanged(() => Page);

            _otherPageNames = _page.PageSet.GetPageNames();
            // `Remove` drops only the first entry equal to the current title, so another page with
            // the same title still counts as a clash.
            _otherPageNames.Remove(_page.Title);

            _pageBinding?.Dispose();
            _pageBinding = null;
            
            // The binding is created only after `_otherPageNames` is filled, because its initial
            // title push triggers validation against that list.
            _pageBinding = new SimpleOneWayBindingContext<PageEditorNameViewModel, EntityModel.Page>(this, Page, PageBindingDescription);
        }
    }

    
    public String VocabPlannerTitle
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => VocabPlannerTitle);
        }
    }
    

    public String VocabPlannerForcedVisibleTitle
    {
        get;
        private set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => VocabPlannerForcedVisibleTitle);
        }
    }
    

    /// <summary>
    /// Bound from the page. A user change becomes an operation only when it differs from what the
    /// page holds.
    /// </summary>
    public Boolean VocabPlannerForcedVisible
    {
        get { return _vocabPlannerForcedVisible; }
        set
        {
            if (_vocabPlannerForcedVisible == value)
                return;

            _vocabPlannerForcedVisible = value;
            RaisePropertyChanged(() => VocabPlannerForcedVisible);
            SetPageVocabPlannerForcedVisibleIfNecessary(value);
        }
    }


    public Boolean HasVocabPlannerCapability
    {
        get;
        private set
        {
            if (field == value)
                return;

            field = value;
            RaisePropertyChanged(() => HasVocabPlannerCapability);
        }
    }


    public String LabelPlaceholder
    {
        get;
        set
        {
            if (String.Equals(field, value, StringComparison.Ordinal))
                return;
            field = value;
            RaisePropertyChanged(() => LabelPlaceholder);
        }
    }


    /// <summary>
    /// The text the user types. Setting it raises `SymbolSearchTerm` because that property returns
    /// this text, then revalidates it into `ValidatedPageTitle`.
    /// </summary>
    public String Label
    {
        get { return _rawPageTitle; }
        set
        {
            if (String.Equals(_rawPageTitle, value, StringComparison.Ordinal))
                return;
            // Blocks a nested assignment coming back from `ValidatedPageTitle` during
            // revalidation, so the user's raw text is not replaced by its fixed-up form.
            if (_settingLabelFromUser)
                return;
            if (StringsAreEqual(_rawPageTitle, value))
                return;

            _settingLabelFromUser = true;
            _rawPageTitle = value;
            RaisePropertyChanged(() => SymbolSearchTerm);
            RaisePropertyChanged(() => Label);
            UpdatePageTitle(_rawPageTitle);
            _settingLabelFromUser = false;
        }
    }

    #endregion

    #endregion

    #region Properties

    #region Public

    public IPageSetEditor Editor
    {
        get { return _editor; }
        set
        {
            // Assigning the same editor again does nothing, so the existing bindings are kept.
            if (Equals(_editor, value))
                return;
            _editor = value;
            RaisePropertyChanged(() => EditingContext);
            RaisePropertyChanged(() => Editor);

            _currentPageBinding?.Dispose();
            _pageSetBinding?.Dispose();

            // Without a page set, no new bindings are created.
            if (_editor?.PageSet == null)
                return;

            // Follows the navigator's current page into `Page`.
            _currentPageBinding = new SimpleOneWayBindingContext<PageEditorNameViewModel, IPageSetNavigator>(
                this, Editor.PageSet.Navigator, CurrentPageBindingDescription);

            // Supplies `DefaultLanguage` and `HasVocabPlannerCapability` from the page set.
            _pageSetBinding = new SimpleOneWayBindingContext<PageEditorNameViewModel, Core.EntityModel.IPageSet>(this, Editor.PageSet, PageSetBindingDescription);
        }
    }


    public MvvmCross.ViewModels.IMvxViewModel SubEditorViewModel
    {
        get;
        set
        {
            if (Equals(field, value))
                return;

            field = value;
            RaisePropertyChanged(() => SubEditorViewModel);
        }
    }

    #endregion

    #region ILocalizable

    /// <summary>
    /// Reapplies all display strings and re-runs title validation on the raw text (null becomes
    /// ""), so the error text follows the current language; the child editors are asked to localize
    /// too.
    /// </summary>
    public void Localize()
    {
        Title = Strings.PageEditorCategory_Page;

        PageEditorNameSectionHeader = Strings.PageNameAndImageTitle;
        PageEditorNameCellLabel = Strings.PageNameLabel;
        PageEditorNameCellTextFieldPlaceholder = Strings.PageNameCellTextFieldPlaceholder;
        PageEditorSymbolSectionHeader = Strings.PageSymbolTitle;

        LanguageTitle = Strings.LanguageSettingTitle;
        UpdateLanguageLabel();

        VocabPlannerTitle = Strings.VocabularyFilter;
        VocabPlannerForcedVisibleTitle = Strings.VocabFilterForcedVisible;

        UpdatePageTitle(_rawPageTitle);

        ContentEditorViewModel?.TryLocalize();

        SubEditorViewModel?.TryLocalize();
    }

    #endregion

    #region IAttributeTarget

    public IBritezaImage Image
    {
        get { return _image; }
        set
        {
            // Reference comparison, so assigning the same image object again does nothing.
            if (value == _image)
                return;
            _image = value;
            RaisePropertyChanged(() => Image);

            if (_image == null) // If they set the symbol to none, let the label follow the search text
                SymbolFollowsSearchTerm = true;
            
            // Only user changes reach the editing context; images pushed in by the page binding
            // are not written back.
            if (_pageBinding != null && !_pageBinding.UpdatingFromSource)
            {
                var op = nameof(Locale.Strings.PageImageChangeDescription);
                // When the symbol was set automatically by the search, the operation also carries
                // the current validated title, so title and symbol are stored together.
                if (SymbolAutoSetBySearch)
                    EditingContext.AddOperation(Page.FactoryChangePageTitleAndImageOperation(ValidatedPageTitle, value, op), Page, true);
                else
                    EditingContext.AddOperation(Page.FactoryChangePageImageOperation(value, op), Page, true);
            }
        }
    }

    #endregion

    #region Button Content Sub Editor View Model Delegate

    public void ShowLanguagePickerViewModel()
    {
        // Offers all languages from the language service with the neutral language appended at the
        // end; the picker writes its choice back through `EffectivePageLanguage`.
        var languages = _languageService.GetAllLanguages().Concat([_languageService.GetNeutralLanguageInfo()]);
        SubEditorViewModel = new LanguagePickerViewModel(
            this, nameof(EffectivePageLanguage), languages, nameof(Locale.Strings.PageLanguageSettingTitle),
            nameof(Locale.Strings.PageEditorCategory_Page), DefaultLanguage, null);
        return;
    }

    #endregion

    #region Action Editor View Model Delegate

    /// <summary>
    /// The content editor gets label and symbol picking from this view model. There are no message
    /// or audio cue delegates, matching the visibility flags below.
    /// </summary>
    ISymbolPickerViewModelDelegate IButtonContentSubEditorViewModelDelegate.SymbolPickerDelegate => this;
    IContentEditorVMAudioHelperDelegate IButtonContentSubEditorViewModelDelegate.MessageDelegate { get; } = null;
    IContentEditorVMAudioHelperDelegate IButtonContentSubEditorViewModelDelegate.AudioCueDelegate { get; } = null;

    Boolean IButtonContentSubEditorViewModelDelegate.LabelSetByUser
    {
        get => _labelSetByUser;
        set
        {
            if (_labelSetByUser == value)
                return;
            _labelSetByUser = value;
            RaisePropertyChanged(() => ((IButtonContentSubEditorViewModelDelegate)this).LabelSetByUser);
        }
    }

    Boolean IButtonContentSubEditorViewModelDelegate.ContentEditorLabelVisible => true;

    Boolean IButtonContentSubEditorViewModelDelegate.ContentEditorSymbolPickerVisible => true;

    Boolean IButtonContentSubEditorViewModelDelegate.ContentEditorMessageVisible => false;

    Boolean IButtonContentSubEditorViewModelDelegate.ContentEditorAudioCueVisible => false;

    Boolean IButtonContentSubEditorViewModelDelegate.ContentEditorActiveTypePickerVisible => false;

    ActiveContentType IButtonContentSubEditorViewModelDelegate.ActiveContentType
    {
        get => _activeContentType;
        set
        {
            if (_activeContentType == value)
                return;
            _activeContentType = value;
            RaisePropertyChanged(() => ((IButtonContentSubEditorViewModelDelegate)this).ActiveContentType);
        }
    }

    /// <summary>
    /// Reads the current label, so the symbol search follows whatever the user types. The setter
    /// stores nothing and only raises the change notification.
    /// </summary>
    public String SymbolSearchTerm
    {
        get => Label;
        set
        {
            if (String.Equals(SymbolSearchTerm, value, StringComparison.Ordinal))
                return;
            RaisePropertyChanged(() => SymbolSearchTerm);
        }
    }

    /// <summary>
    /// Read from `Page`; its change is raised by the `Page` setter.
    /// </summary>
    public ILanguageModel LanguageModel => Page.LanguageModel;

    /// <summary>
    /// If true, our generated symbol will change as our page title/label changes.
    /// </summary>
    public Boolean SymbolFollowsSearchTerm
    {
        get => _symbolFollowsSearchTerm;
        set
        {
            if (_symbolFollowsSearchTerm == value)
                return;
            _symbolFollowsSearchTerm = value;
            RaisePropertyChanged(() => SymbolFollowsSearchTerm);
        }
    }

    /// <summary>
    /// If true, our symbol should change to match updates from the symbol search service.  In that case,
    /// <see cref="SymbolFollowsSearchTerm"/> will be false, and will remain false until the user explicitly changes
    /// the symbol with the available controls.
    /// </summary>
    public Boolean SymbolAutoSetBySearch
    {
        private get => _symbolAutoSetBySearch;
        set
        {
            if (_symbolAutoSetBySearch == value)
                return;
            _symbolAutoSetBySearch = value;
            RaisePropertyChanged(() => SymbolAutoSetBySearch);
        }
    }

    #endregion


    #region Symbol Picker Delegate

    /// <summary>
    /// Symbol editing is always allowed for page images.
    /// </summary>
    bool ISymbolPickerViewModelDelegate.CanEditSymbol => true;

    public ICommand SelectSymbolAndConfirm { get; }

    #endregion

    #endregion

    #region IImageTarget

    public BritezaSize GetTargetSize()
    {
        // Page images use the minimum custom image size from `CustomImageSizeHelper`.
        return CustomImageSizeHelper.MinCustomImageSize;
    }

    #endregion
}
