/*
 * Abstract bar overlay view model for the scan group editor: subclasses supply the grid layout and
 * the cells that carry a lock, and this class sizes a lock rectangle within such a cell.
 */
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;

namespace Snap.Core.ViewModels.ScanGroupEditor;

public abstract class ScanGroupEditorBaseBarOverlayViewModel : SnapViewModelBase
{
    private const float LockSizeFactor = 3.7f;

	public abstract IGridLayoutValues GridLayoutValues { get; }

	public abstract string NonSelectableDescriptionText { get; }

	public abstract IEnumerable<GridPosition> GetLockGridPositions();

	protected ScanGroupEditorBaseBarOverlayViewModel(ISnapLayout snapLayout)
	{
		SnapLayout = snapLayout;
	}

	public ISnapLayout SnapLayout { get; }

	public BritezaRect LockBoundsForGridPosition(GridPosition gridPosition)
	{
		BritezaRect britezaRect = GridLayoutValues.RectForGridPosition(gridPosition, GridSpan.Unit, SnapLayout.PageSetGridDimension.Rows, 0f);
		// The lock is inset half a margin from the cell's top-left corner and is the cell's size
		// divided by 3.7. For example, a 74x74 cell with margin 10 gives a 20x20 rect at (Left+5,
		// Top+5).
		return new BritezaRect(britezaRect.Left + SnapLayout.Margin / 2f, britezaRect.Top + SnapLayout.Margin / 2f, britezaRect.Width / LockSizeFactor, britezaRect.Height / LockSizeFactor);
	}
}
