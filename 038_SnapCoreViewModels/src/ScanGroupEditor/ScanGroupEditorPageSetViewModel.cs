/*
 * Builds the scan group editor's three overlay view models (page, message bar and tool bar) around
 * one shared layout. On creation it asks the page set to show the visible screen of its current
 * page.
 */
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.ScanGroupEditor;

public class ScanGroupEditorPageSetViewModel : SnapViewModelBase {
    public ScanGroupEditorPageSetViewModel(IScanGroupEditor scanGroupEditor, ISnapLayout snapLayout,
                                           PageSetViewModel pageSetViewModel) {
        SnapLayout                              = snapLayout;
        ScanGroupEditorPageOverlayViewModel     = new(scanGroupEditor, SnapLayout);
        ScanGroupEditorMessageBarOverlayViewModel = new(pageSetViewModel?.MessageBarViewModel, SnapLayout);
        ScanGroupEditorToolBarOverlayViewModel  = new(SnapLayout);
        // This runs only when a page set and a current page view model exist; otherwise the page
        // set is left as it is.
        if (pageSetViewModel?.PagesViewModel?.CurrentPageViewModel is PageViewModel pageViewModel)
            pageSetViewModel.MakePageScreenVisible(pageViewModel.Page, pageViewModel.GridViewModel.VisibleScreen);
    }

    public ISnapLayout                              SnapLayout                              { get; }
    public ScanGroupEditorPageOverlayViewModel      ScanGroupEditorPageOverlayViewModel     { get; }
    public ScanGroupEditorMessageBarOverlayViewModel ScanGroupEditorMessageBarOverlayViewModel { get; }
    public ScanGroupEditorToolBarOverlayViewModel   ScanGroupEditorToolBarOverlayViewModel  { get; }
}
