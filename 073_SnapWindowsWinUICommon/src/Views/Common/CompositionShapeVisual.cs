/*
 * Base for shape visuals whose fill and stroke live on one composition shape, leaving the
 * geometry, corner radius, cutout and client rect to subclasses. The constructor applies corner
 * radius, background, border width, border color and frame in that order, so subclass setters run
 * before a frame is set. Invert, Outline and Overlay each add one child visual on top, built from
 * or clipped to the subclass cutout geometry, and remove and dispose it when disabled.
 * OnFrameChanged rebuilds whichever of them are active by turning them off and on again with their
 * stored settings.
 */
using System;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public abstract class CompositionShapeVisual : GeometricShapeVisual<CompositionGeometry>, ICompositionShapeVisual
    {
        #region Fields

        /// <summary>
        /// Supplies the compositor for every child visual, clip and brush created here.
        /// </summary>
        protected readonly ICompositionFactory _composition;

        private Visual _invertVisual;
        private SpriteVisual _outlineVisual;
        private SpriteVisual _overlayVisual;

        #endregion

        #region Construction

        protected CompositionShapeVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius,
            BritezaColor backgroundColor, Func<Compositor, CompositionGeometry> factory): 
            this(composition, frame, cornerRadius, backgroundColor, 0, BritezaColors.Clear, factory)
        { }

        protected CompositionShapeVisual(ICompositionFactory composition, BritezaRect frame, float cornerRadius, 
            BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor, Func<Compositor, CompositionGeometry> factory) : 
            base(composition.Compositor, factory)
        {
            _composition = composition;
            CornerRadius = cornerRadius;
            BackgroundColor = backgroundColor;
            BorderWidth = borderWidth;
            BorderColor = borderColor;
            Frame = frame;
        }

        #endregion

        #region Properties

        Visual ICompositionVisual.Visual => Visual;

        public BritezaRect ClientRect => CalcClientRect();

        public virtual float BorderWidth
        {
            get => Shape.StrokeThickness;
            set => Shape.StrokeThickness = value;
        }

        public virtual BritezaColor BackgroundColor
        {
            // A fill that is not a color brush reads as Clear; the setter replaces the brush with
            // a new color brush on each call.
            get => (Shape.FillBrush as CompositionColorBrush)?.Color.ToBritezaColor() ?? BritezaColors.Clear;
            set => Shape.FillBrush = Visual.Compositor.CreateColorBrush(value.ToWColor());
        }

        public virtual BritezaColor BorderColor
        {
            get => (Shape.StrokeBrush as CompositionColorBrush)?.Color.ToBritezaColor() ?? BritezaColors.Clear;
            set => Shape.StrokeBrush = Visual.Compositor.CreateColorBrush(value.ToWColor());
        }

        #endregion

        #region Abstracts

        public abstract float CornerRadius { get; set; }

        public abstract CanvasGeometry CreateCutoutGeometry(ICanvasResourceCreator resourceCreator, BritezaRect frame);

        #endregion

        #region Public methods

        public void Invert(bool enable)
        {
            if (enable)
            {
                // The cutout is built in the visual's local space, from (0, 0) to its current
                // size.
                var frame = new BritezaRect(0, 0, Visual.Size.X, Visual.Size.Y);
                var geometry = CreateCutoutGeometry(null, frame);
                var geometry2 = _composition.Compositor.CreatePathGeometry(new CompositionPath(geometry));

                _invertVisual = CompositionHelpers.CreateInvertVisual(_composition, Visual, geometry2);
                Visual.Children.InsertAtTop(_invertVisual);

                // The visual's opacity moves into the invert visual's property set and the visual
                // is set to 1; disabling restores the stored value, so opacity survives the
                // toggle.
                if (Visual.Opacity != 1)
                {
                    _invertVisual.Properties.InsertScalar("Opacity", Visual.Opacity);
                    Visual.Opacity = 1;
                }
            }
            else if (_invertVisual != null)
            {
                if (_invertVisual.Properties.TryGetScalar("Opacity", out var opacity) == CompositionGetValueStatus.Succeeded)
                    Visual.Opacity = opacity;
                Visual.Children.Remove(_invertVisual);
                _invertVisual.Dispose();
                _invertVisual = null;
            }
        }

        public void Outline(bool enable, float thickness = 0f, BritezaColor color = null)
        {
            // A missing or transparent color forces thickness 0, and enabling with thickness 0
            // does nothing.
            if (color == null || color.A == 0)
                thickness = 0;

            if (enable && thickness == 0)
                return;

            if (enable)
            {
                var frame = new BritezaRect(0, 0, Visual.Size.X, Visual.Size.Y);
                _outlineVisual = _composition.Compositor.CreateSpriteVisual();
                _outlineVisual.SetFrame(frame);
                _outlineVisual.Brush = _composition.Compositor.CreateColorBrush(color.ToWColor());
                // Stored so OnFrameChanged can rebuild the outline with the same width.
                _outlineVisual.Properties.InsertScalar("StrokeThickness", thickness);

                var geometry = CreateCutoutGeometry(null, frame);
                // Stroking the cutout at twice the thickness and intersecting with the cutout
                // keeps only the inner half: thickness 3 gives a 6-wide stroke of which the 3
                // inside the edge remain.
                var s1 = geometry.Stroke(thickness * 2);
                var path = geometry.CombineWith(s1, System.Numerics.Matrix3x2.Identity, CanvasGeometryCombine.Intersect);

                _outlineVisual.Clip = _composition.Compositor.CreateGeometricClip(
                    _composition.Compositor.CreatePathGeometry(new CompositionPath(path)));
                Visual.Children.InsertAtTop(_outlineVisual);
            }
            else if (_outlineVisual != null)
            {
                Visual.Children.Remove(_outlineVisual);
                _outlineVisual.Dispose();
                _outlineVisual = null;
            }
        }

        public void Overlay(bool enable, BritezaColor color = null)
        {
            // A null color becomes Clear, so enabling without a color returns early while
            // disabling still works.
            if (color == null)
                color = BritezaColors.Clear;
            if (enable && color.A == 0)
                return;

            if (enable)
            {
                var frame = new BritezaRect(0, 0, Visual.Size.X, Visual.Size.Y);
                _overlayVisual = _composition.Compositor.CreateSpriteVisual();
                _overlayVisual.SetFrame(frame);
                _overlayVisual.Brush = _composition.Compositor.CreateColorBrush(color.ToWColor());

                var geometry = CreateCutoutGeometry(null, frame);
                // The overlay is a solid color fill clipped to the cutout shape.
                _overlayVisual.Clip = _composition.Compositor.CreateGeometricClip(
                    _composition.Compositor.CreatePathGeometry(new CompositionPath(geometry)));

                Visual.Children.InsertAtTop(_overlayVisual);
            }
            else if (_overlayVisual != null)
            {
                Visual.Children.Remove(_overlayVisual);
                _overlayVisual.Dispose();
                _overlayVisual = null;
            }
        }

        #endregion

        #region Methods

        protected override void OnFrameChanged()
        {
            if (_invertVisual != null)
            {
                Invert(false);
                Invert(true);
            }

            if (_outlineVisual != null)
            {
                // Color and width are read before the off call, which disposes the visual they
                // come from.
                var color = (_outlineVisual.Brush as CompositionColorBrush).Color.ToBritezaColor();
                _outlineVisual.Properties.TryGetScalar("StrokeThickness", out var width);

                Outline(false);
                Outline(true, width, color);
            }

            if (_overlayVisual != null)
            {
                var color = (_overlayVisual.Brush as CompositionColorBrush).Color.ToBritezaColor();
                Overlay(false);
                Overlay(true, color);
            }
        }

        #endregion

        #region Abstract

        protected abstract BritezaRect CalcClientRect();

        #endregion
    }
}
