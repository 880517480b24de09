using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet;

/// <summary>
/// A view model for a <see cref="IPageSetEditor"/> <see cref="LanguageSettingsCollection"/> editor.
/// </summary>
public class PageSetLanguageSettingsViewModel : SnapViewModelBase, ILocalizable, IDisposable
{
    readonly string _parentTitleKey;
    IPageSetEditor _editor;
    SimpleOneWayBindingContext<PageSetLanguageSettingsViewModel, IEditorViewModel> _editorViewModelBinding;
    LanguageSettingsCollection _languageSettingsCollection;
    IPageSet _pageSet;
    SimpleOneWayBindingContext<PageSetLanguageSettingsViewModel, IPageSet> _pageSetBinding;
    static readonly SimpleOneWayBindingDescription<PageSetLanguageSettingsViewModel, IEditorViewModel> EditorViewModelBindingDescription;
    static readonly SimpleOneWayBindingDescription<PageSetLanguageSettingsViewModel, IPageSet> PageSetBindingDescription;

    /// <summary>
    /// Initializes a new instance of the <see cref="PageSetLanguageSettingsViewModel"/> class
    /// with the given <see cref="IEditorViewModel"/>.
    /// </summary>
    /// <param name="parentEditorViewModel">The parent <see cref="IEditorViewModel"/>.</param>
    /// <param name="parentTitleKey">The parent title key that will be localized and set as ParentTitle.</param>
    public PageSetLanguageSettingsViewModel(IEditorViewModel parentEditorViewModel, string parentTitleKey)
    {
        // Binding chain: the parent's Editor feeds Editor, whose setter binds its page set, whose
        // LanguageSettingsCollection feeds the property of the same name here.
        _editorViewModelBinding = new SimpleOneWayBindingContext<PageSetLanguageSettingsViewModel, IEditorViewModel>(this, parentEditorViewModel, EditorViewModelBindingDescription, true);

        _parentTitleKey = parentTitleKey;

        // The popover takes HelpText as it is when the command runs, and its close callback clears
        // HelpViewModel. The null can-execute leaves the command always enabled.
        HelpCommand = new MvxCommand(() => HelpViewModel = new TextPopoverViewModel(HelpText,
            () => HelpViewModel = null), null);

        Localize();
    }

    string _parentTitle;

    /// <summary>
    /// Gets the Title of the parent page.
    /// For example, if this is used in the <see cref="PageSetSettingsViewModel"/>, the parent title might
    /// be "Message Set Settings".
    /// </summary>
    public string ParentTitle
    {
        get => _parentTitle;
        private set
        {
            if (string.Equals(_parentTitle, value))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged(() => ParentTitle);
        }
    }

    string _title;
    /// <summary>
    /// Gets the Title of this page.  The title will always be "Language Settings"
    /// </summary>
    public string Title
    {
        get => _title;
        private set
        {
            if (string.Equals(_title, value))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(() => Title);
        }
    }

    string _helpTitle;
    /// <summary>
    /// Gets the title of the Help subsection.  It will always be "Help".
    /// </summary>
    public string HelpTitleText
    {
        get => _helpTitle;

        private set
        {
            if (string.Equals(_helpTitle, value))
            {
                return;
            }

            _helpTitle = value;
            RaisePropertyChanged(() => HelpTitleText);
        }
    }

    string _helpText;
    /// <summary>
    /// Gets a bit of text explaining the functionality.
    /// </summary>
    public string HelpText
    {
        get => _helpText;
        private set
        {
            if (string.Equals(_helpText, value))
            {
                return;
            }

            _helpText = value;
            RaisePropertyChanged(() => HelpText);
        }
    }

    IMvxCommand _helpCommand;
    /// <summary>
    /// Gets the <see cref="IMvxCommand"/> that can be invoked when the user selects the Help
    /// control.
    /// </summary>
    public IMvxCommand HelpCommand
    {
        get => _helpCommand;
        private set
        {
            if (Equals(_helpCommand, value))
            {
                return;
            }

            _helpCommand = value;
            RaisePropertyChanged(() => HelpCommand);
        }
    }

    TextPopoverViewModel _helpVm;
    /// <summary>
    /// Gets a <see cref="TextPopoverViewModel"/> that can be displayed to show
    /// help for this page.
    /// </summary>
    public TextPopoverViewModel HelpViewModel
    {
        get => _helpVm;
        private set
        {
            if (Equals(_helpVm, value))
            {
                return;
            }

            _helpVm = value;
            RaisePropertyChanged(() => HelpViewModel);
        }
    }

    /// <summary>
    /// Gets the <see cref="IPageSetEditor"/> used as the data source for this
    /// page.
    /// </summary>
    /// <value>The editor.</value>
    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            // The binding to the previous page set is released first, so it no longer pushes its
            // LanguageSettingsCollection into this view model.
            _pageSetBinding?.Dispose();
            _pageSetBinding = null;

            _editor = value;
            RaisePropertyChanged(() => Editor);

            _pageSet = _editor?.PageSet;

            // With no editor or page set, no binding is made and LanguageSettingsCollection keeps
            // its last value.
            if (_pageSet is null)
            {
                return;
            }

            _pageSetBinding =
                        new SimpleOneWayBindingContext<PageSetLanguageSettingsViewModel, IPageSet>(this, _pageSet,
                            PageSetBindingDescription, true);

        }
    }

    /// <summary>
    /// Gets the <see cref="LanguageSettingsCollection"/> then contains the language settings for
    /// all languages included in the message set.
    /// </summary>
    public LanguageSettingsCollection LanguageSettingsCollection
    {
        get => _languageSettingsCollection;
        set
        {
            if (Equals(_languageSettingsCollection, value))
            {
                return;
            }

            _languageSettingsCollection = value;
            RaisePropertyChanged(() => LanguageSettingsCollection);

            List<LanguageSettingsViewModel> list = new List<LanguageSettingsViewModel>();
            // A new child view model is created for each language on every collection change. A
            // null collection is treated as having no languages.
            foreach (string language in _languageSettingsCollection?.Languages ?? Enumerable.Empty<string>())
            {
                list.Add(LanguageSettingsViewModel.Factory(_languageSettingsCollection, language));
            }

            // An empty or null collection yields null rather than an empty list, which Localize
            // checks for. The order by display name is fixed when the list is built, and Localize
            // does not re-sort it.
            LanguageSettingsViewModels = list.Count == 0 ? null : list.OrderBy(ls => ls.LanguageDisplayName).ToList();
        }
    }

    IEnumerable<LanguageSettingsViewModel> _languageSettingsViewModels;
    /// <summary>
    /// Gets the <see cref="LanguageSettingsViewModel"/> instances that can be used to display
    /// the language settings for the languages in the message set.
    /// </summary>
    public IEnumerable<LanguageSettingsViewModel> LanguageSettingsViewModels
    {
        get => _languageSettingsViewModels;
        private set
        {
            // Compared by reference, and LanguageSettingsCollection always builds a new list, so
            // each rebuild raises a change.
            if (Equals(_languageSettingsViewModels, value))
            {
                return;
            }

            _languageSettingsViewModels = value;
            RaisePropertyChanged(() => LanguageSettingsViewModels);
        }
    }

    /// <summary>
    /// Disposes.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Localizes this instance.
    /// </summary>
    public void Localize()
    {
        // The parent title is looked up by key in the culture the strings currently use.
        ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
        Title = Strings.LanguageSettingsTitle;
        HelpTitleText = Strings.HelpTitle;

        // Two entries, each "title - info", separated by a blank line, with every line ending in a
        // newline. For example: "A - x", an empty line, then "B - y".
        var txt = new System.Text.StringBuilder();
        txt.AppendLine($"{Strings.AutomorphGrammarButtonsEnabledTitle} - {Strings.AutomorphGrammarButtonsEnabledInfoLabel}");
        txt.AppendLine();
        txt.AppendLine($"{Strings.FormContractionsEnabledTitle} - {Strings.FormContractionsEnabledInfoLabel}");
        HelpText = txt.ToString();

        if (LanguageSettingsViewModels is null)
        {
            return;
        }

        // Children are localized too, since their titles and display names depend on the culture.
        foreach (var vm in LanguageSettingsViewModels)
        {
            vm.Localize();
        }
    }

    /// <summary>
    /// Both bindings are disposed and nulled, so a second call does nothing.
    /// </summary>
    void Dispose(bool disposing)
    {
        if (disposing)
        {
            _pageSetBinding?.Dispose();
            _pageSetBinding = null;

            _editorViewModelBinding?.Dispose();
            _editorViewModelBinding = null;
        }
    }

    /// <summary>
    /// Runs once before the first instance, so both static binding descriptions exist when the
    /// constructor creates its first binding.
    /// </summary>
    static PageSetLanguageSettingsViewModel()
    {
        var description = new SimpleOneWayBindingDescription<PageSetLanguageSettingsViewModel, IEditorViewModel>();
        description.Add(vm => vm.Editor, m => m.Editor);
        EditorViewModelBindingDescription = description;

        var description2 = new SimpleOneWayBindingDescription<PageSetLanguageSettingsViewModel, IPageSet>();
        description2.Add(vm => vm.LanguageSettingsCollection, m => m.LanguageSettingsCollection);
        PageSetBindingDescription = description2;
    }
}
