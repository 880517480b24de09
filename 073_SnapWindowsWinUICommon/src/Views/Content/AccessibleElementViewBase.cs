/*
 * Keeps an element view's access-method highlight state and draws its highlight and sharpen
 * visuals on the composition tree. A change to AccessHighlightInfo is applied at once only after
 * the view has rendered. Otherwise OnVisualTreeCreated replays it against a default old value once
 * the tree exists. The sharpen and selection-sharpen visuals are created lazily under Root and
 * torn down when views are disposed.
 */
using System;
using Microsoft.UI.Composition;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Content;

public abstract class AccessibleElementViewBase<TViewModel> : ElementViewBase<TViewModel>
    where TViewModel : class, IElementViewModel
{
    /// <summary>
    /// Current highlight state; its Type of None means nothing needs drawing when the visual tree
    /// is created.
    /// </summary>
    private SnapHighlightInfo _accessHighlightInfo;

    private ContainerVisual _selectionSharpenVisual;
    private ContainerVisual _sharpenVisual;

    protected AccessibleElementViewBase(ICompositionFactory composition, GridElementView parent, TViewModel viewModel) : base(
        composition, parent, viewModel)
    {
    }

    protected SnapHighlightInfo AccessHighlightInfo
    {
        get => _accessHighlightInfo;
        // Stores the value before the render check, so a change made before rendering is not lost
        // but deferred to OnVisualTreeCreated.
        private set
        {
            var oldValue = _accessHighlightInfo;
            _accessHighlightInfo = value;

            if (HasRendered)
            {
                PerformAccessHighlight(oldValue, value);
                PerformAccessSharpen(oldValue, value);
            }
        }
    }

    protected override void OnVisualTreeCreated()
    {
        var highlightInfo = AccessHighlightInfo;

        // Replays from default so derived highlight code sees a transition from "no highlight" to
        // the stored state.
        if (highlightInfo.Type != AccessMethodHighlightType.None)
        {
            PerformAccessHighlight(default, AccessHighlightInfo);
            PerformAccessSharpen(default, AccessHighlightInfo);
        }
    }

    /// <summary>
    /// Hook for derived views; receives both old and new state so it can undo the previous
    /// highlight.
    /// </summary>
    protected virtual void PerformAccessHighlight(SnapHighlightInfo oldValue, SnapHighlightInfo newValue)
    {
    }

    protected virtual void PerformAccessSelectionSharpen(float cornerRadius, float highlightThickness, BritezaColor color)
    {
        // Created once and reused; later calls only update its bounds, radius, thickness and
        // colour.
        if (_selectionSharpenVisual == null)
            _selectionSharpenVisual = AccessHighlightHelper.CreateSelectionSharpenVisual(Root);

        AccessHighlightHelper.SelectionSharpen(_selectionSharpenVisual, Bounds, cornerRadius, highlightThickness, color.ToWColor());
    }

    /// <summary>
    /// Runs on every highlight change, so the sharpen visual is created on first change and then
    /// updated from newValue alone.
    /// </summary>
    private void PerformAccessSharpen(SnapHighlightInfo oldValue, SnapHighlightInfo newValue)
    {
        var sharpen = newValue.Sharpen;

        if (_sharpenVisual == null)
            _sharpenVisual = AccessHighlightHelper.CreateSharpenVisual(Root);

        AccessHighlightHelper.Sharpen(_sharpenVisual, sharpen, Bounds, newValue.Color.ToWColor());
    }

    protected override void Dispose(bool views, bool viewmodels)
    {
        // Destroying the visuals and nulling the fields lets a later call create fresh ones.
        if (views)
        {
            AccessHighlightHelper.DestroySharpen(_sharpenVisual);
            _sharpenVisual = null;

            AccessHighlightHelper.DestroySelectionSharpen(_selectionSharpenVisual);
            _selectionSharpenVisual = null;
        }

        base.Dispose(views, viewmodels);
    }
}
