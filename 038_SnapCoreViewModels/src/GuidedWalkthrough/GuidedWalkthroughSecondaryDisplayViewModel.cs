/*
 * Builds the tour step about the secondary display, highlighting the top bar's
 * SecondaryDisplayViewModel and choosing its text by indicator style.
 */
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughSecondaryDisplayViewModel : GuidedWalkthroughPageViewModel
    {
        private readonly SecondaryDisplayIndicatorStyle _secondaryDisplayIndicatorStyle;

        public GuidedWalkthroughSecondaryDisplayViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            var topbarVm = SnapViewModel?.TopBarViewModel;
            if (topbarVm == null)
            {
                return;
            }

            if (topbarVm.SecondaryDisplayViewModel == null)
            {
                return;
            }

            // The style is copied once, and Localize reads only this field, so a later style
            // change does not alter the description.
            _secondaryDisplayIndicatorStyle = topbarVm.SecondaryDisplayViewModel.IndicatorStyle;
            GuideHighlight = new GuideHighlight(topbarVm, topbarVm.SecondaryDisplayViewModel);
            Localize();
        }

        public sealed override void Localize()
        {
            base.Localize();
            // Mirror gets its own text; any other style uses the indicator text.
            Description = _secondaryDisplayIndicatorStyle == SecondaryDisplayIndicatorStyle.Mirror
                ? Strings.SnapTourSecondaryDisplayMirror
                : Strings.SnapTourSecondaryDisplayIndicator;
        }
    }
}
