/*
 * Overlays the message bar in the scan group editor: it takes its grid layout from the layout's
 * message bar values and supplies the text shown when the bar cannot be selected.
 */
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using System.Collections.Generic;
using System.Linq;

namespace Snap.Core.ViewModels.ScanGroupEditor;

public class ScanGroupEditorMessageBarOverlayViewModel : ScanGroupEditorBaseBarOverlayViewModel {
    public ScanGroupEditorMessageBarOverlayViewModel(MessageBarViewModel messageBarViewModel, ISnapLayout snapLayout) : base(snapLayout) => MessageBarViewModel = messageBarViewModel;

    public MessageBarViewModel                         MessageBarViewModel   { get; }
    public override IGridLayoutValues GridLayoutValues => SnapLayout.MessageBarLayoutValues;

    public override string NonSelectableDescriptionText => Strings.ScanGroupEditorMessageBarNonSelectable;

    /// <summary>
    /// Locked positions are the cells of message bar elements lying in row 0; elements in any other
    /// row are left out.
    /// </summary>
    public override IEnumerable<GridPosition> GetLockGridPositions() => MessageBarViewModel.GridViewModel.GridElementViewModels.Select(vm => vm.GridPosition).Where(gp => gp.Row == 0);
}
