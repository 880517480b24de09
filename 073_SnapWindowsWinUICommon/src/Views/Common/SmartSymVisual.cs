/*
 * Draws a label made of text and an optional image as a composition visual tree. Property setters
 * store new values and call Invalidate, which queues UpdateLayout on the scoped dispatcher.
 * SmartSymLayoutHelper is given this object as its delegate, so its measuring can call MeasureText
 * and MeasureImage. MeasureText leaves its final CanvasTextLayout in _textLayout, and
 * CreateTextPath turns that layout into the filled path of the text visual, so a path can only be
 * built after a measure pass. Alignment, spacing and the other layout settings are read straight
 * through from the injected properties object.
 */
using System;
using System.Linq;
using Snap.Core.Common;
using System.Numerics;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Snap.Core.Ioc;
using Snap.Windows.WinUI.Common.Common;
using Briteza.DataStructures;
using Windows.Graphics.Display;
using Windows.Graphics.Effects;
using Windows.UI;
using Microsoft.UI.Text;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    public class SmartSymVisual : ISmartSymLayoutDelegate, ISmartSymLayoutProperties, IDisposable
    {
        /// <summary>
        /// Lowest fraction of FontSize that autosizing aims for; with a size of 20 the loop shrinks
        /// toward 4.
        /// </summary>
        private static readonly float MinimumFontScaleFactor = 0.2f;
        /// <summary>
        /// Longest text that is measured and drawn; the Text property still keeps the full string.
        /// </summary>
        private static readonly int MaxLabelLength = 3000;
        private readonly ICompositionFactory _composition;
        /// <summary>
        /// Resolved from the container while the object is built, so the provider must be set up
        /// before any instance is created.
        /// </summary>
        private readonly IScopedDispatcher ScopedDispatcher = CoreIoc.Provider.Resolve<IScopedDispatcher>();
        private readonly SmartSymLayoutHelper _layoutHelper;
        private readonly ISmartSymLayoutProperties _properties;
        /// <summary>
        /// Holds _text cut to MaxLabelLength; all measuring and drawing use this value.
        /// </summary>
        private string _displayText;
        private float _fontSize;
        private BritezaFontStyle _fontStyle;
        private bool _grammarIsRightToLeft;
        private ImageVisual _imageVisual;
        private IDispatchAction _invalidator;
        private ContainerVisual _root;
        private string _text;
        private CanvasTextFormat _textFormat;
        /// <summary>
        /// Rebuilt on every MeasureText pass and read by CreateTextPath; it carries the last font
        /// size tried.
        /// </summary>
        private CanvasTextLayout _textLayout;
        private GeometricPathVisual _textVisual;

        public SmartSymVisual(ICompositionFactory composition, ISmartSymLayoutProperties properties)
        {
            _composition = composition ?? throw new ArgumentNullException(nameof(composition));
            _properties = properties ?? throw new ArgumentNullException(nameof(properties));
            _layoutHelper = new SmartSymLayoutHelper(this);
            _textFormat = new CanvasTextFormat();
            // Wraps at any character, so a long word breaks inside the constrained width instead
            // of running past it.
            _textFormat.WordWrapping = CanvasWordWrapping.Character;
            _textFormat.HorizontalAlignment = CanvasHorizontalAlignment.Left;
            _textFormat.VerticalAlignment = CanvasVerticalAlignment.Top;
            _root = _composition.Compositor.CreateContainerVisual();
            _textVisual = new GeometricPathVisual(_composition.Compositor, CreateTextPath);
            _imageVisual = new ImageVisual(_composition, UpdateLayout);
            // Each insert goes on top, so the text visual, added second, draws over the image.
            _root.Children.InsertAtTop(_imageVisual.Visual);
            _root.Children.InsertAtTop(_textVisual.Visual);
            _textVisual.Visual.IsPixelSnappingEnabled = true;
        }

        public Visual Visual => _root;

        public BritezaRect Frame
        {
            get { return _root.GetFrame(); }
            set
            {
                // Only a real change moves the root and queues a layout.
                if (!Frame.Equals(value))
                {
                    _root.SetFrame(value);
                    Invalidate();
                }
            }
        }

        public float FontSize
        {
            get { return _fontSize; }
            set
            {
                // A difference that IsZero treats as zero is ignored, so float noise does not
                // queue a relayout.
                if (!(_fontSize - value).IsZero())
                {
                    _fontSize = value;
                    Invalidate();
                }
            }
        }

        public BritezaFontStyle FontStyle
        {
            get { return _fontStyle; }
            set
            {
                if (_fontStyle != value)
                {
                    _fontStyle = value;
                    // Italic and bold go into the shared text format; underline is not a format
                    // setting and is applied to each layout in MeasureText.
                    _textFormat.FontStyle = _fontStyle.HasFlag(BritezaFontStyle.Italic)
                        ? global::Windows.UI.Text.FontStyle.Italic
                        : global::Windows.UI.Text.FontStyle.Normal;
                    _textFormat.FontWeight = _fontStyle.HasFlag(BritezaFontStyle.Bold) ? FontWeights.Bold : FontWeights.Normal;
                    Invalidate();
                }
            }
        }

        public string FontFamily
        {
            get { return _textFormat.FontFamily; }
            set
            {
                // Family names compare case-insensitively, so changing only the letter case keeps
                // the current layout.
                if (!FontFamily.SafeEqualityCheck(value, (f, s) => f.Equals(s, StringComparison.OrdinalIgnoreCase)))
                {
                    _textFormat.FontFamily = value;
                    Invalidate();
                }
            }
        }

        public BritezaColor TextColor
        {
            get
            {
                // Reads the fill back; anything that is not a plain color brush is reported as
                // Clear.
                var brush = _textVisual.Shape.FillBrush as CompositionColorBrush;
                var britezaColor = brush?.Color.ToBritezaColor();
                return britezaColor ?? BritezaColors.Clear;
            }
            // Only the fill brush changes and no layout is queued, because color does not affect
            // size.
            set { _textVisual.Shape.FillBrush = Visual.Compositor.CreateColorBrush(value.ToWColor()); }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (!_text.SafeEqualityCheck(value, (t, v) => t.Equals(v, StringComparison.CurrentCulture)))
                {
                    _text = value;
                    _displayText = _text;
                    // A 5000-character string is stored whole in _text, while _displayText keeps
                    // its first 3000 characters.
                    if (_displayText?.Length > MaxLabelLength)
                    {
                        _displayText = _displayText.Substring(0, MaxLabelLength);
                    }

                    Invalidate();
                }
            }
        }

        public IBritezaImage Image
        {
            get { return _imageVisual.Image; }
            // ImageVisual was handed UpdateLayout as its callback in the constructor.
            set { _imageVisual.Image = value; }
        }

        public bool GrammarIsRightToLeft
        {
            get { return _grammarIsRightToLeft; }
            set
            {
                if (_grammarIsRightToLeft != value)
                {
                    _grammarIsRightToLeft = value;
                    Invalidate();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The layout helper reads these settings through this object, and each one is passed
        /// straight through from the injected properties.
        /// </summary>
        BritezaHorizontalAlignment ISmartSymLayoutProperties.HorizontalAlignment => _properties.HorizontalAlignment;

        BritezaVerticalAlignment ISmartSymLayoutProperties.VerticalAlignment => _properties.VerticalAlignment;

        SmartSymLayout ISmartSymLayoutProperties.SmartSymLayout => _properties.SmartSymLayout;

        RelativeElementPlacement ISmartSymLayoutProperties.RelativeElementPlacement => _properties
            .RelativeElementPlacement;

        float ISmartSymLayoutProperties.Spacing => _properties.Spacing;

        float ISmartSymLayoutProperties.ImageRatio => _properties.ImageRatio;

        float ISmartSymLayoutProperties.ImagePadding => _properties.ImagePadding;

        bool ISmartSymLayoutProperties.HasText => _properties.HasText;

        bool ISmartSymLayoutProperties.HasImage => _properties.HasImage;

        /// <summary>
        ///     This method attempts to return the size of measured text using the
        ///     passed constraints.
        /// </summary>
        BritezaSize ISmartSymLayoutDelegate.MeasureText(BritezaSize constraint, out bool autosized)
        {
            // Builds a clipped layout at the given width and zero height, with the current
            // direction and underline state; callers dispose the previous layout first.
            CanvasTextLayout FactoryTextLayout(float width)
            {
                var layout = new CanvasTextLayout(_composition.CanvasDevice, _displayText, _textFormat, width,
                    0.0f) {Options = CanvasDrawTextOptions.Clip};
                layout.Direction = _grammarIsRightToLeft
                    ? CanvasTextDirection.RightToLeft
                    : CanvasTextDirection.LeftToRight;
                layout.SetUnderline(0, _displayText.Length, _fontStyle.HasFlag(BritezaFontStyle.Underline));
                return layout;
            }

            var fontSize = FontSize;
            // A zero or negative size is measured as 1, which also limits the shrink loop to a
            // single pass.
            fontSize = fontSize > 0 ? fontSize : 1;
            var minFontSize = fontSize * MinimumFontScaleFactor;
            var canAutosize = minFontSize < fontSize;
            float currentFontSize = fontSize;
            autosized = false;

            // check for bogus sizes or negative width which happen in some cases
            if (constraint.Width <= 0 || constraint.Height <= 0)
            {
                // A layout is still created so CreateTextPath has one to read; the width is
                // floored at 0, and the format keeps the last font size it was given.
                _textLayout?.Dispose();
                _textLayout = FactoryTextLayout(Math.Max(0f, constraint.Width));
                return new BritezaSize(0, 0);
            }

            // Shrinks one point per pass until the text fits or the minimum is passed. The last
            // step can go below the minimum but stays above 0: a size of 3 (minimum 0.6) tries 3, 2, 1.
            while (true)
            {
                var widthIsOverflow = false;
                _textFormat.FontSize = currentFontSize;

                _textLayout?.Dispose();
                _textLayout = FactoryTextLayout(constraint.Width);
                // Important to use LayoutBoundsIncludingTrailingWhitespace instead of LayoutBounds for determining string size
                // to be more similar to how GDI functions such as MeasureString compute string size
                // These two measures compute the final re-layout bounds size, not the size calculated during initial layout
                var measuredSize =
                    new BritezaSize((float) _textLayout.LayoutBoundsIncludingTrailingWhitespace.Width,
                        (float) _textLayout.LayoutBoundsIncludingTrailingWhitespace.Height);

                if (measuredSize.Width > constraint.Width)
                {
                    widthIsOverflow = true;
                }

                var boundingRectIsInsideShape = !widthIsOverflow && measuredSize.Height <= constraint.Height;

                // Shrinks only while the text does not fit and the size is above both the minimum
                // and 1; otherwise the current layout is kept.
                if (!boundingRectIsInsideShape && canAutosize && currentFontSize > minFontSize && currentFontSize > 1)
                {
                    currentFontSize--;
                    autosized = true;
                    continue;
                }

                BritezaSize result;
                if (boundingRectIsInsideShape)
                {
                    result = measuredSize;
                }
                else
                {
                    // Text that still does not fit is reported clamped to the constraint: a
                    // measured 120x30 in a 100x40 constraint gives 100x30.
                    result = new BritezaSize(Math.Min(measuredSize.Width, constraint.Width),
                        Math.Min(measuredSize.Height, constraint.Height));
                }

                return result;
            }
        }

        BritezaSize ISmartSymLayoutDelegate.MeasureImage(BritezaSize availableSize)
        {
            return _imageVisual.Measure(availableSize, availableSize);
        }

        void ISmartSymLayoutDelegate.AddRemoveChild(SmartSymChild child, bool add)
        {
        }

        void ISmartSymLayoutDelegate.PositionChild(SmartSymChild child, BritezaRect rect)
        {
        }

        public void Invalidate()
        {
            // The pending action is handed to Dispatch and the result is stored, so UpdateLayout
            // and Dispose can cancel whatever is queued.
            _invalidator = ScopedDispatcher.Dispatch(_invalidator, UpdateLayout);
        }

        private void UpdateLayout()
        {
            // if the composition device is not available yet, skip layout until the device
            // is available.
            // in doing so, the initial scroll offset will be maintained until layout is
            // performed properly against the initial constraints
            // failing to do so will cause the scrollview to have an inaccurate initial
            // state, such as thinking it's pre-scrolled when it's actually not, or
            // vice-versa
            if (!_composition.IsCanvasDeviceAvailable()) return;
            // Layout is running now, so any queued invalidation is dropped.
            _invalidator?.Cancel();
            _invalidator = null;

            var width = _root.Size.X;
            var height = _root.Size.Y;
            // A root with zero width or height has nothing to lay out; the next Frame change
            // queues another pass.
            if (width.IsZero() || height.IsZero()) return;

            // Decides which parts take part in this pass; these flags drive the visibility
            // settings below.
            _layoutHelper.EffectiveLayout(out var hasText, out var hasImage);

            // measure
            var availableSize = new BritezaSize(width, height);
            // Measuring may go through MeasureText, which replaces the _textLayout that
            // CreateTextPath reads further down.
            _layoutHelper.Measure(availableSize, out var textSize, out var imageSize);

            // arrange
            var rect = new BritezaRect(new BritezaPoint(0, 0), availableSize);
            _layoutHelper.Arrange(rect, textSize, imageSize, out _, out _, out var textRect, out var imageRect);

            // update
            _imageVisual.Visual.IsVisible = hasImage;
            _textVisual.Visual.IsVisible = hasText;
            if (hasImage) _imageVisual.Arrange(imageRect);
            if (hasText)
            {
                // When the frame is unchanged, the path is rebuilt here from the latest
                // _textLayout so that content changes still redraw.
                if (!_textVisual.Frame.Equals(textRect))
                {
                    _textVisual.Frame = textRect;
                }
                else
                {
                    _textVisual.Geometry.Path = CreateTextPath();
                }
            }
        }


        private CompositionPath CreateTextPath()
        {
            // The geometry is shifted left by LayoutBounds.X so the glyphs start at the visual's
            // left edge; with an X of 12, every point moves 12 units left.
            using (var textGeometry = CanvasGeometry.CreateText(_textLayout))
            {
                var translated = textGeometry.Transform(
                    Matrix3x2.CreateTranslation(new Vector2(-(float) _textLayout.LayoutBounds.X, 0)));
                // Grouped with Alternate fill, the even-odd rule, for the text outline.
                return new CompositionPath(CanvasGeometry.CreateGroup(_composition.CanvasDevice,
                    new CanvasGeometry[] {translated}, CanvasFilledRegionDetermination.Alternate));
            }
        }

        private void Dispose(bool disposing)
        {
            // clean up managed objects
            if (disposing)
            {
                // Cancels a queued UpdateLayout so it cannot run against disposed visuals.
                _invalidator?.Cancel();
                _invalidator = null;
                if (_root != null)
                {
                    // Children are detached before the root is disposed; the null checks let
                    // Dispose run more than once.
                    _root.Children.RemoveAll();
                    _root.Dispose();
                    _root = null;
                }

                _imageVisual?.Dispose();
                _imageVisual = null;

                _textVisual?.Dispose();
                _textVisual = null;
            }
        }
    }
}
