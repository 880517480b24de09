/*
 * Adapts the generic package picker to page sets. It supplies page-set text keys, relabels the
 * next button as Download, and fetches downloadable page sets and page set share requests from the
 * import service. Page sets the current user already owns are filtered out of the downloadable
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.ViewModels.Editor.ImportExport;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Editor.PageSet
{
    public class DownloadPageSetPickerViewModel : ImportPackagePickerViewModel
    {
        public DownloadPageSetPickerViewModel(IUser currentUser) : base(currentUser, "SelectPageSetToDownload")
        {
        }

        /// <summary>
        /// Reports the base picker type, rather than this subclass, to whatever reads
        /// ActualViewModelType.
        /// </summary>
        public override Type ActualViewModelType => typeof(ImportPackagePickerViewModel);

        public override void Localize()
        {
            base.Localize();
            
            NextButtonLabel = Strings.Download;
        }

        protected override string GetMyZalreRiaPackagesKey()
        {
            return "MyTobiiPeltemexPageSets";
        }

        protected override string GetGatheringMessageKey()
        {
            return "GatheringAvailablePageSets";
        }

        protected override string GetNoPackagesAvailableKey()
        {
            return "NoPageSetsAvailable";
        }

        protected override async Task<OperationResult<IReadOnlyList<DownloadablePackageInfo>>> GetPackagesAsync(CancellationToken cancellationToken)
        {
            var getPackagesResult = await _importService.GetDownloadablePageSetsAsync(cancellationToken);
            // A failed fetch is passed back unchanged.
            if (!getPackagesResult.Success)
            {
                return getPackagesResult;
            }

            // Filter out any pagesets the user already has
            var downloadedPageSetIds = _currentUser.PageSets.Select(x => x.UniqueId.ToString()).ToArray();

            // Matching is exact string equality between each package Id and the UniqueId strings,
            // and the original Error is carried into the new result. Example: owned ids {a, b} and
            // packages {a, c} leave only c.
            return new OperationResult<IReadOnlyList<DownloadablePackageInfo>>(getPackagesResult.Value.Where(x => !downloadedPageSetIds.Contains(x.Id)).ToList(), getPackagesResult.Error);
        }

        protected override Task<OperationResult<IReadOnlyList<ShareRequest>>> GetShareRequestsAsync(CancellationToken cancellationToken)
        {
            return _importService.GetShareRequestsAsync(ImportExportType.PageSet, cancellationToken);
        }
    }
}
