// Win2D stand-in (renderer not rebuilt): joins Win2D to WinUI composition. No composition graphics
// device can be made without the native renderer; drawing sessions on surfaces draw nothing.
using System;
using System.Runtime.CompilerServices;
using Microsoft.UI.Composition;
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.UI.Composition
{
    public static class CanvasComposition
    {
        private static readonly ConditionalWeakTable<CompositionGraphicsDevice, CanvasDevice> CanvasDevices = new ConditionalWeakTable<CompositionGraphicsDevice, CanvasDevice>();

        /// <summary>
        /// Throws: a composition graphics device needs the native Win2D renderer.
        /// </summary>
        public static CompositionGraphicsDevice CreateCompositionGraphicsDevice(Compositor compositor, CanvasDevice canvasDevice)
        {
            throw new PlatformNotSupportedException("The Win2D stand-in has no native renderer to make a composition graphics device with.");
        }

        public static CanvasDevice GetCanvasDevice(CompositionGraphicsDevice graphicsDevice)
        {
            return graphicsDevice != null && CanvasDevices.TryGetValue(graphicsDevice, out var canvasDevice) ? canvasDevice : null;
        }

        public static void SetCanvasDevice(CompositionGraphicsDevice graphicsDevice, CanvasDevice canvasDevice)
        {
            CanvasDevices.AddOrUpdate(graphicsDevice, canvasDevice);
        }

        public static CanvasDrawingSession CreateDrawingSession(CompositionDrawingSurface drawingSurface)
        {
            return new CanvasDrawingSession(CanvasDevice.GetSharedDevice());
        }

        public static CanvasDrawingSession CreateDrawingSession(CompositionDrawingSurface drawingSurface, Rect updateRect, float dpi)
        {
            return new CanvasDrawingSession(CanvasDevice.GetSharedDevice());
        }
    }
}
