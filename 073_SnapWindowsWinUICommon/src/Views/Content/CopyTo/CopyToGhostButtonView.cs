/*
 * Copy-to ghost button view that owns one ghost shape visual: it creates the visual at the current
 * bounds, puts it on top of the root's children, re-frames it on each layout pass and recolors its
 * stroke when the page background changes. Layout reads the visual without a null check, so it
 * relies on creation having run first.
 */
using System.Numerics;
using Snap.Core.Models;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.CopyTo;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content.CopyTo
{
    public class CopyToGhostButtonView : GhostButtonViewBase<CopyToGhostButtonViewModel>
    {
        private GhostShapeVisual _ghostVisual;

        public CopyToGhostButtonView(ICompositionFactory composition, GridElementView parent, CopyToGhostButtonViewModel viewModel)
            : base(composition, parent, viewModel)
        {
        }

        protected override void OnCreateGhostVisual()
        {
            _ghostVisual = CreateGhostButtonVisual(Bounds);
            Root.Children.InsertAtTop(_ghostVisual.Visual);
        }

        protected override void OnLayoutSubVisuals()
        {
            _ghostVisual.Visual.SetFrame(Bounds);
            base.OnLayoutSubVisuals();
        }

        protected override void OnPageBackgroundColorChanged()
        {
            // The null-conditional makes a background change before creation or after disposal do
            // nothing.
            _ghostVisual?.SetColor(ComputeGhostButtonStrokeColor());
        }

        protected override void Dispose(bool views, bool viewmodels)
        {
            // Only view teardown releases the visual, and clearing the field keeps later color
            // changes from touching a disposed visual.
            if (views)
            {
                _ghostVisual?.Dispose();
                _ghostVisual = null;
            }

            base.Dispose(views, viewmodels);
        }
    }
}
