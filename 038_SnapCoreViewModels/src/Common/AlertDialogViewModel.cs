/*
 * Holds the texts and commands of a simple OK and cancel alert for a view to bind to. Title and
 * message come from text providers, and the string-key constructor wraps its keys in
 * DefaultLocalizedTextProvider. Button labels are looked up from keys, and a null or empty key
 * hides that button. Localize runs in the constructor and can be called again to refresh every
 * text. Text setters raise change notification only on an ordinal change.
 */
namespace Snap.Core.ViewModels.Common
{
    using System;
    using System.Globalization;
    using System.Windows.Input;
    
    using Locale;

    public class AlertDialogViewModel : ModalViewModel, ILocalizable
    {
        readonly string _cancelButtonKey;

        /// <summary>
        /// Fixed at construction; Localize always uses this culture.
        /// </summary>
        readonly CultureInfo _localizationCulture;

        readonly ILocalizedTextProvider _messageLocalizer;

        readonly string _okButtonKey;

        readonly ILocalizedTextProvider _titleLocalizer;

        private string _message;

        private string _title;

        private string _okButtonLabel;

        private string _cancelButtonLabel;

        private bool _okButtonVisible;

        private bool _cancelButtonVisible;

        public AlertDialogViewModel(string titleKey, string messageKey,
            string okButtonKey, string cancelButtonKey, Action<ModalResult> resultAction,
            CultureInfo localizationCulture = null)
            : this(new DefaultLocalizedTextProvider(titleKey), new DefaultLocalizedTextProvider(messageKey), 
                okButtonKey, cancelButtonKey, resultAction, localizationCulture)
        {
        }

        public AlertDialogViewModel(ILocalizedTextProvider titleLocalizer, ILocalizedTextProvider messageLocalizer, 
            string okButtonKey, string cancelButtonKey, Action<ModalResult> resultAction,
            CultureInfo localizationCulture = null)
                : base(resultAction)
        {
            _titleLocalizer = titleLocalizer;
            _messageLocalizer = messageLocalizer;
            _okButtonKey = okButtonKey;
            _cancelButtonKey = cancelButtonKey;
            // Visibility is decided once from the keys and never recomputed.
            OkButtonVisible = !string.IsNullOrEmpty(_okButtonKey);
            CancelButtonVisible = !string.IsNullOrEmpty(_cancelButtonKey);

            // Strings.Culture is read now, so a later change to it does not affect this dialog.
            _localizationCulture = localizationCulture ?? Strings.Culture;
            // The culture must already be set here, because Localize reads it.
            Localize();
        }

        public string Message
        {
            get => _message;
            private set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                    return;

                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string OkButtonLabel
        {
            get => _okButtonLabel;
            private set
            {
                if (string.Equals(_okButtonLabel, value, StringComparison.Ordinal))
                    return;

                _okButtonLabel = value;
                RaisePropertyChanged(() => OkButtonLabel);
            }
        }

        public string CancelButtonLabel
        {
            get => _cancelButtonLabel;
            private set
            {
                if (string.Equals(_cancelButtonLabel, value, StringComparison.Ordinal))
                    return;

                _cancelButtonLabel = value;
                RaisePropertyChanged(() => CancelButtonLabel);
            }
        }

        /// <summary>
        /// Each access asks Commands.Get for a command keyed by its name; running it closes the
        /// dialog with Ok.
        /// </summary>
        public ICommand OKCommand => 
            Commands.Get(() => Close(ModalResult.Ok), $"{nameof(OKCommand)}");

        /// <summary>
        /// Running this command closes the dialog with Cancel.
        /// </summary>
        public ICommand CancelCommand => 
            Commands.Get(() => Close(ModalResult.Cancel), $"{nameof(CancelCommand)}");
        

        public bool OkButtonVisible
        {
            get => _okButtonVisible;
            private set
            {
                if (_okButtonVisible == value)
                    return;

                _okButtonVisible = value;
                RaisePropertyChanged(() => OkButtonVisible);
            }
        }

        public bool CancelButtonVisible
        {
            get => _cancelButtonVisible;
            private set
            {
                if (_cancelButtonVisible == value)
                    return;

                _cancelButtonVisible = value;
                RaisePropertyChanged(() => CancelButtonVisible);
            }
        }

        public void Localize()
        {
            // Title and message are always refreshed; only the button labels depend on their keys.
            Message = _messageLocalizer.GetLocalizedText(_localizationCulture);
            Title = _titleLocalizer.GetLocalizedText(_localizationCulture);

            // A hidden button's label is never looked up and stays null.
            if (!string.IsNullOrEmpty(_okButtonKey))
            {
                OkButtonLabel = Locale.Localizer.Instance.Localize(_okButtonKey, _localizationCulture);
            }
            if (!string.IsNullOrEmpty(_cancelButtonKey))
            {
                CancelButtonLabel = Locale.Localizer.Instance.Localize(_cancelButtonKey, _localizationCulture);
            }
        }
    }
}
