/*
 * Contracts for composition drawing: a disposable factory exposes a compositor, a Win2D
 * CanvasDevice, shared fade, scale and implicit opacity animations, invert effect factories, a
 * shape factory and a bitmap cache, and it creates drawables and drawing sessions over
 * CompositionDrawingSurface objects. A drawable wraps one surface and fills it by running a
 * CompositionDrawableDrawDelegate. When the canvas device is replaced, CanvasDeviceReplaced
 * handlers receive an args object whose Render event they can subscribe to.
 */
using System.Threading.Tasks;
using Microsoft.UI.Composition;
using System;
using Microsoft.Graphics.Canvas;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public delegate Task CompositionCanvasDeviceReplacedDelegate(ICompositionCanvasDeviceReplacedArgs args);

    public delegate Task CompositionCanvasDeviceReplacedRenderDelegate();

    public interface ICompositionCanvasDeviceReplacedArgs
    {
        event CompositionCanvasDeviceReplacedRenderDelegate Render;
    }

    public interface ICompositionDrawable : IDisposable
    {
        CompositionDrawingSurface Surface { get; }

        Task Draw(CompositionDrawableDrawDelegate renderer);
    }

    public interface ICompositionFactory : IDisposable
    {
        Compositor Compositor { get; }

        CanvasDevice CanvasDevice { get; }

        CompositionAnimation FadeInAnimation { get; }

        CompositionAnimation FastFadeInAnimation { get; }

        CompositionAnimation FadeOutAnimation { get; }

        CompositionAnimation ScaleUpAnimation { get; }

        ImplicitAnimationCollection ImplicitOpacityAnimation { get; }

        CompositionEffectFactory InvertEffectFactory { get; }

        CompositionEffectFactory InvertEffectWithMaskFactory { get; }

        ICompositionShapeFactory ShapeFactory { get; }

        IBitmapCache BitmapCache { get; }

        double RasterizationScale { get; }

        float Dpi { get; }

        event EventHandler RasterizationScaleChanged;

        event CompositionCanvasDeviceReplacedDelegate CanvasDeviceReplaced;

        /// <summary>
        /// Lets callers check for a usable CanvasDevice before drawing, since the device can be
        /// replaced while the factory is alive.
        /// </summary>
        bool IsCanvasDeviceAvailable();

        ICompositionDrawable CreateDrawable();

        ICompositionDrawable CreateDrawable(global::Windows.Foundation.Size size);

        CanvasDrawingSession CreateDrawingSession(CompositionDrawingSurface surface);

        CanvasDrawingSession CreateDrawingSession(CompositionDrawingSurface surface, out double dipW, out double dipH);
    }
}
