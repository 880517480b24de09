/*
 * Builds the wizard page shown when a restored page set fails its version check. The constructor
 * sets which buttons show from the validation result, points Go Back at the parent wizard's back
 * command and Download at the app update request, then calls Localize. Localize sets the button
 * texts and starts the status-text update without waiting for it. For a newer page-set version,
 * that update looks up the latest app version and whether the store can be shown before it picks a
 * message, and only the store path shows the download button.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using MvvmCross.Commands;

using static Snap.Core.EntityModel.PageSetUtilities;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

/// <summary>
/// Error page shown when the restored PageSet version is unsupported.
/// </summary>
public sealed class NewUserWizardRestorePageSetErrorViewModel : NewUserWizardPageViewModelBase
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<NewUserWizardRestorePageSetErrorViewModel>>();

    /// <summary>
    /// Kept so that UpdateStatusText can pick its message again each time Localize runs.
    /// </summary>
    private PageSetVersionValidationResult _validationResult;

    /// <summary>
    /// Initializes a new instance of the <see cref="NewUserWizardRestorePageSetErrorViewModel"/> class.
    /// </summary>
    /// <param name="parentWizard">Parent wizard.</param>
    /// <param name="validationResult">The page set validation failure.</param>
    public NewUserWizardRestorePageSetErrorViewModel(NewUserWizardViewModel parentWizard, PageSetVersionValidationResult validationResult)
        : base(parentWizard)
    {
        _validationResult = validationResult;
        // This page never moves forward. Its only exits are Back, OK / Go Back, or the download
        // command.
        ShowNextButton = false;
        // Back shows only for NewerVersion and OK / Go Back only for Invalid, so a Valid result
        // shows neither button.
        ShowBackButton = validationResult == PageSetVersionValidationResult.NewerVersion;
        ShowOKGoBackButton = validationResult == PageSetVersionValidationResult.Invalid;
        GoBackCommand = parentWizard.BackCommand;
        // SnapViewModel is resolved when the command runs, not when the page is built.
        DownloadSnapCommand = new MvxAsyncCommand(() => CoreIoc.Provider.Resolve<SnapViewModel>().HandleAppUpdateRequestAsync());
        Localize();
    }

    /// <inheritdoc />
    public override NewUserWizardPageType PageType => NewUserWizardPageType.RestorePageSetError;

    /// <inheritdoc />
    public override bool ShowPageProgress => false;

    /// <summary>
    /// Gets the validation failure status text.
    /// </summary>
    public string? StatusText
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(StatusText));
        }
    }

    /// <summary>
    /// Gets whether incompatible page-set results should show OK / Go Back.
    /// </summary>
    public bool ShowOKGoBackButton { get; }

    /// <summary>
    /// Gets the OK / Go Back button text.
    /// </summary>
    public string? OKGoBackText
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(OKGoBackText));
        }
    }

    /// <summary>
    /// Gets the Go Back command.
    /// </summary>
    public IMvxCommand GoBackCommand { get; }

    /// <summary>
    /// Gets whether the Download SNAP button is shown.
    /// </summary>
    public bool ShowDownloadSnapButton
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(ShowDownloadSnapButton));
        }
    }

    /// <summary>
    /// Gets the Download SNAP button text.
    /// </summary>
    public string? DownloadSnapText
    {
        get;
        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            this.RaisePropertyChanged(nameof(DownloadSnapText));
        }
    }

    /// <summary>
    /// Gets the Download SNAP command.
    /// </summary>
    public IMvxCommand DownloadSnapCommand { get; }

    /// <inheritdoc />
    public override void Localize()
    {
        // Runs without being awaited, so StatusText can change after Localize returns. Each call
        // queries the latest app version again for NewerVersion.
        UpdateStatusText().FireAndForget(_logger);
        OKGoBackText = Strings.OKGoBack;
        DownloadSnapText = Strings.DownloadLatestSnap;
    }

    private async Task UpdateStatusText()
    {
        switch (_validationResult)
        {
            case PageSetVersionValidationResult.NewerVersion:
                Version? latestVersion = null;
                // If no update service is registered, latestVersion stays null and the device
                // check below is skipped.
                if (CoreIoc.Provider.TryResolve<IAppUpdateService>(out var appUpdateService))
                {
                    latestVersion = await appUpdateService.GetLatestVersionAsync();
                }
                // The device check comes before the store check. For example, if a latest version
                // is found and CanUpdateDevice returns false, the deprecated-device message shows
                // and the download button stays hidden.
                if (latestVersion != null && !BritezaDeviceHelper.CanUpdateDevice(latestVersion))
                {
                    StatusText = string.Format(Strings.DeprecatedDeviceWarning, Strings.PageSet);
                }
                else if (!CoreIoc.Provider.Resolve<SnapAppStore>().CanShowStore)
                {
                    StatusText = string.Format(Strings.UpdateWithoutAppStoreWarning, Strings.PageSet);
                }
                else
                {
                    StatusText = string.Format(Strings.ImportPackageNewVersionRequiredFormat, Strings.PageSet);
                    // This is the only place the download button is turned on. It is never set
                    // back to false.
                    ShowDownloadSnapButton = true;
                }
                break;
            case PageSetVersionValidationResult.Invalid:
                StatusText = Strings.ImportPageSetCorruptFileError;
                break;
            // Valid leaves StatusText as it was, which is null unless it was set earlier.
            case PageSetVersionValidationResult.Valid:
                break;
        }
    }
}
