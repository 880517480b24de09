/*
 * A wizard page that reports a page import in progress. ImportPages stores the package name, shows
 * the importing state, and runs the import service on a background task. A continuation then
 * switches to the success or error state. UpdateVisualState picks one of three states from the
 * success flag, the package name and any error. Before ImportPages is called there is no name and
 * no error, so no state is applied.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Page
{
    public class ImportPagesInProgressViewModel : WizardPageViewModelBase
    {
        /// <summary>
        /// Set only when the import task ends without an exception; once true, the success state is
        /// used on every later update.
        /// </summary>
        private bool _importCompletedSuccessfully;
        private string _packageName;

        private bool _showSpinner;
        private string _messageText;
        private string _errorText;

        public ImportPagesInProgressViewModel()
            : base(null, true)
        {
            Localize();
        }

        public bool ShowSpinner
        {
            get => _showSpinner;
            private set
            {
                if (_showSpinner == value)
                {
                    return;
                }
                _showSpinner = value;
                RaisePropertyChanged(() => ShowSpinner);
            }
        }

        public string MessageText
        {
            get => _messageText;
            private set
            {
                if (string.Equals(_messageText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _messageText = value;
                RaisePropertyChanged(() => MessageText);
            }
        }

        public string ErrorText
        {
            get => _errorText;
            private set
            {
                if (string.Equals(_errorText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _errorText = value;
                RaisePropertyChanged(() => ErrorText);
            }
        }

        public void ImportPages(IPackagePreProcessingInfo preProcessingInfo)
        {
            // The name is stored before UpdateVisualState so that the importing state can be
            // chosen and can show it.
            _packageName = preProcessingInfo.TemporaryPackagePageSet.FriendlyName;

            UpdateVisualState();

            // Not awaited; the continuation runs after the import ends, whether it completed or
            // threw.
            Task.Run(() =>
            {
                var importExportService = CoreIoc.Provider.Resolve<IPackageImportExportService>();
                importExportService.ImportPages(preProcessingInfo);
            }).ContinueWith(task =>
            {
                // task.Exception is null only when the import did not throw.
                if (task.Exception == null)
                {
                    _importCompletedSuccessfully = true;
                }
                UpdateVisualState(task.Exception);
            });
        }

        public override void Localize()
        {
            base.Localize();
            NextButtonLabel = Strings.GenericDone;
            // Applies the state again so MessageText is rebuilt from the newly localized format
            // strings.
            UpdateVisualState();
        }

        private void UpdateVisualState(Exception error = null)
        {
            // Order matters: success wins, then importing (a name and no error), then error. With
            // no name and no error, nothing is changed.
            if (_importCompletedSuccessfully)
            {
                ErrorText = null;

                MessageText = string.Format(Strings.SuccessfullyImportedFormat, _packageName);
                ShowSpinner = false;
                ShowNextButton = true;
                NextEnabled = true;
                CancelEnabled = false;
            }
            else if (error == null && _packageName != null)
            {
                ErrorText = null;

                MessageText = string.Format(Strings.ImportingFormat, _packageName);
                ShowSpinner = true;
                ShowNextButton = true;
                NextEnabled = false;
                CancelEnabled = false;
            }
            else if (error != null)
            {
                // In the error state Next is hidden and Cancel is the only enabled button, so the
                // user can leave the wizard.
                ErrorText = Strings.ImportPageBundleError;

                MessageText = null;
                ShowSpinner = false;
                ShowNextButton = false;
                NextEnabled = false;
                CancelEnabled = true;
            }
        }
    }
}
