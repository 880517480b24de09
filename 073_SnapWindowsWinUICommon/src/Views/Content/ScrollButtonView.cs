/*
 * Draws a scroll button from composition visuals: a rounded shape visual carries the background
 * and border, and a child path visual fills an arrow glyph outlined from text. A one-way binding
 * context pushes the view model's effective colors and border width into private properties. Each
 * property keeps its value and, once the view has rendered, applies it straight to the visuals.
 * OnCreateVisualTree builds the visuals from those stored values, and OnLayoutSubVisuals sizes
 * them to Bounds. Dispose releases the visuals and the binding context.
 */
namespace Snap.Windows.WinUI.Common.Views.Content;

using System;
using global::Windows.Graphics;
using Microsoft.UI.Composition;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Text;
using Microsoft.Graphics.Canvas.Text;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.ViewModels.Content;
using Briteza.Atlas;
using Briteza.DataStructures;
using Color = Snap.Core.Common.BritezaColor;

public class ScrollButtonView : ButtonViewBase<ScrollButtonViewModel, ScrollingButton>
{
    #region Constants

    /// <summary>
    /// Each entry copies a view model's effective value into the matching view property;
    /// OnInitializeBindings turns this description into a live context.
    /// </summary>
    static readonly SimpleOneWayBindingDescription<ScrollButtonView, ScrollButtonViewModel> ScrollButtonViewModelBindingDescription =
        new()
        {
            { v => v.BackgroundColor, vm => vm.EffectiveBackgroundColor },
            { v => v.BorderColor, vm => vm.EffectiveBorderColor },
            { v => v.ArrowColor, vm => vm.EffectiveArrowColor },
            { v => v.BorderWidth, vm => vm.EffectiveBorderWidth },
        };

    /// <summary>
    /// The glyph's font size is this share of the frame's smaller side, e.g. a 40x30 frame gives
    /// min(28, 21) = 21.
    /// </summary>
    static readonly float ArrowFillPercent = 0.7f;

    #endregion Constants

    #region Member Variables

    private BritezaColor _arrowColor;
    private GeometricPathVisual _arrowVisual;
    private BritezaColor _borderColor;
    private float _borderWidth;
    private SimpleOneWayBindingContext<ScrollButtonView, ScrollButtonViewModel> _scrollButtonViewModelBindingContext;
    private CompositionShapeVisual _scrollVisual;

    #endregion

    #region Construction

    public ScrollButtonView(ICompositionFactory composition, GridElementView parent, ScrollButtonViewModel viewModel)
    : base(composition, parent, viewModel)
    {
    }

    #endregion

    protected override Color BackgroundColor
    {
        get => base.BackgroundColor;
        set
        {
            // Colors are compared by packed ARGB, so setting an equal color again does not touch
            // the visual.
            if (!SnapUtils.SafeEqualityCheck(base.BackgroundColor, value, static (c, v) => c.ARGB == v.ARGB))
            {
                base.BackgroundColor = value;
                // Before rendering only the stored value changes; CreateVisuals reads it when the
                // visuals are built.
                if (HasRendered)
                {
                    _scrollVisual.BackgroundColor = value;
                }
            }
        }
    }

    private Color BorderColor
    {
        get => _borderColor;
        set
        {
            if (!SnapUtils.SafeEqualityCheck(_borderColor, value, static (c, v) => c.ARGB == v.ARGB))
            {
                _borderColor = value;
                if (HasRendered)
                {
                    _scrollVisual.BorderColor = value;
                }
            }
        }
    }

    private Color ArrowColor
    {
        get => _arrowColor;
        set
        {
            if (!SnapUtils.SafeEqualityCheck(_arrowColor, value, static (c, v) => c.ARGB == v.ARGB))
            {
                _arrowColor = value;
                if (HasRendered)
                {
                    // The fill takes a new brush for each color change.
                    _arrowVisual.Shape.FillBrush = Composition.Compositor.CreateColorBrush(value.ToWColor());
                }
            }
        }
    }

    private float BorderWidth
    {
        get => _borderWidth;
        set
        {
            // Unlike the color setters there is no equality check, so every set reapplies the
            // width and re-frames the arrow.
            _borderWidth = value;
            if (HasRendered)
            {
                _scrollVisual.BorderWidth = value;
                // A border width change moves the client rect, so the arrow is re-framed to stay
                // inside the border.
                _arrowVisual.Frame = _scrollVisual.ClientRect;
            }
        }
    }

    protected override void OnInitializeBindings() => _scrollButtonViewModelBindingContext =
        new(this, ViewModel, ScrollButtonViewModelBindingDescription, true);

    protected override IVisualCreator OnCreateVisualTree(bool animate)
    {
        CreateVisuals();
        if (animate)
        {
            Root.StartAnimation("Opacity", Composition.FastFadeInAnimation);
        }

        // The visuals are attached to Root directly in CreateVisuals instead of through a returned
        // creator.
        return null;
    }

    protected override void OnLayoutSubVisuals()
    {
        // These checks skip sizing while the visuals are absent, before CreateVisuals or after
        // Dispose.
        if (_scrollVisual != null)
        {
            _scrollVisual.Frame = Bounds;
        }

        if (_arrowVisual != null)
        {
            // Both visuals are created together, so _scrollVisual is set whenever _arrowVisual is.
            _arrowVisual.Frame = _scrollVisual.ClientRect;
        }

        base.OnLayoutSubVisuals();
    }

    /// <summary>
    /// The highlight copies the button's current shape, colors and border so it matches what is
    /// drawn.
    /// </summary>
    protected override AccessHighlightStyle GetAccessHighlightStyle() => new()
    {
        OutlineThickness = global::Snap.Core.ViewModels.Content.GridLayoutValues.ComputeOutlineThickness(Bounds.Size),
        TargetCornerRadius = ViewModel.CornerRadius,
        TargetFillColor = BackgroundColor,
        TargetParentFillColor = PageBackgroundColor,
        TargetBorderColor = BorderColor,
        TargetBorderThickness = BorderWidth,
    };

    protected override void Dispose(bool views, bool viewmodels)
    {
        if (views)
        {
            _scrollVisual?.Dispose();
            _scrollVisual = null;

            _arrowVisual?.Dispose();
            _arrowVisual = null;

            _scrollButtonViewModelBindingContext?.Dispose();
            _scrollButtonViewModelBindingContext = null;
        }

        base.Dispose(views, viewmodels);
    }

    private void CreateVisuals()
    {
        // Uses the values the bindings may already have set, so the first frame shows the view
        // model's state.
        _scrollVisual = CreateShapeVisual(Bounds, (float)ViewModel.CornerRadius, BackgroundColor, BorderWidth, BorderColor);

        _arrowVisual = new GeometricPathVisual(Composition.Compositor, CreateArrowPath)
        {
            Frame = _scrollVisual.ClientRect
        };

        _arrowVisual.Shape.FillBrush = Composition.Compositor.CreateColorBrush(ArrowColor.ToWColor());

        // The arrow is a child of the shape visual, so it draws over the background, and the whole
        // button goes on top of Root.
        _scrollVisual.Visual.Children.InsertAtTop(_arrowVisual.Visual);
        Root.Children.InsertAtTop(_scrollVisual.Visual);
    }

    CompositionPath CreateArrowPath()
    {
        float ArrowSize()
        {
            // Despite the local's name, this reads the outer frame, not the client rect.
            var clientRect = _scrollVisual.Frame;
            var maxWidth = clientRect.Width * ArrowFillPercent;
            var maxHeight = clientRect.Height * ArrowFillPercent;

            return Math.Min(maxWidth, maxHeight);
        }

        // The glyph code point depends only on IsScrollUpButton.
        string ArrowText() => ViewModel.IsScrollUpButton
            ? char.ConvertFromUtf32(0xe96d)
            : char.ConvertFromUtf32(0xe96e);

        var format = new CanvasTextFormat
        {
            FontSize = ArrowSize(),
            FontFamily = "Segoe MDL2 Assets",
            FontWeight = FontWeights.Bold,
            HorizontalAlignment = CanvasHorizontalAlignment.Center,
            VerticalAlignment = CanvasVerticalAlignment.Center,
        };

        // The text is centered in a layout box the size of the arrow visual, then turned into
        // geometry; the geometry is disposed when the method returns.
        using var geometry = CanvasGeometry.CreateText(
            new CanvasTextLayout(Composition.CanvasDevice, ArrowText(), format, _arrowVisual.Visual.Size.X, _arrowVisual.Visual.Size.Y));
        return new CompositionPath(geometry);
    }
}
