using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using GraphicsDeviceLostHelper;
using Microsoft.Extensions.Logging;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.UI.Composition;
using Microsoft.Graphics.DirectX;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Imaging;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
/// An extensible WinUI-based composition window.
/// </summary>
/// <remarks>
/// When potentially rendering to multiple surfaces in a frame, rendering on all surfaces must occur on the same UI thread within the same DispatcherQueue iteration, 
/// otherwise crashing/hangs may occur involving <see cref="Microsoft.UI.Composition.CompositionBrush"/> lost devices.
/// </remarks>
public class CompositionWindow : Window, 
                                 ICompositionFactory,
                                 ICompositionOwner,
                                 CompositionWindow.ICompositionDrawableOwner
{
#region composition helper classes
    /// <summary>
    /// <see cref="CompositionFactory"/> for creation of
    /// <see cref="ICompositionRoundRectVisual"/>s and <see cref="ICompositionFolderVisual"/>s.
    /// </summary>
    private class CompositionShapeFactory : ICompositionShapeFactory 
    {
        private readonly FolderShapeCache _folderCache;
        private readonly ICompositionFactory _owner;
        private readonly RoundRectShapeCache _roundRectCache;

        public CompositionShapeFactory(ICompositionFactory owner)
        {
            _owner = owner;
            _roundRectCache = new RoundRectShapeCache(_owner);
            _folderCache = new FolderShapeCache(_owner);
        }

        public ICompositionShapeVisual CreateRoundRectVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor)
        {
            return CreateRoundRectVisual(frame, cornerRadius, backgroundColor, 0.0f, BritezaColors.Clear);
        }

        public ICompositionShapeVisual CreateRoundRectVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor,
                                                             float borderWidth, BritezaColor borderColor)
        {
            string key = ComputeKey(cornerRadius, backgroundColor, borderWidth, borderColor);
            // The factory delegate builds the origin shape for this key. The frame goes to Get
            // separately, so references of different sizes can share one source.
            return _roundRectCache.Get(frame, key, () => _roundRectCache.FactoryShape(_owner, frame, cornerRadius, backgroundColor, borderWidth, borderColor));
        }

        public ICompositionShapeVisual CreateFolderVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor)
        {
            return CreateFolderVisual(frame, cornerRadius, backgroundColor, 0.0f, BritezaColors.Clear);
        }

        public ICompositionShapeVisual CreateFolderVisual(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
        {
            string key = ComputeKey(cornerRadius, backgroundColor, borderWidth, borderColor);
            return _folderCache.Get(frame, key, () => _folderCache.FactoryShape(_owner, frame, cornerRadius, backgroundColor, borderWidth, borderColor));
        }

        private string ComputeKey(float cornerRadius, BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
        {
            // A border with zero width, a null colour or zero alpha draws nothing. Such shapes
            // share the borderless key and cache entry. borderColor is null-checked before reading
            // A.
            if (borderWidth.IsZero() || borderColor == null || borderColor.A == 0)
            {
                // The frame is not part of the key, and the radius is rounded to one decimal. For
                // example, radius 4.04 with ARGB 0xFF336699 gives "C.4.0:F.FF336699", the same key
                // as radius 4.0.
                return $"C.{cornerRadius:0.0}:F.{backgroundColor.ARGB:X}";
            }

            return $"C.{cornerRadius:0.0}:F.{backgroundColor.ARGB:X}:S.{borderColor.ARGB:X}:T.{borderWidth}";
        }

        private interface IShapeCreator
        {
            ICompositionShapeVisual CreateShape(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor,
                                                float borderWidth, BritezaColor borderColor);
        }

        /// <summary>
        /// Each cache is its own IShapeCreator and passes itself to its references, so a reference
        /// always rebuilds with the same shape type as its cache.
        /// </summary>
        private abstract class ShapeCache : CompositionVisualCache<ICompositionShapeVisual,
                                                                   ShapeCache.ShapeSource,
                                                                   ShapeCache.ShapeReference>, IShapeCreator
        {
            private readonly ICompositionFactory _composition;

            protected ShapeCache(ICompositionFactory composition)
            {
                _composition = composition;
            }

            public ICompositionShapeVisual CreateShape(BritezaRect frame, float cornerRadius, BritezaColor backgroundColor,
                                                       float borderWidth, BritezaColor borderColor)
            {
                return FactoryShape(_composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor);
            }
            
            public abstract ICompositionShapeVisual FactoryShape(ICompositionFactory composition, BritezaRect frame, float cornerRadius,
                                                                 BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor);

            protected override ShapeSource CreateSource(string key, ICompositionShapeVisual origin)
            {
                return new ShapeSource(this, key, origin);
            }

            protected override ShapeReference CreateReference(BritezaRect frame, ShapeSource source)
            {
                return new ShapeReference(this, frame, source, this);
            }
                
            public class ShapeSource : BaseSourceVisual<ICompositionShapeVisual>, ICompositionShapeVisual
            {
                public ShapeSource(CompositionVisualCache owner, string key, ICompositionShapeVisual origin) : base(owner, key, origin)
                {}

                public BritezaRect ClientRect => Origin.ClientRect;

                public BritezaColor BackgroundColor
                {
                    get
                    {
                        return Origin.BackgroundColor;
                    }
                    set
                    {
                        // Colours are compared by ARGB only. Setting an equal colour does not
                        // invalidate, and invalidation only happens on a real change.
                        if (!BackgroundColor.SafeEqualityCheck(value, (c, v) => c.ARGB == v.ARGB))
                        {
                            Invalidate(() => Origin.BackgroundColor = value);
                        }
                    }
                }

                public BritezaColor BorderColor
                {
                    get
                    {
                        return Origin.BorderColor;
                    }
                    set
                    {
                        if (!BorderColor.SafeEqualityCheck(value, (c,v) => c.ARGB == v.ARGB))
                        {
                            Invalidate(() => Origin.BorderColor = value);
                        }
                    }
                }
                public float BorderWidth
                {
                    get
                    {
                        return Origin.BorderWidth;
                    }
                    set
                    {
                        // Widths that differ by no more than IsZero's tolerance count as unchanged
                        // and cause no invalidation.
                        if (!(BorderWidth - value).IsZero())
                        {
                            Invalidate(() => Origin.BorderWidth = value);
                        }
                    }
                }

                public float CornerRadius
                {
                    get
                    {
                        return Origin.CornerRadius;
                    }
                    set
                    {
                        if (!(CornerRadius - value).IsZero())
                        {
                            Invalidate(() => Origin.CornerRadius = value);
                        }
                    }
                }

                protected override void DoDispose()
                {}
            }

            public class ShapeReference : BaseReferenceVisual<ICompositionShapeVisual>, ICompositionShapeVisual
            {
                private readonly IShapeCreator _creator;
                
                public ShapeReference(CompositionVisualCache owner, BritezaRect frame, ShapeSource source, IShapeCreator creator) : base(owner, frame, source)
                {
                    _creator = creator;
                }

                public BritezaRect ClientRect => Instance.ClientRect;

                public BritezaColor BackgroundColor
                {
                    get
                    {
                        return Instance.BackgroundColor;
                    }
                    set
                    {
                        if (!BackgroundColor.SafeEqualityCheck(value, (c, v) => c.ARGB == v.ARGB))
                        {
                            Invalidate(() => Instance.BackgroundColor = value);
                        }
                    }
                }

                public BritezaColor BorderColor
                {
                    get
                    {
                        return Instance.BorderColor;
                    }
                    set
                    {
                        if (!BorderColor.SafeEqualityCheck(value, (c,v) => c.ARGB == v.ARGB))
                        {
                            Invalidate(() => Instance.BorderColor = value);
                        }
                    }
                }

                public float BorderWidth
                {
                    get
                    {
                        return Instance.BorderWidth;
                    }
                    set
                    {
                        if (!(BorderWidth - value).IsZero())
                        {
                            Invalidate(() => Instance.BorderWidth = value);
                        }
                    }
                }

                public float CornerRadius
                {
                    get
                    {
                        return Instance.CornerRadius;
                    }
                    set
                    {
                        if (!(CornerRadius - value).IsZero())
                        {
                            Invalidate(() => Instance.CornerRadius = value);
                        }
                    }
                }

                protected override ICompositionShapeVisual CreateInstance()
                {
                    return _creator.CreateShape(Frame, CornerRadius, BackgroundColor, BorderWidth, BorderColor);
                }

                protected override void DoDispose()
                {
                    //Nothing done here as each instance is added to Source.Links, so the owning query will dispose the references.
                }
            }
        }

        private class RoundRectShapeCache : ShapeCache
        {
            public RoundRectShapeCache(ICompositionFactory composition) : base(composition)
            {}

            public override ICompositionShapeVisual FactoryShape(ICompositionFactory composition, BritezaRect frame, float cornerRadius,
                                                                 BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
            {
                return new CompositionRoundRectVisual(composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor);
            }
        }
        
        private class FolderShapeCache : ShapeCache
        {
            public FolderShapeCache(ICompositionFactory composition) : base(composition)
            {}

            public override ICompositionShapeVisual FactoryShape(ICompositionFactory composition, BritezaRect frame, float cornerRadius,
                                                                 BritezaColor backgroundColor, float borderWidth, BritezaColor borderColor)
            {
                return new CompositionFolderVisual(composition, frame, cornerRadius, backgroundColor, borderWidth, borderColor);
            }
        }
    }

    /// <summary>
    /// Simple cache of <see cref="CanvasBitmap"/> instances.
    /// </summary>
    private class CanvasBitmapCache : IBitmapCache        
    {
        private const ulong MaxMemoryUsageInBytes = 1610612736; // 1.5GB     
        private const double MemoryLimitThreshold = 0.85;

        private readonly Dictionary<string, CanvasBitmap> _cache;
        private readonly ICompositionFactory _owner;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger("CanvasBitmapCache");
        private uint _maxH;
        private uint _maxW;

        public CanvasBitmapCache(ICompositionFactory owner)
        {
            _owner = owner;
            _cache = new Dictionary<string, CanvasBitmap>();
        }

        public void Dispose()
        {
            Clear();
        }

        public async Task<CanvasBitmap> Get(string key, Func<Task<CanvasBitmap>> createFunc)
        {
            // A hit returns the same instance to every caller for that key.
            if (_cache.TryGetValue(key, out CanvasBitmap bitmap))
            {
                return bitmap;
            }

            // Memory is checked only on a miss and before creating, so the new bitmap always
            // survives the clear it may cause.
            MaybeClear();

            bitmap = await createFunc();

            // A null result is not stored, so the next Get with the same key calls createFunc
            // again.
            if (bitmap is null) return null;

            _cache[key] = bitmap;
            return bitmap; 
        }

        private void Clear()
        {
            // Clearing disposes the bitmaps, so callers still holding one get a disposed object.
            foreach (CanvasBitmap bitmap in _cache.Values)
            {
                bitmap.Dispose();
            }
            _cache.Clear();
        }

        private void MaybeClear()
        {
            ulong usage =
                global::Windows.System.MemoryManager.GetProcessMemoryReport().PrivateWorkingSetUsage;
            // The smaller of the system's app limit and 1.5 GiB is used, so on machines with large
            // limits the cap still applies.
            ulong limit = Math.Min(global::Windows.System.MemoryManager.AppMemoryUsageLimit, MaxMemoryUsageInBytes);
            // A reported limit of 0 skips clearing, which also avoids dividing by zero below.
            if (limit <= 0)
            {
                return;
            }

            // Over the threshold the whole cache is dropped, not the oldest entries. With the 1.5
            // GiB cap as the limit, clearing starts above about 1,369,020,825 bytes of private
            // working set (85 %).
            if ((double) usage / (double) limit > MemoryLimitThreshold)
            {
                Clear();
            }
        }

        private void MaybeLogSize(CanvasBitmap bitmap)
        {
            BitmapSize size = bitmap.SizeInPixels;
            if (size.Width > _maxW || size.Height > _maxH)
            {
                _maxW = size.Width;
                _maxH = size.Height;
                _logger.LogTrace($"max bitmap size created: ({_maxW}, {_maxH})");
            }
        }
    }

    /// <summary>
    /// Implementation of <see cref="ICompositionDrawable"/> composition feature.
    /// </summary>
    private sealed class CompositionDrawable : ICompositionDrawable
    {
        private readonly ICompositionDrawableOwner _owner;
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<CompositionDrawable>>();
        private CompositionDrawingSurface _surface;
        
        public CompositionDrawable(ICompositionDrawableOwner owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public CompositionDrawingSurface Surface
        {
            get
            {
                if (_surface is null)
                {
                    // While the device is unavailable no surface is made and Surface returns null.
                    // The next read after recovery creates it.
                    if (_owner.IsDeviceAvailable())
                    {
                        lock (_owner.DeviceLock)
                        {
                            // Created at 0×0 under the device lock so it cannot race a device
                            // replacement. Callers size it later with Resize.
                            _surface =  _owner.DrawingDevice.CreateDrawingSurface2(new SizeInt32(0, 0),
                                DirectXPixelFormat.B8G8R8A8UIntNormalized,
                                DirectXAlphaMode.Premultiplied);
                        }
                    }
                }

                return _surface;
            }            
        }

        public async Task Draw(CompositionDrawableDrawDelegate renderer)
        {
            if (renderer is null)
            {
                return;
            }

            // Drawing is skipped silently while the device is lost. Surfaces are redrawn
            // afterwards through the CanvasDeviceReplaced render registrations.
            if (!_owner.IsDeviceAvailable())
            {
                return;
            }

            try
            {
                await renderer(Surface, _owner.DeviceLock);
            }
            catch (Exception e)
            {
                // Renderer failures are logged and swallowed, so awaiting Draw never throws for
                // them.
                _logger.LogError(e, "Draw failed");
            }
        }

        /// <summary>
        /// The finalizer path releases nothing. The surface is only disposed through Dispose().
        /// </summary>
        ~CompositionDrawable()
        {
            Dispose(false);
        }
        
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _surface?.Dispose();
                _surface = null;
            }
        }
    }
#endregion composition helper classes

    /// <summary>
    /// Interface to encapsulate CteateUriGraphicsDevice helper.
    /// </summary>
    /// <param name="device"></param>
    /// <param name="deviceLock"></param>
    private delegate Task ExecuteWithGraphicsDevice(CompositionGraphicsDevice device, object deviceLock);

    /// <summary>
    /// Owner of the graphics device used by <see cref="CompositionDrawable"/> instances.
    /// </summary>
    private interface ICompositionDrawableOwner
    {
        CompositionGraphicsDevice DrawingDevice { get; }

        object DeviceLock { get; }

        bool IsDeviceAvailable();
    }

    private const float ReferenceDpi = 96.0f;

    private static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(225);
    private static readonly TimeSpan FastAnimationDuration = TimeSpan.FromMilliseconds(125);
    private static readonly bool ForceSoftwareRenderer = false;
    
    private readonly object _deviceLock;
    private readonly DispatcherQueue _dispatcher;

    private CanvasBitmapCache _bitmapCache;
    private CanvasDevice _canvasDevice;
    private TypedEventHandler<UIElement, CharacterReceivedRoutedEventArgs> _characterReceivedEventHandler;
    private DeviceLostHelper _deviceLostHelper;
    private volatile bool _deviceReady;
    private ScalarKeyFrameAnimation _fadeInAnimation;
    private ScalarKeyFrameAnimation _fadeOutAnimation;
    private ScalarKeyFrameAnimation _fastFadeInAnimation;
    private CompositionGraphicsDevice _graphicsDevice;
    private ImplicitAnimationCollection _implicitOpacityAnimation;
    private CompositionEffectFactory _invertEffectFactory;
    private CompositionEffectFactory _invertEffectWithMaskFactory;
    private KeyEventHandler _keyDownEventHandler;
    private KeyEventHandler _keyUpEventHandler;
    private ILogger _logger;
    private PointerEventHandler _pointerPressedEventHandler;
    private Vector3KeyFrameAnimation _scaleAnimation;
    private CompositionShapeFactory _shapeFactory;

    /// <summary>
    /// Primary constructor.
    /// </summary>
    public CompositionWindow()
    {
        // The dispatcher of the creating thread is captured once. All device-replacement work is
        // marshalled back to it.
        _dispatcher = base.Compositor.DispatcherQueue;
        _deviceLock = new object();
    }

    /// <inheritdoc cref="Window.Content"/>
    /// <remarks>
    /// The Loaded/Unloaded events of the <see cref="Window.Content"/> are used to trigger off RasterizationScale changes.
    /// </remarks>
    public new UIElement Content
    {
        get
        {
            return base.Content;
        }
        set
        {
            UIElement oldUIElement = base.Content;
            UIElement newUIElement = value;

            if (oldUIElement is not null)
            {
                //Remove the old input handlers
                oldUIElement.RemoveHandler(UIElement.KeyDownEvent, _keyDownEventHandler);
                oldUIElement.RemoveHandler(UIElement.KeyUpEvent, _keyUpEventHandler);
                oldUIElement.RemoveHandler(UIElement.CharacterReceivedEvent, _characterReceivedEventHandler);
                oldUIElement.RemoveHandler(UIElement.PointerPressedEvent, _pointerPressedEventHandler);
            }

            if (oldUIElement is FrameworkElement oldElement)
            {
                oldElement.Loaded -= OnContentLoaded;
                oldElement.Unloaded -= OnContentUnloaded;
            }

            if (newUIElement is not null)
            {
                //Add the new handlers to start receiving events
                _keyDownEventHandler ??= OnKeyDown;
                // Each delegate is created once and kept, so RemoveHandler later gets the same
                // instance that was added. A new delegate each time would never be removed.
                _keyUpEventHandler ??= OnKeyUp;
                _characterReceivedEventHandler ??= OnCharacterReceived;
                _pointerPressedEventHandler ??= OnContentPointerPressed;

                // handledEventsToo is true so subclasses receive keys and characters even when
                // child controls already handled them.
                newUIElement.AddHandler(UIElement.KeyDownEvent, _keyDownEventHandler, true);
                newUIElement.AddHandler(UIElement.KeyUpEvent, _keyUpEventHandler, true);
                newUIElement.AddHandler(UIElement.CharacterReceivedEvent, _characterReceivedEventHandler, true);
                // Content must be a tab stop to take keyboard focus, or the key handlers would
                // never fire.
                newUIElement.IsTabStop = true;
                //https://github.com/microsoft/microsoft-ui-xaml/issues/2891
                //Using AddHandler with handledEventsToo: true argument doesn’t work correctly with PointerPressed event. 
                //If you want to handle PointerPressed event on First ListView(Name-OuterList) only and OuterList is
                //the ListView inside second ListView(Name-InnerList). If you handle PointerPressed event on OuterList, 
                //it will also handle the same event on InnerList, which it shouldn’t
                //
                //This workaround is to ensure that the composition window handles the PointerPressed event so that the
                //window does not lose focus when the content is clicked.  This may be fixed in WinUI 2.5. 
                newUIElement.AddHandler(UIElement.PointerPressedEvent, _pointerPressedEventHandler, true);
            }

            if (newUIElement is FrameworkElement newElement)
            {
                newElement.Loaded += OnContentLoaded;
                newElement.Unloaded += OnContentUnloaded;
            }

            // Handlers are moved before base.Content changes, so the outgoing element never keeps
            // this window's handlers.
            base.Content = value;
        }
    }

#region ICompositionCanvasDrawableOwner stuff
    bool ICompositionDrawableOwner.IsDeviceAvailable()
    {
        return IsCanvasDeviceAvailable();
    }
#endregion ICompositionCanvasDrawableOwner stuff

    /// <summary>
    /// The explicit interface gives drawables the device and lock without exposing them publicly.
    /// </summary>
    CompositionGraphicsDevice ICompositionDrawableOwner.DrawingDevice => _graphicsDevice;
    object ICompositionDrawableOwner.DeviceLock => _deviceLock;

    /// <inheritdoc cref="ICompositionFactory.RasterizationScaleChanged()"/>
    public event EventHandler RasterizationScaleChanged;

    public event CompositionCanvasDeviceReplacedDelegate CanvasDeviceReplaced;

    Compositor ICompositionFactory.Compositor => base.Compositor;

    /// <inheritdoc cref="ICompositionFactory.CanvasDevice"/>
    public CanvasDevice CanvasDevice => CanvasComposition.GetCanvasDevice(_graphicsDevice);

    /// <inheritdoc cref="ICompositionFactory.FadeInAnimation"/>
    public CompositionAnimation FadeInAnimation
    {
        get
        {
            // Animations and effect factories are built once and the same instance goes to every
            // caller, so changing one changes it for all users.
            if (_fadeInAnimation is not null)
            {
                return _fadeInAnimation;
            }

            _fadeInAnimation = base.Compositor.CreateScalarKeyFrameAnimation();
            _fadeInAnimation.InsertKeyFrame(0.0f, 0.0f);
            _fadeInAnimation.InsertKeyFrame(1.0f, 1.0f, base.Compositor.CreateLinearEasingFunction());
            _fadeInAnimation.Duration = AnimationDuration;

            return _fadeInAnimation;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.FastFadeInAnimation"/>
    public CompositionAnimation FastFadeInAnimation
    {
        get
        {
            if (_fastFadeInAnimation is not null)
            {
                return _fastFadeInAnimation;
            }

            _fastFadeInAnimation = base.Compositor.CreateScalarKeyFrameAnimation();
            _fastFadeInAnimation.InsertKeyFrame(0.0f, 0.0f);
            _fastFadeInAnimation.InsertKeyFrame(1.0f, 1.0f, base.Compositor.CreateLinearEasingFunction());
            _fastFadeInAnimation.Duration = FastAnimationDuration;

            return _fastFadeInAnimation;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.FadeOutAnimation"/>
    public CompositionAnimation FadeOutAnimation
    {
        get
        {
            if (_fadeOutAnimation is not null)
            {
                return _fadeOutAnimation;
            }
            
            _fadeOutAnimation = base.Compositor.CreateScalarKeyFrameAnimation();
            // Starting from the current value means a fade-out begun at partial opacity does not
            // jump to 1 first.
            _fadeOutAnimation.InsertExpressionKeyFrame(0.0f, "this.StartingValue");
            _fadeOutAnimation.InsertKeyFrame(1.0f, 0.0f, base.Compositor.CreateLinearEasingFunction());
            _fadeOutAnimation.Duration = AnimationDuration;
            
            return _fadeOutAnimation;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.ScaleUpAnimation"/>
    public CompositionAnimation ScaleUpAnimation
    {
        get
        {
            if (_scaleAnimation is not null)
            {
                return _scaleAnimation;
            }

            _scaleAnimation = base.Compositor.CreateVector3KeyFrameAnimation();
            _scaleAnimation.InsertKeyFrame(0.0f, new Vector3(0.0f, 0.0f, 0.0f));
            _scaleAnimation.InsertKeyFrame(1.0f, new Vector3(1.0f, 1.0f, 0.0f), base.Compositor.CreateLinearEasingFunction());
            _scaleAnimation.Duration= FastAnimationDuration;

            return _scaleAnimation;
        }
    }
    
    /// <inheritdoc cref="ICompositionFactory.ImplicitOpacityAnimation"/>
    public ImplicitAnimationCollection ImplicitOpacityAnimation
    {
        get
        {
            if (_implicitOpacityAnimation is not null)
            {
                return _implicitOpacityAnimation;
            }

            ScalarKeyFrameAnimation offsetAnimation = base.Compositor.CreateScalarKeyFrameAnimation();
            offsetAnimation.Target = "Opacity";
            offsetAnimation.InsertExpressionKeyFrame(1.0f, "this.FinalValue");
            offsetAnimation.Duration = FastAnimationDuration;

            _implicitOpacityAnimation = base.Compositor.CreateImplicitAnimationCollection();
            _implicitOpacityAnimation["Opacity"] = offsetAnimation;

            return _implicitOpacityAnimation;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.InvertEffectFactory"/>
    public CompositionEffectFactory InvertEffectFactory
    {
        get
        {
            if (_invertEffectFactory is not null)
            {
                return _invertEffectFactory;
            }
            
            // Callers must bind the effect input under the name "source".
            var invertEffect = new InvertEffect
            {
                Name         = "Invert",
                CacheOutput  = true,
                Source       = new CompositionEffectSourceParameter("source")
            };

            _invertEffectFactory = base.Compositor.CreateEffectFactory(invertEffect);

            return _invertEffectFactory;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.InvertEffectWithMaskFactory"/>
    public CompositionEffectFactory InvertEffectWithMaskFactory
    {
        get
        {
            if (_invertEffectWithMaskFactory is not null)
            {
                return _invertEffectWithMaskFactory;
            }

            // DestinationIn keeps the inverted source only where the mask has alpha. Callers must
            // bind source parameters named "source" and "mask".
            var compositeEffect = new CompositeEffect
                                  {
                                      Mode = CanvasComposite.DestinationIn,
                                      Sources =
                                      {
                                          new InvertEffect
                                          {
                                              Name         = "Invert",
                                              CacheOutput  = true,
                                              Source       = new CompositionEffectSourceParameter("source")
                                          },
                                          new CompositionEffectSourceParameter("mask")
                                      }
                                  };

            _invertEffectWithMaskFactory = base.Compositor.CreateEffectFactory(compositeEffect);

            return _invertEffectWithMaskFactory;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.ShapeFactory"/>
    public ICompositionShapeFactory ShapeFactory
    {
        get
        {
            if (_shapeFactory is not null)
            {
                return _shapeFactory;
            }

            _shapeFactory = new CompositionShapeFactory(this);

            return _shapeFactory;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.BitmapCache"/>
    public IBitmapCache BitmapCache
    {
        get
        {
            if (_bitmapCache is not null)
            {
                return _bitmapCache;
            }

            _bitmapCache = new CanvasBitmapCache(this);

            return _bitmapCache;
        }
    }

    /// <inheritdoc cref="ICompositionFactory.RasterizationScale"/>
    public double RasterizationScale { get; private set; }

    /// <inheritdoc cref="ICompositionFactory.Dpi"/>
    public float Dpi { get; private set; }

    /// <inheritdoc cref="ICompositionFactory.IsCanvasDeviceAvailable"/>
    public bool IsCanvasDeviceAvailable()
    {
        return !IsDeviceLost();
    }

    /// <inheritdoc cref="ICompositionFactory.CreateDrawable()"/>
    public ICompositionDrawable CreateDrawable()
    {
        return CreateDrawable(Size.Empty);
    }

    /// <inheritdoc cref="ICompositionFactory.CreateDrawable(Size size)"/>
    public ICompositionDrawable CreateDrawable(Size size)
    {
        ICompositionDrawable drawable = new CompositionDrawable(this);

        // Size.Empty leaves the surface at 0×0, and the caller must resize it before drawing.
        if (size != Size.Empty)
        {
            int w = Snap.Windows.WinUI.Common.Common.Utils.DipToPixel(size.Width, RasterizationScale);
            int h = Snap.Windows.WinUI.Common.Common.Utils.DipToPixel(size.Height, RasterizationScale);

            // Pixel size comes from the current RasterizationScale, which is 0 until the content
            // has loaded.
            drawable.Surface?.Resize(new global::Windows.Graphics.SizeInt32(w, h));
        }

        return drawable;
    }

    /// <inheritdoc cref="ICompositionFactory.CreateDrawingSession(Microsoft.UI.Composition.CompositionDrawingSurface)"/>
    public CanvasDrawingSession CreateDrawingSession(CompositionDrawingSurface surface)
    {
        return CreateDrawingSession(surface, out double _, out double _);
    }

    /// <inheritdoc cref="ICompositionFactory.CreateDrawingSession(Microsoft.UI.Composition.CompositionDrawingSurface, out double, out double)"/>
    public CanvasDrawingSession CreateDrawingSession(CompositionDrawingSurface surface, out double dipW, out double dipH)
    {
        //
        // IMPORTANT - Do not cache the surface size for the life of the CreateDrawingSession() session!
        SizeInt32 size = surface.SizeInt32;
        // The size is read from the surface on every call because surfaces can be resized between
        // sessions.
        var       rect = new Rect(0, 0, size.Width, size.Height);

        // calculate dip equivalents of passed in pixel dimensions using 
        // the current rasterization scale.
        dipW = Snap.Windows.WinUI.Common.Common.Utils.PixelToDip(size.Width, RasterizationScale);
        dipH = Snap.Windows.WinUI.Common.Common.Utils.PixelToDip(size.Height, RasterizationScale);

        // Passing Dpi lets drawing in DIPs land on the surface's pixels at the current scale.
        CanvasDrawingSession session = CanvasComposition.CreateDrawingSession(surface, rect, Dpi);
        // Each session starts from transparent, so earlier content never shows through.
        session.Clear(Colors.Transparent);

        return session;
    }

    /// <inheritdoc cref="ICompositionFactory.Dispose"/>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

#region ICompositionFactoryOwner stuff
    /// <inheritdoc cref="ICompositionOwner.Composition"/>
    public ICompositionFactory Composition => this;
#endregion ICompositionOwner stuff
    
    /// <summary>
    /// Initializes the internal resources for this composition window.
    /// </summary>
    public virtual void Initialize()
    {
        _logger                                                =  CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger("CompositionWindow");
        lock (_deviceLock)
        {
            // _deviceReady is set last, inside the lock, after the graphics device exists. Before
            // Initialize, IsDeviceLost returns true without touching the null _canvasDevice.
            _canvasDevice         =  new CanvasDevice(ForceSoftwareRenderer);
            _canvasDevice.DeviceLost += OnCanvasDeviceLost;
            _deviceLostHelper     =  new DeviceLostHelper();
            _deviceLostHelper.DeviceLost += OnDeviceLostHelperDeviceLost;
            // The helper reports physical adapter loss, and the device's own DeviceLost reports
            // loss of this device. Both end in OnCanvasDeviceLost.
            _deviceLostHelper.WatchDevice(_canvasDevice);
            _graphicsDevice       =  CanvasComposition.CreateCompositionGraphicsDevice(base.Compositor, _canvasDevice);
            _graphicsDevice.RenderingDeviceReplaced += OnGraphicsDeviceRenderingDeviceReplaced;
            _deviceReady = true;
        }

    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _fadeInAnimation?.Dispose();
            _fadeInAnimation = null;
            _fastFadeInAnimation?.Dispose();
            _fastFadeInAnimation = null;
            _scaleAnimation?.Dispose();
            _scaleAnimation = null;
            _implicitOpacityAnimation?.Dispose();
            _implicitOpacityAnimation = null;
            _invertEffectFactory?.Dispose();
            _invertEffectFactory = null;
            _bitmapCache?.Dispose();
            _bitmapCache = null;

            // Handlers are detached before each device is disposed, so no replaced or lost
            // callback arrives during teardown.
            if (_graphicsDevice is not null)
            {
                _graphicsDevice.RenderingDeviceReplaced -= OnGraphicsDeviceRenderingDeviceReplaced;
                _graphicsDevice.Dispose();
                _graphicsDevice = null;
            }

            if (_canvasDevice is not null)
            {
                _canvasDevice.DeviceLost -= OnCanvasDeviceLost;
                _canvasDevice.Dispose();
                _canvasDevice = null;
            }
            
            // Content may already have been swapped, so only the handlers on the current content
            // are removed here.
            if (Content is not null)
            {
                //Remove the input handlers
                Content.RemoveHandler(UIElement.KeyDownEvent, _keyDownEventHandler);
                Content.RemoveHandler(UIElement.KeyUpEvent, _keyUpEventHandler);
                Content.RemoveHandler(UIElement.CharacterReceivedEvent, _characterReceivedEventHandler);
                Content.RemoveHandler(UIElement.PointerPressedEvent, _pointerPressedEventHandler);

                _keyDownEventHandler           = null;
                _keyUpEventHandler             = null;
                _characterReceivedEventHandler = null;
                _pointerPressedEventHandler    = null;

                if (Content is FrameworkElement element)
                {
                    element.Loaded -= OnContentLoaded;
                    element.Unloaded -= OnContentUnloaded;
                }
            }
        }
    }

    /// <summary>
    /// Virtual handler for KeyDown events for the subclass's <see cref="Window.Content"/>.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void OnKeyDown(object sender, KeyRoutedEventArgs args)
    {
    }

    /// <summary>
    /// Virtual handler for KeyUp events for the subclass's <see cref="Window.Content"/>.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void OnKeyUp(object sender, KeyRoutedEventArgs args)
    {
    }

    /// <summary>
    /// Virtual handler for CharacterReceived events for the subclass's <see cref="Window.Content"/>.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void OnCharacterReceived(UIElement sender, CharacterReceivedRoutedEventArgs args)
    {
    }

    private void OnContentLoaded(object sender, RoutedEventArgs e)
    {
        // This is the only suggested way to know the scale for the current monitor
        // according to http://microsoft.github.io/Win2D/html/Dpi.htm Section - Which
        // API should I use to determine the DPI?
        if (sender is UIElement element)
        {
            // Each Loaded subscribes and each Unloaded unsubscribes, so content that is unloaded
            // and loaded again keeps exactly one handler.
            element.XamlRoot.Changed     += OnXamlRootChanged;
            TryUpdateRasterizationScale(element.XamlRoot.RasterizationScale);
        }
    }

    private void OnContentUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is UIElement element)
        {
            element.XamlRoot.Changed     -= OnXamlRootChanged;
        }
    }

    private void OnXamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
    {
        // Updates are queued at low priority, and the scale is read from sender when the queued
        // item runs, not when the event fired.
        _dispatcher.TryEnqueue(DispatcherQueuePriority.Low, () => TryUpdateRasterizationScale(sender.RasterizationScale));
    }

    /// <summary>
    /// Handles the swallowing of pointer pressed events.
    /// </summary>
    private void OnContentPointerPressed(object sender, PointerRoutedEventArgs args)
    {
        // Marking the press handled keeps the click from moving focus away from the window
        // content.
        args.Handled = true;
    }

    private void TryUpdateRasterizationScale(double rasterizationScale)
    {
        //Unit test determined that .0001 was the lower bound sensing sensing that resizing the window generates
        //a RasterizationScaleChanged event. This check is due to the composition window being part of the current
        //working set with too much noise in the shortcircuit of setting RasterizationScaleChanged  

        if (Math.Abs(RasterizationScale - rasterizationScale) < .1)
        {
            // Changes smaller than 0.1 are ignored. Both properties start at 0, so the first value
            // of at least 0.1 from Loaded is always applied.
            return;
        }

        RasterizationScale = rasterizationScale;
        // Dpi follows the scale from the 96 reference, e.g. a scale of 1.5 gives 144. Both values
        // stay 0 until the content's first Loaded.
        Dpi = CompositionWindow.ReferenceDpi * (float)RasterizationScale;

        // The new scale is stored even while the device is lost, but no event fires. Surfaces are
        // redrawn through the device-replaced path instead, which reads the stored Dpi.
        if (IsDeviceLost())
        {
            return;
        }
        RasterizationScaleChanged?.Invoke(this, EventArgs.Empty);
    }
    
    private void OnGraphicsDeviceRenderingDeviceReplaced(CompositionGraphicsDevice sender, RenderingDeviceReplacedEventArgs args)
    {
        /*
         * The device loss code is entered if either virtual or physical device are lost
         * 
         * The loss of a virtual device results in the OnCanvasDeviceLost event being invoked
         * that subsequently re-initializes the CanvasDevice and then the CompositionGraphicsDevice
         * that notifes all images that their internal CompositionGraphicDevice member is now invalid.
         * 
         * The loss of the physical device results in the OnDeviceLostHelperDeviceLost event being
         * invoked.  This in turn invokes the loss of the virtual device that is the same as described
         * above.
         */
        _logger.LogDebug("Processing CanvasDeviceReplaced");
        
        // On the UI thread the replacement runs straight away, keeping all surface rendering
        // within one DispatcherQueue iteration as the class remarks require. Other threads marshal
        // to the dispatcher.
        if(_dispatcher.HasThreadAccess)
        {
            RaiseCanvasDeviceReplaced().FireAndForget(_logger);
            return;
        }
        // Errors from the replacement are only logged through FireAndForget. Nothing here retries
        // it.
        _dispatcher.RunTaskAsync(RaiseCanvasDeviceReplaced).FireAndForget(_logger);
            
    }

    private async Task RaiseCanvasDeviceReplaced()
    {
        //Drop all bitmaps as this baby can't be revived
        _bitmapCache?.Dispose();
        // Bitmaps made on the replaced device are disposed with the cache. Nulling the field makes
        // the BitmapCache getter build an empty cache on next use, so callers must not keep
        // bitmaps across a device replacement.
        _bitmapCache = null;

        //This is very unorthodox: each subscriber registers its renderers with the args before any rendering takes place.
        CompositionCanvasDeviceReplacedArgs args = new CompositionCanvasDeviceReplacedArgs();
        // Snapshot the invocation list and await each subscriber in turn, in subscription order.
        // If one throws, the later subscribers are skipped, _deviceReady stays false, and the
        // exception reaches FireAndForget.
        IReadOnlyList<CompositionCanvasDeviceReplacedDelegate> canvasDeviceReplacedDelegates = (CanvasDeviceReplaced?.GetInvocationList() ?? Array.Empty<Delegate>()).Cast<CompositionCanvasDeviceReplacedDelegate>().ToList();
        foreach (CompositionCanvasDeviceReplacedDelegate del in canvasDeviceReplacedDelegates)
        {
            await del(args);
        }

        // _deviceReady turns true only after every subscriber has registered its renderers and
        // before any renderer runs. Until then IsDeviceLost reports lost, so ordinary drawing
        // stays off the new device while the replacement is being wired up.
        _deviceReady = true;

        //Since all of the invocations will register their associated composition drawing surfaces with the args, invoke the event that will invoke the
        //renderers. 
        await args.RaiseRenderEvent();
    }

    private void OnCanvasDeviceLost(CanvasDevice sender, object args)
    {
        /*
         * When a virtual device is lost, a new CanvasDevice is constructed from the virutal adapter
         * and the new canvas device is supplied to the existing CompositionGraphicsDevice.  The effect
         * of this is that any invalid references to the CompositionGraphicsDevice (eg. like
         * the CanvasImageBrush.Image being set to an invalid CanvasBitmap) will result in the RenderReplaced
         * event on the CompostionGraphicDevice being raised to (I surmise) signal all dependants to
         * regenerate their internal references.
         */ 

        _logger.LogDebug("Processing CanvasDeviceLost");

        lock (_deviceLock)
        {
            if (_canvasDevice is not null)
            {
                _canvasDevice.DeviceLost -= OnCanvasDeviceLost;
                _canvasDevice.Dispose();
                _canvasDevice = null;
            }

            //Create a new device and apply it to the graphics device
            _canvasDevice = new CanvasDevice(ForceSoftwareRenderer);
            // Subscribe the new device so a further loss repeats this replacement. The old device
            // was unsubscribed before disposal, so its own DeviceLost can no longer re-enter.
            _canvasDevice.DeviceLost     += OnCanvasDeviceLost;
            
            // The helper must watch each new device, otherwise a later physical loss of the
            // replacement would go unreported.
            _deviceLostHelper.WatchDevice(_canvasDevice);
            
            if (_graphicsDevice is not null)
            {
                // Handing the new device to the existing graphics device leads to
                // RenderingDeviceReplaced. Surfaces made from _graphicsDevice stay valid objects
                // but must be redrawn.
                CanvasComposition.SetCanvasDevice(_graphicsDevice, _canvasDevice);
            }
        }
        
    }
    
    /// <summary>
    /// Internal handler for a _physical_ device loss for the shared CanvasDevice.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void OnDeviceLostHelperDeviceLost(DeviceLostHelper sender, DeviceLostEventArgs args)
    {
        _logger.LogError($"OnDeviceLostHelperDeviceLost --> reason = 0x{args.HReason:x} - [{TranslateDeviceLostErrorCode(args.HReason)}]");

        // Mark the device unusable at once, on whatever thread the helper raised this, so
        // IsDeviceLost answers true before the queued replacement runs.
        _deviceReady = false;

        // Raising DeviceLost through the dispatcher makes OnCanvasDeviceLost, and so the
        // replacement, run on the UI thread, the same thread that renders.
        _dispatcher.TryEnqueue(() => _canvasDevice.RaiseDeviceLost());
    }

    /// <summary>
    /// Returns true if the virtual device is lost, false otherwise.
    /// </summary>
    private bool IsDeviceLost()
    {
        /*
         * Because the CanvasDevice is potentially replaced outside of this threads execution queue, calling directly into
         * IsDeviceLost could potentially be in the middle of an internal CanvasDevice call to destroy one device only to
         * construct another.  The _deviceReady is used in a truly volatile fashion in that only the internal code that replaces
         * the device sets its value hold the _deviceLock.  This is the only time the _deviceReady is false and never held by the
         * _deviceLock.
         */
        
        if (!_deviceReady)
        {
            // A device replacement event is underway, so definitively state that we are currently not ready for business
            return true;
        }

        //Test again for false positives
        bool isLost = _canvasDevice.IsDeviceLost(unchecked((int)0x887A0006));
        // Once a loss is seen, _deviceReady is forced false. Later callers then short-circuit to
        // "lost" until RaiseCanvasDeviceReplaced finishes, so one loss cannot start a second
        // replacement.
        if (isLost)
        {
            _logger.LogInformation("lost device in IsDeviceLost");
            
            /* B) TASK 54060 - Rendering in Independent Access device fails causing a composition window loss of device
             * 
             * Many call paths can result in the entry into the IsDeviceLost that would create a second invocation of the
             * canvas device replaced as enumerated in task 54060.  Since the first replacement caller sets the _deviceReady back
             * to true, any additional call to IsDeviceLost following the first (prior to a device loss being raised and then
             * polled via IsDeviceLost will result in the device being considered available.
             */
            _deviceReady = false;
        }

        return isLost;
    }
    
    /// <summary>
    /// Trim the graphics device memory consumption for the shared CanvasDevice.
    /// </summary>
    private void TrimCanvasDevice()
    {
        if (_canvasDevice != null)
        {
            try
            {
                _canvasDevice.Trim();
            }
            catch (Exception e) when (_canvasDevice.IsDeviceLost(e.HResult))
            {
                _canvasDevice.RaiseDeviceLost();
            }
        }

    }

    /// <summary>
    /// Maps the <see cref="HRESULT"/>'s, if from the source, to their const interpretations. 
    /// </summary>
    /// <param name="hresult">HRESULT value to be mapped to a const.</param>
    /// <returns>Const, if found, defining the <see cref="HRESULT"/>, otherwise "unknown code".</returns>
    private static string TranslateDeviceLostErrorCode(int hresult)
    {
        uint code = unchecked((uint)hresult);
        
        // Offsets are measured from the first listed code, e.g. 0x887A0005 is offset 4,
        // "DXGI_ERROR_DEVICE_REMOVED". Codes below that base wrap to large offsets and fall
        // through to "unknown code".
        switch(unchecked(code - 0x887A0001))
        {
            case 0x0:
                return "DXGI_ERROR_INVALID_CALL";

            case 0x4:
                return "DXGI_ERROR_DEVICE_REMOVED";

            case 0x5:
                return "DXGI_ERROR_DEVICE_HUNG";

            case 0x6:
                return "DXGI_ERROR_DEVICE_RESET";
        }

        // This code's offset lies outside the switch, so it is checked separately.
        if (code == 0x887A0020)
        {
            return "DXGI_ERROR_DRIVER_INTERNAL_ERROR";
        }

        return "unknown code";
     }
    
    /// <summary>
    /// Enapsulates the arguments provided to the CanvasDeviceReplaced delegate invocations and provides the RaiseRenderEvent
    /// used to invoke the registered callbacks.
    /// </summary>
    private class CompositionCanvasDeviceReplacedArgs : ICompositionCanvasDeviceReplacedArgs
    {
        public event CompositionCanvasDeviceReplacedRenderDelegate Render;

        public async Task RaiseRenderEvent()
        {
            // Renderers run one after another in registration order, each awaited. A renderer that
            // throws stops the rest.
            IReadOnlyList<CompositionCanvasDeviceReplacedRenderDelegate> renderDelegates = (Render?.GetInvocationList() ?? Array.Empty<Delegate>()).Cast<CompositionCanvasDeviceReplacedRenderDelegate>().ToList();
            foreach (CompositionCanvasDeviceReplacedRenderDelegate del in renderDelegates)
            {
                await del();
            }
        }
    }
}
