/*
 * Builds the final Pathways tour step, whose title and description are read from a
 * PathwaysInfoViewModel created in the constructor rather than set from strings here.
 */
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughPathwaysViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughPathwaysViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            PathwaysInfoViewModel = new PathwaysInfoViewModel();
            Localize();
        }

        /// <summary>
        /// Get the Pathways Info View Model
        /// </summary>
        public PathwaysInfoViewModel PathwaysInfoViewModel { get; }

        public override string Title => PathwaysInfoViewModel.TitleText;

        public override string Description => PathwaysInfoViewModel.DescriptionText;

        public override bool IsValid()
        {
            // The owner's navigation skips steps whose IsValid is false, so this step appears only
            // when CurrentPageSetIsCoreFirst is true.
            var isValid = CurrentPageSetIsCoreFirst();
            return isValid;
        }

        public sealed override void Localize()
        {
            base.Localize();
            NextButtonTitle = Strings.GenericDone;
            // The nested view model is localized here because Title and Description read its text.
            PathwaysInfoViewModel.Localize();
        }
    }
}
