/*
 * Drives rubber-band selection of element placements on one page layout. StartMarqueeSelect
 * records the anchor point, a snapshot of the editor's selection and the candidate placements.
 * Each UpdateMarqueeSelect call turns the anchor and the current point into a rectangle, maps it
 * onto grid cells, adds candidates it touches and drops those it no longer touches, then sets the
 * editor's selection. FinishMarqueeSelect, also run when no layout values are given, clears the
 * drag state and turns marquee selection off in the editor; an update with no anchor does nothing.
 */
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using System;
using Briteza.DataStructures;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PropertyChanged;

namespace Snap.Core.ViewModels.Editor.Content
{
    [AddINotifyPropertyChangedInterface]
    public class MarqueeSelectHelper
    {
        public static readonly BritezaColor MarqueeRectBorder = BritezaColors.Space;
        public static readonly BritezaColor MarqueeRectFill = BritezaColors.BlueMarqueeSelectSemiTransparentFill;

        private readonly PageLayout _pageLayout;
        private readonly IPageSetEditor _pageSetEditor;
        private readonly PageSetViewModel _pageSetViewModel;
        private readonly ISnapLayout _snapLayout;
        /// <summary>
        /// Selection at drag start, kept in the result while everything stays on one page, so a
        /// marquee adds to an existing selection.
        /// </summary>
        private IEnumerable<ISelectable> _initialSelection;

        /// <summary>
        /// Placements picked up by the current drag; created on the first update after a start and
        /// set to null by FinishMarqueeSelect.
        /// </summary>
        private HashSet<ElementPlacement> _marqueeSelectionPlacements;

        private BritezaPoint? _marqueeSelectionStart;

        /// <summary>
        /// Fixed at start: placements on the page's current layout whose element is an
        /// ElementReference.
        /// </summary>
        private IEnumerable<ElementPlacement> _validMarqueeSelectPlacements;

        public MarqueeSelectHelper(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
        {
            _pageSetViewModel = pageSetViewModel;
            _pageLayout = pageLayout;
            _snapLayout = pageSetViewModel.SnapLayout;
            _pageSetEditor = pageLayout.Page.PageSet.Editor;
        }

        public void StartMarqueeSelect(BritezaPoint point)
        {
            _marqueeSelectionStart = point;
            _initialSelection = _pageSetEditor.Selection.ToList();
            _validMarqueeSelectPlacements = GetAllSelectableElements();
        }

        public BritezaRect? UpdateMarqueeSelect(IGridLayoutValues layoutValues, BritezaPoint point)
        {
            if (_marqueeSelectionStart == null)
            {
                return null;
            }

            if (layoutValues == null)
            {
                FinishMarqueeSelect();
                return null;
            }

            _marqueeSelectionPlacements = _marqueeSelectionPlacements ?? new HashSet<ElementPlacement>();
            var start = _marqueeSelectionStart.Value;
            var rect = RectFromCorners(start, point);
            // The point rectangle is mapped to a GridRect using the page's column count, row count
            // and visible screens, so the hit tests below work on grid cells.
            var marqueeRect = layoutValues.GridRectForRect(rect,
                                                           _pageLayout.PageLayoutSetting.GridDimension.Columns,
                                                           _pageLayout.PageLayoutSetting.GridDimension.Rows,
                                                           _pageLayout.VisibleScreens);

            var newValidMarqueeSelectPlacements = _validMarqueeSelectPlacements
                .Except(_marqueeSelectionPlacements);
            
            // Add all new selectables
            _marqueeSelectionPlacements
                .UnionWith(newValidMarqueeSelectPlacements
                    .Where(p => !p.Selected && !GridRect.Intersection(p.GridRect, marqueeRect).Equals(GridRect.Empty))
                    .Select(placement => placement));

            // Placements that no longer overlap, for instance after dragging back toward the
            // anchor, are collected into a copy first, so the set is not changed while it is being
            // enumerated.
            var placementsToRemove = new HashSet<ElementPlacement>(_marqueeSelectionPlacements
                                                                .Where(p => GridRect
                                                                            .Intersection(p.GridRect, marqueeRect)
                                                                            .Equals(GridRect.Empty))
                                                                .Select(placement => placement));

            _marqueeSelectionPlacements.ExceptWith(placementsToRemove);

            var selectables = _marqueeSelectionPlacements
                .Union(_initialSelection);

            // When the placements span several pages, the initial selection is dropped and only
            // the marquee's placements are selected.
            if (AreOnSamePage(selectables))
            {
                _pageSetEditor.SetSelection(selectables);
            }
            else
            {
                _pageSetEditor.SetSelection(_marqueeSelectionPlacements);
            }

            // Returns the rectangle built from the two points, not the grid rectangle.
            return rect;
        }

        public void FinishMarqueeSelect()
        {
            _validMarqueeSelectPlacements = null;
            _marqueeSelectionPlacements = null;
            _marqueeSelectionStart = null;
            _pageSetEditor.MarqueeSelectEnabled = false;
        }

        private BritezaRect RectFromCorners(BritezaPoint a, BritezaPoint b)
        {
            // Corners (10,40) and (30,20) give x 10, y 20, width 20, height 20, whichever way the
            // drag goes.
            float minX = Math.Min(a.X, b.X);
            float maxX = Math.Max(a.X, b.X);
            float minY = Math.Min(a.Y, b.Y);
            float maxY = Math.Max(a.Y, b.Y);
            return new BritezaRect(minX, minY, maxX - minX, maxY - minY);
        }

        private IEnumerable<ElementPlacement> GetAllSelectableElements()
            => _pageLayout.Page.CurrentLayout.ElementPlacements.Where(p => p.Element is ElementReference);

        private static bool AreOnSamePage(IEnumerable<ISelectable> selectables)
        {
            // Every pair is compared. Any item that is not an ElementPlacement gives a null page,
            // so mixing such items with placements returns false, and an empty sequence returns
            // true.
            foreach (var selectable in selectables)
            {
                foreach (var selectable2 in selectables)
                {
                    var p1 = (selectable as ElementPlacement)?.PageLayout.Page;
                    var p2 = (selectable2 as ElementPlacement)?.PageLayout.Page;

                    if (p1 != p2)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
