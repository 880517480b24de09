/*
 * Prepares a page set for printing. It copies the source page set file into the temp directory,
 * opens the copy with print-only display options, and builds a manifest with one printable entry
 * per visible screen of each chosen page. SetPrintPages starts a background manifest build, and
 * GetTotalPageCountAsync and GetPageMetadataAsync await the latest build before answering.
 * PreparePrintPageForSnapshot then positions the printing view model on one manifest entry. The
 * toolbar, link indicator, message bar and usage count toggles write only to the copy. Dispose
 * cancels any build, releases the copy and deletes its temp file.
 */
using PropertyChanged;
using SQLite.Net;
using Snap.Core.ViewModels.Content;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels;
using Microsoft.Extensions.Logging;
using Page = Snap.Core.EntityModel.Page;
using PageSet = Snap.Core.EntityModel.PageSet;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Common;
using Snap.Core.IO;

namespace Snap.Core.ViewModels.Printing
{
    /// <summary>
    /// The PropertyChanged weaver adds change notification to this class's property setters.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class PagePrintingContext : IDisposable
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PagePrintingContext>>();

        private readonly IFileStore _fileStore;
        
        /// <summary>
        /// Filled on a worker thread by BuildPrintPageManifestAsync and read by index in
        /// GetPageMetadataAsync; entries follow the order of PagesToPrint, and each page's screens
        /// are in ascending order.
        /// </summary>
        private readonly List<PrintPageMetadata> _printPageMetadata;
        
        /// <summary>
        /// Kept so that turning the toolbar or link indicators back on can restore the source's own
        /// setting.
        /// </summary>
        private readonly IPageSet _sourcePageSet;
        
        private CancellationTokenSource _buildManifestCts;
        /// <summary>
        /// The latest manifest build. Each new build first waits for the one it replaces, so
        /// awaiting this field waits for every earlier build too.
        /// </summary>
        private Task _buildManifestTask;

        private Snap.Core.ViewModels.Content.PageSetViewModel _printablePageSetViewModel;

        private bool _showLinkVisualizations;
        private bool _showToolbar; 

        private PageSet _printablePageSet;
        private ISnapPrintPageOwner _snapPrintPageOwner;
        private SnapPrintPageViewModel _snapPrintPageViewModel;
        private IReadOnlyList<Guid> _pagesToPrint;
        private uint _totalPrintPageCount;
        private bool _buildingPageManifest;

        public PagePrintingContext(IPageSet sourcePageSet, Func<SnapPrintPageViewModel, ISnapPrintPageOwner> factoryPrintableSnapPage)
        {
            _sourcePageSet = sourcePageSet;
            var appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
            _fileStore = CoreIoc.Provider.Resolve<IFileStore>();
            _printPageMetadata = new List<PrintPageMetadata>();

            // The copy must exist before the toggles below read it. Its settings seed the toolbar
            // and link flags, so a source with the toolbar Off starts with ShowToolbar false.
            PrintablePageSet = InitializePageSetCopyForPrinting(sourcePageSet, appPaths, _fileStore);
            PagesToPrint = new List<Guid>();
            _showToolbar = PrintablePageSet.ToolbarLocation != ToolbarLocation.Off;
            _showLinkVisualizations = PrintablePageSet.LinkIndicatorStyle != LinkIndicatorStyle.None;

            // The view model is built in printing mode over the copy, and the owner comes from the
            // caller's factory, which receives that view model.
            _printablePageSetViewModel = new Snap.Core.ViewModels.Content.PageSetViewModel(PrintablePageSet,
                new SnapLayout(), printingMode: true);
            SnapPrintPageViewModel = new SnapPrintPageViewModel(_printablePageSetViewModel);
            SnapPrintPageOwner = factoryPrintableSnapPage(SnapPrintPageViewModel);
        }

        public PageSet PrintablePageSet
        {
            get { return _printablePageSet; }
            private set
            {
                if (Equals(_printablePageSet, value))
                {
                    return;
                }

                _printablePageSet = value;
            }
        }

        public ISnapPrintPageOwner SnapPrintPageOwner
        {
            get { return _snapPrintPageOwner; }
            private set
            {
                if (Equals(_snapPrintPageOwner, value))
                {
                    return;
                }

                _snapPrintPageOwner = value;
            }
        }

        public SnapPrintPageViewModel SnapPrintPageViewModel
        {
            get { return _snapPrintPageViewModel; }
            private set
            {
                if (Equals(_snapPrintPageViewModel, value))
                {
                    return;
                }

                _snapPrintPageViewModel = value;
            }
        }

        public IReadOnlyList<Guid> PagesToPrint
        {
            get { return _pagesToPrint; }
            private set
            {
                if (Equals(_pagesToPrint, value))
                {
                    return;
                }

                _pagesToPrint = value;
            }
        }

        // This could be much longer (or shorter) than the PrintablePageSet.Pages
        public uint TotalPrintPageCount
        {
            get { return _totalPrintPageCount; }
            private set
            {
                if (_totalPrintPageCount == value)
                {
                    return;
                }
                _totalPrintPageCount = value;
            }
        }

        /// <summary>
        /// Reads and writes the copy's page-set-wide flag directly; the per-page values in the
        /// copy's Page table were set to NULL when the copy was made.
        /// </summary>
        public bool ShowMessageBar
        {
            get { return PrintablePageSet.MessageBarVisible; }
            set
            {
                if (ShowMessageBar == value)
                {
                    return;
                }
                PrintablePageSet.MessageBarVisible = value;
            }
        }
        /// <summary>
        /// Cached in its own field rather than derived from the copy's ToolbarLocation, so that
        /// turning the toolbar off and on again can restore a location.
        /// </summary>
        public bool ShowToolbar
        {
            get
            {
                return _showToolbar;
            }
            set
            {
                if (_showToolbar == value)
                {
                    return;
                }

                // For example, if the source toolbar is Off, turning it on places it on the Left;
                // turning it off sets Off again.
                if (value)
                {
                    if (_sourcePageSet.ToolbarLocation != ToolbarLocation.Off)
                    {
                        PrintablePageSet.ToolbarLocation = _sourcePageSet.ToolbarLocation;
                    }
                    else
                    {
                        // Don't block the operator from picking a preferred location
                        PrintablePageSet.ToolbarLocation = ToolbarLocation.Left;
                    }
                }
                else
                {
                    PrintablePageSet.ToolbarLocation = ToolbarLocation.Off;
                }

                _showToolbar = value;
            }
        }

        public bool ShowLinkVisualizations
        {
            get
            {
                return _showLinkVisualizations;
            }
            set
            {
                if (_showLinkVisualizations == value)
                {
                    return;
                }

                // Turning indicators on restores the source's style. If the source had none,
                // Icons is used.
                if (value)
                {
                    if (_sourcePageSet.LinkIndicatorStyle != LinkIndicatorStyle.None)
                    {
                        PrintablePageSet.LinkIndicatorStyle = _sourcePageSet.LinkIndicatorStyle;
                    }
                    else
                    {
                        // Don't block the operator from picking a preferred link style
                        PrintablePageSet.LinkIndicatorStyle = LinkIndicatorStyle.Icons;
                    }
                }
                else
                {
                    PrintablePageSet.LinkIndicatorStyle = LinkIndicatorStyle.None;
                }

                _showLinkVisualizations = value;
            }
        }

        /// <summary>
        /// Passes straight through to the copy's flag; the separate modeling usage count flag was
        /// set to false when the copy was created.
        /// </summary>
        public bool ShowUsageCounts
        {
            get { return PrintablePageSet.ShowButtonUsageCounts; }
            set
            {
                if (ShowUsageCounts == value)
                {
                    return;
                }

                PrintablePageSet.ShowButtonUsageCounts = value;
            }
        }

        public bool BuildingPageManifest
        {
            get { return _buildingPageManifest; }
            private set
            {
                if (_buildingPageManifest == value)
                {
                    return;
                }
                _buildingPageManifest = value;
            }
        }

        /// <summary>
        /// Cancels the running build first, so its loop stops at the next page before the page set
        /// it reads is released.
        /// </summary>
        public void Dispose()
        {
            _buildManifestCts?.Cancel();
            _buildManifestCts?.Dispose();

            if (SnapPrintPageOwner != null)
            {
                SnapPrintPageOwner.Dispose();
                SnapPrintPageOwner = null;
            }

            // The temp file path is read from the page set after it is disposed; the reference is
            // then cleared so a second Dispose skips this block.
            if (PrintablePageSet != null)
            {
                PrintablePageSet.Dispose();
                
                _fileStore.TryDeleteFile(PrintablePageSet.FilePath);

                PrintablePageSet = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Waits for the latest build, then returns null for an index past the end of the manifest
        /// or when the current build's token source reports cancellation. With two pages of 1 and 3
        /// screens, index 3 is the last screen of the second page and index 4 gives null.
        /// </summary>
        public async Task<PrintPageMetadata> GetPageMetadataAsync(uint printPageIndex)
        {
            if (_buildManifestTask != null)
            {
                await _buildManifestTask;
            }

            if (printPageIndex >= _printPageMetadata.Count)
            {
                return null;
            }
            
            if (_buildManifestCts != null && _buildManifestCts.IsCancellationRequested)
            {
                // Don't bother sharing the results of the prior print snapshot if it ended up being cancelled
                return null;
            }

            return _printPageMetadata[(int) printPageIndex];
        }

        /// <summary>
        /// Waits for the latest build so the count is not read while it is still being reset or
        /// summed.
        /// </summary>
        public async Task<uint> GetTotalPageCountAsync()
        {
            if (_buildManifestTask != null)
            {
                await _buildManifestTask;
            }
            
            return TotalPrintPageCount;
        }

        /// <summary>
        /// A null selection is treated as an empty one, which builds an empty manifest with a count
        /// of 0.
        /// </summary>
        public void SetPrintPages(IEnumerable<Guid> pagesToPrint)
        {
            if (pagesToPrint == null)
            {
                pagesToPrint = Enumerable.Empty<Guid>();
            }
            
            // Copied into a new list, so later changes to the caller's sequence do not reach the
            // build.
            PagesToPrint = new List<Guid>(pagesToPrint);

            // Cancelling the old token makes the previous build stop at its next page; the new
            // build is handed the previous task and waits for it before clearing the shared list.
            _buildManifestCts?.Cancel();
            _buildManifestCts?.Dispose();
            _buildManifestCts = new CancellationTokenSource();
            _buildManifestTask = BuildPrintPageManifestAsync(_buildManifestTask, _buildManifestCts.Token);
        }

        /// <summary>
        /// Each selected page gives one metadata entry per visible screen. For example, pages with
        /// 1 and 3 visible screens give 4 entries, and TotalPrintPageCount becomes 4. The previous
        /// build, cancelled or not, ends first, so two builds never fill the list at once.
        /// </summary>
        private async Task BuildPrintPageManifestAsync(Task previousBuildTask, CancellationToken cancellationToken)
        {
            // WhenAny completes when the previous build ends, whether it finished, faulted or was
            // cancelled, without rethrowing its exception, so a failed earlier build does not stop
            // this one.
            await Task.WhenAny(previousBuildTask ?? Task.CompletedTask);

            // Reset before the build, so a count read during the build is 0 rather than the
            // previous total.
            TotalPrintPageCount = 0;

            BuildingPageManifest = true;
            uint totalPages = 0;
            await Task.Run(() =>
            {
                // The list is shared across builds. Clearing it here, after the previous build has
                // ended, keeps entries from two selections from mixing.
                _printPageMetadata.Clear();
                foreach (var pageToPrint in PagesToPrint)
                {
                    // Cancellation is checked once per page, so the page being processed finishes
                    // adding all of its screens before the loop stops.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Each page is loaded from the copy on a worker thread, and its layout's
                    // visible screen count decides how many entries it adds.
                    var page = PrintablePageSet.LoadPage(pageToPrint, false);
                    var nscreens = page.CurrentLayout.VisibleScreens;
                    totalPages += (uint)nscreens;
                    for (var screenIdx = 0; screenIdx < nscreens; screenIdx++)
                    {
                        _printPageMetadata.Add(new PrintPageMetadata(pageToPrint, page.Image, page.Title, screenIdx, nscreens));
                    }
                }
            }, cancellationToken);
            BuildingPageManifest = false;

            // Set only after the worker finishes, so readers see either 0 or the full sum for this
            // build.
            TotalPrintPageCount = totalPages;
        }

        /// <summary>
        /// Names the temp copy with a new GUID plus the page set file extension, so repeated print
        /// sessions never share a file; overwrite is false. If the copy fails, the error is logged
        /// and null is returned.
        /// </summary>
        private PageSet InitializePageSetCopyForPrinting(IPageSet sourcePageSet, IAppPaths appPaths, IFileStore fileStore)
        {
            var pageSetUniqueId = Guid.NewGuid();
            var tempPageSetCopyPath = Path.Combine(appPaths.TempDir, pageSetUniqueId + LocalUserService.PageSetFileExtension);
            if (!fileStore.TryCopy(sourcePageSet.FilePath, tempPageSetCopyPath, overwrite: false))
            {
                _logger.LogError($"Failed to copy page set ({sourcePageSet.FilePath}) to temp directory ({tempPageSetCopyPath})");
                return null;
            }

            // The copy is set up with a fresh unique id and the name "Snap pages", then opened as
            // a PageSet for the same user with modeling usage counts turned off.
            var printablePageSetSetup = new LocalPageSetDescriptor.PageSetCopyInfo(pageSetUniqueId, "Snap pages", null, null, null);
            var printablePageSetFile = LocalPageSetDescriptor.InitializePageSetCopy(tempPageSetCopyPath, sourcePageSet.User, printablePageSetSetup);
            ClearPageMessageBarOverrides(printablePageSetFile.FilePath);
            return new PageSet(printablePageSetFile, sourcePageSet.User)
            {
                ShowButtonModelingUsageCounts = false
            };
        }

        /// <summary>
        /// Sets MessageBarVisible to NULL on every row of the copy's Page table. Any failure is
        /// logged and swallowed, so printing continues with the per-page values unchanged.
        /// </summary>
        private void ClearPageMessageBarOverrides(string pageSetFilePath)
        {
            try
            {
                using var pageSetDbConnection = new SQLiteConnection(CoreIoc.Provider.Resolve<SQLite.Net.Interop.ISQLitePlatform>(), pageSetFilePath, SQLite.Net.Interop.SQLiteOpenFlags.ReadWrite);

                const string clearMessageBarSql = "UPDATE Page SET MessageBarVisible = NULL";
                pageSetDbConnection.Execute(clearMessageBarSql);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to clear message bar overrides for printing pages");
            }
        }
    }

    /// <summary>
    /// One printable sheet: a single screen of a single page, with the caption drawn on it.
    /// </summary>
    public class PrintPageMetadata
    {
        public PrintPageMetadata(Guid pageUniqueId, IBritezaImage pageImage, string pageName, int screenIndex, int totalScreens)
        {
            PageUniqueId = pageUniqueId;
            PageImage = pageImage;
            PageName = pageName;
            // A one-screen page keeps its plain name. Otherwise the 1-based screen number is
            // added: screen index 1 of 3 on page "Food" gives "Food (2 / 3)".
            TitleText = totalScreens == 1 ? pageName : $"{pageName} ({screenIndex + 1} / {totalScreens})";
            ScreenIndex = screenIndex;
            TotalScreens = totalScreens;
        }

        public Guid PageUniqueId { get; }

        public IBritezaImage PageImage { get; }

        public string PageName { get; }

        public string TitleText { get; }

        public int ScreenIndex { get; }

        public int TotalScreens { get; }
    }

    /// <summary>
    /// The view model a print page owner renders. PreparePrintPageForSnapshot points it at one
    /// manifest entry before each snapshot.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SnapPrintPageViewModel : SnapViewModelBase
    {
        private IBritezaImage _currentPageViewModel;
        private string _currentPageTitle;
        private PageSetViewModel _pageSetViewModel;

        public SnapPrintPageViewModel(PageSetViewModel pageSetViewModel)
        {
            PageSetViewModel = pageSetViewModel;
            TitleColor = BritezaColors.White;
        }

        public IBritezaImage CurrentPageImage
        {
            get => _currentPageViewModel;
            private set
            {
                if (Equals(_currentPageViewModel, value))
                {
                    return;
                }
                _currentPageViewModel = value;
                this.RaisePropertyChanged();
            }
        }

        public string CurrentPageTitle
        {
            get => _currentPageTitle;
            private set
            {
                if (string.Equals(_currentPageTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                _currentPageTitle = value;
                this.RaisePropertyChanged();
            }
        }

        public BritezaColor TitleColor { get; }

        public PageSetViewModel PageSetViewModel
        {
            get => _pageSetViewModel;
            private set
            {
                if (Equals(_pageSetViewModel, value))
                {
                    return;
                }
                _pageSetViewModel = value;
                this.RaisePropertyChanged();
            }
        }

        public void PreparePrintPageForSnapshot(PrintPageMetadata pageMetadata, Briteza.DataStructures.BritezaSize pageSetSize)
        {
            // The the snap layout is not on the main thread, we need to preopulate the snap layout window size
            PageSetViewModel.SnapLayout.WindowRect = new Briteza.DataStructures.BritezaRect(new Briteza.DataStructures.BritezaPoint(), pageSetSize);
            // Navigation happens only when the entry belongs to a different page than the current
            // one, so consecutive screens of one page reuse the loaded page. GoHome runs first,
            // and the move to the target is made with visit set to false.
            if (PageSetViewModel.PageSet.Navigator.CurrentPage?.UniqueId != pageMetadata.PageUniqueId)
            {
                PageSetViewModel.PageSet.Navigator.GoHome();
                PageSetViewModel.PageSet.Navigator.GotoPageUniqueId(pageMetadata.PageUniqueId, visit: false);
            }

            // Scrolls the grid to this entry's screen, so each entry of a multi-screen page shows
            // a different part of the page.
            PageSetViewModel.ScrollGridPageToScreen(pageMetadata.ScreenIndex);

            // Image and title are set last. Each setter raises a change notification only when the
            // value differs, so a repeated entry raises none.
            CurrentPageImage = pageMetadata.PageImage;
            CurrentPageTitle = pageMetadata.TitleText;
        }
    }
}
