using System.ComponentModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.PageSet;

/// <summary>
/// A viewmodel for the language settings.
/// </summary>
public class LanguageSettingsViewModel : ILocalizable, INotifyPropertyChanged
{
    /// <summary>
    /// No settings are cached here. Each property reads and writes the shared collection under this
    /// language key, so view models over the same collection and language see the same values.
    /// </summary>
    readonly string _language;
    readonly LanguageSettingsCollection _languageSettingsCollection;

    /// <summary>
    /// Private, so instances come only from Factory. Localize runs here so the titles and display
    /// name are filled before any binding reads them.
    /// </summary>
    private LanguageSettingsViewModel(LanguageSettingsCollection languageSettingsCollection, string language)
    {
        _languageSettingsCollection = languageSettingsCollection;
        _language = language;
        Localize();
    }

    /// <inheritdoc/>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    string _formContractionsTitle;
    /// <summary>
    /// Gets the title for the form contractions setting.
    /// </summary>
    public string FormContractionsTitle
    {
        get { return _formContractionsTitle; }
        private set
        {
            if (string.Equals(_formContractionsTitle, value))
            {
                return;
            }

            _formContractionsTitle = value;
            RaisePropertyChanged(nameof(FormContractionsTitle));
        }
    }

    string _automorphGrammarButtonsTitle;
    /// <summary>
    /// Gets the title for the automorph grammar setting.
    /// </summary>
    public string AutomorphGrammarButtonsTitle
    {
        get { return _automorphGrammarButtonsTitle; }
        private set
        {
            if (string.Equals(_automorphGrammarButtonsTitle, value))
            {
                return;
            }

            _automorphGrammarButtonsTitle = value;
            RaisePropertyChanged(nameof(AutomorphGrammarButtonsTitle));
        }
    }

    string _languageDisplayName;
    /// <summary>
    /// Gets the display name of the language.
    /// </summary>
    public string LanguageDisplayName
    {
        get { return _languageDisplayName; }
        private set
        {
            if (string.Equals(_languageDisplayName, value))
            {
                return;
            }

            _languageDisplayName = value;
            RaisePropertyChanged(nameof(LanguageDisplayName));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Automorph Grammar Buttons feature is enabled.
    /// </summary>
    public bool AutomorphGrammarButtonsEnabled
    {
        get => _languageSettingsCollection.GetAutomorphGrammarButtonsEnabled(_language);
        set
        {
            // Compares with the value currently stored in the collection, so an unchanged value
            // causes no write and no notification.
            if (AutomorphGrammarButtonsEnabled == value)
            {
                return;
            }

            _languageSettingsCollection.SetAutomorphGrammarButtonsEnabled(_language, value);
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(AutomorphGrammarButtonsEnabled)));
            RaisePropertyChanged(nameof(AutomorphGrammarButtonsEnabled));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Form Contractions feature for the
    /// message set's language is enabled.
    /// </summary>
    public bool FormContractionsEnabled
    {
        get => _languageSettingsCollection.GetFormContractionsEnabled(_language);
        set
        {
            if (FormContractionsEnabled == value)
            {
                return;
            }

            _languageSettingsCollection.SetFormContractionsEnabled(_language, value);
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(FormContractionsEnabled)));
            RaisePropertyChanged(nameof(FormContractionsEnabled));
        }
    }

    /// <summary>
    /// Gets or sets the AutoMorph model type for the message set's language.
    /// This is a set of numeric values, used to enum integers.
    /// </summary>
    public int AutoMorphModel
    {
        // Stored and returned as a plain integer. The setter passes any value through without a
        // range check.
        get => _languageSettingsCollection.GetAutomorphModel(_language);
        set
        {
            if (AutoMorphModel == value)
            {
                return;
            }

            _languageSettingsCollection.SetAutomorphModel(_language, value);
            PropertyChanged(this, new PropertyChangedEventArgs(nameof(AutoMorphModel)));
            RaisePropertyChanged(nameof(AutoMorphModel));
        }
    }

    /// <summary>
    /// Creates a new ViewModel for the language settings.
    /// </summary>
    /// <param name="languageSettingsCollection">The collection that holds the language settings.</param>
    /// <param name="language">The language whose settings are shown.</param>
    /// <returns>New instance of <see cref="LanguageSettingsViewModel"/></returns>
    public static LanguageSettingsViewModel Factory(LanguageSettingsCollection languageSettingsCollection, string language)
    {
        return new LanguageSettingsViewModel(languageSettingsCollection, language);
    }

    /// <inheritdoc/>
    public void Localize()
    {
        // The display name is also the sort key for the page's list, so it must be set before the
        // instance is added there. The constructor does this by calling Localize.
        LanguageDisplayName = new LanguageInfo(_language, LanguageSupport.All).GetDisplayNameForTargetLanguage();
        PropertyChanged(this, new PropertyChangedEventArgs(nameof(LanguageDisplayName)));
        AutomorphGrammarButtonsTitle = Strings.AutomorphGrammarButtonsEnabledTitle;
        PropertyChanged(this, new PropertyChangedEventArgs(nameof(AutomorphGrammarButtonsTitle)));
        FormContractionsTitle = Strings.FormContractionsEnabledTitle;
        PropertyChanged(this, new PropertyChangedEventArgs(nameof(FormContractionsTitle)));
    }

    void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
