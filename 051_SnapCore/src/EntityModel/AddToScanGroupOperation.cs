/*
 * An undoable edit that puts one grid position into one of the page layout's scan groups.
 * ExecuteAndInvert switches between adding and removing that position, so a second call undoes the
 * first, and every call raises the layout's ScanGroupsUpdated event. Persist saves the group.
 */
using System;
using Snap.Core.Common;

namespace Snap.Core.EntityModel
{
    public partial class PageLayout
    {
        private class AddToScanGroupOperation : DataModel.IEditOperation
        {
            private readonly GridPosition _gridPosition;
            private readonly PageLayout _pageLayout;
            private readonly ScanGroup _scanGroup;
            private bool _inverted;

            public AddToScanGroupOperation(PageLayout pageLayout, ScanGroup scanGroup,
                GridPosition gridPosition, string descriptionKey)
            {
                // Validate the arguments
                if (!pageLayout.ScanGroups.Contains(scanGroup)) throw new ArgumentException();
                // Rejecting a position that is already in the group makes sure the first call
                // really adds it, so the undo removes only what this edit added.
                if (scanGroup.GridPositions.Contains(gridPosition)) throw new ArgumentException();

                _pageLayout = pageLayout;
                _scanGroup = scanGroup;
                _gridPosition = gridPosition;
                DescriptionKey = descriptionKey;
            }

            public string DescriptionKey { get; }

            public void ExecuteAndInvert()
            {
                // _inverted starts false, so the first, third and later odd calls add the position
                // and the even calls remove it.
                if (!_inverted)
                    _scanGroup.GridPositions.Add(_gridPosition);
                else
                    _scanGroup.GridPositions.Remove(_gridPosition);

                _inverted = !_inverted;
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
