/*
 * Builds the edit-mode tour step about dragging buttons. It highlights the first grid element on
 * the current page that holds a visible button, with 10 units of padding and a finger animation
 * image. With no current PageViewModel or no visible button, the constructor returns with no
 * highlight and without calling Localize.
 */
using System.Linq;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughButtonDragDropViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughButtonDragDropViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            Mode = PageSetMode.Edit;

            var pageVm = SnapViewModel?.PageSetViewModel?.PagesViewModel?.CurrentPageViewModel as PageViewModel;
            if (pageVm == null)
            {
                return;
            }

            // Find the first visible button; that doesn't have to be the finger position, but will be the reasonable default
            var gridElementVm = pageVm.GridViewModel.GridElementViewModels.FirstOrDefault(gvm => gvm.ElementViewModel is ButtonElementViewModel { ButtonVisibilityState: ButtonVisibilityState.Visible });
            if (gridElementVm == null)
            {
                return;
            }

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            GuideHighlight = new GuideHighlight(targetElement: gridElementVm, padding: 10, animationImage: resourceService.GetImage("GuidedWalkthroughFinger.emf"));
            Localize();
        }

        public sealed override void Localize()
        {
            base.Localize();
            // Pathways, the step that follows in the tour order, is valid only under this same
            // check, so otherwise this step ends the tour and shows the done text.
            NextButtonTitle = CurrentPageSetIsCoreFirst() ? Strings.Next : Strings.GenericDone;
            Description = Strings.SnapTourDragDrop;
        }
    }
}
