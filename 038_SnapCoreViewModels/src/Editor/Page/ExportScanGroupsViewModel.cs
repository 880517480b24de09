/*
 * A modal dialog that copies scan groups from the page open in the editor to each page the user
 * selects. The Export command runs the copy on a background task, one page at a time, and posts
 * percentage progress to the main thread. Cancel signals a token and closes the dialog. After the
 * copy ends, Export becomes Done and closes with Ok. For each target page, each layout that
 * matches by setting has its scan groups cleared and replaced through editing-context operations.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.Page
{
    public class ExportScanGroupsViewModel : ModalViewModel, ILocalizable, IDisposable
    {
        private readonly IPageSetEditor _editor;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<ExportScanGroupsViewModel>>();
        /// <summary>
        /// Cancelled by CancelCommand and by Dispose; the export loop checks it only between pages,
        /// so a page that is being copied is finished.
        /// </summary>
        private CancellationTokenSource _cts;

        private bool _exportInProgress;
        private bool _exportCompleted;
        private int _exportProgress;
        private string _cancelLabel;
        private string _exportInProgressLabel;

        public ExportScanGroupsViewModel(IPageSetEditor editor, Action<ModalResult> resultAction) : base(resultAction)
        {
            _editor = editor;
            _cts = new CancellationTokenSource();

            PagesPickerViewModel = new PagesPickerViewModel(_editor);
            PagesPickerViewModel.Subscribe(OnPageSelectionChanged);

            // One command serves as both Export and Done: once ExportCompleted is true, running it
            // closes with Ok instead of exporting again.
            ExportCommand = new MvxAsyncCommand(async () =>
            {
                if (ExportCompleted)
                {
                    Close(ModalResult.Ok);
                    return;
                }

                await ExportScanGroups();
            }, () => PagesPickerViewModel.SelectedPages.Count > 0 || ExportCompleted);

            CancelCommand = new MvxCommand(() =>
            {
                // Cancellation is requested and the dialog closes at once, without waiting for the
                // background loop to stop.
                _cts.Cancel();
                Close(ModalResult.Cancel);
            }, () => !ExportCompleted);
            Localize();
        }

        public PagesPickerViewModel PagesPickerViewModel { get; }

        public IMvxCommand ExportCommand { get; }

        public IMvxCommand CancelCommand { get; }

        public bool ExportInProgress
        {
            get => _exportInProgress;

            private set
            {
                if (_exportInProgress == value)
                {
                    return;
                }
                _exportInProgress = value;
                // ShowPagesPicker and ShowProgress are computed from this flag, so their change
                // notices are raised with it.
                RaisePropertyChanged(() => ShowPagesPicker);
                RaisePropertyChanged(() => ShowProgress);
                RaisePropertyChanged(() => ExportInProgress);
            }
        }

        public bool ExportCompleted
        {
            get => _exportCompleted;

            private set
            {
                if (_exportCompleted == value)
                {
                    return;
                }
                _exportCompleted = value;
                RaisePropertyChanged(() => ShowPagesPicker);
                RaisePropertyChanged(() => ShowProgress);
                // TitleLabel and DoneExportLabel switch text on ExportCompleted, so they are
                // notified here as well.
                RaisePropertyChanged(() => TitleLabel);
                RaisePropertyChanged(() => DoneExportLabel);
                RaisePropertyChanged(() => ExportCompleted);
            }
        }

        /// <summary>
        /// The picker shows only before an export starts; the progress view shows during the export
        /// and after it.
        /// </summary>
        public bool ShowPagesPicker => !ExportInProgress && !ExportCompleted;

        public bool ShowProgress => ExportInProgress || ExportCompleted;

        public int ExportProgress
        {
            get => _exportProgress;

            private set
            {
                if (_exportProgress == value)
                {
                    return;
                }
                _exportProgress = value;
                RaisePropertyChanged(() => ExportProgressLabel);
                RaisePropertyChanged(() => ExportProgress);
            }
        }

        /// <summary>
        /// Example: ExportProgress 66 gives "66%".
        /// </summary>
        public string ExportProgressLabel => $"{ExportProgress}%";

        public string TitleLabel => ExportCompleted ? Strings.ExportScanGroupsComplete : Strings.ExportScanGroupsTitle;

        public string DoneExportLabel => ExportCompleted ? Strings.GenericDone : Strings.Export;

        public string CancelLabel
        {
            get => _cancelLabel;
            private set
            {
                if (string.Equals(_cancelLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _cancelLabel = value;
                RaisePropertyChanged(() => CancelLabel);
            }
        }

        public string ExportInProgressLabel
        {
            get => _exportInProgressLabel;
            private set
            {
                if (string.Equals(_exportInProgressLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _exportInProgressLabel = value;
                RaisePropertyChanged(() => ExportInProgressLabel);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            // Only these two labels are stored; TitleLabel and DoneExportLabel read Strings each
            // time they are read.
            CancelLabel = Strings.GenericCancel;
            ExportInProgressLabel = Strings.ExportingScanGroups;
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // The token is cancelled before it is disposed, so a running loop stops at its next
            // check between pages.
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;

            PagesPickerViewModel.UnSubscribe(OnPageSelectionChanged);
        }

        private async Task ExportScanGroups()
        {
            ExportInProgress = true;

            var mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadAsyncDispatcher>();
            // The copying runs off the UI thread; each progress update is sent to the main thread
            // and awaited before the next page starts.
            await Task.Run(async () =>
            {
                var pageCompletedCount = 0;
                // The total is taken once from the selection at the start and is the divisor for
                // the percentage.
                var totalPages = PagesPickerViewModel.SelectedPages.Count;

                foreach (var page in PagesPickerViewModel.SelectedPages)
                {
                    // When cancellation is requested, the remaining pages are skipped; copies
                    // already made stay.
                    if (_cts is { Token.IsCancellationRequested: true })
                    {
                        break;
                    }

                    CopyCurrentPageScanGroupsToPage(page.PageUniqueId);
                    // The pre-increment counts the page just finished. Example with 3 pages:
                    // 1/3·100 = 33.3 → 33, then 66.7 → 66, then 100.
                    await mainThreadDispatcher.ExecuteOnMainThreadAsync(() =>
                        ExportProgress = (int)(++pageCompletedCount / (float)totalPages * 100f));
                }
            });

            // Reached after the loop ends, whether every page was done or the loop stopped early.
            ExportInProgress = false;
            ExportCompleted = true;
            CancelCommand.RaiseCanExecuteChanged();
        }

        /// <remarks>
        /// This method supports <see cref="ExportScanGroups"/> by exporting scan group
        /// to a selected page.
        /// </remarks>
        /// <param name="otherPageUniqueId">
        /// The <see cref="Guid"/> of the page to export scan groups to.
        /// </param>
        private void CopyCurrentPageScanGroupsToPage(Guid otherPageUniqueId)
        {
            var currentPage = _editor.PageSet.Navigator.CurrentPage;
            // The source page is the page now open in the editor; selecting that page as a target
            // does nothing.
            if (currentPage.UniqueId == otherPageUniqueId)
            {
                return;
            }

            var otherPage = _editor.PageSet.LoadPage(otherPageUniqueId, false);
            if (otherPage is null)
            {
                // A target that fails to load is logged and skipped, and the loop goes on with the
                // other pages.
                _logger.LogError($"{nameof(ExportScanGroupsViewModel)}.CopyScanGroupsToPage - Failed to load page {otherPageUniqueId}");
                return;
            }

            foreach (var layoutInCurrentPage in currentPage.PageLayouts)
            {
                // Layouts are matched by equal PageLayoutSetting, and only the first match is
                // used; a current layout with no match in the target is skipped.
                var matchingLayoutInOtherPage = otherPage.PageLayouts.FirstOrDefault(pl => pl.PageLayoutSetting.Equals(layoutInCurrentPage.PageLayoutSetting));

                if (matchingLayoutInOtherPage is null)
                {
                    continue;
                }

                // The target's groups are cleared first, so the copy replaces them instead of
                // adding to them. When the source layout has no groups, the target still ends up
                // empty.
                if (matchingLayoutInOtherPage.ScanGroups.Count > 0)
                {
                    var deleteScanGroupsOperation =
                        matchingLayoutInOtherPage.FactoryClearScanGroupsOperation("PageSetClearScanGroupsOperationDescription");
                    _editor.EditingContext.AddOperation(deleteScanGroupsOperation, otherPage);
                }

                if (layoutInCurrentPage.ScanGroups.Count > 0)
                {
                    // The copy is built from the matching target layout, with the current page's
                    // layout as its source.
                    var copyScanGroupsOperation =
                        matchingLayoutInOtherPage.FactoryCopyScanGroupsOperation(layoutInCurrentPage,
                            "PageSetCopyScanGroupsOperationDescription");
                    _editor.EditingContext.AddOperation(copyScanGroupsOperation, otherPage);
                }
            }
        }

        private void OnPageSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Lets ExportCommand re-check its CanExecute, which depends on the selection count.
            ExportCommand.RaiseCanExecuteChanged();
        }
    }
}
