/*
 * Shows a wizard page that asks which of two account email addresses a user backup should go to.
 * Next starts disabled, and each of the two commands stores its choice in ChosenAccount and
 * enables Next. BackupUserWizardViewModel then reads ChosenAccount and OtherUserEmail to decide
 * whether the next page is the name page or a login page for the other account. Localize builds
 * the prompt and the labelled current-account text.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Http;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    public class BackupUserLoginConflictViewModel : WizardPageViewModelBase
    {
        public BackupUserLoginConflictViewModel(string currentUserEmailAddress, string otherUserEmailAddress)
            : base("ChooseBackupAccountTitle", false)
        {
            CurrentUserEmail = currentUserEmailAddress;
            OtherUserEmail = otherUserEmailAddress;

            // Next stays off until one of the two commands runs, so the wizard cannot advance with
            // no account chosen.
            NextEnabled = false;

            UseCurrentAccountCommand = new MvxCommand(
                () =>
                {
                    // Pressing the same button twice leaves ChosenAccount unchanged and only sets
                    // NextEnabled again.
                    ChosenAccount = BackupAccountOption.CurrentAccount;
                    NextEnabled = true;
                });

            UseOtherAccountCommand = new MvxCommand(
                () =>
                {
                    ChosenAccount = BackupAccountOption.OtherUser;
                    NextEnabled = true;
                });

            // Runs last because it reads CurrentUserEmail, which must already be set to build
            // CurrentUserEmailText.
            Localize();
        }

        #region properties
        private string _promptText;
        public string PromptText
        {
            get { return _promptText; }
            private set
            {
                if (string.Equals(_promptText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _promptText = value;
                RaisePropertyChanged(() => PromptText);
            }
        }

        public string CurrentUserEmail { get; }
        public string OtherUserEmail { get; }

        private string _currentUserEmailText;
        public string CurrentUserEmailText
        {
            get { return _currentUserEmailText; }
            private set
            {
                if (string.Equals(_currentUserEmailText, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentUserEmailText = value;
                RaisePropertyChanged(() => CurrentUserEmailText);
            }
        }

        /// <summary>
        /// Unlike CurrentUserEmailText, this is the bare address with no localized tag appended.
        /// </summary>
        public string OtherUserEmailText => OtherUserEmail;

        public IMvxCommand UseCurrentAccountCommand { get; }
        public IMvxCommand UseOtherAccountCommand { get; }

        private BackupAccountOption _chosenAccount;
        public BackupAccountOption ChosenAccount
        {
            get { return _chosenAccount; }
            private set
            {
                // Skips the change notification when the same option is chosen again.
                if (_chosenAccount == value)
                {
                    return;
                }

                _chosenAccount = value;
                RaisePropertyChanged(() => ChosenAccount);
            }
        }
        #endregion

        public override void Localize()
        {
            base.Localize();

            PromptText = Strings.BackupAccountConflictPrompt;

            CurrentUserEmailText = CurrentUserEmail + " " + Strings.CurrentMyTobiiPeltemexAccountTag;
        }
    }
}
