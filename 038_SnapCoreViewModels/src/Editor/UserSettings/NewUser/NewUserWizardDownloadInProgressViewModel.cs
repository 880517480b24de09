/*
 * Runs a wizard page that downloads a restore package into a temp file and reports the outcome
 * back to the new-user wizard. DownloadRestorePackage keeps the go-back callback, derives the temp
 * path from the package, then hands everything to the inherited DownloadPackage.
 * RestoreReadStreamProvider later reopens that same file through the file store. OnNavigatingFrom
 * and OnCancelOrError share one flag so a cancel caused by leaving the page is not treated as a
 * user pressing Cancel.
 */
using MvvmCross.ValueConverters;
using Snap.Core.Common;
using Snap.Core.IO;
using Snap.Core.ViewModels.Editor.ImportExport;
using System;
using System.IO;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser;

using Ioc;
using Services;

public class NewUserWizardDownloadInProgressViewModel : ImportPackageDownloadViewModel, INewUserWizardPage
{
    private readonly IFileStore _fileStore;
    private readonly NewUserWizardViewModel _parentWizard;
    /// <summary>
    /// True only while base.OnNavigatingFrom runs, letting OnCancelOrError tell a
    /// navigation-triggered cancel from a user cancel.
    /// </summary>
    private bool _cancelIsFromNavigatingFrom;
    private Action _goBackAction;

    private string cancelText;
    private string downloadFilePath;


    public NewUserWizardDownloadInProgressViewModel(NewUserWizardViewModel parentWizard, Version screenVersion = null) : base(ImportExportType.PageSet, false)
    {
        _parentWizard = parentWizard;
        _fileStore = CoreIoc.Provider.Resolve<IFileStore>();

        Localize();
    }

    public string CancelText
    {
        get => cancelText;
        private set
        {
            if (string.Equals(cancelText, value, StringComparison.Ordinal))
            {
                return;
            }

            cancelText = value;

            RaisePropertyChanged(nameof(CancelText));
        }
    }

    public BritezaColor ProgressBarColor => BritezaColors.HulkGreen;
    public Func<Stream> RestoreReadStreamProvider => () => _fileStore.OpenRead(DownloadFilePath);

    public string DownloadFilePath
    {
        get => downloadFilePath;
        private set
        {
            if (string.Equals(downloadFilePath, value, StringComparison.Ordinal))
            {
                return;
            }

            downloadFilePath = value;

            // The provider lambda reads DownloadFilePath when called, so listeners are told the
            // provider changed along with the path.
            RaisePropertyChanged(nameof(RestoreReadStreamProvider));
            RaisePropertyChanged(nameof(DownloadFilePath));
        }
    }

    public NewUserWizardPageType PageType => NewUserWizardPageType.Download;

    public bool ShowPageProgress => true;

    public bool ShowExitButton => true;

    public void OnPageDisappeared()
    {
        _parentWizard.RaisePageDisappeared(PageType);
    }

    public void DownloadRestorePackage(PackageInfoItem package, Action goNextAction, Action goBackAction, IPackageImportExportService packageImportService)
    {
        _goBackAction = goBackAction;

        // Set before DownloadPackage so the download target and RestoreReadStreamProvider point at
        // the same file.
        DownloadFilePath = GetDownloadPath(package);

        DownloadPackage(DownloadFilePath, package.DisplayText, package.Id, package.ShareRequestId, package.SyncEnabled, goNextAction, packageImportService);
    }

    public override void OnNavigatingFrom()
    {
        // Set before and cleared after the base call, because any cancel the base raises arrives
        // synchronously inside that call window.
        _cancelIsFromNavigatingFrom = true;

        base.OnNavigatingFrom();

        _cancelIsFromNavigatingFrom = false;
    }

    public override void Localize()
    {
        base.Localize();

        CancelText = Locale.Strings.GenericCancel;
    }

    /// <summary>
    /// No extra check of the downloaded file; success is accepted as reported.
    /// </summary>
    protected override bool VerifySuccess() => true;

    protected override void OnCancelOrError(bool wasCancelled, Exception e)
    {
        // Only a user cancel goes back; a cancel during navigation away skips this and only
        // records an error if an exception came with it.
        if (wasCancelled && !_cancelIsFromNavigatingFrom)
        {
            _goBackAction?.Invoke();
        }
        else if (e != null)
        {
            // Falls back to a generic BritezaError when QuadaDor.FactoryError returns null for the
            // exception.
            _downloadError = QuadaDor.FactoryError(e) ?? new BritezaError("QuadaDorErrorCode_Unknown", e);
        }

        UpdateErrorText();
    }

    private string GetDownloadPath(PackageInfoItem packageInfo)
    {
        var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();

        // The name is the string hash of name, id and creation date joined; string.GetHashCode is
        // randomized per process in .NET Core, so the name is stable within one run only.
        var filename = (packageInfo.Name + packageInfo.Id + packageInfo.DateCreated).GetHashCode().ToString();

        return Path.Combine(appPaths.TempDir, filename + ".tmp");
    }
}
