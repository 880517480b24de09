/*
 * Wizard page that collects the name of a new page set. Text typed into RawName goes to
 * UpdateName, which trims it, validates it with IUserService, and sets Name, NextEnabled and
 * ErrorText. Localize re-runs that validation so that any error message follows a change of
 * language.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.PageSet;

public class NewPageSetNameViewModel : WizardPageViewModelBase
{
    private readonly string _nextButtonKey;

    /// <summary>
    /// Resolved from the container when the object is created. RawName's setter, run from the
    /// constructor, already depends on it.
    /// </summary>
    private readonly IUserService _userService
        = CoreIoc.Provider.Resolve<IUserService>();

    private string _rawName;

    private string _name;

    private string _namePlaceholder;

    private string _errorText;

    public NewPageSetNameViewModel(string nameSeed, string nextButtonKey)
        : base("NameThePageSet", true)
    {
        // This validates the seed once. Localize then validates it again after the next-button key
        // has been stored.
        RawName = nameSeed;
        _nextButtonKey = nextButtonKey;
        Localize();
    }

    /// <summary>
    /// Holds the trimmed name only after it passes validation. Otherwise it is null.
    /// </summary>
    public string Name
    {
        get => _name;
        private set
        {
            if (string.Equals(_name, value))
            {
                return;
            }

            _name = value;
            RaisePropertyChanged(() => Name);
        }
    }

    public string RawName
    {
        get => _rawName;
        set
        {
            if (string.Equals(_rawName, value))
            {
                return;
            }

            _rawName = value;
            RaisePropertyChanged(() => RawName);
            UpdateName(_rawName);
        }
    }

    public string NamePlaceholder
    {
        get => _namePlaceholder;
        private set
        {
            if (string.Equals(_namePlaceholder, value))
            {
                return;
            }

            _namePlaceholder = value;
            RaisePropertyChanged(() => NamePlaceholder);
        }
    }

    public string ErrorText
    {
        get => _errorText;
        private set
        {
            if (string.Equals(_errorText, value))
            {
                return;
            }

            _errorText = value;
            RaisePropertyChanged(() => ErrorText);
        }
    }

    /// <inheritdoc />
    public override void Localize()
    {
        base.Localize();
        NamePlaceholder = Strings.NamePlaceholder;
        // The next-button text is looked up from the key passed to the constructor, in the current
        // Strings culture.
        NextButtonLabel = Localizer.Instance.Localize(_nextButtonKey, Strings.Culture);
        UpdateName(_rawName);
    }

    private void UpdateName(string name)
    {
        // Surrounding whitespace is removed before validation, so "  Home  " is checked and stored
        // as "Home". A null input stays null.
        name = name?.Trim();

        var result = _userService.ValidateNewPageSetName(name);

        switch (result)
        {
            case NameValidationResult.Success:
                Name = name;
                NextEnabled = true;
                ErrorText = null;
                break;
            // Empty input disables Next but shows no error message.
            case NameValidationResult.NullOrEmpty:
                Name = null;
                NextEnabled = false;
                ErrorText = null;
                break;
            case NameValidationResult.SystemReserved:
            case NameValidationResult.MaxLengthExceeded:
            case NameValidationResult.InvalidCharacters:
            case NameValidationResult.AlreadyExists:
                Name = null;
                NextEnabled = false;
                // The remaining failures each disable Next and show the validator's message for a
                // page set name.
                ErrorText = NameValidator.ResultToString(result, NameValidationType.Pageset);
                break;
        }
    }
}
