/*
 * Holds a native share dialog's content, plain text, HTML and an image, all fixed at construction,
 * together with title, description and cancel labels that Localize refreshes. The title and
 * description come from resource keys passed to the constructor and are looked up in the current
 * Strings.Culture. The cancel command closes the dialog with a Cancel result.
 */
namespace Snap.Core.ViewModels.Content
{
    using System;
    using System.Windows.Input;
    using Snap.Core.Common;
    using Snap.Core.Locale;
    using Snap.Core.ViewModels.Common;

    /// <summary>
    /// The view model for the native share dialog.
    /// </summary>
    public class NativeShareDialogViewModel : ModalViewModel, ILocalizable
    {
        #region Fields

        /// <summary>
        /// Resource keys are kept rather than their text, so Localize can look them up again when
        /// the culture changes.
        /// </summary>
        private readonly string _descriptionKey;
        private readonly string _titleKey;

        private string _titleLabel;
        private string _descriptionLabel;
        private string _cancelButtonLabel;

        #endregion

        public NativeShareDialogViewModel(
            string titleKey,
            string descriptionKey,
            string content,
            string htmlContent,
            IBritezaImage imageContent,
            Action<ModalResult> resultAction)
            : base(resultAction)
        {
            this._titleKey = titleKey;
            this._descriptionKey = descriptionKey;

            Content = content;
            this.HtmlContent = htmlContent;
            this.ImageContent = imageContent;

            // Called last, after the keys are stored, so all three labels are filled before the
            // constructor returns.
            Localize();
        }

        #region Public Properties
        public string TitleLabel
        {
            get => _titleLabel;

            private set
            {
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _titleLabel = value;
                RaisePropertyChanged(nameof(TitleLabel));
            }
        }

        public string DescriptionLabel
        {
            get => _descriptionLabel;

            private set
            {
                if (string.Equals(_descriptionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptionLabel = value;
                RaisePropertyChanged(nameof(DescriptionLabel));
            }
        }

        public string CancelButtonLabel
        {
            get => _cancelButtonLabel;

            private set
            {
                if (string.Equals(_cancelButtonLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelButtonLabel = value;
                RaisePropertyChanged(nameof(CancelButtonLabel));
            }
        }

        /// <summary>
        /// Fetched from Commands.Get on every read of the property, not stored in a field.
        /// </summary>
        public ICommand CancelCommand => Commands.Get(() => Close(ModalResult.Cancel));

        public string Content { get; }

        public string HtmlContent { get; }

        public IBritezaImage ImageContent { get; }

        #endregion

        #region Public Methods
        public void Localize()
        {
            // Uses the global Strings.Culture rather than a per-dialog language model, so the
            // labels follow the app's current culture.
            TitleLabel = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            DescriptionLabel = Localizer.Instance.Localize(_descriptionKey, Strings.Culture);
            CancelButtonLabel = Strings.GenericCancel;
        }

        #endregion
    }
}
