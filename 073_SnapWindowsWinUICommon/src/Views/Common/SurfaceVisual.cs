/*
 * Shows custom-drawn content in a composition sprite visual, redrawing it through a
 * caller-supplied render delegate whenever the visual's size changes or a redraw is requested. The
 * constructor connects a drawable surface to a surface brush and the brush to a sprite. Setting
 * Frame moves the sprite, and a change in size schedules a render through the scoped dispatcher.
 * UpdateLayout can run a scheduled render at once instead of waiting. Render sizes the surface to
 * the frame in pixels before the delegate draws, and Dispose cancels any scheduled render.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Composition;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed class SurfaceVisual : IDisposable
{
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SurfaceVisual>>();
    private readonly ICompositionFactory _composition;
    private readonly IScopedDispatcher ScopedDispatcher = CoreIoc.Provider.Resolve<IScopedDispatcher>();
    private readonly SurfaceVisualRenderDelegate _renderer;
    private CompositionSurfaceBrush _brush;
    private ICompositionDrawable _drawable;
    private BritezaRect _frame;
    /// <summary>
    /// The pending render action returned by the dispatcher; null or already complete means nothing
    /// is scheduled.
    /// </summary>
    private IDispatchAction _invalidator;
    private SpriteVisual _sprite;

    public SurfaceVisual(ICompositionFactory composition, SurfaceVisualRenderDelegate renderer) : this(composition, BritezaRect.Empty, renderer)
    {

    } 

    public SurfaceVisual(ICompositionFactory composition, BritezaRect frame, SurfaceVisualRenderDelegate renderer)
    {
        _composition = composition;
        _renderer = renderer;
        _drawable = _composition.CreateDrawable();
        _brush = _composition.Compositor.CreateSurfaceBrush();
        _sprite = _composition.Compositor.CreateSpriteVisual();
        _brush.Stretch = CompositionStretch.Fill;
        _brush.Surface = _drawable.Surface;
        _sprite.Brush = _brush;
        // Assigned through the property last, so the sprite and brush already exist when SetFrame
        // and Invalidate run.
        Frame = frame;
    }

    public SpriteVisual Visual => _sprite;

    public BritezaRect Frame
    {
        get => _frame;
        set
        {
            if (_frame.Equals(value))
            {
                return;
            }
            // The old size is captured before _frame is overwritten, so the comparison below sees
            // both values.
            var oldSize = new BritezaSize(_frame.Width, _frame.Height);
            _frame = value;
            Visual.SetFrame(_frame);
            // A move alone only repositions the sprite: going from (0,0,100,50) to (10,10,100,50)
            // keeps size 100x50, so nothing is redrawn.
            if (!_frame.Size.Equals(oldSize))
            {
                Invalidate();
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    public void Invalidate()
    {
        // The previous action is passed back, and the returned one is kept so UpdateLayout and
        // Render can cancel it.
        _invalidator = ScopedDispatcher.Dispatch(_invalidator, () => Render().FireAndForget(_logger));
    }

    public void UpdateLayout()
    {
        // naive implementation that only synchronously renders the surface
        // if it is scheduled for rendering
        if (_invalidator is null || _invalidator.Complete) return;
        _invalidator?.Cancel();
        _invalidator = null;
        Render().FireAndForget(_logger);
    }

    private async Task Render()
    {
        // Clears the schedule first, so a render that runs early does not run a second time later
        // from the dispatcher.
        _invalidator?.Cancel();
        _invalidator = null;
        var dipW = _frame.Width;
        var dipH = _frame.Height;
        // A zero width or height returns without drawing, and the surface keeps its previous
        // content.
        if (dipW.IsZero() || dipH.IsZero())
        {
            return;
        }

        try
        {
            await _drawable.Draw((destination, drawingLock) =>
            {
                var pixelSize = new global::Windows.Graphics.SizeInt32
                {
                    // The surface is measured in physical pixels, so the frame's DIP size is
                    // scaled by the current rasterization scale.
                    Width = Snap.Windows.WinUI.Common.Common.Utils.DipToPixel(dipW, _composition.RasterizationScale),
                    Height = Snap.Windows.WinUI.Common.Common.Utils.DipToPixel(dipH, _composition.RasterizationScale)
                };
                // Resizing is done under the drawing lock that Draw supplies, and only when the
                // pixel size actually differs.
                lock (drawingLock)
                {
                    if (destination.SizeInt32.Width != pixelSize.Width || destination.SizeInt32.Height != pixelSize.Height)
                    {
                        destination.Resize(pixelSize);
                    }
                }
                return _renderer(_composition, destination, drawingLock);
            });
        }
        catch (Exception e)
        {
            // Render is fire-and-forget, so errors are logged here and not rethrown.
            _logger.LogError(e, "Render failed");
        }
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _drawable?.Dispose();
            _drawable = null;
            if (_brush is not null)
            {
                // The surface is detached from the brush before the brush reference is dropped.
                _brush.Surface = null;
                _brush = null;
            }
            _sprite?.Dispose();
            _sprite = null;
            _invalidator?.Cancel();
            _invalidator = null;
        }
    }
}
