/*
 * Builds the toolbar step of the guided walkthrough: the constructor finds the toolbar through the
 * parent walkthrough, highlights it with its first visible button as child target, then fills
 * localized text. If the toolbar has no grid or is switched off, GuideHighlight stays null and the
 * base IsValid reports the page as invalid.
 */
using System.Linq;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.GuidedWalkthrough;

/// <summary>
/// Toolbar page of guided walkthrough, inherits from GuidedWalkthroughPageViewModel
/// </summary>
public class GuidedWalkthroughToolbarViewModel : GuidedWalkthroughPageViewModel
{
    #region Constructors/Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="GuidedWalkthroughToolbarViewModel" /> class.
    /// </summary>
    /// <param name="guidedWalkthroughViewModel">The parent viewmodel of this page.</param>
    public GuidedWalkthroughToolbarViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel) : base(guidedWalkthroughViewModel)
    {
        var pageSetViewModel = SnapViewModel?.PageSetViewModel;
        var toolBarViewModel = pageSetViewModel?.ToolBarViewModel;

        // A non-null grid implies pageSetViewModel is non-null, so ToolBarLocation is read only on
        // a real page set.
        if (toolBarViewModel?.GridViewModel == null || pageSetViewModel.ToolBarLocation == ToolbarLocation.Off)
        {
            // This return also skips Localize, so Description and the button titles stay null
            // until Localize is called elsewhere.
            return;
        }

        var scanButton = toolBarViewModel.GridViewModel.GridElementViewModels.FirstOrDefault(
            gvm => gvm.ElementViewModel is ButtonElementViewModel { ButtonVisibilityState: ButtonVisibilityState.Visible });

        // The mask covers the whole toolbar; the info box is positioned by the first visible
        // button, or by the toolbar itself when none is visible.
        GuideHighlight = new GuideHighlight(toolBarViewModel, scanButton ?? (object)toolBarViewModel);

        Localize();
    }
    #endregion
    #region Methods
    public sealed override void Localize()
    {
        base.Localize();
        Description = Strings.SnapTourToolbar;
    }
    #endregion
}
