/*
 * Base for ghost buttons, which seals the two hooks. Visual creation calls the subclass's
 * OnCreateGhostVisual and can fade the root in. Access highlighting describes the ghost's corner
 * radius, border thickness and stroke colour. The stroke colour is derived from the page
 * background on every request, so subclasses recolour by calling ComputeGhostButtonStrokeColor
 * again.
 */
namespace Snap.Windows.WinUI.Common.Views.Content;

using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.DataModel.Impl;
using Briteza.DataStructures;



public abstract class GhostButtonViewBase<TViewModel>:
ButtonViewBase<TViewModel, GhostButton>
    where TViewModel:GhostButtonViewModelBase {

    protected GhostButtonViewBase(ICompositionFactory composition, GridElementView parent, TViewModel viewModel)
        : base(composition, parent, viewModel) {
    }

    protected sealed override IVisualCreator? OnCreateVisualTree(bool animate) {
        this.OnCreateGhostVisual();

        // The fade-in animation runs only when animate is set.
        if (animate) {
            this.Root.StartAnimation("Opacity", this.Composition.FastFadeInAnimation);
        }
        return null;
    }

    protected abstract void OnCreateGhostVisual();

    protected sealed override AccessHighlightStyle GetAccessHighlightStyle() => new AccessHighlightStyle {
        OutlineThickness = global::Snap.Core.ViewModels.Content.GridLayoutValues.ComputeOutlineThickness(this.Bounds.Size),
        TargetCornerRadius = this.ViewModel.CornerRadius,
        TargetFillColor = this.BackgroundColor,
        TargetParentFillColor = this.PageBackgroundColor,
        TargetBorderColor = this.ComputeGhostButtonStrokeColor(),
        TargetBorderThickness = this.ViewModel.BorderThickness
    };

    protected GhostShapeVisual CreateGhostButtonVisual(BritezaRect frame) => new(
        this.Composition.Compositor,
        frame,
        (int)this.ViewModel.CornerRadius,
        this.ViewModel.BorderThickness,
        this.ComputeGhostButtonStrokeColor());

    /// <summary>
    /// Derived from the page background through ComputeContrastingLuma; nothing is cached, so every
    /// call reflects the current background.
    /// </summary>
    protected BritezaColor ComputeGhostButtonStrokeColor() => this.PageBackgroundColor.ComputeContrastingLuma();
}
