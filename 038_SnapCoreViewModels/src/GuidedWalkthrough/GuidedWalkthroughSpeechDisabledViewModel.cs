/*
 * Builds the tour step that points at the top bar's speech-disabled button; the step is shown only
 * when the speech product is not enabled.
 */
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughSpeechDisabledViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughSpeechDisabledViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            var topbarVm = SnapViewModel?.TopBarViewModel;
            if (topbarVm == null)
            {
                return;
            }

            GuideHighlight = new GuideHighlight(topbarVm, topbarVm.SpeechDisabledButtonData);
            Localize();
        }

        public override bool IsValid()
        {
            // The product manager is resolved on each call, so the check reflects the product
            // state at the moment navigation looks for a valid step.
            var isSpeechDisabled = !CoreIoc.Provider.Resolve<ISnapProductManager>().IsProductEnabled(SnapProduct.Speech);
            return isSpeechDisabled;
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = Strings.SnapTourSpeechDisabled;
        }
    }
}
