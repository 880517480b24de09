/*
 * Builds the tour step that highlights the top bar's sync button; the step is shown only while a
 * top bar exists and its sync button is not hidden.
 */
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughSyncViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughSyncViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            var topbarVm = SnapViewModel?.TopBarViewModel;
            if (topbarVm == null)
            {
                return;
            }

            GuideHighlight = new GuideHighlight(topbarVm, topbarVm.SyncButtonData);
            Localize();
        }

        public override bool IsValid()
        {
            // The null check here also covers a step whose constructor returned early for lack of
            // a top bar.
            return SnapViewModel?.TopBarViewModel != null && !SnapViewModel.TopBarViewModel.SyncButtonHidden;
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = Strings.SnapTourSync;
        }
    }
}
