/*
 * Draws a dashed rounded outline with a centred plus sign and a cut top-right corner. That corner
 * holds a small three-line glyph and reacts to taps. OnCreateGhostVisual builds the visual tree
 * once: the outline on the root, the corner outline nested in it and the glyph nested in the
 * corner. OnLayoutSubVisuals and OnPageBackgroundColorChanged then update the frames and colours
 * of those same visuals, so both need it to have run first. The pointer overrides track a press
 * inside the corner triangle and run CornerSelectedCommand on release. When the bound options
 * model becomes non-null, a menu of link and import actions is built and shown at the corner.
 */
namespace Snap.Windows.WinUI.Common.Views.Content;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using global::Windows.Foundation;
using global::Windows.Graphics;
using global::Windows.UI;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using MvvmCross.Base;
using Snap.Core.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Access;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Briteza.DataStructures;
using NativeExtensions = Snap.Windows.WinUI.Common.Common.NativeExtensions;



public class GhostButtonView :
    GhostButtonViewBase<GhostButtonViewModel> {

    /// <summary>
    /// Fraction of the smaller of width and height used as the side of the square corner region; a
    /// 100x60 button gets a 27x27 corner.
    /// </summary>
    private static readonly float CornerButtonPercentage = 0.45f;
    /// <summary>
    /// Maps the view model's GhostButtonOptionsViewModel one way onto the private property below,
    /// whose setter builds and shows the menu.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GhostButtonView, GhostButtonViewModel> BindingDescription = new() {
        { v => v.GhostButtonOptionsViewModel, vm => vm.GhostButtonOptionsViewModel },
    };

    private SimpleOneWayBindingContext<GhostButtonView, GhostButtonViewModel>? _bindingContext;

    /// <summary>
    /// True while a pointer sequence that began inside the corner triangle is in progress; move,
    /// release and cancel are handled here only in that state.
    /// </summary>
    private bool _cornerCapture = false;
    /// <summary>
    /// Whether the pointer is inside the corner during a captured sequence; release reads it to
    /// decide whether the corner command runs.
    /// </summary>
    private bool _cornerPressed = false;
    private GeometricPathVisual? _cornerVisual;

    private MenuFlyout? _ghostButtonOptionsView;
    private GhostButtonOptionsViewModel? _ghostButtonOptionsViewModel;
    private GeometricPathVisual? _ghostVisual;
    private GeometricPathVisual? _hamburgerVisual;

    public GhostButtonView(ICompositionFactory composition, GridElementView parent, GhostButtonViewModel viewModel)
        : base(composition, parent, viewModel) {
    }

    /// <summary>
    /// Equal values are ignored. Any other value first hides and drops the current menu, and null
    /// stops there; a non-null value gets a freshly built menu.
    /// </summary>
    private GhostButtonOptionsViewModel? GhostButtonOptionsViewModel {
        get => this._ghostButtonOptionsViewModel;
        set {
            if (this._ghostButtonOptionsViewModel == value) {
                return;
            }

            this._ghostButtonOptionsView?.Hide();
            this._ghostButtonOptionsView = null;

            this._ghostButtonOptionsViewModel = value;
            if (this._ghostButtonOptionsViewModel == null) {
                return;
            }

            // The import-and-link command runs as soon as a new options model arrives, before the
            // menu is built.
            this._ghostButtonOptionsViewModel.ImportAndLinkToPageCmd.Execute(null);

            // Each menu item takes the app's layout direction so that labels read correctly in a
            // right-to-left interface.
            var flowDirection = SnapLayoutHelper.UserInterfaceLayoutDirection == UserInterfaceLayoutDirection.RightToLeft
                ? FlowDirection.RightToLeft
                : FlowDirection.LeftToRight;

            this._ghostButtonOptionsView = new MenuFlyout();
            this._ghostButtonOptionsView.Items.Add(
                new MenuFlyoutItem() {
                    Text = this._ghostButtonOptionsViewModel.LinkToNewPageLabel,
                    Command = this._ghostButtonOptionsViewModel.LinkToNewPageCmd,
                    FlowDirection = flowDirection,
                }

            );
            this._ghostButtonOptionsView.Items.Add(
                new MenuFlyoutItem() {
                    Text = this._ghostButtonOptionsViewModel.LinkToExistingPageLabel,
                    Command = this._ghostButtonOptionsViewModel.LinkToExistingPageCmd,
                    FlowDirection = flowDirection,
                }
            );
            this._ghostButtonOptionsView.Items.Add(
                new MenuFlyoutItem() {
                    Text = this._ghostButtonOptionsViewModel.LinkToCopyOfPageLabel,
                    Command = this._ghostButtonOptionsViewModel.LinkToCopyOfPageCmd,
                    FlowDirection = flowDirection,
                }
            );

            // Submenu grouping the two import sources.
            var importAndLinkToPageItem = new MenuFlyoutSubItem() {
                Text = this._ghostButtonOptionsViewModel.ImportAndLinkToPageLabel
            };
            importAndLinkToPageItem.Items.Add(
                new MenuFlyoutItem() {
                    Text = this._ghostButtonOptionsViewModel.ImportPagesSourceChooserViewModel.MyTobiiPeltemexLabel,
                    Command = this._ghostButtonOptionsViewModel.ImportPagesSourceChooserViewModel.MyTobiiPeltemexCommand,
                    FlowDirection = flowDirection,
                }
            );
            importAndLinkToPageItem.Items.Add(
                new MenuFlyoutItem() {
                    Text = this._ghostButtonOptionsViewModel.ImportPagesSourceChooserViewModel.LocalLabel,
                    Command = this._ghostButtonOptionsViewModel.ImportPagesSourceChooserViewModel.LocalCommand,
                    FlowDirection = flowDirection,
                }
            );
            this._ghostButtonOptionsView.Items.Add(importAndLinkToPageItem);

            this._ghostButtonOptionsView.Items.Add(new MenuFlyoutSeparator());
            this._ghostButtonOptionsView.Items.Add(
                new MenuFlyoutItem() {
                    Text = this._ghostButtonOptionsViewModel.CancelLabel,
                    Command = this._ghostButtonOptionsViewModel.CancelCmd,
                    FlowDirection = flowDirection,
                }
            );

            // Runs CancelCmd whenever the menu closes, whether an item was chosen or the menu was
            // dismissed; the null-conditionals cover an options model that has already been
            // cleared.
            this._ghostButtonOptionsView.Closed += (sender, o) => {
                this._ghostButtonOptionsViewModel?.CancelCmd?.Execute(null);
            };


            // Anchors the menu two thirds across and one third down the corner square, which is on
            // the glyph's middle line. A corner frame of (55,0,45,45) gives (30,15) and then
            // (85,15), which is mapped through the parent into grid-view coordinates. The corner
            // visual must already exist at this point.
            var frame = this._cornerVisual!.Frame;
            var point = new Point(frame.Width * 2f / 3f, frame.Height / 3f);
            var flyoutPoint = new Point(point.X + frame.Left, point.Y + frame.Top);
            var elementPoint = this.GridView.MapPoint(this.Parent!, flyoutPoint);

            this._ghostButtonOptionsView.ShowAt(this.GridView, elementPoint);
        }
    }

    protected override void OnInitializeBindings() {
        // Disposes any earlier context first, so re-initialising does not leave two bindings
        // feeding the property.
        this._bindingContext?.Dispose();
        this._bindingContext = null;

        this._bindingContext = new(this, this.ViewModel, BindingDescription, true);
    }

    protected override void OnCreateGhostVisual() {

        this._ghostVisual = new(this.Composition.Compositor, this.CreateGhostPath);

        // The plus sign is made of two extra sprite shapes on the ghost visual. Their endpoints
        // are expression animations on that visual's size, so the sign re-centres and rescales on
        // resize without any code in OnLayoutSubVisuals.
        var startVerticalLineGeometry = this.Composition.Compositor.CreateLineGeometry();
        var startHorizontalLineGeometry = this.Composition.Compositor.CreateLineGeometry();

        var startVerticalLineVisual = this.Composition.Compositor.CreateSpriteShape(startVerticalLineGeometry);
        var startHorizontalLineVisual = this.Composition.Compositor.CreateSpriteShape(startHorizontalLineGeometry);

        this._ghostVisual.Visual.Shapes.Add(startVerticalLineVisual);
        this._ghostVisual.Visual.Shapes.Add(startHorizontalLineVisual);

        var color = this.ComputeGhostButtonStrokeColor().ToWColor();

        this._ghostVisual.Frame = this.Bounds;
        this._ghostVisual.Shape.StrokeThickness = this.ViewModel.BorderThickness;
        this._ghostVisual.Shape.StrokeStartCap = CompositionStrokeCap.Round;
        this._ghostVisual.Shape.StrokeDashCap = CompositionStrokeCap.Round;
        this._ghostVisual.Shape.StrokeEndCap = CompositionStrokeCap.Round;
        // An equal dash and gap give the outline its dashed look; the plus lines get no dash array
        // and stay solid.
        this._ghostVisual.Shape.StrokeDashArray.Add(3);
        this._ghostVisual.Shape.StrokeDashArray.Add(3);
        this._ghostVisual.Shape.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);

        {
            // Vertical start: horizontally centred, half the line length above the centre. The
            // length is 0.35 of the smaller side, but at least 1; on a 100x60 visual it is 21, so
            // the line runs from (50,19.5) to (50,40.5).
            var expressionAnimation = this.Composition.Compositor.CreateExpressionAnimation();

            expressionAnimation.Expression =
                        "Vector2(visual.Size.X * .5f, " +
                        "(visual.Size.Y * .5f) - " +
                        "(Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f))";
            expressionAnimation.SetReferenceParameter("visual", this._ghostVisual.Visual);
            expressionAnimation.SetScalarParameter("ratio", .35f);

            startVerticalLineGeometry.StartAnimation("Start", expressionAnimation);
        }

        {
            // Vertical end: the same half length below the centre.
            var expressionAnimation = this.Composition.Compositor.CreateExpressionAnimation();

            expressionAnimation.Expression =
                        "Vector2(visual.Size.X * .5f, " +
                        "(visual.Size.Y *.5f) + " +
                        "(Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f))";
            expressionAnimation.SetReferenceParameter("visual", this._ghostVisual.Visual);
            expressionAnimation.SetScalarParameter("ratio", .35f);

            startVerticalLineGeometry.StartAnimation("End", expressionAnimation);
        }

        startVerticalLineVisual.StrokeThickness = this.ViewModel.BorderThickness;
        startVerticalLineVisual.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);

        {
            // Horizontal start: half the length left of the centre, vertically centred; on a
            // 100x60 visual the line runs from (39.5,30) to (60.5,30).
            var expressionAnimation = this.Composition.Compositor.CreateExpressionAnimation();

            expressionAnimation.Expression =
                        "Vector2(" +
                        "(visual.Size.X *.5f) - " +
                        "(Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f), " +
                        "visual.Size.Y * .5f)";
            expressionAnimation.SetReferenceParameter("visual", this._ghostVisual.Visual);
            expressionAnimation.SetScalarParameter("ratio", .35f);

            startHorizontalLineGeometry.StartAnimation("Start", expressionAnimation);
        }

        {
            // Horizontal end: the same half length right of the centre.
            var expressionAnimation = this.Composition.Compositor.CreateExpressionAnimation();

            expressionAnimation.Expression =
                        "Vector2(" +
                        "(visual.Size.X *.5f) + " +
                        "(Max(1f, visual.Size.X < visual.Size.Y ? visual.Size.X * ratio : visual.Size.Y * ratio) * .5f), " +
                        "visual.Size.Y * .5f)";
            expressionAnimation.SetReferenceParameter("visual", this._ghostVisual.Visual);
            expressionAnimation.SetScalarParameter("ratio", .35f);

            startHorizontalLineGeometry.StartAnimation("End", expressionAnimation);
        }

        startHorizontalLineVisual.StrokeThickness = this.ViewModel.BorderThickness;
        startHorizontalLineVisual.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);

        // The corner and the glyph nest inside this visual, so they share its coordinate space.
        this.Root.Children.InsertAtTop(this._ghostVisual.Visual);

        this._cornerVisual = new(this.Composition.Compositor, this.CreateCornerPath);
        // The corner frame must be set before the glyph frame below reads the corner visual's
        // size.
        this._cornerVisual.Frame = this.CalcCornerFrame();
        this._cornerVisual.Shape.StrokeThickness = this.ViewModel.BorderThickness;
        this._cornerVisual.Shape.StrokeStartCap = CompositionStrokeCap.Round;
        this._cornerVisual.Shape.StrokeDashCap = CompositionStrokeCap.Round;
        this._cornerVisual.Shape.StrokeEndCap = CompositionStrokeCap.Round;
        this._cornerVisual.Shape.StrokeDashArray.Add(3);
        this._cornerVisual.Shape.StrokeDashArray.Add(3);
        this._cornerVisual.Shape.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);

        this._hamburgerVisual = new(this.Composition.Compositor, this.CreateHamburgerPath);
        this._hamburgerVisual.Visual.BorderMode = CompositionBorderMode.Soft;
        this._hamburgerVisual.Frame = new BritezaRect(
            0,
            0,
            this._cornerVisual.Visual.Size.X,
            this._cornerVisual.Visual.Size.Y);
        // The glyph lines use a fixed stroke of 1, not the border thickness.
        this._hamburgerVisual.Shape.StrokeThickness = 1;
        this._hamburgerVisual.Shape.StrokeStartCap = CompositionStrokeCap.Round;
        this._hamburgerVisual.Shape.StrokeEndCap = CompositionStrokeCap.Round;
        this._hamburgerVisual.Shape.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);
        this._cornerVisual.Visual.Children.InsertAtTop(this._hamburgerVisual.Visual);

        this._ghostVisual.Visual.Children.InsertAtTop(this._cornerVisual.Visual);
    }

    protected override void OnLayoutSubVisuals() {
        // Order matters here: the outline follows Bounds, the corner is recomputed from Bounds,
        // and the glyph is then sized to the corner visual.
        this._ghostVisual!.Frame = this.Bounds;
        this._cornerVisual!.Frame = this.CalcCornerFrame();
        this._hamburgerVisual!.Frame = new BritezaRect(
            0,
            0,
            this._cornerVisual.Visual.Size.X,
            this._cornerVisual.Visual.Size.Y);

        base.OnLayoutSubVisuals();
    }

    protected override void OnPageBackgroundColorChanged() {
        var color = this.ComputeGhostButtonStrokeColor().ToWColor();

        // Recolours every sprite shape in the ghost visual's collection, which covers the two plus
        // lines. The corner and the glyph are separate visuals, so they are recoloured on their
        // own.
        foreach (var shape in this._ghostVisual!.Visual.Shapes.OfType<CompositionSpriteShape>()) {
            shape.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);
        }

        this._cornerVisual!.Shape.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);
        this._hamburgerVisual!.Shape.StrokeBrush = this.Composition.Compositor.CreateColorBrush(color);
    }

    protected override bool OnPointerPressed(Point position) {
        // Capture starts only when the press lands in the corner triangle. Returning true claims
        // the event; false leaves the press to other handling.
        this._cornerCapture = this.HitTestCorner(position);
        if (this._cornerCapture) {
            this.PressCorner(true);
            return true;
        }

        return false;
    }

    protected override bool OnPointerMoved(Point position) {
        if (this._cornerCapture) {
            // Dragging out of the triangle releases the corner and dragging back presses it again;
            // capture itself lasts until release.
            this.PressCorner(this.HitTestCorner(position));
            return true;
        }

        return false;
    }

    protected override bool OnPointerReleased(Point position) {
        if (this._cornerCapture) {
            // The pressed state is read before PressCorner(false) clears it; in the reverse order
            // the command would never fire.
            var selected = this._cornerPressed;

            this._cornerCapture = false;
            this.PressCorner(false);

            if (selected) {
                this.ViewModel?.CornerSelectedCommand?.Execute(null);
            }

            return true;
        }

        return false;
    }

    protected override bool OnPointerCancelled() {
        if (this._cornerCapture) {
            // A cancel ends capture without running the command.
            this._cornerCapture = false;
            this.PressCorner(false);
            return true;
        }

        return false;
    }

    protected override bool OnDoubleTapped(Point position) {
        // Clears any corner capture but returns false, so the double tap is still handled
        // elsewhere.
        this._cornerCapture = false;
        this.PressCorner(false);

        return false;
    }

    protected override void Dispose(bool views, bool viewmodels) {
        if (views) {
            // Children are disposed before their parents: the glyph, then the corner, then the
            // outline that hosts them.
            this._bindingContext?.Dispose();
            this._bindingContext = null;

            this._hamburgerVisual?.Dispose();
            this._hamburgerVisual = null;

            this._cornerVisual?.Dispose();
            this._cornerVisual = null;

            this._ghostVisual?.Dispose();
            this._ghostVisual = null;

            if (this._ghostButtonOptionsView != null) {
                this._ghostButtonOptionsView.Hide();
                this._ghostButtonOptionsView = null;
            }

            if (this._ghostButtonOptionsViewModel != null) {
                // The source chooser and the options model are disposed only if they implement
                // IDisposable.
                MvxObjectExtensions.DisposeIfDisposable(this._ghostButtonOptionsViewModel.ImportPagesSourceChooserViewModel);
                MvxObjectExtensions.DisposeIfDisposable(this._ghostButtonOptionsViewModel);
            }
        }

        base.Dispose(views, viewmodels);
    }

    /// <summary>
    /// Builds the outline as four open figures, inset by half the border so the centred stroke
    /// stays inside Bounds. The top-right corner is replaced by a straight cut from (x2-n, y1) to
    /// (x2, y1+n), with n taken from the full bounds; that cut is the hypotenuse of the hit-tested
    /// corner triangle. For 100x100 with border 2 and radius 8, the inset gives 1 to 99 and n is
    /// 45, so the top edge ends at (54,1) and the cut meets the right edge at (99,46).
    /// </summary>
    private CompositionPath CreateGhostPath() {
        using var pathBuilder = new CanvasPathBuilder(null);
        var ghostShapeBounds = this.Bounds.Inflate(-this.ViewModel.BorderThickness * .5f);

        var x1 = (float)ghostShapeBounds.Left;
        var y1 = (float)ghostShapeBounds.Top;
        var width = (float)ghostShapeBounds.Width;
        var height = (float)ghostShapeBounds.Height;

        var x2 = x1 + width;
        var y2 = y1 + height;
        // The corner radius is truncated to a whole number for the arcs.
        var b = (int)this.ViewModel.CornerRadius;
        var n = CalcCornerDimension(this.Bounds.Width, this.Bounds.Height);
        var o = SnapUtils.DegreesToRadians(90);

        // Top-left arc around (x1+b, y1+b), from 180 degrees (its left point) sweeping 90 degrees
        // to its top point; the angles are passed in radians.
        pathBuilder.BeginFigure(x1, y1 + b);
        pathBuilder.AddArc(new(x1 + b, y1 + b), b, b, SnapUtils.DegreesToRadians(180), o );

        pathBuilder.EndFigure(CanvasFigureLoop.Open);

        // The top edge, the diagonal cut, the right edge and the bottom-right arc form one figure.
        pathBuilder.BeginFigure(x1 + b, y1);
        pathBuilder.AddLine(x2 - n, y1);
        pathBuilder.AddLine(x2 , y1 + n);
        pathBuilder.AddLine(x2 , y2 - b);
        pathBuilder.AddArc(new(x2 - b, y2 - b), b, b, SnapUtils.DegreesToRadians(0), o );
        pathBuilder.EndFigure(CanvasFigureLoop.Open);

        pathBuilder.BeginFigure(x2 - b, y2);
        pathBuilder.AddLine(x1 + b, y2);
        pathBuilder.AddArc(new(x1 + b, y2 - b), b, b, SnapUtils.DegreesToRadians(90), o );
        pathBuilder.EndFigure(CanvasFigureLoop.Open);

        // The left edge joins the two left arcs.
        pathBuilder.BeginFigure(x1, y2 - b);
        pathBuilder.AddLine(x1, y1 + b);
        pathBuilder.EndFigure(CanvasFigureLoop.Open);

        using var geometry = CanvasGeometry.CreatePath(pathBuilder);
        return new(geometry);
    }

    /// <summary>
    /// Draws only the corner square's top and right sides, with a rounded top-right corner,
    /// redrawing the outline over the cut area. For a 45 square with border 2 and radius 8, the top
    /// runs from (1,1) to (36,1), the arc goes from 270 degrees through 90 around (36,9) to (44,9),
    /// and the right side descends to (44,44).
    /// </summary>
    private CompositionPath CreateCornerPath() {
        using var pathBuilder = new CanvasPathBuilder(null);
        var frame = new Rect(0, 0, this._cornerVisual!.Visual.Size.X, this._cornerVisual.Visual.Size.Y);
        var ghostShapeBounds = frame.Inset(this.ViewModel.BorderThickness * .5);

        var x1 = (float)ghostShapeBounds.Left;
        var y1 = (float)ghostShapeBounds.Top;
        var width = (float)ghostShapeBounds.Width;
        var height = (float)ghostShapeBounds.Height;

        var x2 = x1 + width;
        var y2 = y1 + height;
        var b = (int)this.ViewModel.CornerRadius;

        pathBuilder.BeginFigure(x1, y1);
        pathBuilder.AddLine(x2 - b, y1);
        pathBuilder.AddArc(new(x2 - b, y1 + b), b, b, SnapUtils.DegreesToRadians(270), SnapUtils.DegreesToRadians(90));
        pathBuilder.EndFigure(CanvasFigureLoop.Open);

        pathBuilder.BeginFigure(x2, y1 + b);
        pathBuilder.AddLine(x2, y2);
        pathBuilder.EndFigure(CanvasFigureLoop.Open);

        using var geometry = CanvasGeometry.CreatePath(pathBuilder);
        return new(geometry);
    }

    /// <summary>
    /// Draws three horizontal lines that share one right end and shorten downward, so that they
    /// follow the diagonal of the corner triangle. Align rounds each value up to a whole unit. Only
    /// the width is read because the corner is square. At size 45: the middle line sits at y=15
    /// from x 24 to 36, the top at y=10 from 19 to 36, the bottom at y=20 from 29 to 36.
    /// </summary>
    private CompositionPath CreateHamburgerPath() {
        static float Align(float value) => (float)Math.Ceiling(value);

        using var pathBuilder = new CanvasPathBuilder(null);

        var frameSize = this._cornerVisual!.Visual.Size.X;
        // The same point the menu anchors on; its Y sets the middle line.
        BritezaPoint point = new(frameSize * 2f / 3f, frameSize / 3f);
        // Vertical gap between neighbouring lines.
        var x = Align(frameSize * .1f);
        var w = Align(frameSize * .18f);
        var y1 = Align(point.Y);
        var x2 = Align(frameSize - y1);
        var double_w = Align(x2 - w * 2);
        var x1 = Align(frameSize - x2 + w);
        var x3 = x1 + double_w;

        pathBuilder.BeginFigure(x1, y1);
        pathBuilder.AddLine(x3, y1);
        pathBuilder.EndFigure(CanvasFigureLoop.Closed);

        // Top line: its length is recomputed from its own height, and its left end is measured
        // back from the shared right end x3.
        y1 = Align(point.Y - x);
        x2 = Align(frameSize - y1);
        double_w = Align(x2 - w * 2);
        x1 = x3 - double_w;

        pathBuilder.BeginFigure(x1, y1);
        pathBuilder.AddLine(x3, y1);
        pathBuilder.EndFigure(CanvasFigureLoop.Closed);

        // Bottom line: the same steps one gap below the middle line, giving the shortest line.
        y1 = Align(point.Y + x);
        x2 = Align(frameSize - y1);
        double_w = Align(x2 - w * 2);
        x1 = x3 - double_w;

        pathBuilder.BeginFigure(x1, y1);
        pathBuilder.AddLine(x3, y1);
        pathBuilder.EndFigure(CanvasFigureLoop.Closed);

        using var geometry = CanvasGeometry.CreatePath(pathBuilder);
        return new(geometry);
    }

    /// <summary>
    /// Square with a CalcCornerDimension side, placed at the top-right of the bounds; 100x60 gives
    /// (73,0,27,27).
    /// </summary>
    private BritezaRect CalcCornerFrame() {
        var bounds = this.Bounds;
        var dimension = CalcCornerDimension(bounds.Width, bounds.Height);
        var frame = new BritezaRect(
            bounds.Width - dimension,
            0,
            dimension,
            dimension);
        return frame;
    }

    private float CalcCornerDimension(float width, float height) {
        return Math.Min(width, height) * CornerButtonPercentage;
    }

    /// <summary>
    /// True when the point lies in the triangle formed by the corner frame's top-left, top-right
    /// and bottom-right corners, the area beyond the outline's diagonal cut. A polygon is built and
    /// disposed on every call.
    /// </summary>
    private bool HitTestCorner(Point position) {
        var frame = this._cornerVisual!.Frame;
        Vector2[] points = [
            new Vector2(frame.Left, frame.Top),
            new Vector2(frame.Right, frame.Top),
            new Vector2(frame.Right, frame.Bottom),
        ];
        using var canvasGeometry = CanvasGeometry.CreatePolygon(
            this.Composition.CanvasDevice,
            [.. points]);
        return canvasGeometry.FillContainsPoint(new((float)position.X, (float)position.Y));
    }

    /// <summary>
    /// Only records the pressed state; the early return skips an unchanged value.
    /// </summary>
    private void PressCorner(bool press) {
        if (this._cornerPressed == press) {
            return;
        }

        this._cornerPressed = press;
    }
}
