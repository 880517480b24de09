/*
 * Backs a two-screen consent dialog. The constructor resolves the application model, starts a
 * background lookup of five link URIs without awaiting it, and fills every label synchronously.
 * OkCommand moves from screen one to screen two, and a later press closes the dialog with Ok.
 * CancelCommand closes it with Cancel at any point. The five link commands pass a launch task to
 * FireAndForget with the logger instead of awaiting it. The ScreenState setter raises
 * notifications for the computed members that depend on it, and Dispose releases the token source
 * that the URI lookup uses.
 */
#pragma warning disable CA1062

using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using Microsoft.Extensions.Logging;

using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings
{
    /// <summary>
    /// Google consent dialog
    /// </summary>
    public class UserSettingsGoogleConsentDialogViewModel : ModalViewModel, ILocalizable, IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the logger is already available
        /// when the constructor starts the background task. It is the one logger handed to every
        /// FireAndForget call in this class.
        /// </summary>
        readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<UserSettingsGoogleConsentDialogViewModel>>();

        /// <summary>
        /// Resolved once in the constructor and shared by the URI lookups and the link commands.
        /// Its getter and launcher are keyed by the same SnapStaticUri values, so each command
        /// opens the link whose URI property it matches.
        /// </summary>
        private readonly SnapApplication _snapModel;
        /// <summary>
        /// Lives as long as the dialog. Its token is passed into InitializeUris, and Dispose
        /// releases it and sets it to null. Because Dispose nulls it, nothing should read
        /// _lifetimeCts after disposal.
        /// </summary>
        private CancellationTokenSource _lifetimeCts;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resultAction"></param>
        public UserSettingsGoogleConsentDialogViewModel(Action<ModalResult> resultAction)
            : base(resultAction)
        {
            // This must be assigned before InitializeUris starts on the next line, because that
            // method reads _snapModel before its first await.
            _snapModel = CoreIoc.Provider.Resolve<SnapApplication>();
            _lifetimeCts = new CancellationTokenSource();

            // The constructor returns while the lookups are still running. The five URI properties
            // stay null until their own await completes, and each property then raises its own
            // change notification. A binding that reads them right after construction should
            // expect null.
            Snap.Core.Utilities.TaskExtensions.FireAndForget(InitializeUris(_lifetimeCts.Token), _logger);

            // Unlike the URIs, every label is set before the constructor returns. This call comes
            // after the task is started, so label setup does not delay the first lookup.
            Localize();
        }


        /// <summary>
        /// Accept the dialog
        /// </summary>
        public ICommand OkCommand =>
            Commands.Get(() =>
            {
                // OK has two roles. On screen one it only changes ScreenState, and the dialog
                // stays open. In any other state it closes the dialog. So the user must confirm
                // twice: Next on screen one, then I Understand on screen two.
                if(ScreenState == GoogleConsentScreenState.ScreenOne)
                {
                    ScreenState = GoogleConsentScreenState.ScreenTwo;
                }
                else
                {
                    // This branch covers every state other than ScreenOne, not only ScreenTwo.
                    Close(ModalResult.Ok);
                }
            });

        /// <summary>
        /// Cancel the dialog
        /// </summary>
        public ICommand CancelCommand =>
            Commands.Get(() => Close(ModalResult.Cancel));

        /// <summary>
        /// Learn more about view partners
        /// </summary>
        public ICommand PartnersLearnMoreCommand =>
            Commands.Get(() => _snapModel.LaunchStaticUri(SnapStaticUri.GooglePartners).FireAndForget(_logger));

        /// <summary>
        /// Same for services
        /// </summary>
        public ICommand ServicesLearnMoreCommand =>
            Commands.Get(() => _snapModel.LaunchStaticUri(SnapStaticUri.GoogleServicesPrivacy).FireAndForget(_logger));

        /// <summary>
        /// Same for guests
        /// </summary>
        public ICommand GuestsMyActivityCommand =>
            Commands.Get(() => _snapModel.LaunchStaticUri(SnapStaticUri.GoogleActivity).FireAndForget(_logger));

        /// <summary>
        /// Terms of service for the app
        /// </summary>
        public ICommand TermsOfServiceCommand =>
            Commands.Get(() => _snapModel.LaunchStaticUri(SnapStaticUri.GoogleTermsOfService).FireAndForget(_logger));

        /// <summary>
        /// The privacy policy
        /// </summary>
        public ICommand PrivacyPolicyCommand =>
            Commands.Get(() => _snapModel.LaunchStaticUri(SnapStaticUri.GooglePrivacyPolicy).FireAndForget(_logger));

        /// <summary>
        /// Only the private ScreenState setter assigns this field. It starts at the enum's default
        /// value.
        /// </summary>
        GoogleConsentScreenState _screenState;

        /// <summary>
        /// Which screen is being shown
        /// </summary>
        public GoogleConsentScreenState ScreenState {
            get => _screenState;
            private set
            {
                // When the value is the same, the method returns early, so setting the current
                // screen again raises none of the four notifications.
                if (_screenState == value) return;

                _screenState = value;

                // OkCommand is rebuilt through Commands.Get on each read. This notification makes
                // bindings read it again after the screen changes.
                RaisePropertyChanged(nameof(OkCommand));

                // OkButtonLabel and ScreenOneVisible are computed from ScreenState and have no
                // backing fields. These two notifications are the only way bindings learn that the
                // button text and screen-one visibility changed. Example: going from ScreenOne to
                // ScreenTwo changes the label from Strings.Next to Strings.IUnderstand, and
                // ScreenOneVisible goes from true to false.
                RaisePropertyChanged(nameof(OkButtonLabel));

                RaisePropertyChanged(nameof(ScreenOneVisible));
                RaisePropertyChanged(nameof(ScreenState));
            }
        }

        /// <summary>
        /// Set only by Localize, like every other string label below.
        /// </summary>
        private string _titleLabel;
        public string TitleLabel
        {
            get => _titleLabel;
            private set
            {
                // The comparison is ordinal, so assigning identical text raises nothing. If
                // Localize runs again with the same language, all these label setters stay silent.
                if (string.Equals(_titleLabel, value, StringComparison.Ordinal)) return;

                _titleLabel = value;
                RaisePropertyChanged(nameof(TitleLabel));
            }
        }

        /// <summary>
        /// Label for accept button
        /// </summary>
        public string OkButtonLabel => ScreenState == GoogleConsentScreenState.ScreenOne ? Strings.Next : Strings.IUnderstand;

        /// <summary>
        /// Set from Strings.GenericCancel in Localize. The label does not change between the two
        /// screens.
        /// </summary>
        private string _cancelButtonLabel;
        public string CancelButtonLabel
        {
            get => _cancelButtonLabel;
            private set
            {
                if (string.Equals(_cancelButtonLabel, value, StringComparison.Ordinal)) return;

                _cancelButtonLabel = value;
                RaisePropertyChanged(nameof(CancelButtonLabel));
            }
        }

        /// <summary>
        /// Whether screen one is visible
        /// </summary>
        public bool ScreenOneVisible => ScreenState == GoogleConsentScreenState.ScreenOne;

        /// <summary>
        /// Stays null until InitializeUris assigns it after the GooglePartners lookup completes.
        /// </summary>
        private ApplicationUri _googlePartnersUri;
        /// <summary>
        /// URI for google partners
        /// </summary>
        public ApplicationUri GooglePartnersUri
        {
            get => _googlePartnersUri;
            private set
            {
                // The static object.Equals accepts null on either side, so the first assignment
                // from null to a value always raises a notification.
                if (Equals(_googlePartnersUri, value)) return;

                _googlePartnersUri = value;
                RaisePropertyChanged(nameof(GooglePartnersUri));
            }
        }

        /// <summary>
        /// Assigned second in InitializeUris, after the partners URI has been fetched.
        /// </summary>
        private ApplicationUri _googleServicesUri;
        /// <summary>
        /// URI for google services
        /// </summary>
        public ApplicationUri GoogleServicesUri
        {
            get => _googleServicesUri;
            private set
            {
                if (Equals(_googleServicesUri, value)) return;

                _googleServicesUri = value;
                RaisePropertyChanged(nameof(GoogleServicesUri));
            }
        }

        /// <summary>
        /// Assigned third in InitializeUris. It uses the same SnapStaticUri value as
        /// GuestsMyActivityCommand.
        /// </summary>
        private ApplicationUri _googleActivityUri;
        /// <summary>
        /// URI for google my activity
        /// </summary>
        public ApplicationUri GoogleActivityUri
        {
            get => _googleActivityUri;
            private set
            {
                if (Equals(_googleActivityUri, value)) return;

                _googleActivityUri = value;
                RaisePropertyChanged(nameof(GoogleActivityUri));
            }
        }

        /// <summary>
        /// Assigned fourth in InitializeUris. It matches TermsOfServiceCommand.
        /// </summary>
        private ApplicationUri _googleTermsOfServicesUri;
        /// <summary>
        /// URI for the terms of services
        /// </summary>
        public ApplicationUri GoogleTermsOfServicesUri
        {
            get => _googleTermsOfServicesUri;
            private set
            {
                if (Equals(_googleTermsOfServicesUri, value)) return;

                _googleTermsOfServicesUri = value;
                RaisePropertyChanged(nameof(GoogleTermsOfServicesUri));
            }
        }

        /// <summary>
        /// Assigned last in InitializeUris, so it is the final URI to leave null.
        /// </summary>
        private ApplicationUri _googlePrivacyPolicyUri;
        /// <summary>
        /// URI for google privacy policy
        /// </summary>
        public ApplicationUri GooglePrivacyPolicyUri
        {
            get => _googlePrivacyPolicyUri;
            private set
            {
                if (Equals(_googlePrivacyPolicyUri, value)) return;

                _googlePrivacyPolicyUri = value;
                RaisePropertyChanged(nameof(GooglePrivacyPolicyUri));
            }
        }

        /// <summary>
        /// The labels from here through ResultsTextLabel make up screen one. They come in header,
        /// text and link-label groups for setup, partners, services, guests and results.
        /// </summary>
        private string _setUpHeaderLabel;
        public string SetUpHeaderLabel
        {
            get => _setUpHeaderLabel;
            private set
            {
                if (string.Equals(_setUpHeaderLabel, value, StringComparison.Ordinal)) return;

                _setUpHeaderLabel = value;
                RaisePropertyChanged(nameof(SetUpHeaderLabel));
            }
        }

        private string _setUpTextLabel;
        public string SetUpTextLabel
        {
            get => _setUpTextLabel;
            private set
            {
                if (string.Equals(_setUpTextLabel, value, StringComparison.Ordinal)) return;

                _setUpTextLabel = value;
                RaisePropertyChanged(nameof(SetUpTextLabel));
            }
        }

        private string _partnersHeaderLabel;
        public string PartnersHeaderLabel
        {
            get => _partnersHeaderLabel;
            private set
            {
                if (string.Equals(_partnersHeaderLabel, value, StringComparison.Ordinal)) return;

                _partnersHeaderLabel = value;
                RaisePropertyChanged(nameof(PartnersHeaderLabel));
            }
        }

        private string _partnersTextLabel;
        public string PartnersTextLabel
        {
            get => _partnersTextLabel;
            private set
            {
                if (string.Equals(_partnersTextLabel, value, StringComparison.Ordinal)) return;

                _partnersTextLabel = value;
                RaisePropertyChanged(nameof(PartnersTextLabel));
            }
        }

        /// <summary>
        /// The partners and services link labels are both set from Strings.LearnMore. The guests
        /// link label has its own string.
        /// </summary>
        private string _partnersLinkLabel;
        public string PartnersLinkLabel
        {
            get => _partnersLinkLabel;
            private set
            {
                if (string.Equals(_partnersLinkLabel, value, StringComparison.Ordinal)) return;

                _partnersLinkLabel = value;
                RaisePropertyChanged(nameof(PartnersLinkLabel));
            }
        }

        private string _servicesHeaderLabel;
        public string ServicesHeaderLabel
        {
            get => _servicesHeaderLabel;
            private set
            {
                if (string.Equals(_servicesHeaderLabel, value, StringComparison.Ordinal)) return;

                _servicesHeaderLabel = value;
                RaisePropertyChanged(nameof(ServicesHeaderLabel));
            }
        }

        private string _servicesTextLabel;
        public string ServicesTextLabel
        {
            get => _servicesTextLabel;
            private set
            {
                if (string.Equals(_servicesTextLabel, value, StringComparison.Ordinal)) return;

                _servicesTextLabel = value;
                RaisePropertyChanged(nameof(ServicesTextLabel));
            }
        }

        private string _servicesLinkLabel;
        public string ServicesLinkLabel
        {
            get => _servicesLinkLabel;
            private set
            {
                if (string.Equals(_servicesLinkLabel, value, StringComparison.Ordinal)) return;

                _servicesLinkLabel = value;
                RaisePropertyChanged(nameof(ServicesLinkLabel));
            }
        }

        private string _guestsHeaderLabel;
        public string GuestsHeaderLabel
        {
            get => _guestsHeaderLabel;
            private set
            {
                if (string.Equals(_guestsHeaderLabel, value, StringComparison.Ordinal)) return;

                _guestsHeaderLabel = value;
                RaisePropertyChanged(nameof(GuestsHeaderLabel));
            }
        }

        private string _guestsTextLabel;
        public string GuestsTextLabel
        {
            get => _guestsTextLabel;
            private set
            {
                if (string.Equals(_guestsTextLabel, value, StringComparison.Ordinal)) return;

                _guestsTextLabel = value;
                RaisePropertyChanged(nameof(GuestsTextLabel));
            }
        }

        private string _guestsLinkLabel;
        public string GuestsLinkLabel
        {
            get => _guestsLinkLabel;
            private set
            {
                if (string.Equals(_guestsLinkLabel, value, StringComparison.Ordinal)) return;

                _guestsLinkLabel = value;
                RaisePropertyChanged(nameof(GuestsLinkLabel));
            }
        }

        /// <summary>
        /// The period delimiter is a separate localized label rather than part of the surrounding
        /// text.
        /// </summary>
        private string _periodDelimiterLabel;
        public string PeriodDelimiterLabel
        {
            get => _periodDelimiterLabel;
            private set
            {
                if (string.Equals(_periodDelimiterLabel, value, StringComparison.Ordinal)) return;

                _periodDelimiterLabel = value;
                RaisePropertyChanged(nameof(PeriodDelimiterLabel));
            }
        }

        private string _resultsHeaderLabel;
        public string ResultsHeaderLabel
        {
            get => _resultsHeaderLabel;
            private set
            {
                if (string.Equals(_resultsHeaderLabel, value, StringComparison.Ordinal)) return;

                _resultsHeaderLabel = value;
                RaisePropertyChanged(nameof(ResultsHeaderLabel));
            }
        }

        private string _resultsTextLabel;
        public string ResultsTextLabel
        {
            get => _resultsTextLabel;
            private set
            {
                if (string.Equals(_resultsTextLabel, value, StringComparison.Ordinal)) return;

                _resultsTextLabel = value;
                RaisePropertyChanged(nameof(ResultsTextLabel));
            }
        }

        /// <summary>
        /// The screen-two sentence is held as five separate pieces: opening text, terms link label,
        /// AndLabel, privacy link label, and closing text. Each link label is its own property,
        /// apart from the plain text around it.
        /// </summary>
        private string _screenTwoTextLabel;
        public string ScreenTwoTextLabel
        {
            get => _screenTwoTextLabel;
            private set
            {
                if (string.Equals(_screenTwoTextLabel, value, StringComparison.Ordinal)) return;

                _screenTwoTextLabel = value;
                RaisePropertyChanged(nameof(ScreenTwoTextLabel));
            }
        }

        private string _termsOfServicesLinkLabel;
        public string TermsOfServicesLinkLabel
        {
            get => _termsOfServicesLinkLabel;
            private set
            {
                if (string.Equals(_termsOfServicesLinkLabel, value, StringComparison.Ordinal)) return;

                _termsOfServicesLinkLabel = value;
                RaisePropertyChanged(nameof(TermsOfServicesLinkLabel));
            }
        }

        private string _andLabel;
        public string AndLabel
        {
            get => _andLabel;
            private set
            {
                if (string.Equals(_andLabel, value, StringComparison.Ordinal)) return;

                _andLabel = value;
                RaisePropertyChanged(nameof(AndLabel));
            }
        }

        private string _privacyPolicyLinkLabel;
        public string PrivacyPolicyLinkLabel
        {
            get => _privacyPolicyLinkLabel;
            private set
            {
                if (string.Equals(_privacyPolicyLinkLabel, value, StringComparison.Ordinal)) return;

                _privacyPolicyLinkLabel = value;
                RaisePropertyChanged(nameof(PrivacyPolicyLinkLabel));
            }
        }

        private string _screenTwoTextLabelPart2;
        public string ScreenTwoTextLabelPart2
        {
            get => _screenTwoTextLabelPart2;
            private set
            {
                if (string.Equals(_screenTwoTextLabelPart2, value, StringComparison.Ordinal)) return;

                _screenTwoTextLabelPart2 = value;
                RaisePropertyChanged(nameof(ScreenTwoTextLabelPart2));
            }
        }

        /// <summary>
        /// The activity and device sections of screen two each have a header and a text label.
        /// Their text comes from Part3 and Part4 of the same screen-two string set.
        /// </summary>
        private string _screenTwoActivityHeaderLabel;
        public string ScreenTwoActivityHeaderLabel
        {
            get => _screenTwoActivityHeaderLabel;
            private set
            {
                if (string.Equals(_screenTwoActivityHeaderLabel, value, StringComparison.Ordinal)) return;

                _screenTwoActivityHeaderLabel = value;
                RaisePropertyChanged(nameof(ScreenTwoActivityHeaderLabel));
            }
        }
        private string _screenTwoActivityTextLabel;
        public string ScreenTwoActivityTextLabel
        {
            get => _screenTwoActivityTextLabel;
            private set
            {
                if (string.Equals(_screenTwoActivityTextLabel, value, StringComparison.Ordinal)) return;

                _screenTwoActivityTextLabel = value;
                RaisePropertyChanged(nameof(ScreenTwoActivityTextLabel));
            }
        }

        private string _screenTwoDeviceHeaderLabel;
        public string ScreenTwoDeviceHeaderLabel
        {
            get => _screenTwoDeviceHeaderLabel;
            private set
            {
                if (string.Equals(_screenTwoDeviceHeaderLabel, value, StringComparison.Ordinal)) return;

                _screenTwoDeviceHeaderLabel = value;
                RaisePropertyChanged(nameof(ScreenTwoDeviceHeaderLabel));
            }
        }

        private string _screenTwoDeviceTextLabel;
        public string ScreenTwoDeviceTextLabel
        {
            get => _screenTwoDeviceTextLabel;
            private set
            {
                if (string.Equals(_screenTwoDeviceTextLabel, value, StringComparison.Ordinal)) return;

                _screenTwoDeviceTextLabel = value;
                RaisePropertyChanged(nameof(ScreenTwoDeviceTextLabel));
            }
        }

        /// <summary>
        /// Clean up
        /// </summary>
        public void Dispose()
        {
            // The null-conditional operator together with the null assignment on the next line
            // makes a second Dispose call do nothing.
            _lifetimeCts?.Dispose();
            _lifetimeCts = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Update UI for language changes
        /// </summary>
        public void Localize()
        {
            // This reassigns every stored label from Strings. Each setter skips unchanged values,
            // so only labels whose text really changed raise notifications. OkButtonLabel is not
            // set here, because it reads Strings each time it is accessed.
            TitleLabel = Strings.ConnectToGoogleText;

            CancelButtonLabel = Strings.GenericCancel;

            SetUpHeaderLabel = Strings.GoogleConsentSetUpHeader;
            SetUpTextLabel = Strings.GoogleConsentSetUpText;

            PartnersHeaderLabel = Strings.GoogleConsentPartnersHeader;
            PartnersTextLabel = Strings.GoogleConsentPartnersText;
            PartnersLinkLabel = Strings.LearnMore;

            ServicesHeaderLabel = Strings.GoogleConsentServicesHeader;
            ServicesTextLabel = Strings.GoogleConsentServicesText;
            ServicesLinkLabel = Strings.LearnMore;

            GuestsHeaderLabel = Strings.GoogleConsentGuestsHeader;
            GuestsTextLabel = Strings.GoogleConsentGuestsText;
            // Unlike the partners and services links, the guests link uses its own text instead of
            // LearnMore.
            GuestsLinkLabel = Strings.GoogleConsentGuestsLinkText;

            PeriodDelimiterLabel = Strings.PeriodDelimiter;

            ResultsHeaderLabel = Strings.GoogleConsentResultsHeader;
            ResultsTextLabel = Strings.GoogleConsentResultsText;

            // These assignments follow the order of the pieces in the screen-two sentence.
            ScreenTwoTextLabel = Strings.GoogleConsentScreenTwoText_Part1;
            TermsOfServicesLinkLabel = Strings.GoogleConsentScreenTwo_TermsOfServicesLinkText;
            AndLabel = Strings.And;
            PrivacyPolicyLinkLabel = Strings.GoogleConsentScreenTwo_PrivacyPolicyLinkText;
            ScreenTwoTextLabelPart2 = Strings.GoogleConsentScreenTwoText_Part2;
            ScreenTwoActivityHeaderLabel = Strings.GoogleConsentScreenTwoText_YourActivityHeader;
            ScreenTwoActivityTextLabel = Strings.GoogleConsentScreenTwoText_Part3;
            ScreenTwoDeviceHeaderLabel = Strings.GoogleConsentScreenTwoText_YourDeviceHeader;
            ScreenTwoDeviceTextLabel = Strings.GoogleConsentScreenTwoText_Part4;
        }

        /// <summary>
        /// Initialize UI uris
        /// </summary>
        private async Task InitializeUris(CancellationToken ct)
        {
            // The lookups run one at a time. Each await finishes before the next request starts,
            // and each assignment notifies on its own, so the links become available in this
            // order. If a lookup throws, the later properties stay null and the exception goes to
            // the FireAndForget call in the constructor.
            GooglePartnersUri = await _snapModel.GetStaticUri(SnapStaticUri.GooglePartners, ct);
            GoogleServicesUri = await _snapModel.GetStaticUri(SnapStaticUri.GoogleServicesPrivacy, ct);
            GoogleActivityUri = await _snapModel.GetStaticUri(SnapStaticUri.GoogleActivity, ct);
            GoogleTermsOfServicesUri = await _snapModel.GetStaticUri(SnapStaticUri.GoogleTermsOfService, ct);
            GooglePrivacyPolicyUri = await _snapModel.GetStaticUri(SnapStaticUri.GooglePrivacyPolicy, ct);
        }
    }
}
