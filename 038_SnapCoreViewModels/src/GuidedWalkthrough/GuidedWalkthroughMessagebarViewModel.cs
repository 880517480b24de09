/*
 * Builds the tour step about the message bar, highlighting the page set's MessageBarViewModel only
 * while the bar is visible.
 */
using Snap.Core.Locale;
using Snap.Core.ViewModels.Content;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughMessagebarViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughMessagebarViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            var pageSetVm = SnapViewModel?.PageSetViewModel;
            if (pageSetVm == null)
            {
                return;
            }

            // A hidden message bar still gets the step and its description, just without a
            // highlight; only a missing page set view model skips Localize.
            if (pageSetVm.MessageBarVisible)
            {
                var messageBarVm = SnapViewModel?.PageSetViewModel?.MessageBarViewModel;
                if (messageBarVm != null)
                {
                    GuideHighlight = new GuideHighlight(messageBarVm, null);
                }
            }

            Localize();
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = Strings.SnapTourMessagebar;
        }
    }
}
