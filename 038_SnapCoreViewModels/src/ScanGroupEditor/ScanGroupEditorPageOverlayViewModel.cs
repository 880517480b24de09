/*
 * Lets the user paint page grid cells into scan groups with a draw or erase tool, and computes the
 * rectangles for selection and stay-in-group markers. The current group, tool and group list are
 * linked to the scan group editor through a binding context made in the constructor from the
 * static description, and each setter raises a change notification. A stroke must call
 * MaybeStartScanGroupAtPoint, then any number of MaybeAddToScanGroupAtPoint calls, then
 * EndScanGroup. Each point edits groups in memory and records them in a shared set, and
 * EndScanGroup saves each recorded group once.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Briteza.DataStructures;
#nullable enable
namespace Snap.Core.ViewModels.ScanGroupEditor;

public class ScanGroupEditorPageOverlayViewModel : SnapViewModelBase, IDisposable {
    public ScanGroupEditorPageOverlayViewModel(IScanGroupEditor scanGroupEditor, ISnapLayout snapLayout) {
        _scanGroupEditor = scanGroupEditor;
        SnapLayout = snapLayout;
        // The binding is kept in a field so Dispose can release it; the static constructor has
        // already built the description it reads before this instance constructor runs.
        _scanGroupEditorBinding = new SimpleOneWayBindingContext<ScanGroupEditorPageOverlayViewModel, IScanGroupEditor>(this, scanGroupEditor, ScanGroupEditorBindingDescription, true);
    }

    public ISnapLayout SnapLayout { get; }

    public ScanGroup? CurrentGroup {
        get => _currentGroup;
        set {
            // The notification is raised only when the new value differs by Equals, so setting the
            // same group again raises no event.
            if (Equals(_currentGroup, value))
                return;
            _currentGroup = value;
            RaisePropertyChanged(ScanGroupEditorPageOverlayViewModelChanged.CurrentGroup);
        }
    }

    public ScanGroupEditorTool CurrentTool {
        get => _currentTool;
        set {
            if (_currentTool == value)
                return;
            _currentTool = value;
            RaisePropertyChanged(ScanGroupEditorPageOverlayViewModelChanged.CurrentTool);
        }
    }

    public IReadOnlyCollection<ScanGroup>? ScanGroups {
        get => _scanGroups;
        set {
            if (Equals(_scanGroups, value))
                return;
            _scanGroups = value;
            RaisePropertyChanged(ScanGroupEditorPageOverlayViewModelChanged.ScanGroups);
        }
    }

    public Action<BritezaPoint>? OnPointerPressedHelper {
        get => _onPointerPressedHelper;
        set {
            if (Equals(_onPointerPressedHelper, value))
                return;
            _onPointerPressedHelper = value;
            RaisePropertyChanged(ScanGroupEditorPageOverlayViewModelChanged.OnPointerPressedHelper);
        }
    }

    public Action? OnPointerReleasedHelper {
        get => _onPointerReleasedHelper;
        set {
            if (Equals(_onPointerReleasedHelper, value))
                return;
            _onPointerReleasedHelper = value;
            RaisePropertyChanged(ScanGroupEditorPageOverlayViewModelChanged.OnPointerReleasedHelper);
        }
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Clearing the set first drops groups left over from a stroke that never reached EndScanGroup,
    /// so only this stroke's groups are saved.
    /// </summary>
    public void MaybeStartScanGroupAtPoint(BritezaPoint pt) {
        _modifiedScanGroups.Clear();
        MaybeAddOrRemoveScanGroupPosition(pt);
    }

    public void MaybeAddToScanGroupAtPoint(BritezaPoint pt) => MaybeAddOrRemoveScanGroupPosition(pt);

    /// <summary>
    /// Each group touched during the stroke is saved once, because the set holds it once however
    /// many cells changed; the set is then emptied for the next stroke.
    /// </summary>
    public void EndScanGroup() {
        foreach (ScanGroup scanGroup in _modifiedScanGroups)
            scanGroup.Save(true);
        _modifiedScanGroups.Clear();
    }

    /// <summary>
    /// Maps the point to a cell and asks the editor to select the first group owning that cell; a
    /// point on an ungrouped cell does nothing. ScanGroups must already be set, since it is read
    /// with the null-forgiving operator.
    /// </summary>
    public void MaybeSelectGroupAtPoint(BritezaPoint pt) {
        GridPosition gridPosition = GridPositionFromPoint(pt);
        ScanGroup?   scanGroup    = ScanGroups!.FirstOrDefault(sg => sg.GridPositions.Contains(gridPosition));
        if (scanGroup == null)
            return;
        _scanGroupEditor.SelectGroup(scanGroup);
    }

    /// <summary>
    /// Grows the cell rect by half the page margin on each side; for example, margin 8 and a 40 by
    /// 40 cell at (100, 50) give a 48 by 48 rect at (96, 46).
    /// </summary>
    public BritezaRect SelectedOverlayBoundsForGridPosition(GridPosition gridPosition, float screenHeight) {
        BritezaRect rectForGridPosition = SnapLayout.GridPageLayoutValues.RectForGridPosition(
            gridPosition, GridSpan.Unit, SnapLayout.GridPageGridDimension.Rows, screenHeight);
        return new(rectForGridPosition.Left   - SnapLayout.GridPageLayoutValues.Margin / 2f,
                   rectForGridPosition.Top    - SnapLayout.GridPageLayoutValues.Margin / 2f,
                   rectForGridPosition.Width  + SnapLayout.GridPageLayoutValues.Margin,
                   rectForGridPosition.Height + SnapLayout.GridPageLayoutValues.Margin);
    }

    /// <summary>
    /// Insets the icon by half the layout margin from the cell's top-left corner and sizes it to
    /// the cell divided by 3.7, so a 74 by 74 cell gives a 20 by 20 icon.
    /// </summary>
    public BritezaRect StayInGroupIconBoundsForGridPosition(GridPosition gridPosition, float screenHeight) {
        BritezaRect rectForGridPosition =
            SnapLayout.GridPageLayoutValues.RectForGridPosition(gridPosition, GridSpan.Unit, SnapLayout.GridPageGridDimension.Rows,
                                                                screenHeight);
        return new(rectForGridPosition.Left + SnapLayout.Margin / 2f, rectForGridPosition.Top  + SnapLayout.Margin / 2f,
                   rectForGridPosition.Width / StayInGroupOverlaySizeFactor,
                   rectForGridPosition.Height / StayInGroupOverlaySizeFactor);
    }

    /// <summary>
    /// For each stay-inside group with at least one cell, yields its top-left cell (lowest row,
    /// then lowest column) with the group colour; cells (2,1) and (1,3) give (1,3). Empty groups
    /// are filtered out, so FirstOrDefault never returns a default position.
    /// </summary>
    public IEnumerable<Tuple<GridPosition, BritezaColor>> GetStayInGroupGridPositions() =>
        ScanGroups!.Where(group => group.StayInside && group.GridPositions.Any())
                  .Select(group =>
                              new Tuple<GridPosition, BritezaColor>(
                                  group.GridPositions.OrderBy(gp => gp.Row).ThenBy(gp => gp.Column).FirstOrDefault(),
                                  group.Color));

    /// <summary>
    /// Only the disposing path does work, and nulling the field makes a second Dispose call do
    /// nothing.
    /// </summary>
    private void Dispose(bool disposing) {
        if (!disposing)
            return;
        _scanGroupEditorBinding?.Dispose();
        _scanGroupEditorBinding = null;
    }

    /// <summary>
    /// Without a current group nothing is edited. The point must fall inside the cell rect shrunk
    /// by the deflate factor, so touches near cell edges can be ignored; with the factor at 0 the
    /// shrunk rect equals the full cell.
    /// </summary>
    private void MaybeAddOrRemoveScanGroupPosition(BritezaPoint pt) {
        if (CurrentGroup == null || SnapLayout == null)
            return;
        int   rowCount = SnapLayout.GridPageGridDimension.Rows;
        GridPosition gp  = GridPositionFromPoint(pt);

        BritezaRect rect = SnapLayout.GridPageLayoutValues.RectForGridPosition(gp, GridSpan.Unit, rowCount, 0f);
        float deflate = rect.Width * DrawPositionDeflateFactor;
        BritezaRect deflated = new(rect.Left + deflate / 2, rect.Top + deflate / 2, rect.Width - deflate, rect.Height - deflate);
        if (!deflated.Contains(new BritezaRect(pt, new BritezaSize(0f, 0f))))
            return;

        // Draw moves a cell into the current group, taking it from the first other group found
        // holding it, while Erase removes only cells the current group owns. Each changed group
        // goes into the set for EndScanGroup; None, or any other tool, changes nothing.
        switch (CurrentTool) {
            case ScanGroupEditorTool.Draw:
                if (CurrentGroup.GridPositions.Contains(gp))
                    return;
                // if this position was part of another group, remove
                ScanGroup? other = ScanGroups!.FirstOrDefault(g => !ReferenceEquals(g, CurrentGroup) && g.GridPositions.Contains(gp));
                if (other != null) {
                    other.GridPositions.Remove(gp);
                    _modifiedScanGroups.Add(other);
                }
                CurrentGroup.GridPositions.Add(gp);
                _modifiedScanGroups.Add(CurrentGroup);
                break;
            case ScanGroupEditorTool.Erase:
                if (CurrentGroup.GridPositions.Contains(gp)) {
                    CurrentGroup.GridPositions.Remove(gp);
                    _modifiedScanGroups.Add(CurrentGroup);
                }
                break;
            case ScanGroupEditorTool.None:
                return;
        }
    }

    /// <summary>
    /// Converts a screen point to the page cell under it using the page grid's column and row
    /// counts; the two extra outputs are discarded.
    /// </summary>
    private GridPosition GridPositionFromPoint(BritezaPoint pt) =>
        SnapLayout.GridPageLayoutValues.GridPositionForPoint(
            pt, SnapLayout.GridPageGridDimension.Columns, SnapLayout.GridPageGridDimension.Rows, 1, out _,
            out _);

    private SimpleOneWayBindingContext<ScanGroupEditorPageOverlayViewModel, IScanGroupEditor>? _scanGroupEditorBinding;
    private ScanGroup?                           _currentGroup;
    private ScanGroupEditorTool                  _currentTool;
    private IReadOnlyCollection<ScanGroup>?      _scanGroups;
    private Action<BritezaPoint>?                    _onPointerPressedHelper;
    private Action?                              _onPointerReleasedHelper;
    private readonly IScanGroupEditor            _scanGroupEditor;

    /// <summary>
    /// Groups changed during the current stroke; a HashSet, so EndScanGroup saves each one once.
    /// </summary>
    private readonly HashSet<ScanGroup>                                                                 _modifiedScanGroups = new();
    private static readonly SimpleOneWayBindingDescription<ScanGroupEditorPageOverlayViewModel, IScanGroupEditor> ScanGroupEditorBindingDescription;
    private const        float                                                                          DrawPositionDeflateFactor   = 0.0f;
    private const        float                                                                          StayInGroupOverlaySizeFactor = 3.7f;

    /// <summary>
    /// Builds the shared description once, pairing each view-model property with the editor
    /// property of the same name.
    /// </summary>
    static ScanGroupEditorPageOverlayViewModel() {
        SimpleOneWayBindingDescription<ScanGroupEditorPageOverlayViewModel, IScanGroupEditor> scanGroupEditorBindingDescription = new();
        scanGroupEditorBindingDescription.Add(
            vm => vm.CurrentGroup,
            m => m.CurrentGroup
        );
        scanGroupEditorBindingDescription.Add(
            vm => vm.CurrentTool,
            m => m.CurrentTool
        );
        scanGroupEditorBindingDescription.Add(
            vm => vm.ScanGroups,
            m => m.ScanGroups
        );
        ScanGroupEditorBindingDescription = scanGroupEditorBindingDescription;
    }

    /// <summary>
    /// The change notifications this view model raises, one shared instance per property.
    /// </summary>
    private static class ScanGroupEditorPageOverlayViewModelChanged {
        public static readonly PropertyChangedEventArgs CurrentGroup = new PropertyChangedEventArgs(nameof(ScanGroupEditorPageOverlayViewModel.CurrentGroup));
        public static readonly PropertyChangedEventArgs CurrentTool = new PropertyChangedEventArgs(nameof(ScanGroupEditorPageOverlayViewModel.CurrentTool));
        public static readonly PropertyChangedEventArgs ScanGroups = new PropertyChangedEventArgs(nameof(ScanGroupEditorPageOverlayViewModel.ScanGroups));
        public static readonly PropertyChangedEventArgs OnPointerPressedHelper = new PropertyChangedEventArgs(nameof(ScanGroupEditorPageOverlayViewModel.OnPointerPressedHelper));
        public static readonly PropertyChangedEventArgs OnPointerReleasedHelper = new PropertyChangedEventArgs(nameof(ScanGroupEditorPageOverlayViewModel.OnPointerReleasedHelper));
    }
}
