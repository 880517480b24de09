/*
 * Language selection page of the new-user wizard. It shows the given options with a checkmark
 * image and moves the IsSelected flag to the chosen item. Each selection is reported to a
 * callback, and a go-back command runs the given action. Localize fills the title, instructions
 * and back text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

public class NewUserWizardLanguageViewModel : SnapViewModelBase, ILocalizable
{
    private readonly Action<LanguageInfoItem> _onSelectedLanguageChanged;
    private LanguageInfoItem _selectedLanguage;

    public NewUserWizardLanguageViewModel(
        IEnumerable<LanguageInfoItem> languageOptions,
        LanguageInfoItem selectedItem,
        Action<LanguageInfoItem> onSelectedLanguageChanged,
        Action goBack)
    {
        CheckmarkImage = Ioc.CoreIoc.Provider
            .Resolve<Services.IResourceService>().GetImage("checkmark_green.emf");
        LanguageOptions = languageOptions;
        // The initial selection is made before the callback is stored, so it flags the item
        // without calling back.
        SelectedLanguage = selectedItem;
        _onSelectedLanguageChanged = onSelectedLanguageChanged;
        GoBackCommand = new MvxCommand(goBack);
        Localize();
    }

    public string Title { get; private set; }

    public string InstructionText { get; private set; }

    public IEnumerable<LanguageInfoItem> LanguageOptions { get; }

    public IBritezaImage CheckmarkImage { get; }

    public IMvxCommand GoBackCommand { get; }

    public string GoBackText { get; private set; }

    /// <summary>
    /// There is no equality check, so assigning the current item again still unflags and reflags
    /// it, raises the change and calls back.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    public LanguageInfoItem SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            if (_selectedLanguage != null)
            {
                _selectedLanguage.IsSelected = false;
            }

            _selectedLanguage = value;
            RaisePropertyChanged();

            if (_selectedLanguage != null)
            {
                _selectedLanguage.IsSelected = true;
            }

            _onSelectedLanguageChanged?.Invoke(_selectedLanguage);
        }
    }

    public void Localize()
    {
        Title = Strings.SelectLanguageTitle;
        InstructionText = Strings.SelectLanguageInstructions;
        GoBackText = Strings.GoBackTitle;
    }
}
