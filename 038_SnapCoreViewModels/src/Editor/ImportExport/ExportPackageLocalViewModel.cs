/*
 * Drives the local-file page of an export wizard. The constructor uses the ImportExportType to
 * pick the title key, file extension, file type name and Next-button label, and it starts in the
 * NoSelection state so the instruction text shows. Setting ExportPath or ExportFileHandler reruns
 * validation through the handler, which maps the returned NameValidationResult onto LastError.
 * Each change to LastError refreshes ErrorText and InstructionText. NextEnabled becomes true only
 * after a Success result while a handler is set. OpenWriteStream then asks that handler for a
 * stream at the chosen path, so a handler must be assigned before it is called.
 */
using System;
using System.IO;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.ImportExport;

public class ExportPackageLocalViewModel : WizardPageViewModelBase
{
    /// <summary>
    /// Fixed at construction; it selects the extension, titles, labels and the instruction text
    /// used for NoSelection.
    /// </summary>
    private readonly ImportExportType _type;
    private IExportFileHandler _exportFileHandler;
    private string _exportPath;
    private FileExportError _lastError;
    /// <summary>
    /// Set to true only by a Success result in ValidateExportFilePath; UpdateNextEnabled combines
    /// it with the handler check.
    /// </summary>
    private bool _nameIsValid;
    /// <summary>
    /// Holds the most recent handler result so UpdateErrorText can turn it into a message in the
    /// InvalidFilePath case.
    /// </summary>
    private NameValidationResult _nameValidationResult;
    private string _suggestedFileName;

    public ExportPackageLocalViewModel(string suggestedFileName, ImportExportType type)
        : base(GetTitleKey(type), false)
    {
        _type = type;
        FileExtension = GetFileExtension(type);
        SuggestedFileName = suggestedFileName;
        // The setter refreshes the texts only if NoSelection differs from the field's default
        // value, but Localize calls UpdateErrorText right after, so the instruction text is filled
        // in either way.
        LastError = FileExportError.NoSelection;
        Localize();
    }

    public string SuggestedFileName
    {
        get => _suggestedFileName;

        set
        {
            // The comparison is against the stored, already cleaned name. A raw name whose cleaned
            // form equals the stored one therefore still raises the change notification.
            if (string.Equals(_suggestedFileName, value, StringComparison.Ordinal))
            {
                return;
            }

            _suggestedFileName = value.MakeValidFileName();
            RaisePropertyChanged(() => SuggestedFileName);
        }
    }

    public string FileTypeName
    {
        get;

        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => FileTypeName);
        }
    }

    public string FileExtension
    {
        get;
    }

    public string ExportFileNameWithoutExtension
    {
        get;

        set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ExportFileNameWithoutExtension);
        }
    }

    public string ExportPath
    {
        get => _exportPath;

        set
        {
            if (string.Equals(_exportPath, value, StringComparison.Ordinal))
            {
                return;
            }

            _exportPath = value;
            RaisePropertyChanged(() => ExportPath);

            // This must run before validation, because ValidateExportFilePath passes this name to
            // the handler. For example, "C:\exports\Board.zip" gives "Board".
            ExportFileNameWithoutExtension = Path.GetFileNameWithoutExtension(_exportPath);

            // Every path change revalidates, so LastError, the texts and NextEnabled follow the
            // latest path.
            ValidateExportFilePath();
        }
    }

    public FileExportError LastError
    {
        get => _lastError;

        private set
        {
            if (_lastError == value)
            {
                return;
            }

            _lastError = value;
            RaisePropertyChanged(() => LastError);
            // The texts are recomputed only on a real change of LastError, or when Localize runs.
            UpdateErrorText();
        }
    }

    public string ErrorText
    {
        get;

        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => ErrorText);
        }
    }

    public string InstructionText
    {
        get;

        private set
        {
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => InstructionText);
        }
    }

    public IExportFileHandler ExportFileHandler
    {
        get => _exportFileHandler;

        set
        {
            if (Equals(_exportFileHandler, value))
            {
                return;
            }

            _exportFileHandler = value;
            RaisePropertyChanged(() => ExportFileHandler);

            // Validation already updates NextEnabled except when it returns early with no handler.
            // The extra call covers a cleared handler, where handler != null makes Next false.
            ValidateExportFilePath();
            UpdateNextEnabled();
        }
    }

    /// <summary>
    /// When non-null, this function replaces GetNoFileNameInstructionText for the NoSelection
    /// state. Setting it does not refresh InstructionText; the new text appears at the next
    /// LastError change or Localize.
    /// </summary>
    public Func<ImportExportType, string> GetNoFileNameInstructionOverride
    {
        get;
        set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(() => GetNoFileNameInstructionOverride);
        }
    }

    /// <summary>
    /// Opens a write stream to the export path.
    /// </summary>
    /// <returns>An open write stream to the export path.</returns>
    public Stream OpenWriteStream() => _exportFileHandler.OpenWriteStream(_exportPath);

    public override void Localize()
    {
        base.Localize();

        // The texts are re-read so a language change reaches the type name, the current error or
        // instruction, and the button. FileExtension stays fixed.
        FileTypeName = GetFileTypeTitle(_type);
        UpdateErrorText();
        NextButtonLabel = GetActionText(_type);
    }

    public static string GetNoFileNameInstructionText(ImportExportType type)
    {
        string text = null;

        // PageSet and Pages share one prompt. Any other type returns null.
        switch (type)
        {
            case ImportExportType.PageSet:
            case ImportExportType.Pages:
                text = Strings.SelectExportLocation;
                break;
            case ImportExportType.User:
                text = Strings.SelectBackupLocation;
                break;
        }

        return text;
    }

    private void UpdateErrorText()
    {
        // Each handled case writes both texts, so switching between an error and the no-selection
        // prompt clears the stale one.
        switch (LastError)
        {
            case FileExportError.None:
                ErrorText = string.Empty;
                InstructionText = string.Empty;
                break;

            case FileExportError.InvalidFileName:
                // This case comes only from an AlreadyExists result, hence the name-exists
                // message.
                ErrorText = Strings.ExportFileNameExists;
                InstructionText = string.Empty;
                break;

            case FileExportError.InvalidFilePath:
                // Uses the stored validation result, so the message names the specific rule the
                // path broke.
                ErrorText = NameValidator.ResultToString(_nameValidationResult);
                InstructionText = string.Empty;
                break;

            case FileExportError.NoSelection:
                InstructionText = GetNoFileNameInstructionOverride != null
                    ? GetNoFileNameInstructionOverride(_type)
                    : GetNoFileNameInstructionText(_type);
                ErrorText = string.Empty;
                break;
        }
    }

    private void ValidateExportFilePath()
    {
        // With no handler, it returns before touching _nameIsValid or NextEnabled;
        // UpdateNextEnabled still reports false because it checks the handler.
        if (_exportFileHandler == null)
        {
            LastError = FileExportError.NoHandler;
            return;
        }

        // The state is reset before asking the handler, so any outcome starts from None, Next
        // disabled and the name invalid. Setting None here also clears both texts until a failing
        // result sets them again.
        LastError = FileExportError.None;
        NextEnabled = false;
        _nameIsValid = false;

        // A null path is passed as an empty string, and surrounding spaces are removed before
        // validation.
        var trimmedPath = _exportPath != null ? _exportPath.Trim() : string.Empty;
        _nameValidationResult =
            _exportFileHandler.ValidateFilePath(trimmedPath,
                                                ExportFileNameWithoutExtension);

        // A result not listed here leaves LastError at None with _nameIsValid false, so Next stays
        // disabled with no error text.
        switch (_nameValidationResult)
        {
            case NameValidationResult.AlreadyExists:
                LastError = FileExportError.InvalidFileName;
                break;
            case NameValidationResult.SystemReserved:
            case NameValidationResult.InvalidCharacters:
            case NameValidationResult.MaxLengthExceeded:
                LastError = FileExportError.InvalidFilePath;
                break;
            case NameValidationResult.NullOrEmpty:
                LastError = FileExportError.NoSelection;
                break;
            case NameValidationResult.Success:
                LastError = FileExportError.None;
                _nameIsValid = true;
                break;
        }

        UpdateNextEnabled();
    }

    private void UpdateNextEnabled() => NextEnabled = _nameIsValid && ExportFileHandler != null;

    private static string GetTitleKey(ImportExportType type)
    {
        string key = null;

        // Returns the name of a Strings member, not its text. Types other than these three give
        // null.
        switch (type)
        {
            case ImportExportType.PageSet:
                key = nameof(Strings.ExportPageSetLocalTitle);
                break;

            case ImportExportType.Pages:
                key = nameof(Strings.ExportPagesLocalTitle);
                break;

            case ImportExportType.User:
                key = nameof(Strings.BackupUserLocalTitle);
                break;
        }

        return key;
    }

    private static string GetFileExtension(ImportExportType type)
    {
        string extension = null;
        switch (type)
        {
            case ImportExportType.PageSet:
                extension = LocalUserService.PageSetFileExtension;
                break;
            case ImportExportType.Pages:
                extension = LocalUserService.PageBundleFileExtension;
                break;
            case ImportExportType.User:
                extension = LocalUserService.UserBackupExtension;
                break;
        }

        return extension;
    }

    private static string GetFileTypeTitle(ImportExportType type)
    {
        string title = null;
        switch (type)
        {
            case ImportExportType.PageSet:
                title = Strings.PageSetFileTitle;
                break;
            case ImportExportType.Pages:
                title = Strings.PageBundleFileTitle;
                break;
            case ImportExportType.User:
                title = Strings.UserBackupFileTitle;
                break;
        }

        return title;
    }

    private static string GetActionText(ImportExportType type)
    {
        string action = null;

        switch (type)
        {
            case ImportExportType.PageSet:
                action = Strings.GenericSave;
                break;

            case ImportExportType.Pages:
                action = Strings.Export;
                break;

            case ImportExportType.User:
                action = Strings.Backup;
                break;
        }

        return action;
    }
}
