/*
 * Drives a modal dialog that offers an app update, runs it in the background and reports progress
 * or failure. The constructor resolves IAppUpdateService and throws if none is registered.
 * PerformUpdateCommand swaps the Update Now button for a progress display and starts
 * PerformUpdateAsync on a worker task, with OnUpdateProgressChanged and OnUpdateCompleted as
 * callbacks. CancelUpdateCommand cancels the shared token and closes the dialog. Progress is shown
 * as indeterminate until the first progress report, and as a percentage after that.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common
{
    public class SnapUpdateDialogViewModel : ModalViewModel, ILocalizable
    {
        private string _titleText;
        private string _updateInfoText;
        private string _updateStatusText;
        private string _updateProgressText;
        private string _updateErrorText;
        private string _updateNowText;
        private string _cancelText;
        private bool _showUpdateNowButton;
        private bool _showUpdateProgress;
        private bool _showUpdateProgressPct;
        /// <summary>
        /// Whole percent, written only by OnUpdateProgressChanged.
        /// </summary>
        private int _updateProgressPercent;

        public SnapUpdateDialogViewModel(Action<ModalResult> resultAction) : base(resultAction)
        {
            // The Update Now button starts visible; the field is set directly, so no change is
            // raised during construction.
            _showUpdateNowButton = true;

            // Constructing the dialog requires a registered update service; without one it throws
            // InvalidOperationException.
            if (!CoreIoc.Provider.TryResolve(out IAppUpdateService updateService))
            {
                throw new InvalidOperationException($"{nameof(SnapUpdateDialogViewModel)} should only be used if there is an update available.");
            }

            // A single token source per dialog, shared by the worker task and the update call, so
            // one Cancel reaches both.
            var updateCts = new CancellationTokenSource();

            PerformUpdateCommand = new MvxCommand(
                () =>
                {
                    // Show progress bar and hide the 'update now' button.
                    ShowUpdateNowButton = false;
                    ShowUpdateProgress = true;

                    // Task.Run returns at once, so the command does not wait for the update, and
                    // results arrive only through the callback object. If the token is already
                    // cancelled when Task.Run is reached, the task is never started.
                    Task.Run(
                        () => updateService.PerformUpdateAsync(
                            new MainThreadOperationCallback(
                                0.01f,
                                OnUpdateProgressChanged,
                                OnUpdateCompleted),
                            updateCts.Token),
                        updateCts.Token);
                });

            CancelUpdateCommand = new MvxCommand(
                () =>
                {
                    // Cancelling before closing signals any running update before the dialog
                    // reports its Cancel result.
                    updateCts.Cancel();
                    Close(ModalResult.Cancel);
                });

            Localize();
        }

        #region View properties

        public string TitleText
        {
            get => _titleText;
            private set
            {
                if (string.Equals(_titleText, value, StringComparison.Ordinal)) { return; }
                _titleText = value;
                RaisePropertyChanged(() => TitleText);
            }
        }        
        public string UpdateInfoText
        {
            get => _updateInfoText;
            private set
            {
                if (string.Equals(_updateInfoText, value, StringComparison.Ordinal)) { return; }
                _updateInfoText = value;
                RaisePropertyChanged(() => UpdateInfoText);
            }
        }        
        public string UpdateStatusText
        {
            get => _updateStatusText;
            private set
            {
                if (string.Equals(_updateStatusText, value, StringComparison.Ordinal)) { return; }
                _updateStatusText = value;
                RaisePropertyChanged(() => UpdateStatusText);
            }
        }
        
        public string UpdateProgressText
        {
            get => _updateProgressText;
            private set
            {
                if (string.Equals(_updateProgressText, value, StringComparison.Ordinal)) { return; }
                _updateProgressText = value;
                RaisePropertyChanged(() => UpdateProgressText);
            }
        }
        
        public string UpdateErrorText
        {
            get => _updateErrorText;
            private set
            {
                if (string.Equals(_updateErrorText, value, StringComparison.Ordinal)) { return; }
                _updateErrorText = value;
                // ShowErrorText depends on this value, so its change is raised as well.
                RaisePropertyChanged(() => ShowErrorText);
                RaisePropertyChanged(() => UpdateErrorText);
            }
        }        
        
        public string UpdateNowText
        {
            get => _updateNowText;
            private set
            {
                if (string.Equals(_updateNowText, value, StringComparison.Ordinal)) { return; }
                _updateNowText = value;
                RaisePropertyChanged(() => UpdateNowText);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            private set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal)) { return; }
                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        public bool ShowUpdateNowButton
        {
            get => _showUpdateNowButton;
            private set
            {
                if (_showUpdateNowButton == value) { return; }
                _showUpdateNowButton = value;
                RaisePropertyChanged(() => ShowUpdateNowButton);
            }
        }
        
        public bool ShowUpdateProgress
        {
            get => _showUpdateProgress;
            private set
            {
                if (_showUpdateProgress == value) { return; }
                _showUpdateProgress = value;
                // ShowUpdateProgressIndeterminate depends on both progress flags, so each of their
                // setters raises it.
                RaisePropertyChanged(() => ShowUpdateProgressIndeterminate);
                RaisePropertyChanged(() => ShowUpdateProgress);
            }
        }        
        
        public bool ShowUpdateProgressPct
        {
            get => _showUpdateProgressPct;
            private set
            {
                if (_showUpdateProgressPct == value) { return; }
                _showUpdateProgressPct = value;
                RaisePropertyChanged(() => ShowUpdateProgressIndeterminate);
                RaisePropertyChanged(() => ShowUpdateProgressPct);
            }
        }

        /// <summary>
        /// True while progress is shown but no percentage has been reported yet, as between
        /// starting the update and the first progress callback.
        /// </summary>
        public bool ShowUpdateProgressIndeterminate => ShowUpdateProgress && !ShowUpdateProgressPct;
        /// <summary>
        /// False until a failure sets an error message.
        /// </summary>
        public bool ShowErrorText => UpdateErrorText != null;
        
        public int UpdateProgressPercent
        {
            get => _updateProgressPercent;
            private set
            {
                if (_updateProgressPercent == value) { return; }
                _updateProgressPercent = value;
                RaisePropertyChanged(() => UpdateProgressPercent);
            }
        }

        #endregion

        public IMvxCommand PerformUpdateCommand { get; }
        public IMvxCommand CancelUpdateCommand { get; }

        /// <summary>
        /// Called by the constructor; UpdateProgressText and UpdateErrorText are not set here
        /// because they come from the update callbacks.
        /// </summary>
        public void Localize()
        {
            TitleText = Strings.AppUpdateTitle;
            UpdateInfoText = Strings.AppUpdateInfo;
            UpdateStatusText = Strings.AppUpdateInProgress;
            UpdateNowText = Strings.UpdateNow;
            CancelText = Strings.GenericCancel;
        }
        
        /// <summary>
        /// Example: 250 of 1000 gives 0.25 * 100 = 25 and the text "25%". A total of 0 gives 0
        /// instead of dividing by zero. The cast truncates, so 999 of 1000 shows 99%.
        /// </summary>
        private void OnUpdateProgressChanged(long amountCompleted, long totalAmount)
        {
            // The first report switches the display from indeterminate to percentage.
            ShowUpdateProgressPct = true;
            UpdateProgressPercent = (int) (totalAmount == 0 ? 0f : ((float) amountCompleted / totalAmount) * 100f);
            UpdateProgressText = $"{UpdateProgressPercent}%";
        }

        /// <summary>
        /// Hides all progress display whatever the outcome. Only an UpdateFailedException of type
        /// LowBattery, WifiRequired or Other sets a message; AppUpdateError.Unknown and any other
        /// exception leave UpdateErrorText unchanged.
        /// </summary>
        private void OnUpdateCompleted(bool wasCancelled, Exception error)
        {
            ShowUpdateProgress = false;
            ShowUpdateProgressPct = false;

            // A run that ends without an error stops here with the progress hidden.
            if (error == null) { return; }
            
            if (error is UpdateFailedException ufe)
            {
                switch (ufe.ErrorType)
                {
                    case AppUpdateError.Unknown:
                        // No error message is displayed in this case
                        break;
                    case AppUpdateError.LowBattery:
                        UpdateErrorText = Strings.AppUpdateError_LowBattery;
                        break;
                    case AppUpdateError.WifiRequired:
                        UpdateErrorText = Strings.AppUpdateError_WifiRequired;
                        break;
                    case AppUpdateError.Other:
                        UpdateErrorText = Strings.AppUpdateError_Other;
                        break;
                }
            }
        }
    }
}
