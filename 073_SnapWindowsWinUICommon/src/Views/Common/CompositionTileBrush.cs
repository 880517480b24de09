/*
 * Paints a two-colour checkerboard as a XAML brush by drawing one 2x2-cell tile onto a composition
 * drawing surface and repeating it with a BorderEffect that wraps in both directions. OnConnected
 * builds the effect brush once, using the compositor obtained from FrameworkElementHost, and plugs
 * the tile into its "source" parameter. Each dependency property change redraws the tile and swaps
 * it into the existing effect brush. OnDisconnected disposes the brush, so the next connection
 * builds it again.
 */
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed class CompositionTileBrush : XamlCompositionBrushBase
{
    public CompositionTileBrush()
    {
    }

    public global::Windows.UI.Color Color1
    {
        get => (global::Windows.UI.Color) GetValue(Color1Property);
        set => SetValue(Color1Property, value);
    }

    public global::Windows.UI.Color Color2
    {
        get => (global::Windows.UI.Color) GetValue(Color2Property);
        set => SetValue(Color2Property, value);
    }

    /// <summary>
    /// All four properties share one change handler, so changing a colour, the tile size or the
    /// host redraws the tile; Color1 defaults to transparent and Color2 to opaque RGB 204,204,204.
    /// </summary>
    public static DependencyProperty Color1Property =
        DependencyProperty.Register(
            nameof(Color1),
            typeof(global::Windows.UI.Color),
            typeof(CompositionTileBrush),
            new PropertyMetadata(Colors.Transparent, OnCompositionTileBrushPropertyChanged));

    public static DependencyProperty Color2Property =
        DependencyProperty.Register(
            nameof(Color2),
            typeof(global::Windows.UI.Color),
            typeof(CompositionTileBrush),
            new PropertyMetadata(global::Windows.UI.Color.FromArgb(255, 204, 204, 204), OnCompositionTileBrushPropertyChanged));

    public double TileSize
    {
        get => (double) GetValue(TileSizeProperty);
        set => SetValue(TileSizeProperty, value);
    }
    
    public FrameworkElement FrameworkElementHost
    {
        get => (FrameworkElement) GetValue(FrameworkElementHostProperty);
        set => SetValue(FrameworkElementHostProperty, value);
    }

    /// <summary>
    /// Edge length of one checker cell; the drawn tile is twice this on each side.
    /// </summary>
    public static DependencyProperty TileSizeProperty =
        DependencyProperty.Register(
            nameof(TileSize),
            typeof(double),
            typeof(CompositionTileBrush),
            new PropertyMetadata(8d, OnCompositionTileBrushPropertyChanged));

    /// <summary>
    /// Supplies the composition objects used to build and redraw the brush; with no host the brush
    /// stays unbuilt.
    /// </summary>
    public static DependencyProperty FrameworkElementHostProperty =
        DependencyProperty.Register(
            nameof(FrameworkElementHost),
            typeof(FrameworkElement),
            typeof(CompositionTileBrush),
            new PropertyMetadata(null, OnCompositionTileBrushPropertyChanged));
    
    protected override void OnConnected()
    {
        base.OnConnected();
        
        // The brush is built only once per connection; OnDisconnected clears it so a reconnect
        // builds it again.
        if (CompositionBrush is null)
        {
            var effect = new BorderEffect
            {
                Source = new CompositionEffectSourceParameter("source"),
                ExtendX = CanvasEdgeBehavior.Wrap,
                ExtendY = CanvasEdgeBehavior.Wrap
            };
            // With no host, composition, factory and brush are all null and CompositionBrush stays
            // null until a later connection has a host.
            var composition = FrameworkElementHost?.GetComposition();
            var factory = composition?.Compositor.CreateEffectFactory(effect);
            var brush = factory?.CreateBrush();
            // The null-conditional call skips its argument too, so FactoryTileSurfaceBrush never
            // runs with a null composition.
            brush?.SetSourceParameter("source", FactoryTileSurfaceBrush(composition!));

            CompositionBrush = brush;
        }
    }
    
    protected override void OnDisconnected()
    {
        // The next OnConnected sees null and rebuilds, so the brush must be cleared here and not
        // only disposed.
        CompositionBrush?.Dispose();
        CompositionBrush = null;

        base.OnDisconnected();
    }
    
    private CompositionSurfaceBrush FactoryTileSurfaceBrush(ICompositionFactory composition)
    {
        // Example: TileSize 8 gives a 16x16 surface split into four 8x8 cells.
        var edge = TileSize;
        var edge2 = edge * 2;
        var drawable = composition.CreateDrawable(new global::Windows.Foundation.Size(edge2, edge2));

        drawable.Draw((surface, drawingLock) =>
        {
            // The drawing work is serialised on the lock object that Draw passes to the callback.
            lock (drawingLock)
            {
                using var session = composition.CreateDrawingSession(surface);
        
                session.Clear(Colors.Transparent);

                // Color1 fills the top-left and bottom-right cells and Color2 the other two, so
                // wrapping the tile yields an alternating checkerboard.
                session.FillRectangle(new global::Windows.Foundation.Rect(0, 0, edge, edge), Color1);
                session.FillRectangle(new global::Windows.Foundation.Rect(edge, 0, edge, edge), Color2);
                session.FillRectangle(new global::Windows.Foundation.Rect(0, edge, edge, edge), Color2);
                session.FillRectangle(new global::Windows.Foundation.Rect(edge, edge, edge, edge), Color1);
            }

            return Task.CompletedTask;
        });

        var brush = composition?.Compositor.CreateSurfaceBrush(drawable.Surface);
        
        // No stretch keeps the tile at its drawn pixel size; the BorderEffect's wrap then repeats
        // it.
        brush!.Stretch = CompositionStretch.None;
        
        return brush;
    }

    /// <summary>
    /// Only redraws the tile and replaces the "source" parameter; if the brush was never built or
    /// is not an effect brush, nothing changes.
    /// </summary>
    private static void OnCompositionTileBrushPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        var brush = dependencyObject as CompositionTileBrush;

        if (brush is not null)
        {
            var composition = brush.FrameworkElementHost?.GetComposition();
            if (composition is not null)
            {
                (brush.CompositionBrush as CompositionEffectBrush)?
                    .SetSourceParameter("source", brush.FactoryTileSurfaceBrush(composition));
            }
        }
    }
}
