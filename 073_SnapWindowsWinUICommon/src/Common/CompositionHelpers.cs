/*
 * Builds a pulsing highlight ("search visual") on the composition layer, converts between two
 * Stretch enums, and builds a sprite that inverts what lies behind it. CreateSearchVisual sizes a
 * two-border rounded rectangle, hands its Visual to ConfigureSearchVisual, and inserts it at the
 * top of the parent. AnimateSearchVisual later shows it with a repeating scale pulse or hides it.
 * After configuration, each Opacity assignment fades over 350 ms instead of jumping.
 */
using System.Numerics;
using Windows.Foundation;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Hosting;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.Common;
using Briteza.DataStructures;
using CompositionObject = Microsoft.UI.Composition.CompositionObject;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using Color = Windows.UI.Color;
using Visual = Microsoft.UI.Composition.Visual;
using Compositor = Microsoft.UI.Composition.Compositor;
using CompositionBrush = Microsoft.UI.Composition.CompositionBrush;
using WColor = Microsoft.UI.Colors;
using WStretch = Microsoft.UI.Xaml.Media.Stretch;
using BritezaColor = Snap.Core.Common.BritezaColor;
using BritezaColors = Snap.Core.Common.BritezaColors;

namespace Snap.Windows.WinUI.Common.Common;

public static class CompositionHelpers
{
    private static readonly TimeSpan ScaleAnimationDuration = TimeSpan.FromMilliseconds(600);

    private static readonly TimeSpan OpacityAnimationDuration =
        TimeSpan.FromMilliseconds(350);

    /// <summary>
    /// The stroke is 10% of the smaller side, so 200x100 gives 10; AnimateSearchVisual repeats this
    /// formula inline on the visual's current frame.
    /// </summary>
    public static float ComputeSearchVisualStroke(BritezaSize size)
    {
        return Math.Min(size.Width, size.Height) * 0.1f;
    }


    public static ICompositionVisual CreateSearchVisual(ICompositionFactory composition, ContainerVisual parent, 
        BritezaSize size, BritezaColor innerBorderColor,  BritezaColor outerBorderColor, float cornerRadius)
    {
        var stroke = ComputeSearchVisualStroke(size);
        // Insetting by half the stroke (5 for a stroke of 10) keeps the centered stroke within the
        // given size, and the radius grows by the same half stroke to follow the shifted edge.
        var rect = new Rect(0, 0, size.Width, size.Height).Inset(stroke * 0.5f);
        var radiusWithStroke = cornerRadius + stroke * 0.5f;
        var visual = new CompositionRoundRectTwoBorderVisual(composition, rect.ToBritezaRect(), radiusWithStroke,
            BritezaColors.Clear, outerBorderColor, innerBorderColor, stroke, 0.6f);
        ConfigureSearchVisual(composition, visual.Visual);
        parent.Children.InsertAtTop(visual.Visual);
        return visual;
    }

    public static void ConfigureSearchVisual(ICompositionFactory composition, Visual visual)
    {
        // Opacity is zeroed before the implicit animation is attached, so this first hide is
        // instant rather than a fade.
        visual.Opacity = 0;
        var opacity = composition.Compositor.CreateScalarKeyFrameAnimation();
        opacity.Target = "Opacity";
        // The only keyframe targets this.FinalValue, the value just assigned, so each later
        // Opacity write fades from the current value to the new one.
        opacity.InsertExpressionKeyFrame(1, "this.FinalValue");
        opacity.Duration = OpacityAnimationDuration;

        var batch = composition.Compositor.CreateImplicitAnimationCollection();
        batch["Opacity"] = opacity;
        visual.ImplicitAnimations = batch;
    }

    /// <summary>
    /// A null visual is ignored; the Opacity changes below fade only if ConfigureSearchVisual ran
    /// on this visual.
    /// </summary>
    public static void AnimateSearchVisual(Visual searchVisual, bool animate,
        Func<Vector3KeyFrameAnimation> customScaleAnimation = null)
    {
        if (searchVisual == null)
            return;
        if (animate)
        {
            searchVisual.Opacity = 1;
            Vector3KeyFrameAnimation animation;

            if (customScaleAnimation == null)
            {
                var britezaSize = searchVisual.GetFrame().Size;

                // For a 100x50 frame the stroke is 5 and extra is 10, so the target scale is
                // 110/100 = 1.1 by 60/50 = 1.2; a zero side keeps scale 1 instead of dividing by
                // zero.
                var searchVisualStroke = Math.Min(britezaSize.Width, britezaSize.Height) * 0.1f;
                var extra = searchVisualStroke * 2f;
                var anchorWidth = britezaSize.Width + extra;
                var anchorHeight = britezaSize.Height + extra;

                var scaleX = britezaSize.Width > 0 ? anchorWidth / britezaSize.Width : 1f;
                var scaleY = britezaSize.Height > 0 ? anchorHeight / britezaSize.Height : 1f;

                var compositor = searchVisual.Compositor;
                var scale = compositor.CreateVector3KeyFrameAnimation();
                // Only the end keyframe is given, so the pulse runs between the current Scale and
                // the target, reversing direction forever until the hide branch stops it.
                scale.IterationBehavior = AnimationIterationBehavior.Forever;
                scale.Direction = AnimationDirection.AlternateReverse;
                scale.Duration = ScaleAnimationDuration;
                scale.InsertKeyFrame(1, new Vector3(scaleX, scaleY, 0), compositor.CreateLinearEasingFunction());
                animation = scale;
            }
            else
            {
                // A custom factory replaces the computed pulse entirely and is called on every
                // show.
                animation = customScaleAnimation();
            }

            searchVisual.StartAnimation("Scale", animation);
        }
        else
        {
            searchVisual.StopAnimation("Scale");
            searchVisual.Opacity = 0;
        }
    }

    public static WStretch ToWStretch(this CompositionStretch stretch)
    {
        // Values without a listed counterpart map to None; for the four listed values the two
        // conversions are inverses.
        return stretch switch
        {
            CompositionStretch.None => WStretch.None,
            CompositionStretch.Fill => WStretch.Fill,
            CompositionStretch.Uniform => WStretch.Uniform,
            CompositionStretch.UniformToFill => WStretch.UniformToFill,
            _ => WStretch.None
        };
    }

    public static CompositionStretch ToCStretch(this WStretch stretch)
    {
        return stretch switch
        {
            WStretch.None => CompositionStretch.None,
            WStretch.Fill => CompositionStretch.Fill,
            WStretch.Uniform => CompositionStretch.Uniform,
            WStretch.UniformToFill => CompositionStretch.UniformToFill,
            _ => CompositionStretch.None
        };
    }

    /// <summary>
    /// The sprite is not added to container, which only supplies its size, so the caller must
    /// insert the returned visual.
    /// </summary>
    public static Visual CreateInvertVisual(ICompositionFactory composition, Visual container,
        CompositionGeometry mask)
    {
        var invertVisual = composition.Compositor.CreateSpriteVisual();
        // The expression keeps the sprite's Size equal to the container's Size as it resizes,
        // rather than copying it once.
        var boundsAnimation = composition.Compositor.CreateExpressionAnimation("root.Size");
        boundsAnimation.SetReferenceParameter("root", container);
        invertVisual.StartAnimation("Size", boundsAnimation);

        if (mask != null)
            invertVisual.Clip = composition.Compositor.CreateGeometricClip(mask);
        var invertEffect = composition.InvertEffectFactory.CreateBrush();
        // The backdrop brush feeds the effect's "source" parameter with the content rendered
        // behind the sprite.
        invertEffect.SetSourceParameter("source", composition.Compositor.CreateBackdropBrush());
        invertVisual.Brush = invertEffect;
        return invertVisual;
    }
}
