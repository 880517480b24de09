/*
 * Lets the user browse the Atlas library one folder at a time and pick an activity or folder for
 * an OpenAtlasLibraryItem command. The constructor turns the command's stored values into a
 * provisional selection and starts an asynchronous fetch of the folder that should show it.
 * FetchLibraryFolderInfo fills FolderContents, the current folder and the status texts, and
 * SelectItemCommand and NavigateBackCommand start further fetches through it. DoneCommand can run
 * only after a fetch succeeds; it loads a thumbnail and closes with Ok. OnClosing then copies the
 * selection into the command and calls the onDone callback. Every folder fetch uses the token of
 * one lifetime cancellation source, which Dispose cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Atlas;
using Snap.Core.Atlas.Interfaces;
using Snap.Core.Atlas.Interfaces.Internal;
using Snap.Core.Atlas.Models;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
  public sealed class OpenAtlasLibraryItemParameterEditorViewModel : ModalViewModel, ICommandParametersEditorViewModel, IDisposable
  {
    /// <summary>
    /// Resolved once per instance and passed to FireAndForget, so failures in background fetches
    /// and launches are logged rather than lost.
    /// </summary>
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<OpenAtlasLibraryItemParameterEditorViewModel>>();
    private readonly IAtlasLibraryService _libraryService;
    private readonly Action _onDone;
    private readonly AtlasLibrary _atlasLibrary;
    private readonly OpenAtlasLibraryItem _openAtlasLibraryItemCommand;
    /// <summary>
    /// Folder whose contents are on screen; it stays null until the first successful fetch, and
    /// ShowBackButton, PageTitleText, NavigateBackCommand and DoneCommand read it.
    /// </summary>
    private IAtlasLibraryFolder? _currentFolder;
    private string? _emptyFolderText;
    private CancellationTokenSource? _lifeTimeCts;
    /// <summary>
    /// Read in the constructor and again after every successful fetch; ShowBackButton compares the
    /// current folder against it.
    /// </summary>
    private long _rootFolderId;
    /// <summary>
    /// Filled by DoneCommand just before Close(Ok), so OnClosing can store it on the command.
    /// </summary>
    private IBritezaImage? _selectedItemThumbnailImage;
    private IAtlasLibraryItem? _selectedItem;
    private bool _isUtility;
    private IEnumerable<IAtlasLibraryItem>? _folderContents;
    private bool _fetchingContents;
    private string? _backText;
    private string? _fetchingContentsText;
    private string? _fetchResultText;
    private string? _toggleUtilityText;
    private string? _cancelText;
    /// <summary>
    /// Starts true so DoneCommand stays disabled until a fetch has succeeded.
    /// </summary>
    private bool _fetchFailed = true;

    public OpenAtlasLibraryItemParameterEditorViewModel(OpenAtlasLibraryItem openAtlasLibraryItemCommand, IUser user, Action onDone)
      : base(null)
    {
      _openAtlasLibraryItemCommand = openAtlasLibraryItemCommand;
      _onDone = onDone;
      _atlasLibrary = CoreIoc.Provider.Resolve<AtlasLibrary>();
      IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();

      FolderImage = resourceService.GetImage("boardmaker_folder.emf");
      CheckImage = resourceService.GetImage("Selected_TwoColors.emf");
      LaunchBoardmakerOnlineImage = resourceService.GetImage("boardmaker_online_dark.emf");
      SelectedItem = ItemFromCommand(openAtlasLibraryItemCommand);
      IsUtility = openAtlasLibraryItemCommand?.IsUtility ?? false;
      _lifeTimeCts = new CancellationTokenSource();
      _libraryService = user.AtlasLibraryService;
      _rootFolderId = _libraryService.GetRootFolderId();
      Localize();

      // Picks the folder to open first. With Id -1 (nothing chosen yet) the root folder opens. A
      // Folder with Id 42 opens folder 42 itself. Any other type, including an activity set, opens
      // its ParentFolderId, say 7, so the stored item appears in that list and stays selected.
      var desiredFolderId = _rootFolderId;
      if (openAtlasLibraryItemCommand != null && openAtlasLibraryItemCommand.Id != -1L)
      {
        desiredFolderId = openAtlasLibraryItemCommand.LibraryItemType == AtlasLibraryItemType.Folder ? openAtlasLibraryItemCommand.Id : openAtlasLibraryItemCommand.ParentFolderId;
      }

      // Not awaited; the constructor returns at once and the view shows FetchingContents until the
      // task finishes.
      FetchLibraryFolderInfo(desiredFolderId).FireAndForget(_logger);
    }

    // ----------------------------------
    // Properties
    // ----------------------------------
    public IAtlasLibraryItem? SelectedItem
    {
      get => _selectedItem;

      private set
      {
        if (Equals(_selectedItem, value))
        {
          return;
        }

        _selectedItem = value;
        // IsActivitySelected, DoneText and SelectItemCommand are bound to the selection, so their
        // notifications go out together with SelectedItem's.
        RaisePropertyChanged(nameof(IsActivitySelected));
        RaisePropertyChanged(nameof(SelectItemCommand));
        RaisePropertyChanged(nameof(DoneText));
        RaisePropertyChanged(nameof(SelectedItem));
      }
    }

    public bool IsActivitySelected => SelectedItem != null && SelectedItem.ItemType == AtlasLibraryItemType.Activity;
    public bool IsUtility
    {
      get => _isUtility;
      set
      {
        if (_isUtility == value)
        {
          return;
        }

        _isUtility = value;
        RaisePropertyChanged(nameof(IsUtility));
      }
    }
    public IEnumerable<IAtlasLibraryItem>? FolderContents
    {
      get => _folderContents;

      private set
      {
        if (Equals(_folderContents, value))
        {
          return;
        }

        _folderContents = value;
        RaisePropertyChanged(nameof(FolderContents));
      }
    }

    public bool FetchingContents
    {
      get => _fetchingContents;

      private set
      {
        if (_fetchingContents == value)
        {
          return;
        }

        _fetchingContents = value;
        RaisePropertyChanged(nameof(FetchingContents));
      }
    }

    /// <summary>
    /// Has no setter; the FetchResultText setter raises its change notification.
    /// </summary>
    public bool FetchResultHidden => FetchResultText == null;

    /// <summary>
    /// False before the first fetch and while the root folder is shown, so NavigateBackCommand is
    /// only offered when a parent exists to go to.
    /// </summary>
    public bool ShowBackButton => _currentFolder != null && _currentFolder.Id != _rootFolderId;

    public IBritezaImage FolderImage { get; }

    public IBritezaImage CheckImage { get; }

    public IBritezaImage LaunchBoardmakerOnlineImage { get; }

    #region Localized
    public string? BackText
    {
      get => _backText;

      private set
      {
        if (string.Equals(_backText, value, StringComparison.Ordinal))
        {
          return;
        }

        _backText = value;
        RaisePropertyChanged(nameof(BackText));
      }
    }

    public string? FetchingContentsText
    {
      get => _fetchingContentsText;

      private set
      {
        if (string.Equals(_fetchingContentsText, value, StringComparison.Ordinal))
        {
          return;
        }
        _fetchingContentsText = value;
        RaisePropertyChanged(nameof(FetchingContentsText));
      }
    }

    public string? FetchResultText
    {
      get => _fetchResultText;

      private set
      {
        if (string.Equals(_fetchResultText, value, StringComparison.Ordinal))
        {
          return;
        }
        _fetchResultText = value;
        RaisePropertyChanged(nameof(FetchResultHidden));
        RaisePropertyChanged(nameof(FetchResultText));
      }
    }

    public string? ToggleUtilityText
    {
      get => _toggleUtilityText;
      private set
      {
        if (string.Equals(_toggleUtilityText, value, StringComparison.Ordinal))
        {
          return;
        }
        _toggleUtilityText = value;
        RaisePropertyChanged(nameof(ToggleUtilityText));
      }
    }

    /// <summary>
    /// The button reads "select activity" only for an activity; with a folder or with no selection,
    /// Done picks a folder.
    /// </summary>
    public string DoneText => SelectedItem != null && SelectedItem.ItemType == AtlasLibraryItemType.Activity ? Strings.SelectActivity : Strings.SelectFolder;

    public string? CancelText
    {
      get => _cancelText;

      private set
      {
        if (string.Equals(_cancelText, value, StringComparison.Ordinal))
        {
          return;
        }

        _cancelText = value;
        RaisePropertyChanged(nameof(CancelText));
      }
    }

    #endregion Localized

    public CommandHandler Command => _openAtlasLibraryItemCommand;

    public Type ActualViewModelType => typeof(OpenAtlasLibraryItemParameterEditorViewModel);

    /// <summary>
    /// Falls back to the generic title when no folder is loaded yet or its name is empty.
    /// </summary>
    public string? PageTitleText => string.IsNullOrEmpty(_currentFolder?.Name) ? Strings.SelectBoardmakerActivityTile : _currentFolder.Name;

    // ----------------------------------
    // Commands
    // ----------------------------------
    public IMvxCommand SelectItemCommand => Commands.Get<IAtlasLibraryItem>(item =>
    {
      // Tapping the already selected item again clears the selection, whatever its type.
      if (SelectedItem != null && SelectedItem.Id == item.Id)
      {
        SelectedItem = null;
        return;
      }

      // Only activities become the selection. Any other item type is opened instead, with the
      // selection cleared, because a folder is chosen by viewing it and pressing Done.
      if (item.ItemType == AtlasLibraryItemType.Activity)
      {
        SelectedItem = item;
      }
      else
      {
        SelectedItem = null;
        FetchLibraryFolderInfo(item.Id).FireAndForget(_logger);
      }
    });

    public IMvxCommand NavigateBackCommand => Commands.Get(() =>
    {
      // The back button is shown only when _currentFolder is set and is not the root. The
      // selection is cleared at once, before the parent folder's fetch completes.
      FetchLibraryFolderInfo(_currentFolder!.ParentFolderId).FireAndForget(_logger);
      SelectedItem = null;
    });

    public IMvxCommand OpenBoardmakerOnlineCommand => Commands.Get(()
        => CoreIoc.Provider.Resolve<SnapApplication>()
                  .LaunchStaticUri(SnapStaticUri.BoardmakerOnline).FireAndForget(_logger));

    public IMvxCommand DoneCommand => AsyncCommands.Get(async () =>
                                                        {
                                                          // With nothing selected, the folder on screen
                                                          // becomes the result. A successful fetch has set
                                                          // _currentFolder before Done can be enabled.
                                                          if (SelectedItem == null)
                                                          {
                                                            SelectedItem = _currentFolder;
                                                          }

                                                          // Awaited without cancellation before Close, so
                                                          // OnClosing always finds the thumbnail for the item
                                                          // being saved.
                                                          _selectedItemThumbnailImage = await _libraryService.GetThumbnailForItem(SelectedItem, CancellationToken.None);
                                                          Close(ModalResult.Ok);
                                                        },
                                                        () => !_fetchFailed);

    public IMvxCommand CancelCommand => Commands.Get(() => Close(ModalResult.Cancel));

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    public void Localize()
    {
      BackText = Strings.BackTitle;
      _emptyFolderText = Strings.EmptyFolderMessage;
      ToggleUtilityText = Strings.BoardmakerActivityAsUtility;
      CancelText = Strings.GenericCancel;
    }

    /// <summary>
    /// Runs for both Ok and Cancel. Only Ok writes to the command, and onDone is called either way.
    /// </summary>
    protected override void OnClosing(ModalResult result)
    {
      base.OnClosing(result);

      if (result == ModalResult.Ok)
      {
        // SelectedItem is non-null here because DoneCommand, the only path to Ok, fills it from
        // the current folder when it was empty.
        _openAtlasLibraryItemCommand.Id = SelectedItem!.Id;
        _openAtlasLibraryItemCommand.ParentFolderId = SelectedItem.ParentFolderId;
        _openAtlasLibraryItemCommand.LibraryItemType = SelectedItem.ItemType;
        _openAtlasLibraryItemCommand.Name = SelectedItem.Name;
        _openAtlasLibraryItemCommand.IsUtility = IsUtility;
        _openAtlasLibraryItemCommand.ThumbnailImage = _selectedItemThumbnailImage;
      }

      _onDone();
    }

    /// <summary>
    /// Cancels any fetch in progress and releases the lifetime source; the null checks make
    /// repeated calls harmless.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!disposing)
      {
        return;
      }

      _lifeTimeCts?.Cancel();
      _lifeTimeCts?.Dispose();
      _lifeTimeCts = null;
    }

    private async Task FetchLibraryFolderInfo(long folderId)
    {
      // Shows the busy state and clears the previous error or empty-folder message before the new
      // request starts.
      FetchingContents = true;
      FetchResultText = null;

      // TryAtlasOperation wraps the call in a result with Success, Value and Error.
      // OnFetchStateUpdated receives progress states and picks the loading text.
      var fetchResult = await _atlasLibrary.TryAtlasOperation(() => _libraryService.FetchFolderInfo(folderId,
                                                                                                    showActivities: true,
                                                                                                    useSearchCache: true,
                                                                                                    language: Strings.Culture,
                                                                                                    OnFetchStateUpdated,
                                                                                                    _lifeTimeCts!.Token));
      if (!fetchResult.Success)
      {
        // On failure the list is emptied, the error key is shown in the current culture, and Done
        // is disabled. _currentFolder keeps its previous value.
        FolderContents = new List<IAtlasLibraryItem>();
        FetchResultText = Localizer.Instance.Localize(fetchResult.Error.ErrorMessageKey, Strings.Culture);
        _fetchFailed = true;
      }
      else
      {
        // Reset error and assume success until unless indicated.
        _fetchFailed = false;

        // Re-read after each success, so ShowBackButton compares against the service's current
        // root.
        _rootFolderId = _libraryService.GetRootFolderId();

        AtlasLibraryFolderInfo folderInfo = fetchResult.Value;
        FolderContents = folderInfo.Contents.ToList();

        // Keeps the selection only if it appears in the new folder. For example, the activity
        // chosen in the constructor survives the fetch of its parent, while a selection from
        // another folder is cleared.
        if (FolderContents.Any(i => SelectedItem != null && SelectedItem.Id == i.Id) == false)
        {
          SelectedItem = null;
        }

        _currentFolder = folderInfo.Folder;

        // PageTitleText and ShowBackButton derive from _currentFolder and have no setters, so they
        // are raised by hand after it changes.
        await RaisePropertyChanged(() => PageTitleText);
        await RaisePropertyChanged(() => ShowBackButton);

        // An empty folder reuses the result-text area for the localized empty message; Done stays
        // enabled, so the empty folder itself can be picked.
        if (!FolderContents.Any())
        {
          FetchResultText = _emptyFolderText;
        }
      }

      // Runs after both branches, so the button's enabled state follows the _fetchFailed value
      // just set.
      DoneCommand.RaiseCanExecuteChanged();
      FetchingContents = false;
    }

    private void OnFetchStateUpdated(AtlasLibraryFetchState activityFetchStatus)
    {
      // Progress callback from FetchFolderInfo; it only updates the loading caption.
      switch (activityFetchStatus)
      {
        // PerformingOneTimeInit gets its own first-time loading text; every other state shows the generic
        // folder loading text.
        case AtlasLibraryFetchState.PerformingOneTimeInit:
          FetchingContentsText = Strings.LoadingBoardmakerContentFirstTime;
          break;
        default:
          FetchingContentsText = Strings.LoadingBoardmakerFolder;
          break;
      }
    }

    /// <summary>
    /// Builds a minimal item from the command's id, parent id and name; other details are null or
    /// DateTime.MinValue. An invalid command gives no selection.
    /// </summary>
    private static IAtlasLibraryItem? ItemFromCommand(OpenAtlasLibraryItem? command)
    {
      if (!command.IsValid(null!))
      {
        return null;
      }

      switch (command.LibraryItemType)
      {
        case AtlasLibraryItemType.Folder:
        // An activity set is represented as a folder item.
        case AtlasLibraryItemType.ActivitySet:
          return new AtlasLibraryFolder(command.Id, command.ParentFolderId, command.Name, null, null, null);

        default:
          return new AtlasLibraryActivity(command.Id, command.ParentFolderId, command.Name, null, null, DateTime.MinValue);
      }
    }
  }
}
