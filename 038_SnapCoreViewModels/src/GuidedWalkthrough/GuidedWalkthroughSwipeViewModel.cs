/*
 * Builds the swipe-navigation tour step, shown only when the current user's page set reports swipe
 * capability. With a toolbar that has at least one row, it highlights one toolbar element and then
 * chains to a centred DummyTargetViewModel; otherwise it highlights only that dummy target. The
 * readonly _hasToolbar flag records which case applied and selects the description in Localize.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughSwipeViewModel : GuidedWalkthroughPageViewModel
    {
        private readonly bool _hasToolbar;

        public GuidedWalkthroughSwipeViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            // This is created before any early return, so the property is set even when no page
            // set view model exists.
            DummyTargetViewModel = new DummyTargetViewModel(BritezaHorizontalAlignment.Center, BritezaVerticalAlignment.Center);
            var pageSetVm = SnapViewModel?.PageSetViewModel;
            if (pageSetVm == null)
            {
                return;
            }

            if (pageSetVm.ToolBarLocation != ToolbarLocation.Off)
            {
                var messageBarVm = pageSetVm.ToolBarViewModel;
                if (messageBarVm?.GridViewModel != null)
                {
                    var numRows = messageBarVm.PageLayout.PageLayoutSetting.GridDimension.Rows;
                    if (numRows > 0)
                    {
                        // Toolbar exists and settings below should be displayed
                        _hasToolbar = true;

                        // Highlight last row of toolbar
                        GridElementViewModel highlightedGridElementViewModel = null;
                        // The loop ends with the first element, in enumeration order, of the
                        // highest row below numRows: a later element replaces the pick only from a
                        // strictly higher row, and the loop stops at row numRows - 1. With 3 rows
                        // and elements at rows 0, 1, 1, 2, it takes row 0, then the first row-1
                        // element, then the row-2 element, and breaks.
                        foreach (var gridElementVm in messageBarVm.GridViewModel.GridElementViewModels)
                        {
                            if (gridElementVm.GridPosition.Row >= numRows)
                            {
                                // ignore since we only care about the last row
                                continue;
                            }

                            if (highlightedGridElementViewModel != null && gridElementVm.GridPosition.Row <= highlightedGridElementViewModel.GridPosition.Row)
                            {
                                continue;
                            }

                            highlightedGridElementViewModel = gridElementVm;
                            if (highlightedGridElementViewModel.GridPosition.Row == numRows - 1)
                            {
                                // Found the first element in the last row
                                break;
                            }
                        }

                        // When no element lies below numRows, the toolbar view model itself is the
                        // target; the cast to object gives the conditional a common type.
                        var candidate = highlightedGridElementViewModel == null ? messageBarVm : highlightedGridElementViewModel as object;

                        GuideHighlight = new GuideHighlight(targetElement: candidate)
                        {
                            Next = new GuideHighlight(targetElement: DummyTargetViewModel),
                        };
                    }
                }
            }

            if (!_hasToolbar)
            {
                // No toolbar, so highlight the whole page set area
                GuideHighlight = new GuideHighlight(targetElement: DummyTargetViewModel);
            }

            Localize();
        }

        public override bool IsValid()
        {
            var currentPageSet = CoreIoc.Provider.Resolve<IUserService>().CurrentUser?.PageSet;
            // A null user or page set fails the pattern, so the step is skipped.
            return currentPageSet is { HasSwipeNavigationCapability: true };
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = _hasToolbar ? Strings.SnapTourSwipe : Strings.SnapTourSwipeNoToolbar;
        }
    }
}
