/*
 * Wraps a composition ShapeVisual holding one sprite shape, drawn with a geometry the caller's
 * factory builds. Setting Frame to a different value first calls the OnFrameChanged hook and then
 * raises FrameChanged, so subclasses update before listeners run. GeometricPathVisual uses the
 * hook to replace its path with a fresh one from its path factory on every frame change. Disposal
 * releases the visual.
 */
using System;
using Microsoft.UI.Composition;
using Briteza.DataStructures;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

public class GeometricShapeVisual<TGeometry> : IDisposable
    where TGeometry : CompositionGeometry
{
    public GeometricShapeVisual(Compositor compositor, Func<Compositor, TGeometry> factory)
    {
        // The geometry has to exist before the sprite shape that draws it, and the shape shows
        // only once it is added to the visual.
        Visual = compositor.CreateShapeVisual();
        Geometry = factory(compositor);
        Shape = compositor.CreateSpriteShape(Geometry);
        Visual.Shapes.Add(Shape);
    }

    public ShapeVisual Visual { get; private set; }

    public CompositionSpriteShape Shape { get; }

    public TGeometry Geometry { get; }

    public BritezaRect Frame
    {
        get => Visual.GetFrame();
        set
        {
            // Setting an equal frame does nothing: no path rebuild and no event.
            if (!Visual.GetFrame().Equals(value))
            {
                Visual.SetFrame(value);
                OnFrameChanged();
                FrameChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public event EventHandler FrameChanged;

    protected virtual void OnFrameChanged()
    {
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Only the visual is disposed here; Shape and Geometry are not.
            Visual?.Dispose();
            Visual = null;
        }
    }
}



public class GeometricPathVisual : GeometricShapeVisual<CompositionPathGeometry>
{
    private readonly Func<CompositionPath> _pathFactory;

    public GeometricPathVisual(Compositor compositor, Func<CompositionPath> pathFactory)
        : base(compositor, (factory) => factory.CreatePathGeometry())
    {
        // No path is built at construction; Geometry.Path is first set when Frame changes to a
        // different value.
        _pathFactory = pathFactory ?? throw new ArgumentNullException(nameof(pathFactory));
    }

    protected override void OnFrameChanged()
    {
        base.OnFrameChanged();
        Geometry.Path = _pathFactory();
    }
}
