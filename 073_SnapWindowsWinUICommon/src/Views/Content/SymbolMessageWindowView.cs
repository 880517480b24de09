/*
 * Lays out and draws message-window text with Win2D, where each symbol token that has an image is
 * replaced in the text layout by an inline object that draws the token's label together with its
 * bitmap. View-model bindings set the text, the token collection and the display options. The
 * token setter and the collection-change handler keep one SymbolTokenGlyph per token.
 * DoUpdateTextLayout rebuilds the format and layout, awaits each image glyph's own layout before
 * installing it, then applies styling, measures font height and widens whitespace. Hit testing,
 * caret regions, cluster-index conversion and scrolling combine positions from the outer layout
 * with the label layout inside each glyph.
 */
using MvvmCross.WeakSubscription;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using static Snap.Core.DataModel.Impl.MessageWindow;
using Snap.Core.LanguageModel;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.UI.Text;
using Snap.Windows.WinUI.Common.Views.Content;
using Snap.Windows.WinUI.Common.Formatting;

namespace Snap.Windows.WinUI.Common.Views.Content
{

    /// <summary>
    /// Message-window view whose symbol tokens render as label-plus-image glyphs inside one
    /// CanvasTextLayout. The text format's WordWrapping value decides whether TextOffset scrolls
    /// horizontally (NoWrap) or vertically.
    /// </summary>
    public class SymbolMessageWindowView : MessageWindowView
    {
        #region Static Members

        // This property defines the one way bindings from view model to view.  There must be a corresponding
        // property for each one of the observable properties that are managed by this view.
        private static readonly SimpleOneWayBindingDescription<SymbolMessageWindowView, MessageWindowViewModel> BindingDescription;

        #endregion

        #region Nested Types

        /// <summary>
        /// Inline object that fills a token's text range in the owner's layout. It owns a label
        /// layout and format and holds a cached bitmap, and it reports a size of the wider of label
        /// and image by their summed heights. UpdateLayout must run before Draw, HitTest,
        /// GetCaretPosition or ClusterMetrics are used, because those read the label layout.
        /// </summary>
        private class SymbolTokenGlyph
            : ICanvasTextInlineObject, IDisposable
        {
            /// <summary>
            /// The owner supplies the font, text direction, label placement, text color and canvas
            /// device used to build and draw the glyph.
            /// </summary>
            private readonly SymbolMessageWindowView _owner;

            /// <summary>
            /// The token supplies the image and the attribute ranges that are applied to the label.
            /// </summary>
            private readonly ISymbolToken _symbolToken;
            /// <summary>
            /// Row height passed in by UpdateLayout. The baseline and the requested bitmap height
            /// are both derived from it.
            /// </summary>
            private float _availableHeight;
            /// <summary>
            /// Stays null when the token has no image, when no height is left after the label, or
            /// when the cache returns null. Dispose only drops this reference and does not dispose
            /// the bitmap.
            /// </summary>
            private CanvasBitmap _bitmap;
            /// <summary>
            /// Size reported to the outer layout. It is reset to Size.Empty at the start of each
            /// rebuild and stays empty when there is no available height.
            /// </summary>
            private Size _glyphSize;
            /// <summary>
            /// Bitmap size after aspect scaling to the remaining height, or zero when there is no
            /// bitmap.
            /// </summary>
            private Size _imageSize;
            /// <summary>
            /// Label text, set in OnAddedSymbolTokens to the token text without its leading and
            /// trailing whitespace padding.
            /// </summary>
            private string _text;
            private CanvasTextFormat _textFormat;
            
            /// <summary>
            /// Null until CreateResources runs with a positive height, which is why Baseline and
            /// Draw check for it.
            /// </summary>
            private CanvasTextLayout _textLayout;

            public SymbolTokenGlyph(SymbolMessageWindowView owner, ISymbolToken symbolToken)
            {
                _owner = owner;
                _symbolToken = symbolToken;
            }

            /// <summary>
            /// Assigned by RenderTextVisual before each DrawTextLayout call, because the Draw
            /// callback receives only a text renderer and needs the real session to draw the
            /// bitmap.
            /// </summary>
            public CanvasDrawingSession DrawingSession { get; set; }

            /// <summary>
            /// The code-unit range this glyph covers in the owner's text, with padding whitespace
            /// excluded. It is used for SetInlineObject and to turn owner indices into label
            /// indices.
            /// </summary>
            public BritezaRange<int> TextRange { get; set; }
            /// <summary>
            /// The padding ranges in token-text coordinates: preRow starts at 0, and postRow ends
            /// at the token text's length. CreateResources uses them to shift and trim attribute
            /// ranges onto the label.
            /// </summary>
            public (BritezaRange<int> preRow, BritezaRange<int> postRow) WhitespaceRange { get; set; }
            public BritezaRange<int> HighlightRange { get; set; }
            public bool Highlighted => HighlightRange.Length > 0;

            /// <summary>
            /// Exposed so that ConvertToClusterIndex and ConvertFromClusterIndex can replace this
            /// object's single outer cluster with the label's clusters.
            /// </summary>
            public CanvasClusterMetrics[] ClusterMetrics => _textLayout.ClusterMetrics;

            #region ICanvasTextInlineObject Members

            /// <summary>
            /// The getter returns an empty string for null, so building the label layout never
            /// receives null text.
            /// </summary>
            public string Text
            {
                get => _text ?? "";
                set => _text = value;
            }

            public IBritezaImage Image => _symbolToken.Image;

            /// <summary>
            /// MayNotBreak on both sides stops the owner's layout from breaking a line immediately
            /// before or after the glyph.
            /// </summary>
            public CanvasLineBreakCondition BreakAfter => CanvasLineBreakCondition.MayNotBreak;

            public CanvasLineBreakCondition BreakBefore => CanvasLineBreakCondition.MayNotBreak;

            public bool SupportsSideways => false;

            /// <summary>
            /// The drawing bounds start at the glyph's origin and match the reported size.
            /// </summary>
            public Rect DrawBounds => new Rect(0, 0, _glyphSize.Width, _glyphSize.Height);

            public Size Size => _glyphSize;

            /// <summary>
            /// When the label is above the image, the baseline is the label's first-line baseline
            /// from the glyph top. When the label is below, the label's line height is subtracted
            /// from the available height and its baseline added. For example, available 40, line
            /// height 16 and baseline 12 give 36, which aligns the outer line's baseline with the
            /// label under an image area 24 high.
            /// </summary>
            public float Baseline
            {
                get
                {
                    if (_textLayout == null)
                    {
                        return 0;
                    }

                    if (_owner.LabelAboveSymbol)
                    {
                        return _textLayout.LineMetrics[0].Baseline;
                    }

                    return _availableHeight - _textLayout.LineMetrics[0].Height
                           + _textLayout.LineMetrics[0].Baseline;
                }
            }

            /// <summary>
            /// Placement follows the rules that HitTest and GetCaretPosition reverse. The narrower
            /// of label and image is centered within the wider one, and the two are stacked
            /// according to LabelAboveSymbol.
            /// </summary>
            public void Draw(ICanvasTextRenderer textRenderer, Vector2 point, bool isSideways, bool isRightToLeft,
                             object brush)
            {
                // In right-to-left grammar the label layout's left edge is subtracted so its
                // bounds start at the given x. HitTest adds the same amount back.
                float ComputeTextOffsetForDirection(float value)
                {
                    if (_owner.GrammarIsRightToLeft)
                    {
                        return value - (float) _textLayout.LayoutBounds.Left;
                    }

                    return value;
                }

                // Without available height no label layout was made, so there is nothing to draw.
                if (_textLayout == null)
                {
                    return;
                }

                // For font analysis, we draw the layout instead of just the symbol.
                if (textRenderer is TextAnalyzer.FontAnalyzer)
                {
                    _textLayout.DrawToTextRenderer(textRenderer, 0, 0);
                    return;
                }
                
                // The point is where the outer layout placed this glyph. Drawing uses the session
                // set by RenderTextVisual rather than the renderer.
                CanvasDrawingSession ds = DrawingSession;
                float x = point.X;
                float y = point.Y;

                if (_bitmap != null)
                {
                    float iw = (float) _imageSize.Width;
                    float ih = (float) _imageSize.Height;
                    float tw = (float) _textLayout.LayoutBounds.Width;
                    float th = (float) _textLayout.LayoutBounds.Height;
                    
                    float tx;
                    float ix;
                    // Centers the narrower element. For example, an image 60 wide and a label 40
                    // wide give ix = x and tx = x + 10. The reverse case offsets the image
                    // instead.
                    if (iw > tw)
                    {
                        ix = x;
                        tx = ix + (iw - tw) / 2;
                    }
                    else
                    {
                        tx = x;
                        ix = tx + (tw - iw) / 2;
                    }

                    tx = ComputeTextOffsetForDirection(tx);

                    float ty;
                    float iy;
                    // With the label above, the image starts at the label's height. Otherwise the
                    // image sits at the top and the label starts at the image height.
                    if (_owner._labelAboveSymbol)
                    {
                        ty = y;
                        iy = ty + th;
                    }
                    else
                    {
                        iy = y;
                        ty = iy + ih;
                    }

                    // Uses the owner's text color, with black as the fallback.
                    ds.DrawTextLayout(_textLayout, tx, ty, _owner._textColor.ToWColor(Colors.Black));
                    // The whole bitmap is scaled into the aspect-fitted image rectangle using
                    // high-quality cubic interpolation.
                    ds.DrawImage(_bitmap, new Rect(ix, iy, iw, ih), new Rect(0, 0, _bitmap.Size.Width, _bitmap.Size.Height),
                                 1f, CanvasImageInterpolation.HighQualityCubic);
                }
                else
                {
                    // Without a bitmap only the label is drawn, starting at the glyph origin after
                    // the direction adjustment.
                    float tx = ComputeTextOffsetForDirection(x);
                    float ty = y;
                    ds.DrawTextLayout(_textLayout, tx, ty, _owner._textColor.ToWColor(Colors.Black));
                }
            }

            #endregion

            #region IDispoable Members

            /// <summary>
            /// Called by the owner when a token is removed or the view is disposed. It releases the
            /// label format and layout, so the glyph must be rebuilt through UpdateLayout before it
            /// is used again.
            /// </summary>
            public void Dispose()
            {
                _textFormat?.Dispose();
                _textFormat = null;
                
                _textLayout?.Dispose();
                _textLayout = null;

                _bitmap = null;

                GC.SuppressFinalize(this);
            }

            #endregion

            private string ImageKey(float height)
            {
                return $"{Image?.Identifier}@{height:0.0}";
            }

            /// <summary>
            /// Stores the height and rebuilds everything. The returned task must complete before
            /// the glyph is installed in a layout, because its size changes during the rebuild.
            /// </summary>
            public Task UpdateLayout(float availableHeight)
            {
                _availableHeight = availableHeight;
                return CreateResources();
            }

            /// <summary>
            /// Gets the caret from the label layout and, when the image is wider than the label,
            /// adds the label's centering offset (subtracting it in right-to-left grammar). For
            /// example, an image 60 wide and a label 40 wide shift the caret by 10.
            /// </summary>
            public Vector2 GetCaretPosition(int characterIndex, bool trailingSideOfCharacter,
                out CanvasTextLayoutRegion region)
            {
                Vector2 caretPosition =
                    _textLayout.GetCaretPosition(characterIndex, trailingSideOfCharacter, out region);

                if (_imageSize.Width > _textLayout.LayoutBounds.Width)
                {
                    if (_owner.GrammarIsRightToLeft)
                    {
                        float offset = (float) (_imageSize.Width - _textLayout.LayoutBounds.Width) * 0.5f;
                        caretPosition.X -= offset;
                    }
                    else
                    {
                        caretPosition.X += (float) ((_imageSize.Width - _textLayout.LayoutBounds.Width) * 0.5);
                    }
                }

                return caretPosition;
            }

            /// <summary>
            /// Reverses Draw's placement to get label-local coordinates. It removes the centering
            /// offset when the image is wider, adds back the right-to-left left-edge shift, and
            /// subtracts the image height when the label sits below the image, then asks the label
            /// layout.
            /// </summary>
            public bool HitTest(float x, float y, out CanvasTextLayoutRegion textLayoutRegion, out bool trailingSide)
            {
                if (_imageSize.Width > _textLayout.LayoutBounds.Width)
                {
                    x = x - ((float) ((_imageSize.Width - _textLayout.LayoutBounds.Width) * 0.5));
                }

                // The label is drawn shifted by its layout's left edge in right-to-left text.
                if (_owner.GrammarIsRightToLeft)
                {
                    x = x + (float) _textLayout.LayoutBounds.Left;
                }

                if (!_owner._labelAboveSymbol)
                {
                    y = y - (float) _imageSize.Height;
                }

                return _textLayout.HitTest(x, y, out textLayoutRegion, out trailingSide);
            }

            /// <summary>
            /// The steps run in a fixed order. Old resources are cleared, and the method returns
            /// early when there is no height, leaving the layout null. The label is laid out on one
            /// line, its height is taken from the room left for the image, attributes are applied,
            /// the bitmap is fetched, and the combined size is computed last.
            /// </summary>
            private async Task CreateResources()
            {
                _textLayout?.Dispose();
                _textLayout = null;
                
                // Cleared first so that a call with no height leaves the glyph with an empty size.
                this._glyphSize = Size.Empty;

                if (_availableHeight <= 0)
                {
                    return;
                }

                float availableHeight = _availableHeight;

                _textFormat?.Dispose();
                _textFormat = null;
                
                // Takes the font style from the owner's current format. DoUpdateTextLayout
                // recreates that format before awaiting UpdateLayout on any glyph.
                _textFormat = new CanvasTextFormat();
                _textFormat.FontFamily = _owner._fontFamily;
                _textFormat.FontSize = _owner._fontPointSize;
                _textFormat.FontStyle = _owner._textFormat.FontStyle;
                _textFormat.WordWrapping = CanvasWordWrapping.NoWrap;

                // Zero layout bounds with NoWrap keep the label on a single unconstrained line.
                // Direction follows the owner's grammar.
                _textLayout = new CanvasTextLayout(_owner.Composition.CanvasDevice, Text, _textFormat, 0, 0)
                {
                    Options = CanvasDrawTextOptions.EnableColorFont | CanvasDrawTextOptions.NoPixelSnap,
                    Direction =
                        _owner.GrammarIsRightToLeft ? CanvasTextDirection.RightToLeft : CanvasTextDirection.LeftToRight,
                };

                // What remains is the bitmap height. For example, 40 available with a label 16
                // high leaves 24 for the image.
                availableHeight -= (float) _textLayout.LayoutBounds.Height;

                // Each attribute range from the token is converted with the owner's
                // ConvertToCodeUnit, shifted left by the leading padding length, and shortened by
                // its overlap with the trailing padding. For example, leading padding of 1, range
                // (1,5) and trailing padding (5,1) give (0,4).
                foreach ((TextAttribute attributes, BritezaRange<int> codeUnitRange) in
                         _symbolToken.GetTextRangesForAttributes(TextAttribute.All))
                {
                    BritezaRange<int> graphemeRange = _owner.ConvertToCodeUnit(codeUnitRange);

                    // Adjust the grammar extent to exclude the whitespace padding that we
                    // have added.
                    (BritezaRange<int> preWhitespace, BritezaRange<int> postWhitespace) = WhitespaceRange;
                    BritezaRange<int> graphemeNonWhitespaceRange = graphemeRange.Offset(-preWhitespace.Length);
                    BritezaRange<int> intersectPostWhitespace = graphemeRange.Intersect(postWhitespace);
                    if (intersectPostWhitespace.Length > 0)
                    {
                        graphemeNonWhitespaceRange = new BritezaRange<int>(graphemeNonWhitespaceRange.Location,
                                                                       graphemeNonWhitespaceRange.Length -
                                                                       intersectPostWhitespace.Length);
                    }

                    ApplyTextAttributes(_textLayout, attributes, graphemeNonWhitespaceRange);
                }

                // Provisional size covering only the label. It is replaced below once the image
                // size is known.
                _glyphSize = new Size(_textLayout.LayoutBounds.Width, _textLayout.LayoutBounds.Height);

                // A bitmap is requested only when the token has an image and height remains after
                // the label.
                if (Image != null && availableHeight > 0)
                {
                    // Looks up the bitmap in the composition's cache by image and height. The
                    // factory runs only when the cache has no entry for the key, and it asks for a
                    // bitmap at the remaining height.
                    _bitmap = await _owner.Composition.BitmapCache.Get(
                                  ImageKey(availableHeight),
                                  () => Win2DExtensions.CreateBitmap(_owner.Composition, Image,
                                                                        new BritezaSize(-1, availableHeight))
                              );

                    // Aspect-fits the bitmap's own size to the remaining height, or stays zero
                    // when the cache returned no bitmap.
                    _imageSize = _bitmap == null
                                     ? new Size()
                                     : AspectHelper.CalcAspectSize(
                                           new BritezaSize(-1, availableHeight),
                                           _bitmap.Size.ToBritezaSize()).ToWSize();
                }
                else
                {
                    _bitmap = null;
                    _imageSize = new Size();
                }

                if (_textLayout == null)
                {
                    _bitmap = null;
                    return;
                }

                double glyphWidth = 0;
                double glyphHeight = 0;
                Rect textSize = _textLayout.LayoutBounds;

                // For example, a label 40×16 with an image 60×24 gives a glyph 60 wide and 40
                // high.
                glyphWidth = Math.Max(textSize.Width, _imageSize.Width);
                glyphHeight = textSize.Height + _imageSize.Height;

                this._glyphSize = new Size(glyphWidth, glyphHeight);
            }
        }

        /// <summary>
        ///     Helper class that analyzes symbol token text layout to determine font heights.
        /// </summary>
        private class TextAnalyzer
        {
            /// <summary>
            /// Both analyses are lazy, so each runs only the first time its result property is
            /// read.
            /// </summary>
            private readonly Lazy<FontAnalyzer> _fonts;

            private readonly Lazy<WhitespaceAnalyzer> _whitespace;

            public TextAnalyzer(string text, CanvasTextLayout layout)
            {
                _fonts = new Lazy<FontAnalyzer>(() => CreateAndRunFontAnalyzer(layout));
                _whitespace = new Lazy<WhitespaceAnalyzer>(() => CreateAndRunWhitespaceAnalyzer(text, layout));
            }

            /// <summary>
            /// Returns the tallest glyph-run height recorded while rendering the layout, or null
            /// when no runs were drawn. DoUpdateTextLayout then falls back to the point size.
            /// </summary>
            public float? FontHeight
            {
                get
                {
                    List<float> heights = _fonts.Value.FontHeights;
                    return heights.Count == 0 ? null : (float?) heights.Max();
                }
            }

            public IReadOnlyList<BritezaRange<int>> Whitespace => _whitespace.Value.WhitespaceRanges;

            /// <summary>
            /// Drawing the layout into the analyzer at the origin collects run metrics without
            /// producing any output.
            /// </summary>
            private static FontAnalyzer CreateAndRunFontAnalyzer(CanvasTextLayout layout)
            {
                var analyzer = new FontAnalyzer();
                layout.DrawToTextRenderer(analyzer, 0, 0);
                return analyzer;
            }

            /// <summary>
            /// Breakpoints are analyzed over the raw text using the layout's direction.
            /// </summary>
            private static WhitespaceAnalyzer CreateAndRunWhitespaceAnalyzer(string text, CanvasTextLayout layout)
            {
                var textAnalyzer = new CanvasTextAnalyzer(text, layout.Direction);
                return new WhitespaceAnalyzer(textAnalyzer);
            }

            ///     Helper class that is used to record font heights.
            public class FontAnalyzer
                : ICanvasTextRenderer
            {
                /// <summary>
                /// One entry per glyph run, holding the face's ascent, descent and line gap scaled
                /// by the font size. For example, 0.9 + 0.2 + 0.1 at size 20 gives 24.
                /// </summary>
                public List<float> FontHeights = new List<float>();

                void ICanvasTextRenderer.DrawGlyphRun(Vector2 point, CanvasFontFace fontFace, float fontSize,
                                                      CanvasGlyph[] glyphs, bool isSideways, uint bidiLevel,
                                                      object brush,
                                                      CanvasTextMeasuringMode measuringMode, string localeName,
                                                      string textString, int[] clusterMapIndices, uint characterIndex,
                                                      CanvasGlyphOrientation glyphOrientation)
                {
                    FontHeights.Add((fontFace.Ascent + fontFace.Descent + fontFace.LineGap) * fontSize);
                }

                void ICanvasTextRenderer.DrawStrikethrough(Vector2 point, float strikethroughWidth,
                                                           float strikethroughThickness,
                                                           float strikethroughOffset, CanvasTextDirection textDirection,
                                                           object brush,
                                                           CanvasTextMeasuringMode textMeasuringMode, string localeName,
                                                           CanvasGlyphOrientation glyphOrientation)
                {
                    // ignore it
                }

                void ICanvasTextRenderer.DrawUnderline(Vector2 point, float underlineWidth, float underlineThickness,
                                                       float underlineOffset, float runHeight,
                                                       CanvasTextDirection textDirection, object brush,
                                                       CanvasTextMeasuringMode textMeasuringMode, string localeName,
                                                       CanvasGlyphOrientation glyphOrientation)
                {
                    // ignore it
                }

                /// <summary>
                /// Forwards to SymbolTokenGlyph.Draw with this renderer. Draw recognizes the
                /// FontAnalyzer and renders its label layout into it, so label runs are measured
                /// too. Inline objects of any other type add nothing.
                /// </summary>
                void ICanvasTextRenderer.DrawInlineObject(Vector2 point, ICanvasTextInlineObject inlineObject,
                                                          bool isSideways, bool isRightToLeft, object brush,
                                                          CanvasGlyphOrientation glyphOrientation)
                {
                    if (inlineObject is SymbolTokenGlyph stg)
                    {
                        stg.Draw(this, new Vector2(0, 0), isSideways, isRightToLeft, brush);
                    }

                    // ignore anything else
                }

                /// <summary>
                /// Fixed renderer properties at 96 DPI with an identity transform. The analyzer
                /// only measures and never produces pixels.
                /// </summary>
                float ICanvasTextRenderer.Dpi => 96;

                bool ICanvasTextRenderer.PixelSnappingDisabled => false;

                Matrix3x2 ICanvasTextRenderer.Transform => Matrix3x2.Identity;
            }

            /// <summary>
            /// Groups breakpoints flagged as whitespace into ranges by breakpoint index. Index i
            /// extends the current range only when it is at most one past the range's start;
            /// otherwise the range is stored and a new one starts at i. For example, whitespace at
            /// indices 3, 4 and 8 gives (3,2) and (8,1).
            /// </summary>
            public class WhitespaceAnalyzer
            {
                private readonly List<BritezaRange<int>> _whitespace;

                public WhitespaceAnalyzer(CanvasTextAnalyzer analyzer)
                {
                    _whitespace = new List<BritezaRange<int>>();

                    BritezaRange<int> whitespaceRange = new BritezaRange<int>(0, 0);
                    CanvasAnalyzedBreakpoint[] breakpoints = analyzer.GetBreakpoints();
                    for (int i = 0; i < breakpoints.Length; i++)
                    {
                        if (breakpoints[i].IsWhitespace)
                        {
                            if (whitespaceRange.Length == 0)
                            {
                                whitespaceRange = new BritezaRange<int>(i, 1);
                            }
                            else if (i - whitespaceRange.Location <= 1)
                            {
                                whitespaceRange = new BritezaRange<int>(whitespaceRange.Location,
                                                                    whitespaceRange.Length + 1);
                            }
                            else
                            {
                                _whitespace.Add(whitespaceRange);
                                whitespaceRange = new BritezaRange<int>(i, 1);
                            }
                        }
                    }

                    // Stores the range still open after the loop. Text without whitespace yields
                    // an empty list.
                    if (whitespaceRange.Length > 0)
                    {
                        _whitespace.Add(whitespaceRange);
                    }
                }

                public IReadOnlyList<BritezaRange<int>> WhitespaceRanges => _whitespace;
            }
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// One glyph per token. Entries are added with Dictionary.Add, which throws on a duplicate
        /// token, and they are disposed and removed on Remove, Reset, replacement of the
        /// collection, or Dispose.
        /// </summary>
        private readonly Dictionary<ISymbolToken, SymbolTokenGlyph> _symbolTokenGlyphs;

        private SimpleOneWayBindingContext<SymbolMessageWindowView, MessageWindowViewModel> _bindingContext;

        /// <summary>
        /// Drives the highlight fill, the scroll target, and pausing or resuming the caret
        /// animation.
        /// </summary>
        private TextTokenHighlight _currentTextHighlight;

        /// <summary>
        /// The tallest run height measured in DoUpdateTextLayout, used as the caret height whenever
        /// the text is not empty.
        /// </summary>
        private float _fontHeight;
        /// <summary>
        /// Read by every glyph for baseline, drawing, hit testing and resource layout.
        /// </summary>
        private bool _labelAboveSymbol;
        private IObservableSymbolTokenCollection _symbolTokens;

        /// <summary>
        /// Weak subscription to the current token collection. It is disposed whenever the
        /// collection is replaced or the view is disposed.
        /// </summary>
        private IDisposable _symbolTokenSubscription;

        /// <summary>
        /// Its WordWrapping value selects the scroll axis in TextOffset, MapPoint, UpdateTextOffset
        /// and RenderTextVisual. It is null until DoUpdateTextLayout runs.
        /// </summary>
        private CanvasTextFormat _textFormat;

        /// <summary>
        /// The outer layout that contains the inline glyphs. It is rebuilt in full by every
        /// DoUpdateTextLayout call.
        /// </summary>
        private CanvasTextLayout _textLayout;

        #endregion

        public SymbolMessageWindowView(ICompositionFactory composition, MessageWindowElementView parent,
                                       MessageWindowViewModel viewModel)
            : base(composition, parent, viewModel)
        {
            _symbolTokenGlyphs = new Dictionary<ISymbolToken, SymbolTokenGlyph>();
        }

        #region Public Properties

        /// <summary>
        /// Every assignment, even with an unchanged value, requests a text-layout update with
        /// invalidation, since glyph baseline and stacking depend on this flag.
        /// </summary>
        public bool LabelAboveSymbol
        {
            get => _labelAboveSymbol;
            set
            {
                _labelAboveSymbol = value;
                UpdateTextLayout(true);
            }
        }

        /// <summary>
        /// Assigning the same reference does nothing. The old collection's glyphs are disposed only
        /// when a subscription exists. The new collection is subscribed weakly, then a glyph is
        /// created for each of its current tokens. OnAddedSymbolTokens measures TextContents, so
        /// the text must already match the tokens.
        /// </summary>
        public IObservableSymbolTokenCollection SymbolTokens
        {
            get => _symbolTokens;
            set
            {
                if (_symbolTokens == value)
                {
                    return;
                }

                if (_symbolTokenSubscription != null)
                {
                    OnRemovedSymbolTokens(_symbolTokens);
                    _symbolTokenSubscription.Dispose();
                    _symbolTokenSubscription = null;
                }

                _symbolTokens = value;

                if (_symbolTokens != null)
                {
                    _symbolTokenSubscription = _symbolTokens.WeakSubscribe(OnSymbolTokenCollectionChanged);
                    OnAddedSymbolTokens(_symbolTokens);
                }
            }
        }

        /// <summary>
        /// The value is always stored, but the side effects run only after rendering. The view
        /// scrolls to the highlight, redraws, and pauses the caret animation while a highlight is
        /// active, resuming it when the value equals None.
        /// </summary>
        public TextTokenHighlight CurrentTextHighlight
        {
            get => _currentTextHighlight;
            set
            {
                _currentTextHighlight = value;

                if (Rendered)
                {
                    UpdateTextOffset(false);
                    Invalidate();

                    if (_currentTextHighlight.Equals(TextTokenHighlight.None))
                    {
                        _caretVisual.TryGetAnimationController()?.Resume();
                    }
                    else
                    {
                        _caretVisual.TryGetAnimationController()?.Pause();
                    }
                }
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Changes smaller than IsZero's tolerance, and any change before rendering, are ignored.
        /// The caret visual is translated by the same offset along the active axis, because
        /// RenderTextVisual scrolls the content through the drawing transform.
        /// </summary>
        protected override float TextOffset
        {
            get => _textOffset;
            set
            {
                if (!Math.Abs(_textOffset - value).IsZero() && Rendered)
                {
                    _textOffset = value;
                    Invalidate();
                    if (_textFormat.WordWrapping == CanvasWordWrapping.NoWrap)
                    {
                        _caretVisual.Visual.TransformMatrix = Matrix4x4.CreateTranslation(-_textOffset, 0, 0);
                    }
                    else
                    {
                        _caretVisual.Visual.TransformMatrix = Matrix4x4.CreateTranslation(0, -_textOffset, 0);
                    }
                }
            }
        }

        protected override CanvasLineMetrics[] LineMetrics => _textLayout.LineMetrics;

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Releases the view-side resources. Glyphs are disposed only for tokens in the current
        /// collection, after the subscription has been dropped.
        /// </summary>
        protected override void Dispose(bool views, bool viewmodels)
        {
            if (views)
            {
                _bindingContext?.Dispose();
                _bindingContext = null;

                _textLayout?.Dispose();
                _textLayout = null;

                _textFormat?.Dispose();
                _textFormat = null;

                _symbolTokenSubscription?.Dispose();
                _symbolTokenSubscription = null;

                if (_symbolTokens != null)
                {
                    foreach (ISymbolToken symbolToken in _symbolTokens)
                    {
                        if (_symbolTokenGlyphs.TryGetValue(symbolToken, out SymbolTokenGlyph glyph))
                        {
                            glyph.Dispose();
                            _symbolTokenGlyphs.Remove(symbolToken);
                        }
                    }
                }
            }

            base.Dispose(views, viewmodels);
        }

        /// <summary>
        /// Replaces any earlier binding context with a new one built from the shared description.
        /// </summary>
        public override void InitializeBindings()
        {
            _bindingContext?.Dispose();
            _bindingContext = null;

            _bindingContext =
                new SimpleOneWayBindingContext<SymbolMessageWindowView, MessageWindowViewModel>(this, ViewModel,
                                                                                                BindingDescription,
                                                                                                true);
        }

        /// <summary>
        /// Converts a view point into layout coordinates by subtracting the client rectangle's
        /// origin and adding the scroll offset on the active axis. For example, point (120,30),
        /// client origin (10,5) and offset 50 with NoWrap give (160,25).
        /// </summary>
        protected override Vector2 MapPoint(Point point)
        {
            BritezaRect rc = BackgroundVisual.ClientRect;

            float x = (float) point.X - rc.Left;
            float y = (float) point.Y - rc.Top;

            if (_textFormat.WordWrapping == CanvasWordWrapping.NoWrap)
            {
                x += TextOffset;
            }
            else
            {
                y += TextOffset;
            }

            return new Vector2(x, y);
        }

        /// <summary>
        /// After a hit on the outer layout, a hit on a glyph is moved into label-local coordinates
        /// (x less the region's left, y less the line top) and the label's character index is
        /// added. A trailing-side hit advances one code unit, or two for a surrogate pair. For
        /// example, a glyph at 10 with a trailing hit on label index 2 yields 13. A miss returns
        /// -1.
        /// </summary>
        protected override bool HitTest(float x, float y, out int codeUnitIndex)
        {
            if (_textLayout.HitTest(x, y, out CanvasTextLayoutRegion textLayoutRegion, out bool trailingSide))
            {
                int sci = textLayoutRegion.CharacterIndex;
                if (_textLayout.GetInlineObject(sci) is SymbolTokenGlyph stg)
                {
                    float offsetY = GetYPositionForCodeUnitIndex(sci, out _);

                    if (stg.HitTest(x - (float) textLayoutRegion.LayoutBounds.X, y - offsetY,
                                    out CanvasTextLayoutRegion glyphRegion, out bool glyphTrailingSide))
                    {
                        sci += glyphRegion.CharacterIndex;
                        if (glyphTrailingSide)
                        {
                            if (char.IsHighSurrogate(_textContents.Text, sci))
                            {
                                sci++;
                            }

                            sci++;
                        }
                    }
                }
                else if (trailingSide)
                {
                    if (char.IsHighSurrogate(_textContents.Text, sci))
                    {
                        sci++;
                    }

                    sci++;
                }

                codeUnitIndex = sci;
                return true;
            }

            codeUnitIndex = -1;
            return false;
        }

        /// <summary>
        /// Rebuilds format and layout from scratch. Glyph layouts must complete before
        /// SetInlineObject, and the text analysis runs last so that installed glyphs and styling
        /// are included in the measurements.
        /// </summary>
        protected override async Task DoUpdateTextLayout(bool invalidate)
        {
            if (BackgroundVisual == null)
            {
                return;
            }

            // Frame height minus client height is the chrome, and the glyph height is the nominal
            // row height minus that. For example, nominal 60, frame 50 and client 40 give 50.
            float height = BackgroundVisual.Frame.Height - BackgroundVisual.ClientRect.Height;
            BritezaSize size = ViewModel.GridLayoutValues.NominalSize;
            float availableHeight = size.Height - height;

            // Create the text format.  See if we need to wrap lines.
            bool wordWrapping = _textContents.Text.Contains('\n') || !Parent.ViewModel.IsSingleRow;

            _textFormat?.Dispose();
            _textFormat = null;
            _textFormat = new CanvasTextFormat
            {
                FontFamily = _fontFamily,
                FontSize = _fontPointSize,
                FontStyle = FontStyle.Normal,
                WordWrapping = wordWrapping ? CanvasWordWrapping.WholeWord : CanvasWordWrapping.NoWrap,
            };

            // Create and initialize the layout.
            _textLayout?.Dispose();
            _textLayout = null;
            
            float wordWrappingBounds;
            // Wrapping uses the client width as the line width, and NoWrap passes zero so lines
            // are unconstrained.
            if (_textFormat.WordWrapping != CanvasWordWrapping.NoWrap)
            {
                BritezaRect rc = BackgroundVisual.ClientRect;
                wordWrappingBounds = rc.Width;
            }
            else
            {
                wordWrappingBounds = 0;
            }

            _textLayout = new CanvasTextLayout(Composition.CanvasDevice, _textContents.Text, _textFormat,
                                               wordWrappingBounds, 0)
            {
                Options = CanvasDrawTextOptions.EnableColorFont | CanvasDrawTextOptions.NoPixelSnap,
                Direction = GrammarIsRightToLeft ? CanvasTextDirection.RightToLeft : CanvasTextDirection.LeftToRight,
            };

            // Initialize the symbol tokens
            foreach (SymbolTokenGlyph glyph in _symbolTokenGlyphs.Where(kvp => kvp.Key.Image != null).Select(kvp=>kvp.Value).ToList())
            {
                // Create the glyph bitmap using left over space.
                await glyph.UpdateLayout(availableHeight);

                // Set the glyph to be drawn.
                _textLayout.SetInlineObject(glyph.TextRange.Location,
                                            glyph.TextRange.Length,
                                            glyph);
            }

            // Initialize any styling.
            foreach ((TextAttribute attributes, BritezaRange<int> codeUnitRange) in
                     _textContents.GetTextRangesForAttributes(TextAttribute.All))
            {
                // Document-level attributes are converted with ConvertToCodeUnit and applied to
                // the outer layout.
                BritezaRange<int> graphemeRange = ConvertToCodeUnit(codeUnitRange);
                ApplyTextAttributes(_textLayout, attributes, graphemeRange);
            }

            // Figure out the height of the text and the whitespace runs.
            {
                // The analyzer reads the finished layout, so the glyph labels reached through
                // DrawInlineObject contribute to the font height.
                TextAnalyzer? analyzer = new TextAnalyzer(_textContents.Text, _textLayout);
                this._fontHeight = analyzer.FontHeight ?? _fontPointSize;

                // Explicitly draw a small space around any whitespace.  This makes it easier to
                // see "word" boundaries.
                float spacing = _fontPointSize * 0.5f;
                foreach (BritezaRange<int> whitespace in analyzer.Whitespace)
                {
                    // The final argument is the minimum advance. For example, at a point size of
                    // 20 each whitespace character in a run is at least 10 wide.
                    _textLayout.SetCharacterSpacing(whitespace.Location, whitespace.Length, 0, 0, spacing);
                }
            }

            // Redraws and recomputes the scroll and caret only when asked to and after rendering
            // has happened.
            if (invalidate && Rendered)
            {
                Invalidate();
                UpdateTextOffset(false);
                UpdateTextCaret(false);
            }
        }

        /// <summary>
        /// Returns early until both the text visual and the layout exist. Otherwise the scroll axis
        /// follows the wrapping mode.
        /// </summary>
        protected override void UpdateTextOffset(bool recompute)
        {
            if (TextVisual == null || _textLayout == null)
            {
                return;
            }

            if (_textFormat.WordWrapping == CanvasWordWrapping.NoWrap)
            {
                TextOffset = UpdateHorizontalScrollingTextOffset(recompute);
            }
            else
            {
                TextOffset = UpdateVerticalScrollingTextOffset(recompute);
            }
        }

        protected override void RenderTextVisual(CanvasDrawingSession ds)
        {
            Vector2 ComputeTransform()
            {
                if (_textFormat.WordWrapping == CanvasWordWrapping.NoWrap)
                {
                    return new Vector2(-_textOffset, 0);
                }

                return new Vector2(0, -_textOffset);
            }

            // We have ot use the paint style here since we can't use Visual offset
            // because of the Caret.
            Matrix3x2 ctm = ds.Transform;
            // Only the translation of the current transform is replaced, leaving its other
            // components intact. The negative offset scrolls the content.
            ctm.Translation = ComputeTransform();
            ds.Transform = ctm;

            // Highlight rectangles are filled before the text, so the text draws on top of them.
            // Yellow is the fallback color.
            if (_currentTextHighlight.HighlightRange.Length > 0)
            {
                BritezaRange<int> highlightRange = ConvertToCodeUnit(_currentTextHighlight.HighlightRange);
                CharacterRegion[] regions = DoGetCharacterRegions(highlightRange);
                foreach (CharacterRegion region in regions)
                {
                    ds.FillRectangle(region.ToRect(), _highlightColor.ToWColor(Colors.Yellow));
                }
            }

            // Draw any glyphs. We need to pass the drawing session when drawing so that the callbacks
            // to ICanvasTextInlineObject.Draw can be satisfied.
            foreach (SymbolTokenGlyph symbolTokenGlyph in _symbolTokenGlyphs.Values)
            {
                // Each glyph needs the session before DrawTextLayout, because its Draw callback
                // reaches the session only through this property.
                symbolTokenGlyph.DrawingSession = ds;
            }

            ds.DrawTextLayout(_textLayout, 0, 0, _textColor.ToWColor(Colors.Black));
        }

        /// <summary>
        /// The line's top and height come from line metrics. When the text is not empty the caret
        /// height becomes the measured font height: top-aligned when labels are above, otherwise
        /// bottom-aligned. For example, a line at 0 with height 40 and font height 16 puts the
        /// caret at y 24. Inline glyphs then move the x position into their labels.
        /// </summary>
        protected override CharacterRegion DoGetCharacterRegion(int codeUnitIndex, bool trailingSideOfCharacter)
        {
            float caretY = GetYPositionForCodeUnitIndex(codeUnitIndex, out int li);
            float height = _textLayout.LineMetrics[li].Height;
            float caretHeight = height;

            if (_textContents.Text.Length > 0)
            {
                if (_labelAboveSymbol)
                {
                    caretHeight = _fontHeight;
                }
                else
                {
                    float maxY = caretY + height;
                    caretHeight = _fontHeight;
                    caretY = maxY - caretHeight;
                }
            }

            // The index is inside a glyph. The outer leading caret of that index is combined with
            // the caret position of the matching label character, and the label region's width is
            // used.
            if (_textLayout.GetInlineObject(codeUnitIndex) is SymbolTokenGlyph stg)
            {
                // We are on an inline object.  So offset by the caret pos from stg.
                Vector2 caretPosition = _textLayout.GetCaretPosition(codeUnitIndex, false);
                int offset = codeUnitIndex - stg.TextRange.Location;
                Vector2 offPos = stg.GetCaretPosition(offset, trailingSideOfCharacter: trailingSideOfCharacter,
                                                      out CanvasTextLayoutRegion region);

                return CharacterRegion.Factory(caretPosition.X + offPos.X,
                                               caretY,
                                               region.LayoutBounds.Width,
                                               caretHeight);
            }

            // For a trailing edge, an index just before a glyph uses the glyph's first label
            // position. At the end of the text, an index just after a glyph uses the trailing edge
            // of the glyph's last label character.
            if (trailingSideOfCharacter)
            {
                int nextCodeUnitIndex = codeUnitIndex + 1;
                SymbolTokenGlyph nextStg = nextCodeUnitIndex <= _textContents.Text.Length
                                               ? _textLayout.GetInlineObject(nextCodeUnitIndex) as SymbolTokenGlyph
                                               : null;
                if (nextStg != null)
                {
                    // Since the next offset is on the symbol, we need to use the
                    // symbol glyph.  It's caret pos should be at its start.
                    Vector2 caretPosition = _textLayout.GetCaretPosition(nextCodeUnitIndex, false);
                    int offset = nextCodeUnitIndex - nextStg.TextRange.Location;
                    Vector2 offPos = nextStg.GetCaretPosition(offset, trailingSideOfCharacter: false,
                                                              out CanvasTextLayoutRegion region);

                    return CharacterRegion.Factory(caretPosition.X + offPos.X,
                                                   caretY,
                                                   region.LayoutBounds.Width,
                                                   caretHeight);
                }

                if (nextCodeUnitIndex > _textContents.Text.Length)
                {
                    // Since we are at the end, check if the last part of the text is a token.
                    // We can check whether the token is at the end by checking for an null
                    // layout item.
                    int previousCodeUnitIndex = codeUnitIndex - 1;
                    SymbolTokenGlyph pstg = previousCodeUnitIndex >= 0
                                                ? _textLayout.GetInlineObject(previousCodeUnitIndex) as
                                                      SymbolTokenGlyph
                                                : null;
                    if (pstg != null)
                    {
                        // Since the previous offset is on the symbol, we need to use the
                        // symbol glyph.  Then we use the leading edge of the character
                        // to compute the trailing edge of the previous cluster.
                        Vector2 caretPosition = _textLayout.GetCaretPosition(previousCodeUnitIndex, false);
                        int offset = previousCodeUnitIndex - pstg.TextRange.Location;
                        Vector2 offPos = pstg.GetCaretPosition(offset, trailingSideOfCharacter: true,
                                                               out CanvasTextLayoutRegion region);
                        return CharacterRegion.Factory(caretPosition.X + offPos.X,
                                                       caretY,
                                                       region.LayoutBounds.Width,
                                                       caretHeight);
                    }
                }
            }
            else
            {
                // For a leading edge just after a glyph, the position comes from the trailing edge
                // of the previous character inside the label.
                int previousCodeUnitIndex = codeUnitIndex - 1;
                SymbolTokenGlyph pstg = previousCodeUnitIndex >= 0
                                            ? _textLayout.GetInlineObject(previousCodeUnitIndex) as SymbolTokenGlyph
                                            : null;
                if (pstg != null)
                {
                    // Since the previous offset is on the symbol, we need to use the
                    // symbol glyph and its trailing edge.
                    Vector2 caretPosition = _textLayout.GetCaretPosition(previousCodeUnitIndex, false);
                    int offset = previousCodeUnitIndex - pstg.TextRange.Location;
                    Vector2 offPos = pstg.GetCaretPosition(offset, trailingSideOfCharacter: true,
                                                           out CanvasTextLayoutRegion region);

                    return CharacterRegion.Factory(caretPosition.X + offPos.X,
                                                   caretY,
                                                   region.LayoutBounds.Width,
                                                   caretHeight);
                }
            }

            // We are a normal character index.
            Vector2 caretXPosition = _textLayout.GetCaretPosition(codeUnitIndex, trailingSideOfCharacter,
                                                                  out CanvasTextLayoutRegion cr);
            return CharacterRegion.Factory(caretXPosition.X,
                                           caretY,
                                           cr.LayoutBounds.Width,
                                           caretHeight);
        }

        /// <summary>
        /// Each code unit becomes a region running from its leading to its trailing edge. The edges
        /// are swapped in right-to-left grammar so the width stays positive, and the height is
        /// taken from the left edge. An empty range returns a single EmptyRegion so callers always
        /// get at least one region.
        /// </summary>
        protected override CharacterRegion[] DoGetCharacterRegions(BritezaRange<int> codeUnitRange)
        {
            CharacterRegion[] regions = (from codeUnitIndex in Enumerable.Range(codeUnitRange.Location,
                                                                                codeUnitRange.Length)
                                         let charBegin =
                                                 DoGetCharacterRegion(codeUnitIndex, trailingSideOfCharacter: false)
                                         let charEnd =
                                                 DoGetCharacterRegion(codeUnitIndex, trailingSideOfCharacter: true)
                                         let leftFrame = GrammarIsRightToLeft
                                                             ? charEnd
                                                             : charBegin
                                         let rightFrame = GrammarIsRightToLeft
                                                              ? charBegin
                                                              : charEnd
                                         select CharacterRegion.Factory(leftFrame.Location.X, leftFrame.Location.Y,
                                                                        rightFrame.Location.X - leftFrame.Location.X,
                                                                        leftFrame.Size.Y)
                                        ).ToArray();
            return regions.Length == 0 ? new[] {EmptyRegion} : regions;
        }

        /// <summary>
        /// Counts clusters while consuming code units, replacing the outer cluster of any glyph
        /// that starts at the running offset with its label clusters. For example, "ab" followed by
        /// a glyph at 2 labelled "xyz" turns index 4 into 4 (a, b, x, y). A cluster that crosses
        /// the target index is still counted.
        /// </summary>
        protected override int ConvertToClusterIndex(int codeUnitIndex)
        {
            // If the code index is less than 0, this is an error and there is no need
            // to search.
            if (codeUnitIndex <= 0)
            {
                return 0;
            }   

            int coffset = 0;
            int graphemeCount = 0;
            for (int i = 0; i < _textLayout.ClusterMetrics.Length && codeUnitIndex > 0; i++)
            {
                // We need to expand the reported Cluster metrics to include any ICanvasTextInlineObject
                // glyphs that supply their own set of "clusters" since CanvasTextLayout
                // only exposes a textual approximation of the layout as a collection of clusters.
                CanvasClusterMetrics[] clusters = new[] {_textLayout.ClusterMetrics[i]};
                if (_textLayout.GetInlineObject(coffset) is SymbolTokenGlyph stg)
                {
                    clusters = stg.ClusterMetrics;
                }

                int j = 0;
                for (; j < clusters.Length && codeUnitIndex > 0; j++, graphemeCount++)
                {
                    coffset += (int) clusters[j].CharacterCount;
                    codeUnitIndex -= (int) clusters[j].CharacterCount;
                }
            }

            return graphemeCount;
        }

        /// <summary>
        /// The inverse of ConvertToClusterIndex, taking up to the remaining count of clusters from
        /// each cluster or glyph label. In the same example, cluster 4 takes a and b, then x and y,
        /// and returns code unit 4.
        /// </summary>
        protected override int ConvertFromClusterIndex(int clusterIndex)
        {
            if (clusterIndex <= 0)
            {
                return 0;
            }

            int coffset = 0;
            for (int i = 0; i < _textLayout.ClusterMetrics.Length && clusterIndex > 0; i++)
            {
                CanvasClusterMetrics[] clusters = new[] {_textLayout.ClusterMetrics[i]};
                if (_textLayout.GetInlineObject(coffset) is SymbolTokenGlyph stg)
                {
                    clusters = stg.ClusterMetrics;
                }

                int takeCount = Math.Min(clusters.Length, clusterIndex);
                clusterIndex -= takeCount;
                coffset += clusters.Take(takeCount).Sum(cluster => (int) cluster.CharacterCount);
            }

            return coffset;
        }
        
        #endregion

        #region Instance Methods

        /// <summary>
        /// Add creates glyphs. Remove and Reset dispose the old items, or every known glyph when
        /// OldItems is null, as with Reset. Other actions change nothing here.
        /// </summary>
        private void OnSymbolTokenCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    OnAddedSymbolTokens(args.NewItems.OfType<ISymbolToken>());
                    break;

                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    OnRemovedSymbolTokens(args.OldItems?.OfType<ISymbolToken>() ?? _symbolTokenGlyphs.Keys.ToList());
                    break;
            }
        }
        
        /// <summary>
        /// Each token's character range and padding are converted to code units against the current
        /// text, and the padding is stripped from the glyph's range and label. For example, token
        /// text " cat " at (4,5) with one space of padding each side gives TextRange (5,3), Text
        /// "cat", leading (0,1) and trailing (4,1).
        /// </summary>
        private void OnAddedSymbolTokens(IEnumerable<ISymbolToken> symbolTokens)
        {
            var metrics = new CodePointMetrics(TextContents.Text);
            foreach (ISymbolToken symbolToken in symbolTokens)
            {
                // Compute the grapheme and code-unit ranges for the token.
                BritezaRange<int> characterRange = _symbolTokens.GetCharacterRangeForSymbolToken(symbolToken);
                BritezaRange<int> graphemeRange = metrics.ConvertToCodeUnit(characterRange);

                // Compute the grapheme whitespace ranges for the token.
                (BritezaRange<int> preRange, BritezaRange<int> postRange) = _symbolTokens.GetWhitespaceRangeForSymbolToken(symbolToken);
                (BritezaRange<int> gpreWhitespace, BritezaRange<int> gpostWhitespace) =
                    metrics.ConvertToCodeUnits((preRange, postRange));
                int glocation = graphemeRange.Location + gpreWhitespace.Length;
                int glength = graphemeRange.Length - (gpreWhitespace.Length + gpostWhitespace.Length);

                // Initialize a new symbol token glyph.
                var newItem = new SymbolTokenGlyph(this, symbolToken);
                newItem.TextRange = new BritezaRange<int>(glocation, glength);
                newItem.Text = symbolToken.Text.Substring(glocation - graphemeRange.Location, glength);
                var newWhitespaceRange = new BritezaRange<int>(0, gpreWhitespace.Length);
                var postWhitespaceRange = new BritezaRange<int>(symbolToken.Text.Length - gpostWhitespace.Length,
                                                       gpostWhitespace.Length);
                newItem.WhitespaceRange = (newWhitespaceRange, postWhitespaceRange);

                _symbolTokenGlyphs.Add(symbolToken, newItem);
            }
        }

        private void OnRemovedSymbolTokens(IEnumerable<ISymbolToken> symbolTokens)
        {
            foreach (ISymbolToken symbolToken in symbolTokens)
            {
                if (_symbolTokenGlyphs.TryGetValue(symbolToken, out SymbolTokenGlyph glyph))
                {
                    glyph.Dispose();
                    _symbolTokenGlyphs.Remove(symbolToken);
                }
            }
        }

        /// <summary>
        /// Returns the horizontal scroll offset. The target is the highlight, or the selection or
        /// caret when nothing is being spoken; while speaking with no highlight the offset stays
        /// put. Left to right, an out-of-view target moves its left edge to the view's left,
        /// limited so the view does not pass the text end. For example, view 100, text 300 and
        /// caret at 250 give 200. Right to left, the offsets are magnitudes clamped to the range
        /// from view width to text width, then negated.
        /// </summary>
        private float UpdateHorizontalScrollingTextOffset(bool recompute)
        {
            if (string.IsNullOrEmpty(_textContents.Text))
            {
                if (GrammarIsRightToLeft)
                {
                    // Empty right-to-left text starts one view-width to the left so the empty line
                    // aligns to the right edge.
                    return -TextVisual.Frame.Width;
                }
                return 0;
            }

            float tx = recompute ? 0 : TextOffset;

            if (_textLayout.LayoutBoundsIncludingTrailingWhitespace.Width
                < TextVisual.Frame.Width)
            {
                // Text narrower than the view always returns to the home offset for its direction.
                tx = GrammarIsRightToLeft ? -TextVisual.Frame.Width : 0;
            }

            IEnumerable<CharacterRegion> regions = null;
            if (_currentTextHighlight.HighlightRange.Length > 0)
            {
                BritezaRange<int> highlightRange = _currentTextHighlight.HighlightRange;
                BritezaRange<int> codeUnitRange = ConvertToCodeUnit(highlightRange);
                regions = DoGetCharacterRegions(codeUnitRange);
            }
            else if (!_currentTextHighlight.IsSpeaking)
            {
                if (TextCaret.Selection)
                {
                    (int selStart, int selEnd) = TextCaret.GetOrderedIndices();
                    BritezaRange<int> selRange = new BritezaRange<int>(selStart, selEnd - selStart);
                    BritezaRange<int> codeUnitRange = ConvertToCodeUnit(selRange);
                    regions = DoGetCharacterRegions(codeUnitRange);
                }
                else
                {
                    int caretIndex = TextCaret.EffectiveIndex;
                    int codeUnitIndex = ConvertToCodeUnit(caretIndex);
                    regions = DoGetCharacterRegion(codeUnitIndex, false).AsEnumerable();
                }
            }

            // We use the regions to determine the left and right of the section that
            // we should show. We can't just use the first and last items in the list as
            // the last item may come before the first.
            if (regions != null)
            {
                List<Rect> rects =
                    regions.Distinct().Select(r => r.ToRect()).ToList();
                double left = rects.Min(r => r.Left);
                double top = rects.Min(r => r.Top);
                double right = rects.Max(r => r.Right);
                double bottom = rects.Max(r => r.Bottom);
                // The bounding box of all distinct regions is used, with width and height at least
                // 1, because a wrapped or right-to-left range may not end at its last region.
                BritezaRect cr = new Rect(left, top, Math.Max(1, right - left), Math.Max(1, bottom - top)).ToBritezaRect();
                if (GrammarIsRightToLeft)
                {
                    tx *= -1;
                    float mx = tx;
                    float mn = mx - TextVisual.Frame.Width;
                    float l = Math.Abs(cr.Left);
                    float r = Math.Abs(cr.Right);
                    if (l < mn)
                    {
                        tx = l;
                    }
                    else if (r > mx)
                    {
                        tx = r + TextVisual.Frame.Width;
                    }

                    float min = TextVisual.Frame.Width;
                    float max = (float) _textLayout.LayoutBoundsIncludingTrailingWhitespace.Width;
                    if (max < min)
                    {
                        max = min;
                    }

                    tx = -tx.Clamp(min, max);
                }
                else
                {
                    float width = TextVisual.Frame.Width;
                    float minx = tx;
                    float maxx = minx + width;
                    if (cr.Right > maxx || cr.Left < minx)
                    {
                        tx = cr.Left;
                        if (tx + width > _textLayout.LayoutBoundsIncludingTrailingWhitespace.Width)
                        {
                            tx = (float) _textLayout.LayoutBoundsIncludingTrailingWhitespace.Width - width;
                        }
                    }
                }
            }

            return tx;
        }

        /// <summary>
        /// Returns the vertical scroll offset that keeps the highlight or caret line visible. A
        /// caret on a glyph covers the glyph's whole range. When the top is above the view, or top
        /// plus the tallest line height falls below it, the top is scrolled to the view top,
        /// limited by the content height. For example, view 100, five lines of 30 and top 120 give
        /// 50.
        /// </summary>
        private float UpdateVerticalScrollingTextOffset(bool recompute)
        {
            float maxLineHeight = _textLayout.LineMetrics.Max(line => line.Height);
            float ty = recompute ? 0 : TextOffset;
            CanvasTextLayoutRegion[] regions;
            if (_currentTextHighlight.HighlightRange.Length > 0)
            {
                BritezaRange<int> charRange = ConvertToCodeUnit(_currentTextHighlight.HighlightRange);
                regions = _textLayout.GetCharacterRegions(charRange.Location, charRange.Length);
            }
            else if (!_currentTextHighlight.IsSpeaking)
            {
                int caretIndex = _textCaret.EffectiveIndex;
                int codeUnitIndex = ConvertToCodeUnit(caretIndex);
                BritezaRange<int> caretRange = new BritezaRange<int>(codeUnitIndex, 1);

                if (_textLayout.GetInlineObject(codeUnitIndex) is SymbolTokenGlyph stg)
                {
                    caretRange = stg.TextRange;
                }

                regions = _textLayout.GetCharacterRegions(caretRange.Location, caretRange.Length);
            }
            else
            {
                return ty;
            }

            float my = (float) regions.Select(r => r.LayoutBounds.FullExtent()).Min(r => r.Top);
            float by = my + maxLineHeight;
            float ey = TextVisual.Frame.Height;
            float ny = ty;
            float my1 = ny + ey;
            if (my < ny || by > my1)
            {
                ty = my;
                float height = Math.Max(ey, maxLineHeight * _textLayout.LineCount);
                if (ty + ey > height)
                {
                    ty = height - ey;
                }
            }

            return ty;
        }
        #endregion

        /// <summary>
        /// Each entry maps a view property to the view-model property it follows. The completed
        /// description is stored once for all instances.
        /// </summary>
        static SymbolMessageWindowView()
        {
            var bd = new SimpleOneWayBindingDescription<SymbolMessageWindowView, MessageWindowViewModel>();
            bd.Add(v => v.TextContents, vm => vm.TextContents);
            bd.Add(v => v.BritezaFontFamily, vm => vm.FontFamily);
            bd.Add(v => v.FontPointSize, vm => vm.FontPointSize);
            bd.Add(v => v.BritezaFontStyle, vm => vm.FontStyle);
            bd.Add(v => v.TextColor, vm => vm.TextColor);
            bd.Add(v => v.TextSelectionColor, vm => vm.TextSelectionColor);
            bd.Add(v => v.HighlightColor, vm => vm.HighlightColor);
            bd.Add(v => v.BackgroundColor, vm => vm.BackgroundColor);
            bd.Add(v => v.LabelAboveSymbol, vm => vm.LabelAboveSymbol);
            bd.Add(v => v.SymbolTokens, vm => vm.SymbolTokens);
            bd.Add(v => v.CurrentTextHighlight, vm => vm.CurrentTextHighlight);
            bd.Add(v => v.GrammarIsRightToLeft, vm => vm.GrammarIsRightToLeft);
            bd.Add(v => v.TextCaret, vm => vm.TextCaret);
            bd.Add(v => v.BlinkCaret, vm => vm.BlinkCaret);
            bd.Add(v => v.ShowCaret, vm => vm.ShowCaret);
            bd.Add(v => v.PageSetMode, vm => vm.PageSetMode);
            bd.Add(v => v.BorderColor, vm => vm.BorderColor);
            BindingDescription = bd;
        }
    }
}
