/*
 * Builds the edit-mode tour step about editing a button. It highlights the first grid element of
 * the current page with 10 units of padding, then chains a second highlight on the editor panel
 * through Next.
 */
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Content;
using System.Linq;

namespace Snap.Core.ViewModels.GuidedWalkthrough
{
    public class GuidedWalkthroughButtonEditingViewModel : GuidedWalkthroughPageViewModel
    {
        public GuidedWalkthroughButtonEditingViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel)
            : base(guidedWalkthroughViewModel)
        {
            Mode = PageSetMode.Edit;

            var pageVm = SnapViewModel?.PageSetViewModel?.PagesViewModel?.CurrentPageViewModel as PageViewModel;
            if (pageVm == null)
            {
                return;
            }

            // This takes the first element whatever its visibility, unlike the drag-drop step. An
            // empty grid or a null GridViewModel ends the constructor with no highlight and no
            // Localize call.
            var gridElementVm = pageVm.GridViewModel?.GridElementViewModels.FirstOrDefault();
            if (gridElementVm == null)
            {
                return;
            }

            GuideHighlight = new GuideHighlight(targetElement: gridElementVm, padding: 10)
            {
                Next = new GuideHighlight(targetElement: SnapViewModel.EditorPanelViewModel)
            };
            Localize();
        }

        public sealed override void Localize()
        {
            base.Localize();
            Description = Strings.SnapTourEditMode;
        }
    }
}
