/*
 * Builds the top bar introduction step, highlighting the top bar at its home button data and
 * setting the description; without a top bar view model it returns before either happens.
 */
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughTopbarViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughTopbarViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            var topbarVm = SnapViewModel?.TopBarViewModel;
            if (topbarVm == null)
            {
                return;
            }

            GuideHighlight = new GuideHighlight(topbarVm, topbarVm.HomeButtonData);
            Localize();
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = Strings.SnapTourTopbar;
        }
    }
}
