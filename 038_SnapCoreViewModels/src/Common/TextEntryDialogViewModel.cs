/*
 * Backs a modal dialog that asks for one line of text, reports Ok or Cancel through the result
 * callback, and shows a localized title and button captions. Each change to Text reruns the
 * optional validation function into ErrorText and refreshes DoneCommand. DoneCommand's CanExecute
 * requires no error, non-blank text and a length within MaxTextLength. The captions are looked up
 * in the constructor through Localize, using a culture fixed at construction.
 */
using System;
using System.Globalization;
using MvvmCross.Commands;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common;

public class TextEntryDialogViewModel : ModalViewModel, ILocalizable
{
    private readonly string _cancelKey;
    private readonly string _doneKey;
    private readonly CultureInfo _localizationCulture;
    private readonly int _maxLength;
    private readonly Func<string, string> _textValidationFunc;
    private readonly string _titleKey;

    private string _text;
    private string _errorText;
    private string _doneText;
    private string _cancelText;
    private string _titleText;

    public TextEntryDialogViewModel(string titleKey, Action<ModalResult> resultAction,
        string doneKey = null, string cancelKey = null,
        Func<string, string> textValidationFunc = null,
        CultureInfo localizationCulture = null,
        string seedText = null, bool showCancel = true, int maxLength = -1) : base(resultAction)
    {
        _titleKey = titleKey;
        // Null button keys fall back to the generic done and cancel entries.
        _doneKey = doneKey ?? "GenericDone";
        _cancelKey = cancelKey ?? "GenericCancel";
        _textValidationFunc = textValidationFunc;
        _localizationCulture = localizationCulture ?? Localizer.Instance.CurrentLocale;
        ShowCancel = showCancel;
        _maxLength = maxLength;

        // Seeding runs before DoneCommand is created, so the setter still validates the seed into
        // ErrorText while its DoneCommand?. call does nothing.
        Text = seedText;

        // Example: with maxLength 5, Text "abcdef" has length 6 and disables Done. Text "   "
        // disables Done as blank even when there is no error.
        DoneCommand = new MvxCommand(() => { resultAction.Invoke(ModalResult.Ok); },
            () => string.IsNullOrEmpty(ErrorText)
                  && !string.IsNullOrWhiteSpace(Text)
                  && !(Text.Length > MaxTextLength));
        CancelCommand = new MvxCommand(() => { resultAction.Invoke(ModalResult.Cancel); });

        Localize();
    }

    public string Text
    {
        get => _text;
        set
        {
            if (string.Equals(_text, value, StringComparison.Ordinal))
                return;
            
            _text = value;
            RaisePropertyChanged(() => Text);
            // A null or empty result from the validator counts as valid. Any other string becomes
            // the shown error and blocks Done.
            if (_textValidationFunc != null)
                ErrorText = _textValidationFunc(_text);

            DoneCommand?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// A maxLength of zero or below, including the default -1, means no length limit.
    /// </summary>
    public int MaxTextLength => _maxLength <= 0 ? int.MaxValue : _maxLength;
    public bool ShowCancel { get; }
    public IMvxCommand DoneCommand { get; }
    public IMvxCommand CancelCommand { get; }

    public string ErrorText
    {
        get => _errorText;
        private set
        {
            if (string.Equals(_errorText, value, StringComparison.Ordinal))
                return;

            _errorText = value;
            RaisePropertyChanged(() => ErrorText);
        }
    }
    
    public string DoneText
    {
        get => _doneText;
        private set
        {
            if (string.Equals(_doneText, value, StringComparison.Ordinal))
                return;
            
            _doneText = value;
            RaisePropertyChanged(() => DoneText);
        }
    }

    public string CancelText
    {
        get => _cancelText;
        private set
        {
            if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                return;
            
            _cancelText = value;
            RaisePropertyChanged(() => CancelText);
        }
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

    /// <summary>
    /// Can be called again to refresh the captions, but it always uses the culture captured in the
    /// constructor.
    /// </summary>
    public void Localize()
    {
        TitleText = Localizer.Instance.Localize(_titleKey, _localizationCulture);
        DoneText = Localizer.Instance.Localize(_doneKey, _localizationCulture);
        CancelText = Localizer.Instance.Localize(_cancelKey, _localizationCulture);
    }
}
