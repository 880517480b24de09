/*
 * Builds the tour step that highlights the top bar's settings button and sets its localized
 * description; without a top bar view model it returns before creating the highlight or calling
 * Localize.
 */
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughTopbarSettingsViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughTopbarSettingsViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            var topbarVm = SnapViewModel?.TopBarViewModel;
            if (topbarVm == null)
            {
                return;
            }

            GuideHighlight = new GuideHighlight(topbarVm, topbarVm.SettingsButtonData);
            Localize();
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = Strings.SnapTourSettings;
        }
    }
}
