using System;
using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout
    {
        /// <summary>
        /// Undoable removal of one grid cell from a scan group. Throws ArgumentException when the
        /// group is not one of the layout's scan groups or the cell is not in the group.
        /// </summary>
        private class RemoveFromScanGroupOperation : DataModel.IEditOperation
        {
            private readonly GridPosition _gridPosition;
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;
            /// <summary>
            /// False before the first run. Odd-numbered calls remove the cell and even-numbered
            /// calls put it back.
            /// </summary>
            private bool _inverted;

            public RemoveFromScanGroupOperation(PageLayout pageLayout, ScanGroup scanGroup,
                GridPosition gridPosition, string descriptionKey)
            {
                // Validate the arguments
                if (!pageLayout.ScanGroups.Contains(scanGroup)) throw new ArgumentException();
                if (!scanGroup.GridPositions.Contains(gridPosition)) throw new ArgumentException();

                _pageLayout = pageLayout;
                _scanGroup = scanGroup;
                _gridPosition = gridPosition;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                if (!_inverted)
                    _scanGroup.GridPositions.Remove(_gridPosition);
                else
                    _scanGroup.GridPositions.Add(_gridPosition);

                _inverted = !_inverted;
                // Raised on both do and undo, so listeners refresh either way.
                _pageLayout.ScanGroupsUpdated?.Invoke(this, null);
            }

            public void Persist()
            {
                _scanGroup.Save(true);
            }

            public bool TryCombine(DataModel.IEditOperation with, bool simulate = false)
            {
                return false;
            }
        }
    }
}
