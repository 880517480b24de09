/*
 * Builds the tour step that highlights the top bar's vocab planner button; the step is shown only
 * when the current user's page set reports vocab planner capability.
 */
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughTopbarVocabPlannerViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughTopbarVocabPlannerViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            var topbarVm = SnapViewModel?.TopBarViewModel;
            if (topbarVm == null)
            {
                return;
            }

            GuideHighlight = new GuideHighlight(topbarVm, topbarVm.VocabPlannerButtonData);
            Localize();
        }

        public override bool IsValid()
        {
            // The user service is resolved on every call; a missing user or page set fails the
            // property pattern and hides the step.
            var pageSet = CoreIoc.Provider.Resolve<IUserService>().CurrentUser?.PageSet;
            return pageSet is { HasVocabPlannerCapability: true };
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = Strings.SnapTourVocabPlanner;
        }
    }
}
