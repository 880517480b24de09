/*
 * Gives the shared bar overlay base the toolbar's grid layout and its non-selectable text, and
 * lists the toolbar cells that are locked.
 */
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.ScanGroupEditor
{
    public class ScanGroupEditorToolBarOverlayViewModel : ScanGroupEditorBaseBarOverlayViewModel
    {
        public ScanGroupEditorToolBarOverlayViewModel(ISnapLayout snapLayout)
            : base(snapLayout)
        {
        }

        public override IGridLayoutValues GridLayoutValues => SnapLayout.ToolBarLayoutValues;

        public override string NonSelectableDescriptionText => Strings.ScanGroupEditorToolbarNonSelectable;

        public override IEnumerable<GridPosition> GetLockGridPositions()
        {
            // Uses the page-set row count when the toolbar has no grid dimension of its own, then
            // yields position (0, row) for each of those rows.
            var rows = SnapLayout.ToolBarGridDimension?.Rows ?? SnapLayout.PageSetGridDimension.Rows;


            for (int row = 0; row < rows; row++)
            {
                yield return new GridPosition(0, row);
            }
        }
    }
}
