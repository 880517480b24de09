/*
 * Drives the whiteboard "more" menu that WhiteboardEditorViewModel opens. Its share, delete and
 * cancel commands act through the parent editor view model. Share asks the parent for a JPEG
 * snapshot and, if one exists, exposes a NativeShareDialogViewModel whose result also closes this
 * menu. Delete closes the menu and then starts the parent's confirmation dialog. Labels are
 * localized once in the constructor with the culture the parent passes in.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using MvvmCross.Commands;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.WhiteBoard;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.Whiteboards;

public class WhiteboardMenuViewModel : ModalViewModel
{
    private readonly CultureInfo _localizationCulture;
    private          string _menuLabel;
    private          string _deleteLabel;
    private          string _shareLabel;
    private          string _cancelLabel;
    private          string _fileTypeName;
    private          NativeShareDialogViewModel _nativeShareDialogViewModel;


    public BritezaColor BackgroundColor { get; } = BritezaColors.Mist;

    /// <summary>
    /// onClose goes to the base class; the parent's callback closes this dialog and lets the menu
    /// open again.
    /// </summary>
    public WhiteboardMenuViewModel(WhiteboardEditorViewModel parent, Action<ModalResult> onClose, CultureInfo localizationCulture) : base(onClose)
    {
        WhiteboardEditorViewModel = parent;

        _localizationCulture = localizationCulture;

        ShareCommand = new BritezaCommand(() =>
        {
            ShowNativeShareDialog();
        });

        DeleteCommand = new BritezaCommand(() =>
        {
            // The menu is closed before deletion is requested; the parent reference is still held,
            // so the call below still works.
            Close(ModalResult.Ok);
            // With no current whiteboard, DeleteWhiteboard receives null and returns without a
            // dialog.
            WhiteboardEditorViewModel?.DeleteWhiteboard(WhiteboardEditorViewModel?.CurrentWhiteboard);
        });

        CancelCommand = new BritezaCommand(() =>
        {
            Close(ModalResult.Cancel);
        });

        var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        MenuImage = resourceService.GetImage(@"more_2.emf");
        ShareImage = resourceService.GetImage(@"whiteboard_share.emf");
        DeleteImage = resourceService.GetImage(@"whiteboard_delete.emf");
        CancelImage = resourceService.GetImage(@"x_dark.emf");

        Localize();
    }

    public WhiteboardEditorViewModel WhiteboardEditorViewModel { get; }

    public string MenuLabel
    {
        get => _menuLabel;
        private set
        {
            if (string.Equals(_menuLabel, value, StringComparison.Ordinal))
                return;

            _menuLabel = value;
            RaisePropertyChanged(() => MenuLabel);
        }
    }

    public string DeleteLabel
    {
        get => _deleteLabel;
        private set
        {
            if (string.Equals(_deleteLabel, value, StringComparison.Ordinal))
                return;

            _deleteLabel = value;
            RaisePropertyChanged(() => DeleteLabel);
        }
    }

    public string ShareLabel
    {
        get => _shareLabel;
        private set
        {
            if (string.Equals(_shareLabel, value, StringComparison.Ordinal))
                return;

            _shareLabel = value;
            RaisePropertyChanged(() => ShareLabel);
        }
    }

    public string CancelLabel
    {
        get => _cancelLabel;
        private set
        {
            if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                return;

            _cancelLabel = value;
            RaisePropertyChanged(() => CancelLabel);
        }
    }

    /// <summary>
    /// Filled from the same WhiteboardTitle key that GetSuggestedFileName uses through the resource
    /// accessor.
    /// </summary>
    public string FileTypeName
    {
        get => _fileTypeName;
        private set
        {
            if (string.Equals(_fileTypeName, value, StringComparison.Ordinal))
                return;

            _fileTypeName = value;
            RaisePropertyChanged(() => FileTypeName);
        }
    }

    public IMvxCommand ShareCommand { get; }
    public IMvxCommand DeleteCommand { get; }
    public IMvxCommand CancelCommand { get; }

    public IBritezaImage MenuImage { get; }
    public IBritezaImage ShareImage { get; }
    public IBritezaImage DeleteImage { get; }
    public IBritezaImage CancelImage { get; }

    public NativeShareDialogViewModel NativeShareDialogViewModel
    {
        get => _nativeShareDialogViewModel;
        private set
        {
            if (Equals(_nativeShareDialogViewModel, value))
            {
                return;
            }
            _nativeShareDialogViewModel = value;
            RaisePropertyChanged(() => NativeShareDialogViewModel);
        }
    }

    public string GetSuggestedFileName()
    {
        // The title comes from the resource accessor rather than the localizer. The local time is
        // formatted as year-month-day_hour-minute-second with the captured culture.
        var fileName = Strings.WhiteboardTitle + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", _localizationCulture );
        // Splitting on every invalid file-name character and joining with '_' replaces each such
        // character; for example, a title "A/B" becomes "A_B_" followed by the timestamp.
        return string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));
    }

    private void ShowNativeShareDialog()
    {
        // The board is shared as a JPEG snapshot. If the snapshot is null, nothing is shown and the
        // menu stays open.
        var image = WhiteboardEditorViewModel.GetSnapshot(SnapshotImageFormat.Jpeg);

        if (image == null)
        {
            return;
        }

        NativeShareDialogViewModel = new NativeShareDialogViewModel("ShareWhiteboardTitle", "ShareWhiteboardDescription", "", null, image,
        result =>
        {
            // The share dialog property is cleared first, then the menu closes with the share
            // dialog's result.
            NativeShareDialogViewModel = null;
            Close(result);
        });
    }

    /// <summary>
    /// Called only from the constructor, so labels are not refreshed when the culture changes
    /// later.
    /// </summary>
    private void Localize()
    {
        MenuLabel = Localizer.Instance.Localize("More", _localizationCulture);
        DeleteLabel = Localizer.Instance.Localize("GenericDelete", _localizationCulture);
        ShareLabel = Localizer.Instance.Localize("Share", _localizationCulture);
        CancelLabel = Localizer.Instance.Localize("GenericCancel", _localizationCulture);
        FileTypeName = Localizer.Instance.Localize("WhiteboardTitle", _localizationCulture);
    }
}
