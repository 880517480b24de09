/*
 * Builds a side panel that slides in from the right over a blurred, whitened backdrop and slides
 * back out when dismissed. Nothing visual exists until Loaded fires: Initialize then reads the
 * laid-out size, builds the show and hide animation groups, the frost brush and a background
 * sprite visual, and starts the show groups. Dismiss swaps the running show groups for the hide
 * groups, waits the shared 250 ms duration and then invokes the callback given to the constructor.
 * Subclasses must assign BaseRootGrid and BaseVisualGrid before Loaded, since Initialize hosts the
 * composition visuals on them.
 */
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;
using System;
using System.Numerics;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI;

namespace Snap.Windows.WinUI.Common.Views.Common;

public abstract class SidePanelLabelsViewBase : Grid, IDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Shared by every key-frame animation and by the delay in Dismiss, so the dismiss callback
    /// runs just as the hide animations end.
    /// </summary>
    private const int AnimDurationMs = 250;
    /// <summary>
    /// Taken from this element's own visual in the constructor, so every visual, brush and
    /// animation below belongs to the same compositor.
    /// </summary>
    private readonly Compositor _compositor;
    private CompositionEffectBrush? _backgroundEffectBrush;
    private SpriteVisual? _backgroundVisual;
    /// <summary>
    /// Set once by Dismiss and never cleared, so a second Dismiss call does nothing and the
    /// callback runs at most once.
    /// </summary>
    private bool _dismissing;
    private CompositionAnimationGroup? _hideRootAnimationGroup;
    private CompositionAnimationGroup? _hideVisualAnimationGroup;
    private Action? _onDismissFinished;
    private Visual? _rootVisual;
    private CompositionAnimationGroup? _showRootAnimationGroup;
    private CompositionAnimationGroup? _showVisualAnimationGroup;
    /// <summary>
    /// Its visual is the one slid along Offset.X by the root animation groups.
    /// </summary>
    protected Grid BaseRootGrid;
    /// <summary>
    /// Hosts the frosted background sprite as its child visual.
    /// </summary>
    protected Grid BaseVisualGrid;

    protected SidePanelLabelsViewBase(Action? onDismissFinished)
    {
        _onDismissFinished = onDismissFinished;
        _compositor = ElementCompositionPreview.GetElementVisual(this).Compositor;
        Loaded += EditorControlPanelLabelView_Loaded;
    }

    public DataContextHandler? DataContextHandler { get; protected set; }

    public void HandleNewDataContext()
    {
    }

    /// <summary>
    /// Returns true when the pointer lies inside any visible, hit-test-visible child that is a
    /// FrameworkElement; children that are not FrameworkElements are skipped.
    /// </summary>
    public bool HitTest(PointerRoutedEventArgs e)
    {
        var inPoint = e.GetCurrentPoint(this).Position;
        // Walks children from last to first, so later children, which draw on top, are tested
        // first.
        for (var i = VisualTreeHelper.GetChildrenCount(this) - 1; i >= 0; i--)
        {
            if (VisualTreeHelper.GetChild(this, i) is not FrameworkElement child ||
                !child.IsHitTestVisible ||
                child.Visibility != Visibility.Visible)
            {
                continue;
            }

            var outPoint = TransformToVisual(child).TransformPoint(inPoint);
            // Bounds are inclusive: with a 200×40 child, points (0,0) and (200,40) both count as
            // hits, while an X of -0.1 does not.
            if (outPoint.X is not < 0 && outPoint.Y is not < 0 && outPoint.X <= child.ActualWidth && outPoint.Y <= child.ActualHeight)
            {
                return true;
            }
        }

        return false;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Needs Initialize to have run, since the visuals and hide groups are only created on Loaded;
    /// calling it earlier dereferences null visuals.
    /// </summary>
    public async Task Dismiss()
    {
        if (_dismissing)
        {
            return;
        }

        _dismissing = true;

        // Stops the show groups first so a dismiss during the slide-in does not leave both groups
        // driving Offset.X, Size.X and Opacity.
        _backgroundVisual!.StopAnimationGroup(_showVisualAnimationGroup);
        _rootVisual!.StopAnimationGroup(_showRootAnimationGroup);

        _backgroundVisual.StartAnimationGroup(_hideVisualAnimationGroup);
        _rootVisual.StartAnimationGroup(_hideRootAnimationGroup);

        await Task.Delay(AnimDurationMs);

        _onDismissFinished?.Invoke();
    }

    /// <summary>
    /// Lets the owner detach so a later Dismiss still animates out but calls nothing when it ends.
    /// </summary>
    public void RemoveDismissCallback()
    {
        _onDismissFinished = null;
    }

    private void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        // Unsubscribes first so a Loaded event after disposal cannot rebuild the objects that are
        // released below.
        Loaded -= EditorControlPanelLabelView_Loaded;

        _backgroundEffectBrush?.Dispose();
        _backgroundVisual?.Dispose();
        _showRootAnimationGroup?.Dispose();
        _hideRootAnimationGroup?.Dispose();
        _showVisualAnimationGroup?.Dispose();
        _hideVisualAnimationGroup?.Dispose();
    }

    private void Initialize()
    {
        _rootVisual = ElementCompositionPreview.GetElementVisual(BaseRootGrid);
        // Width and height are read once here, so the slide distance and background frame stay
        // fixed at their size when the panel loaded.
        var width = (float)ActualWidth;

        CreateAnimations(width);
        CreateFrostEffectBrush();
        CreateBackgroundVisual(width, (float)ActualHeight);

        _rootVisual.StartAnimationGroup(_showRootAnimationGroup);
        _backgroundVisual!.StartAnimationGroup(_showVisualAnimationGroup);
    }

    private void EditorControlPanelLabelView_Loaded(object sender, RoutedEventArgs e)
    {
        Initialize();
    }

    private void CreateAnimations(float width)
    {
        var hostVisual = ElementCompositionPreview.GetElementVisual(this);

        // Keeps the background visual's height equal to this element's height while either group
        // runs; the same instance is added to both the show and the hide groups.
        var rootReferenceExpressionAnimation = _compositor.CreateExpressionAnimation("host.Size.Y");
        rootReferenceExpressionAnimation.Target = "Size.Y";
        rootReferenceExpressionAnimation.SetReferenceParameter("host", hostVisual);

        _showRootAnimationGroup = _compositor.CreateAnimationGroup();

        var showRootAnimation = _compositor.CreateScalarKeyFrameAnimation();
        showRootAnimation.Target = "Offset.X";
        showRootAnimation.Duration = TimeSpan.FromMilliseconds(AnimDurationMs);
        // Starts one full panel width to the right; for a width of 300 the root slides from
        // Offset.X 300 to 0.
        showRootAnimation.InsertKeyFrame(0f, width);
        showRootAnimation.InsertKeyFrame(1f, 0f);
        _showRootAnimationGroup.Add(showRootAnimation);

        _hideRootAnimationGroup = _compositor.CreateAnimationGroup();

        var hideRootAnimation = _compositor.CreateScalarKeyFrameAnimation();
        hideRootAnimation.Target = "Offset.X";
        hideRootAnimation.Duration = TimeSpan.FromMilliseconds(AnimDurationMs);
        hideRootAnimation.InsertKeyFrame(0f, 0f);
        hideRootAnimation.InsertKeyFrame(1f, width);
        _hideRootAnimationGroup.Add(hideRootAnimation);

        _showVisualAnimationGroup = _compositor.CreateAnimationGroup();

        var showVisualWidthAnimation = _compositor.CreateScalarKeyFrameAnimation();
        showVisualWidthAnimation.Target = "Size.X";
        showVisualWidthAnimation.Duration = TimeSpan.FromMilliseconds(AnimDurationMs);
        // The background grows from zero width to the full width while fading in, mirroring the
        // root slide.
        showVisualWidthAnimation.InsertKeyFrame(0f, 0f);
        showVisualWidthAnimation.InsertKeyFrame(1f, width);

        var showVisualOpacityAnimation = _compositor.CreateScalarKeyFrameAnimation();
        showVisualOpacityAnimation.Target = "Opacity";
        showVisualOpacityAnimation.Duration = TimeSpan.FromMilliseconds(AnimDurationMs);
        showVisualOpacityAnimation.InsertKeyFrame(0f, 0f);
        showVisualOpacityAnimation.InsertKeyFrame(1f, 1f);

        _showVisualAnimationGroup.Add(showVisualWidthAnimation);
        _showVisualAnimationGroup.Add(showVisualOpacityAnimation);
        _showVisualAnimationGroup.Add(rootReferenceExpressionAnimation);

        _hideVisualAnimationGroup = _compositor.CreateAnimationGroup();

        var hideVisualWidthAnimation = _compositor.CreateScalarKeyFrameAnimation();
        hideVisualWidthAnimation.Target = "Size.X";
        hideVisualWidthAnimation.Duration = TimeSpan.FromMilliseconds(AnimDurationMs);
        hideVisualWidthAnimation.InsertKeyFrame(0f, width);
        hideVisualWidthAnimation.InsertKeyFrame(1f, 0f);

        var hideVisualOpacityAnimation = _compositor.CreateScalarKeyFrameAnimation();
        hideVisualOpacityAnimation.Target = "Opacity";
        hideVisualOpacityAnimation.Duration = TimeSpan.FromMilliseconds(AnimDurationMs);
        hideVisualOpacityAnimation.InsertKeyFrame(0f, 1f);
        hideVisualOpacityAnimation.InsertKeyFrame(1f, 0f);

        _hideVisualAnimationGroup.Add(hideVisualWidthAnimation);
        _hideVisualAnimationGroup.Add(hideVisualOpacityAnimation);
        _hideVisualAnimationGroup.Add(rootReferenceExpressionAnimation);
    }

    private void CreateFrostEffectBrush()
    {
        // The arithmetic composite with MultiplyAmount 0 and both source amounts 0.5 averages the
        // backdrop with the near-white color, so a backdrop channel of 100 becomes (100 + 245) / 2
        // = 172.5 before the blur of 15 is applied.
        var frostBrushEffect =
            new GaussianBlurEffect
            {
                BlurAmount = 15,
                BorderMode = EffectBorderMode.Hard,
                Source = new ArithmeticCompositeEffect
                {
                    MultiplyAmount = 0,
                    Source1Amount = 0.5f,
                    Source2Amount = 0.5f,
                    Source1 = new CompositionEffectSourceParameter("backdropBrush"),
                    Source2 = new ColorSourceEffect
                    {
                        Color = Color.FromArgb(255, 245, 245, 245)
                    }
                }
            };

        var effectFactory = _compositor.CreateEffectFactory(frostBrushEffect);
        var backdropBrush = _compositor.CreateBackdropBrush();
        _backgroundEffectBrush = effectFactory.CreateBrush();
        // The parameter name must match the CompositionEffectSourceParameter name in the effect
        // graph.
        _backgroundEffectBrush.SetSourceParameter("backdropBrush", backdropBrush);
    }

    private void CreateBackgroundVisual(float width, float height)
    {
        _backgroundVisual = _compositor.CreateSpriteVisual();
        _backgroundVisual.Brush = _backgroundEffectBrush;
        // The frame starts at the panel's full loaded size; the show group then drives Size.X from
        // 0 and binds Size.Y to the host.
        _backgroundVisual.SetFrame(new BritezaRect(0, 0, width, height));
        ElementCompositionPreview.SetElementChildVisual(BaseVisualGrid, _backgroundVisual);
    }
}
