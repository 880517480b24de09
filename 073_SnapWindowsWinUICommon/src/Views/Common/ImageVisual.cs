/*
 * Renders an IBritezaImage into a composition visual tree by decoding its bytes as a metafile,
 * raster bitmap or SVG and drawing the result onto a drawable surface that a sprite displays.
 * ImageVisual owns the visuals and the current decoded image. Setting Image starts an asynchronous
 * load, and when the load finishes the caller's delegate is invoked so the caller can measure and
 * arrange again, which is the step that draws. SimpleImageVisual is such a caller and reapplies
 * its frame after each load. Each decoded format implements INativeImage and redraws itself at the
 * sprite's pixel size inside the drawable's lock; metafiles and SVGs keep a rasterized copy
 * between draws.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Composition;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.Utilities;
using Snap.Windows.WinUI.Common.Common;
using Svg.Skia;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.DirectX;
using Win2DMetafile;
using Utils = Snap.Windows.WinUI.Common.Common.Utils;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Wraps an ImageVisual and keeps it laid out within a frame, sizing the visual to the image as
    /// measured inside that frame whenever the frame is set or an image finishes loading.
    /// </summary>
    public sealed class SimpleImageVisual : ICompositionVisual, IDisposable
    {
        /// <summary>
        /// Set to null by Dispose, after which Image and Visual return null and setting Image does
        /// nothing.
        /// </summary>
        private ImageVisual _visual;

        /// <summary>
        /// Uses BritezaRect.Empty as the initial frame.
        /// </summary>
        public SimpleImageVisual(ICompositionFactory composition, IBritezaImage image)
            : this(composition, image, BritezaRect.Empty)
        {
        }

        public SimpleImageVisual(ICompositionFactory composition, IBritezaImage image, BritezaRect frame)
        {
            // The load started by assigning Image runs asynchronously; OnImageLoaded repeats the
            // layout once it finishes, so the frame set here is applied again with the decoded
            // image's size.
            _visual = new ImageVisual(composition, OnImageLoaded);
            _visual.Image = image;
            Frame = frame;
        }

        public IBritezaImage Image
        {
            get => _visual?.Image;
            set
            {
                if (_visual == null)
                {
                    return;
                }

                _visual.Image = value;
            }
        }

        public void Dispose()
        {
            _visual?.Dispose();
            _visual = null;
        }

        public Visual Visual => _visual?.Visual;

        /// <summary>
        /// The getter reads back the root visual's frame, which UpdateLayout sets to the measured
        /// size, so after layout it can be smaller than the rectangle last assigned; the setter
        /// measures and arranges immediately.
        /// </summary>
        public BritezaRect Frame
        {
            get => Visual.GetFrame();
            set => UpdateLayout(value);
        }

        /// <summary>
        /// Called by ImageVisual after a load completes or after a replaced device renders;
        /// rerunning layout at the current frame is what measures and draws the new image.
        /// </summary>
        private void OnImageLoaded()
        {
            UpdateLayout(Frame);
        }

        /// <summary>
        /// Uses the frame size as both available and desired size, then arranges at the frame's
        /// top-left with the measured size. Example: a 200x100 image in a 100x100 frame at (10,10)
        /// is arranged at (10,10,100,50); with no decoded image the desired size is used, giving
        /// (10,10,100,100).
        /// </summary>
        private void UpdateLayout(BritezaRect frame)
        {
            if (_visual != null)
            {
                var size = _visual.Measure(frame.Size, frame.Size);

                _visual.Arrange(new BritezaRect(frame.Left, frame.Top, size.Width, size.Height));
            }
        }
    }

    /// <summary>
    /// Owns a container visual holding one sprite, whose brush shows a drawable surface, plus the
    /// decoded form of the current image; layout and drawing happen in Arrange, while decoding
    /// happens asynchronously when Image changes.
    /// </summary>
    public class ImageVisual
    {
        /// <summary>
        /// TryLoadRaster swallows exceptions carrying this HResult so that SVG is tried next.
        /// </summary>
        private const int ComponentNotFoundHResult = unchecked((int)0x88982F50);

        private readonly ICompositionFactory _composition;
        /// <summary>
        /// Invoked when a load requested through Image finishes and after a replaced canvas device
        /// renders; the owner uses it to run layout again.
        /// </summary>
        private readonly Action _imageLoadedDelegate;
        private readonly ImageOnlyLayoutHelper _layoutHelper;

        private IBritezaImage _image;
        private CompositionSurfaceBrush _imageBrush;
        private ICompositionDrawable _imageDrawable;
        /// <summary>
        /// The decoded current image; null while a load runs, when nothing could be decoded, when
        /// Image is null, or after Dispose.
        /// </summary>
        private INativeImage _nativeImage;
        /// <summary>
        /// Null only after Dispose; LoadImage and OnCanvasDeviceReplaced check it to detect
        /// disposal.
        /// </summary>
        private ContainerVisual _root;
        private SpriteVisual _sprite;

        public ImageVisual(ICompositionFactory composition, Action imageLoadedDelegate)
        {
            _composition = composition ?? throw new ArgumentNullException(nameof(composition));
            _imageLoadedDelegate = imageLoadedDelegate ?? throw new ArgumentNullException(nameof(imageLoadedDelegate));

            _layoutHelper = new ImageOnlyLayoutHelper(this);

            _root = _composition.Compositor.CreateContainerVisual();
            _sprite = _composition.Compositor.CreateSpriteVisual();
            _imageBrush = _composition.Compositor.CreateSurfaceBrush();

            // The sprite shows the drawable's surface through this brush; Uniform stretch keeps
            // the aspect ratio if the surface and sprite sizes differ, and SnapToPixels aligns it
            // with device pixels.
            _sprite.Brush = _imageBrush;
            _root.Children.InsertAtTop(_sprite);

            _imageDrawable = _composition.CreateDrawable();

            // Both handlers are removed in Dispose; a device replacement reloads the image, and a
            // scale change redraws it at the new pixel size.
            _composition.CanvasDeviceReplaced += OnCanvasDeviceReplaced;
            _composition.RasterizationScaleChanged += OnRasterizationScaleChanged;

            _imageBrush.SnapToPixels = true;
            _imageBrush.Surface = _imageDrawable.Surface;
            _imageBrush.Stretch = CompositionStretch.Uniform;
            _imageBrush.BitmapInterpolationMode = CompositionBitmapInterpolationMode.Linear;

            _sprite.BorderMode = CompositionBorderMode.Hard;
        }

        public IBritezaImage Image
        {
            get => _image;
            set
            {
                // Reloads only when SafeEqualityCheck, comparing by Identifier, does not find the
                // new image equal to the current one, so reassigning an image with the same
                // Identifier keeps the decoded copy. The load is not awaited; completion is
                // reported through the loaded delegate.
                if (!_image.SafeEqualityCheck(value, (i, v) => i.Identifier == v.Identifier))
                {
                    _image = value;
                    LoadImage(true).FireAndForget();
                }
            }
        }

        public Visual Visual => _root;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Overloads without a desired size pass NaN for both dimensions, which Measure treats as
        /// no desired size, so without a decoded image they measure to zero.
        /// </summary>
        public BritezaSize Measure(BritezaSize availableSize)
        {
            return Measure(availableSize.ToWSize(), new Size(double.NaN, double.NaN)).ToBritezaSize();
        }

        public BritezaSize Measure(BritezaSize availableSize, BritezaSize desiredSize)
        {
            return Measure(availableSize.ToWSize(), desiredSize.ToWSize()).ToBritezaSize();
        }

        public Size Measure(Size availableSize)
        {
            return Measure(availableSize, new Size(double.NaN, double.NaN));
        }

        /// <summary>
        /// Fits the decoded image into availableSize with uniform scaling, or falls back to
        /// desiredSize when nothing is decoded, with NaN desired dimensions counting as zero; each
        /// dimension is finally clamped to availableSize.
        /// </summary>
        public Size Measure(Size availableSize, Size desiredSize)
        {
            const Stretch stretch = Stretch.Uniform;
            var measuredSize = new Size(0f, 0f);

            if (_nativeImage != null)
            {
                Size scaleFactor = new Size(1f, 1f);
                Size imageSize = _nativeImage.Size;

                if (stretch != Stretch.None)
                {
                    // When at least one dimension is bounded, a per-axis ratio is computed; with
                    // both unbounded the factor stays 1 and the native size is used.
                    if (!double.IsInfinity(availableSize.Width) || !double.IsInfinity(availableSize.Height))
                    {
                        scaleFactor = new Size(availableSize.Width / imageSize.Width, availableSize.Height / imageSize.Height);

                        // An unbounded axis copies the bounded axis's ratio so the aspect ratio is
                        // kept: available (infinity, 50) for a 200x100 image gives ratios
                        // (infinity, 0.5), the width takes 0.5, and the result is 100x50.
                        if (double.IsInfinity(availableSize.Width))
                        {
                            scaleFactor.Width = scaleFactor.Height;
                        }
                        else if (double.IsInfinity(availableSize.Height))
                        {
                            scaleFactor.Height = scaleFactor.Width;
                        }
                        else
                        {
                            switch (stretch)
                            {
                                case Stretch.Fill:
                                    break;

                                // With both dimensions bounded, the fixed Uniform stretch takes
                                // the smaller ratio: 200x100 in 100x100 gives ratios 0.5 and 1, so
                                // 0.5 and a 100x50 result.
                                case Stretch.Uniform:
                                    scaleFactor.Width = scaleFactor.Height = Math.Min(scaleFactor.Width, scaleFactor.Height);
                                    break;

                                case Stretch.UniformToFill:
                                    scaleFactor.Width = scaleFactor.Height = Math.Max(scaleFactor.Width, scaleFactor.Height);
                                    break;
                            }
                        }
                    }
                }

                measuredSize.Width = imageSize.Width * scaleFactor.Width;
                measuredSize.Height = imageSize.Height * scaleFactor.Height;
            }
            else
            {
                if (!double.IsNaN(desiredSize.Width))
                {
                    measuredSize.Width = desiredSize.Width;
                }

                if (!double.IsNaN(desiredSize.Height))
                {
                    measuredSize.Height = desiredSize.Height;
                }
            }

            // Clamping keeps the result within the available space even when desiredSize is
            // larger.
            return new Size(
                Math.Min(availableSize.Width, measuredSize.Width),
                Math.Min(availableSize.Height, measuredSize.Height));
        }

        public void Arrange(Rect frame)
        {
            Arrange(frame.ToBritezaRect());
        }

        /// <summary>
        /// Apart from a rasterization scale change, this is the only path that lays out and draws
        /// the decoded image.
        /// </summary>
        public void Arrange(BritezaRect frame)
        {
            _root.SetFrame(frame);
            LayoutContents();
        }

        /// <summary>
        /// A root with zero width or height returns early, so nothing is measured or drawn until a
        /// non-empty Arrange.
        /// </summary>
        private void LayoutContents()
        {
            float width = _root.Size.X;
            float height = _root.Size.Y;
            if (width.IsZero() || height.IsZero())
            {
                return;
            }

            BritezaSize availableSize = new BritezaSize(width, height);
            // The helper's delegate declares an image without text, centered, with no spacing or
            // padding; the text size and the other arrange outputs are not used, only the image
            // frame.
            _layoutHelper.Measure(availableSize, out BritezaSize noCaptionTextSize, out BritezaSize noCaptionImageSize);

            BritezaRect symFrame = new BritezaRect(new BritezaPoint(0, 0), availableSize);

            _layoutHelper.Arrange(symFrame, noCaptionTextSize, noCaptionImageSize, out _, out _, out _, out BritezaRect imageFrame);

            // The sprite is hidden whenever no decoded image exists; otherwise the image redraws
            // itself at the sprite's size in DIPs, which each INativeImage converts to pixels.
            _sprite.SetFrame(imageFrame);
            _sprite.IsVisible = _nativeImage != null;

            if (_nativeImage != null)
            {
                _nativeImage.Draw(_composition, _imageDrawable, _sprite.Size.ToSize());
            }
        }

        private async Task LoadImage(bool notify)
        {
            // Clearing the decoded image first means Measure and layout see no image while the
            // load runs.
            _nativeImage?.Dispose();
            _nativeImage = null;

            // Captured so the check below can tell whether Image changed during the await.
            IBritezaImage requested = _image;
            INativeImage image = await CreateNativeImage();

            // A Dispose during decoding ends the load here.
            if (_root == null)
            {
                return;
            }

            // A newer image was requested while this one loaded, so this result is discarded.
            if (!ReferenceEquals(requested, _image))
            {
                image?.Dispose();
                return;
            }

            _nativeImage = image;

            // notify is false for the reload after a device replacement, where the Render callback
            // registered in OnCanvasDeviceReplaced invokes the delegate instead.
            if (notify)
            {
                _imageLoadedDelegate?.Invoke();
            }
        }

        /// <summary>
        /// Returns null for a null image or for bytes no loader accepts. Identifiers starting with
        /// "RESI:" first try the format their extension names; every image then tries EMF, raster
        /// bitmap and SVG in that order, so a RESI image whose extension-chosen load fails still
        /// gets the general attempts.
        /// </summary>
        private async Task<INativeImage> CreateNativeImage()
        {
            if (_image == null)
            {
                return null;
            }

            // A read-only stream over the image bytes is shared by all loaders; TryLoadEmf and
            // TryLoadSvg rewind it before reading and TryLoadRaster after a successful load.
            using (var memoryStream = new MemoryStream(_image.Data, 0, _image.Data.Length, false, true))
            {
                if (_image.Identifier.StartsWith("RESI:", StringComparison.OrdinalIgnoreCase))
                {
                    if (_image.Identifier.EndsWith(".emf", StringComparison.OrdinalIgnoreCase) && TryLoadEmf(_composition, memoryStream, out MetafileImage resourceMetafile))
                    {
                        return resourceMetafile;
                    }

                    if (_image.Identifier.EndsWith(".svg", StringComparison.OrdinalIgnoreCase) && TryLoadSvg(memoryStream, out SvgImage resourceSvg))
                    {
                        return resourceSvg;
                    }
                }

                if (TryLoadEmf(_composition, memoryStream, out MetafileImage metafile))
                {
                    return metafile;
                }

                (bool rasterLoaded, RasterImage raster) = await TryLoadRaster(_composition, memoryStream);
                if (rasterLoaded)
                {
                    return raster;
                }

                if (TryLoadSvg(memoryStream, out SvgImage svg))
                {
                    return svg;
                }

                return null;
            }
        }

        /// <summary>
        /// After a canvas device replacement, the image is decoded again on the new device without
        /// notification; the Render callback then invokes the loaded delegate if a decoded image
        /// exists, which triggers layout and drawing. The reload task is returned to the factory.
        /// </summary>
        private Task OnCanvasDeviceReplaced(ICompositionCanvasDeviceReplacedArgs args)
        {
            if (_root == null)
            {
                return Task.CompletedTask;
            }

            args.Render += () =>
            {
                if (_nativeImage != null)
                {
                    _imageLoadedDelegate?.Invoke();
                }

                return Task.CompletedTask;
            };

            return LoadImage(false);
        }

        /// <summary>
        /// Redraws at the current layout so the image is rasterized at the new pixel density; the
        /// layout size in DIPs is unchanged.
        /// </summary>
        private void OnRasterizationScaleChanged(object sender, EventArgs args)
        {
            LayoutContents();
        }

        /// <summary>
        /// Unsubscribes first so no device or scale event reaches a half-disposed instance, then
        /// releases the visuals, the decoded image and the drawable; _root becoming null marks the
        /// instance as disposed for pending loads.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _composition.CanvasDeviceReplaced -= OnCanvasDeviceReplaced;
                _composition.RasterizationScaleChanged -= OnRasterizationScaleChanged;

                if (_root != null)
                {
                    _root.Children.RemoveAll();
                    _root.Dispose();
                    _root = null;
                }

                _nativeImage?.Dispose();
                _nativeImage = null;

                _imageDrawable?.Dispose();
                _imageDrawable = null;

                if (_imageBrush != null)
                {
                    _imageBrush.Surface = null;
                    _imageBrush = null;
                }

                _sprite?.Dispose();
                _sprite = null;
            }
        }

        [SuppressMessage("Usage", "CA1031: Do not catch general exception types", Justification = "Parsing from a metafile can lead to unforeseen issues.")]
        private static bool TryLoadEmf(ICompositionFactory composition, MemoryStream memoryStream, out MetafileImage metafile)
        {
            // Rewinds because an earlier loader may have moved the stream position.
            memoryStream.Seek(0, SeekOrigin.Begin);

            // The metafile is loaded on the factory's canvas device, which is why a device
            // replacement triggers a reload.
            if (CanvasMetafile.TryLoad(composition.CanvasDevice, memoryStream.AsRandomAccessStream(), out CanvasMetafile native))
            {
                metafile = new MetafileImage(native);
                return true;
            }
            else
            {
                metafile = null;
                return false;
            }
        }

        [SuppressMessage("Usage", "CA1031: Do not catch general exception types", Justification = "Parsing from a metafile can lead to unforeseen issues.")]
        private static async Task<(bool, RasterImage)> TryLoadRaster(ICompositionFactory composition, MemoryStream memoryStream)
        {
            try
            {
                // An exception with ComponentNotFoundHResult yields (false, null) so SVG is tried
                // next; any other exception propagates out of CreateNativeImage and LoadImage.
                CanvasBitmap native = await CanvasBitmap.LoadAsync(composition.CanvasDevice, memoryStream.AsRandomAccessStream());
                memoryStream.Seek(0, SeekOrigin.Begin);

                if (native != null)
                {
                    return (true, new RasterImage(native));
                }
            }
            catch (Exception exception) when (exception.HResult == ComponentNotFoundHResult)
            {
            }

            return (false, null);
        }

        [SuppressMessage("Usage", "CA1031: Do not catch general exception types", Justification = "Parsing from a metafile can lead to unforeseen issues.")]
        private static bool TryLoadSvg(MemoryStream memoryStream, out SvgImage svg)
        {
            memoryStream.Seek(0, SeekOrigin.Begin);

            if (memoryStream.TryLoadSkSvg(out SKSvg native))
            {
                svg = new SvgImage(native);
                return true;
            }
            else
            {
                svg = null;
                return false;
            }
        }

        /// <summary>
        /// Adapts the shared SmartSymLayoutHelper to a lone image: the delegate declares an image
        /// without text, centered on both axes, with no spacing, ratio or padding, and measures the
        /// image through the owning ImageVisual.
        /// </summary>
        private class ImageOnlyLayoutHelper : SmartSymLayoutHelper
        {
            public ImageOnlyLayoutHelper(ImageVisual owner) : base(new ImageOnlyLayoutDelegate(owner))
            {
            }

            private class ImageOnlyLayoutDelegate : ISmartSymLayoutDelegate
            {
                public ImageOnlyLayoutDelegate(ImageVisual owner)
                {
                    Owner = owner;
                }

                public ImageVisual Owner { get; private set; }

                public BritezaHorizontalAlignment HorizontalAlignment => BritezaHorizontalAlignment.Center;

                public BritezaVerticalAlignment VerticalAlignment => BritezaVerticalAlignment.Center;

                public SmartSymLayout SmartSymLayout => SmartSymLayout.Caption;

                public bool HasText => false;

                public bool HasImage => true;

                public RelativeElementPlacement RelativeElementPlacement => RelativeElementPlacement.End;

                public float Spacing => 0f;

                public float ImageRatio => 0;

                public float ImagePadding => 0f;

                public BritezaSize MeasureImage(BritezaSize availableSize)
                {
                    // No desired size is passed, so an owner without a decoded image measures to
                    // zero here.
                    return Owner.Measure(availableSize.ToWSize()).ToBritezaSize();
                }

                /// <summary>
                /// No text is ever laid out, so text measures as empty and not autosized.
                /// </summary>
                public BritezaSize MeasureText(BritezaSize constraint, out bool autosized)
                {
                    autosized = default;
                    return new BritezaSize();
                }

                /// <summary>
                /// Child add/remove and placement are no-ops because LayoutContents positions the
                /// sprite from the returned image frame.
                /// </summary>
                public void AddRemoveChild(SmartSymChild child, bool add)
                {
                }

                public void PositionChild(SmartSymChild child, BritezaRect rect)
                {
                }
            }
        }

        /// <summary>
        /// Wraps a decoded bitmap and redraws it scaled onto the drawable's surface on every Draw
        /// call, without caching.
        /// </summary>
        private class RasterImage : INativeImage, IDisposable
        {
            private CanvasBitmap _source;

            public RasterImage(CanvasBitmap source)
            {
                _source = source;
            }

            public void Dispose()
            {
                _source?.Dispose();
                _source = null;
            }

            public Size Size => _source?.Size ?? Size.Empty;

            public void Draw(ICompositionFactory composition, ICompositionDrawable destination, Size targetSize)
            {
                // Runs under the drawable's lock; the target size in DIPs is converted to pixels
                // with the factory's current rasterization scale, and the surface is resized only
                // when its pixel size differs.
                destination.Draw((surface, drawingLock) =>
                {
                    lock (drawingLock)
                    {
                        var size = new SizeInt32
                        {
                            Width = Utils.DipToPixel(targetSize.Width, composition.RasterizationScale),
                            Height = Utils.DipToPixel(targetSize.Height, composition.RasterizationScale),
                        };

                        if (surface.SizeInt32.Width != size.Width || surface.SizeInt32.Height != size.Height)
                        {
                            surface.Resize(size);
                        }

                        if (_source != null)
                        {
                            using (CanvasDrawingSession session = CanvasComposition.CreateDrawingSession(surface))
                            {
                                session.Clear(Colors.Transparent);

                                // Draws the whole bitmap stretched into the full pixel rectangle;
                                // the aspect ratio comes from the sprite frame computed by
                                // Measure.
                                session.DrawImage(
                                    _source,
                                    new Rect(0f, 0f, size.Width, size.Height),
                                    _source.Bounds,
                                    1.0f,
                                    CanvasImageInterpolation.HighQualityCubic);
                            }
                        }
                    }

                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Wraps a loaded metafile and rasterizes it into a cached bitmap, rebuilt only when none
        /// exists or the surface's pixel size changes, which is then scaled onto the surface.
        /// </summary>
        private class MetafileImage : INativeImage, IDisposable
        {
            private CanvasBitmap _liveImage;
            private Size _size;
            private CanvasMetafile _source;

            public MetafileImage(CanvasMetafile source)
            {
                _source = source;
                // The native size is read once from the metafile bounds and is what Measure
                // scales.
                _size = new Size(_source.Bounds.Width, _source.Bounds.Height);
            }

            public void Dispose()
            {
                _liveImage?.Dispose();
                _liveImage = null;

                _source = null;
            }

            public Size Size => _size;

            public void Draw(ICompositionFactory composition, ICompositionDrawable destination, Size targetSize)
            {
                destination.Draw((surface, drawingLock) =>
                {
                    lock (drawingLock)
                    {
                        var size = new SizeInt32
                        {
                            Width = Utils.DipToPixel(targetSize.Width, composition.RasterizationScale),
                            Height = Utils.DipToPixel(targetSize.Height, composition.RasterizationScale),
                        };

                        // Rebuilding only on a size change means repeated draws at the same size,
                        // such as a scale event without a pixel change, reuse the cached raster.
                        if (_liveImage == null || surface.SizeInt32.Width != size.Width || surface.SizeInt32.Height != size.Height)
                        {
                            surface.Resize(size);

                            _liveImage?.Dispose();
                            _liveImage = null;

                            if (_source != null)
                            {
                                // When the rasterization scale is 100%, using a 200% scale for the metafile image will result
                                // in better perceived quality.
                                float rasterScale = (composition.RasterizationScale - 1d).IsZero() ? 2f : (float)composition.RasterizationScale;

                                // The texture is the pixel size multiplied again by rasterScale
                                // and reduced when drawn: a 40x20-pixel surface at scale 1 gets an
                                // 80x40 texture, and a 60x30 surface at scale 1.5 gets 90x45.
                                int textureWidth = (int)Math.Ceiling(size.Width * rasterScale);
                                int textureHeight = (int)Math.Ceiling(size.Height * rasterScale);
                                // At 96 DPI the texture dimensions are taken as pixels.
                                var target = new CanvasRenderTarget(
                                    composition.CanvasDevice,
                                    textureWidth,
                                    textureHeight,
                                    96f,
                                    DirectXPixelFormat.B8G8R8A8UIntNormalized,
                                    CanvasAlphaMode.Premultiplied);

                                using (CanvasDrawingSession session = target.CreateDrawingSession())
                                {
                                    session.Clear(Colors.Transparent);
                                    CanvasMetafileDrawingSession.DrawMetafile(session, _source, target.Bounds);
                                }

                                _liveImage = target;
                            }
                        }

                        if (_liveImage != null)
                        {
                            using (CanvasDrawingSession session = CanvasComposition.CreateDrawingSession(surface))
                            {
                                session.Clear(Colors.Transparent);

                                session.DrawImage(
                                    _liveImage,
                                    new Rect(0f, 0f, size.Width, size.Height),
                                    _liveImage.Bounds,
                                    1.0f,
                                    CanvasImageInterpolation.HighQualityCubic);
                            }
                        }
                    }

                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Wraps a parsed SVG and rasterizes it at exactly the surface's pixel size into a cached
        /// bitmap, rebuilt only when none exists or that size changes.
        /// </summary>
        private class SvgImage : INativeImage, IDisposable
        {
            private CanvasBitmap _liveImage;
            private Size _size;
            private SKSvg _source;

            public SvgImage(SKSvg source)
            {
                _source = source;
                // The native size comes from GetSkSvgNativeSize and stays fixed for Measure.
                BritezaSize nativeSize = _source.GetSkSvgNativeSize();
                _size = new Size(nativeSize.Width, nativeSize.Height);
            }

            public void Dispose()
            {
                _liveImage?.Dispose();
                _liveImage = null;

                _source?.Dispose();
                _source = null;
            }

            public Size Size => _size;

            public void Draw(ICompositionFactory composition, ICompositionDrawable destination, Size targetSize)
            {
                destination.Draw((surface, drawingLock) =>
                {
                    lock (drawingLock)
                    {
                        var size = new SizeInt32
                        {
                            Width = Utils.DipToPixel(targetSize.Width, composition.RasterizationScale),
                            Height = Utils.DipToPixel(targetSize.Height, composition.RasterizationScale),
                        };

                        if (_liveImage == null || surface.SizeInt32.Width != size.Width || surface.SizeInt32.Height != size.Height)
                        {
                            surface.Resize(size);

                            _liveImage?.Dispose();
                            _liveImage = null;

                            if (_source != null)
                            {
                                // The pixel buffer returned for the target size is read as
                                // premultiplied B8G8R8A8 data at size.Width by size.Height on the
                                // factory's canvas device.
                                byte[] pixelData = SkiaSharpExtensions.GetSkSvgPixelData(size.Width, size.Height, _source);
                                _liveImage = CanvasBitmap.CreateFromBytes(composition.CanvasDevice, pixelData, size.Width, size.Height, DirectXPixelFormat.B8G8R8A8UIntNormalized, 96f, CanvasAlphaMode.Premultiplied);
                            }
                        }

                        if (_liveImage != null)
                        {
                            using (CanvasDrawingSession session = CanvasComposition.CreateDrawingSession(surface))
                            {
                                session.Clear(Colors.Transparent);

                                session.DrawImage(
                                    _liveImage,
                                    new Rect(0f, 0f, size.Width, size.Height),
                                    _liveImage.Bounds,
                                    1.0f,
                                    CanvasImageInterpolation.HighQualityCubic);
                            }
                        }
                    }

                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Common shape of the decoded formats: Size is the native size Measure scales, and Draw
        /// paints into the destination at a target size in DIPs.
        /// </summary>
        public interface INativeImage : IDisposable
        {
            Size Size { get; }

            void Draw(ICompositionFactory composition, ICompositionDrawable destination, Size targetSize);
        }
    }
}
