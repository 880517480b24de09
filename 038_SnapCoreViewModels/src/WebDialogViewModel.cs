/*
 * View model for a modal dialog showing the page at Uri, with a localized title and an OK button
 * that closes the dialog with ModalResult.Ok. Localize sets both texts and can be rerun to refresh
 * them.
 */
using System;
using System.Windows.Input;
using MvvmCross.Commands;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// The view model for a modal dialog that shows a web page.
    /// </summary>
    public class WebDialogViewModel : ModalViewModel, ILocalizable
    {
        readonly string _titleKey;
        string _title;
        string _okButtonLabel;

        public WebDialogViewModel(string titleKey, Uri uri, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            _titleKey = titleKey;
            Uri = uri;
            // Created once here; OKCommand below obtains a command with the same close action from
            // Commands.Get on each read.
            OkCommand = new MvxCommand(() => Close(ModalResult.Ok));
            Localize();
        }

        public string Title
        {
            get => _title;
            private set
            {
                // Ordinal comparison means only a real change in text raises PropertyChanged, so
                // rerunning Localize with the same culture notifies nothing.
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

        public Uri Uri { get; }
        public ICommand OKCommand => Commands.Get(() => Close(ModalResult.Ok));

        public IMvxCommand OkCommand { get; }

        public void Localize()
        {
            // With a null or empty key the title is left unchanged, which is null unless set
            // earlier; the OK label is always reset.
            if (!string.IsNullOrEmpty(_titleKey))
                Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            OkButtonLabel = Strings.GenericOK;
        }
    }
}
