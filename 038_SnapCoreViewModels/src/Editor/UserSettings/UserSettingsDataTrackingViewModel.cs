/*
 * Backs the data-tracking page of the user settings editor and adds two user settings toggles,
 * button-usage tracking and a top-bar data-tracking button, on top of the DataTrackingViewModel
 * base. Both toggles read and write the settings of the editor's page-set user, and every write is
 * followed by a save. Turning tracking on goes through a consent dialog, and confirming it also
 * turns on the top-bar button. Sub-pages such as the reset options are exposed through
 * SubEditorViewModel.
 */
using System;
using System.Threading;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.DataTracking;
using Snap.Core.ViewModels.Utilities;
using Snap.Core.ViewModels;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    public class UserSettingsDataTrackingViewModel : DataTrackingViewModel, IParentEditorViewModel
    {
        readonly IDialogPresenter _dialogPresenter;

        AlertDialogViewModel _consentConfirmationDialogViewModel;
        string _title;
        string _trackButtonUsageLabel;
        string _showTopBarButtonLabel;
        bool _showTrackButtonUsageDescriptionPopover;
        string _trackButtonUsageDescriptionText;
        string _privacyPolicyLinkText;
        ApplicationUri _privacyPolicyUri;
        /// <summary>
        /// Used only to log failures from the privacy-policy lookup that is started and not
        /// awaited.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<UserSettingsDataTrackingViewModel>>();

        /// <summary>
        /// The editor must be non-null here, because its PageSet is read to build the base class.
        /// Later properties still cope with a null Editor.
        /// </summary>
        public UserSettingsDataTrackingViewModel(IPageSetEditor editor) : base (editor.PageSet)
        {
            Editor = editor;
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            // Fire-and-forget, so PrivacyPolicyUri stays unset until the lookup finishes. The
            // launch command uses whatever value is present when it runs.
            InitializeUris(_webCancellationTokenSource.Token).FireAndForget(_logger);

            // The URI is read when the command runs, not when it is created, so a lookup that
            // finishes later is still picked up.
            LaunchPrivacyPolicyCommand = new MvxCommand(() => _snapModel.LaunchStaticUri(PrivacyPolicyUri));

            // The command only opens the popover. Closing it relies on the public setter being set
            // back to false.
            ShowTrackButtonUsageDescriptionCommand = new MvxCommand(() => ShowTrackButtonUsageDescriptionPopover = true);

            Localize();
        }

        public string Title
        {
            get => _title;

            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string TrackButtonUsageText
        {
            get => _trackButtonUsageLabel;

            private set
            {
                if (string.Equals(_trackButtonUsageLabel, value, StringComparison.Ordinal)) return;

                _trackButtonUsageLabel = value;
                RaisePropertyChanged(nameof(TrackButtonUsageText));
            }
        }

        public bool TrackButtonUsage
        {
            // With no editor the toggle reads as false.
            get => Editor?.PageSet.User.Settings.TrackButtonUsage ?? false;
            set
            {
                // Turning the setting on does not change it here. The setting stays false until
                // the consent dialog is confirmed, and the change notification below makes a bound
                // toggle re-read false in the meantime.
                if (TrackButtonUsage == value)
                    return;

                if (Editor != null)
                {
                    if (value)
                    {
                        _consentConfirmationDialogViewModel = new AlertDialogViewModel(
                          "TrackButtonUsageTitle",
                          "TrackButtonUsageConsentConfirmation",
                          "GenericYes",
                          "GenericNo",
                          OnTrackButtonUsageConsentConfirmationClosed);

                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_consentConfirmationDialogViewModel));
                    }
                    else
                    {
                        // Turning the setting off needs no consent and is saved at once.
                        Editor.PageSet.User.Settings.TrackButtonUsage = value;
                        Editor.PageSet.User.Settings.Save(true);
                    }
                }

                // This is raised even when nothing changed, so the view re-reads the stored value,
                // for example after an on request that is still waiting for consent.
                RaisePropertyChanged(nameof(TrackButtonUsage));
            }
        }

        public string ShowTopBarButtonText
        {
            get => _showTopBarButtonLabel;

            private set
            {
                if (string.Equals(_showTopBarButtonLabel, value, StringComparison.Ordinal)) return;

                _showTopBarButtonLabel = value;
                RaisePropertyChanged(nameof(ShowTopBarButtonText));
            }
        }

        /// <summary>
        /// Unlike TrackButtonUsage, either value is written and saved at once without a dialog.
        /// With no editor, only the notification is raised.
        /// </summary>
        public bool ShowTopBarButton
        {
            get => Editor?.PageSet.User.Settings.ShowTopBarDataTrackingButton ?? false;
            set
            {
                if (ShowTopBarButton == value)
                    return;

                if (Editor != null)
                {
                    Editor.PageSet.User.Settings.ShowTopBarDataTrackingButton = value;
                    Editor.PageSet.User.Settings.Save(true);
                }

                RaisePropertyChanged(nameof(ShowTopBarButton));
            }
        }

        public IMvxCommand ShowTrackButtonUsageDescriptionCommand { get; }

        public bool ShowTrackButtonUsageDescriptionPopover
        {
            get => _showTrackButtonUsageDescriptionPopover;
            set
            {
                if (_showTrackButtonUsageDescriptionPopover == value)
                    return;

                _showTrackButtonUsageDescriptionPopover = value;
                RaisePropertyChanged(nameof(ShowTrackButtonUsageDescriptionPopover));
            }
        }

        public string TrackButtonUsageDescriptionText
        {
            get => _trackButtonUsageDescriptionText;

            private set
            {
                if (string.Equals(_trackButtonUsageDescriptionText, value, StringComparison.Ordinal)) return;

                _trackButtonUsageDescriptionText = value;
                RaisePropertyChanged(nameof(TrackButtonUsageDescriptionText));
            }
        }

        public string PrivacyPolicyLinkText
        {
            get => _privacyPolicyLinkText;

            private set
            {
                if (string.Equals(_privacyPolicyLinkText, value, StringComparison.Ordinal)) return;

                _privacyPolicyLinkText = value;
                RaisePropertyChanged(nameof(PrivacyPolicyLinkText));
            }
        }

        public IMvxCommand LaunchPrivacyPolicyCommand { get; }

        public ApplicationUri PrivacyPolicyUri
        {
            get => _privacyPolicyUri;

            private set
            {
                if (Equals(_privacyPolicyUri, value)) return;
                _privacyPolicyUri = value;
                RaisePropertyChanged(nameof(PrivacyPolicyUri));
            }
        }

        IPageSetEditor _editor;
        public IPageSetEditor Editor
        {
            get => _editor;

            set
            {
                if (Equals(_editor, value)) return;

                _editor = value;
                // Both toggles read through Editor, so they are re-announced whenever the editor
                // changes.
                RaisePropertyChanged(nameof(TrackButtonUsage));
                RaisePropertyChanged(nameof(ShowTopBarButton));
                RaisePropertyChanged(nameof(Editor));
            }
        }

        /// <summary>
        /// A view model that is not a DataTrackingResetOptionsViewModel is stored as null by the
        /// cast, which hides the sub-page.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get => DataTrackingResetOptionsViewModel;

            set
            {
                if (Equals(SubEditorViewModel, value)) return;

                DataTrackingResetOptionsViewModel = value as DataTrackingResetOptionsViewModel;
                RaisePropertyChanged(nameof(SubEditorViewModel));
            }
        }

        public override void Localize()
        {
            base.Localize();
            Title = Strings.DataTrackingTitle;
            TrackButtonUsageText = Strings.TrackButtonUsage;
            TrackButtonUsageDescriptionText = Strings.TrackButtonUsageInfoText;
            ShowTopBarButtonText = Strings.ShowTopBarDataTrackingButton;
            PrivacyPolicyLinkText = Strings.PrivacyPolicy;
        }

        /// <summary>
        /// Needs a non-null Editor for its PageSet. The reset page closes itself by clearing
        /// SubEditorViewModel through the callback it is given.
        /// </summary>
        public override void ShowResetOptions()
        {
            SubEditorViewModel = new DataTrackingResetOptionsViewModel(Editor.PageSet, () => SubEditorViewModel = null, "DataTrackingTitle");
        }

        /// <summary>
        /// Cancellation comes from the base class's web token source, so the lookup stops when the
        /// base cancels it.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeUris(CancellationToken cancellationToken)
        {
            PrivacyPolicyUri = await _snapModel.GetStaticUri(SnapStaticUri.PrivacyPolicy, cancellationToken);
        }

        /// <summary>
        /// On Ok, tracking is set, saved and announced before ShowTopBarButton is set, so the top
        /// bar is turned on only once consent has been stored. On any result the dialog is closed
        /// and its field is cleared.
        /// </summary>
        private void OnTrackButtonUsageConsentConfirmationClosed(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                Editor.PageSet.User.Settings.TrackButtonUsage = true;
                Editor.PageSet.User.Settings.Save(true);

                RaisePropertyChanged(nameof(TrackButtonUsage));

                ShowTopBarButton = true; // This will trigger a disk write.
            }

            _dialogPresenter.CloseDialog(_consentConfirmationDialogViewModel);
            _consentConfirmationDialogViewModel = null;
        }
    }
}
