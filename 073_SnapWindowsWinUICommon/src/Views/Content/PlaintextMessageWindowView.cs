/*
 * Renders a message window's text with Win2D. Bindings copy view-model properties into this view,
 * and DoUpdateTextLayout rebuilds a CanvasTextLayout from the text contents and font settings.
 * That layout then serves drawing, hit testing, caret and character-region queries, scrolling, and
 * conversion between UTF-16 code-unit and cluster indices. The layout field is shared state: each
 * update replaces it, and disposal releases it and sets it to null. UpdateTextOffset picks a
 * vertical offset that brings the highlighted token or the caret into view, and RenderTextVisual
 * shifts the drawing by that offset and paints the highlight rectangles beneath the text.
 */
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI;
using Snap.Core.Common;
using static Snap.Core.DataModel.Impl.MessageWindow;
using Snap.Core.LanguageModel;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using System.Timers;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.UI;
using static Snap.Windows.WinUI.Common.Common.NativeExtensions;

namespace Snap.Windows.WinUI.Common.Views.Content
{
    /// <summary>
    /// Draws the content of the <see cref="MessageWindowElementModel"/> using the MessageWindow paged
    /// text-display model.
    /// </summary>
    public class PlaintextMessageWindowView : MessageWindowView
    {
        /// <summary>
        /// Each entry pairs a view property with the view-model property it is copied from;
        /// InitializeBindings hands this table to a new binding context.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<PlaintextMessageWindowView, MessageWindowViewModel> BindingDescription = new SimpleOneWayBindingDescription<PlaintextMessageWindowView, MessageWindowViewModel>
        {
            { v => v.BritezaFontFamily, vm => vm.FontFamily },
            { v => v.FontPointSize, vm => vm.FontPointSize },
            { v => v.BritezaFontStyle, vm => vm.FontStyle },
            { v => v.TextColor, vm => vm.TextColor },
            { v => v.TextSelectionColor, vm => vm.TextSelectionColor },
            { v => v.HighlightColor, vm => vm.HighlightColor },
            { v => v.BackgroundColor, vm => vm.BackgroundColor },
            { v => v.TextContents, vm => vm.TextContents },
            { v => v.CurrentTextHighlight, vm => vm.CurrentTextHighlight },
            { v => v.GrammarIsRightToLeft, vm => vm.GrammarIsRightToLeft },
            { v => v.TextCaret, vm => vm.TextCaret },
            { v => v.BlinkCaret, vm => vm.BlinkCaret },
            { v => v.ShowCaret, vm => vm.ShowCaret },
            { v => v.PageSetMode, vm => vm.PageSetMode },
            { v => v.BorderColor, vm => vm.BorderColor },
        };

        /// <summary>
        /// Created by InitializeBindings and released only when views are disposed.
        /// </summary>
        private SimpleOneWayBindingContext<PlaintextMessageWindowView, MessageWindowViewModel> _bindingContext;

        /// <summary>
        /// Replaced on every DoUpdateTextLayout; every index passed to it is a code-unit index into
        /// _textContents.Text.
        /// </summary>
        private CanvasTextLayout _textLayout;

        /// <summary />
        public PlaintextMessageWindowView(ICompositionFactory composition, MessageWindowElementView parent, MessageWindowViewModel viewModel) : base(composition, parent, viewModel)
        {
        }

        /// <summary>
        /// Highlight for the current segment of text, if any.
        /// </summary>
        public TextTokenHighlight CurrentTextHighlight
        {
            get => _currentTextHighlight;
            set
            {
                _currentTextHighlight = value;
                // Before rendering, the value is only stored; once rendered, the view scrolls
                // using the current offset, redraws, and pauses caret blinking while a token is
                // highlighted.
                if (Rendered)
                {
                    UpdateTextOffset(false);
                    Invalidate();

                    if (_currentTextHighlight.Equals(TextTokenHighlight.None))
                        _caretVisual.TryGetAnimationController()?.Resume();
                    else
                        _caretVisual.TryGetAnimationController()?.Pause();

                }
            }
        }
        private TextTokenHighlight _currentTextHighlight;

        /// <summary>
        /// Vertical offset of the viewport relative to <see cref="TextVisual"/>.
        /// </summary>
        protected override float TextOffset
        {
            get => _textOffset;
            set
            {
                // Changes within the zero tolerance are ignored, and before rendering the new
                // value is discarded entirely, so the offset keeps its old value.
                if (!DoubleExtensions.IsZero(System.Math.Abs(_textOffset - value)) && Rendered)
                {
                    _textOffset = value;
                    Invalidate();
                    // The caret is a separate visual, so it gets the same negative translation to
                    // scroll with the drawn text.
                    _caretVisual.Visual.TransformMatrix = Matrix4x4.CreateTranslation(0, -_textOffset, 0);
                }
            }
        }

        protected override Microsoft.Graphics.Canvas.Text.CanvasLineMetrics[] LineMetrics => _textLayout.LineMetrics;

        protected override void Dispose(bool views, bool viewmodels)
        {
            // we are a visual component, so we dispose views only.
            if (views)
            {
                // Setting the fields to null lets the null-conditional calls in a later Dispose or
                // InitializeBindings skip them.
                _bindingContext?.Dispose();
                _bindingContext = null;
                _textLayout?.Dispose();
                _textLayout = null;
            }

            base.Dispose(views, viewmodels);
        }

        public override void InitializeBindings()
        {
            // The existing context is disposed first so repeated calls leave only one set of
            // bindings writing into the view.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _bindingContext = new SimpleOneWayBindingContext<PlaintextMessageWindowView, MessageWindowViewModel>(this, ViewModel, BindingDescription, true);
        }

        protected override Vector2 MapPoint(Point point)
        {
            var bgClientRect = BackgroundVisual.ClientRect;
            // Converts a view point into layout coordinates by removing the background origin and
            // adding the scroll offset, e.g. (50,40) with left 10, top 20 and offset 100 gives
            // (40,120).
            return new Vector2((float)point.X - bgClientRect.Left, (float)point.Y - bgClientRect.Top + TextOffset);
        }

        protected override bool HitTest(float x, float y, out int codeUnitIndex)
        {
            if (_textLayout.HitTest(x, y, out var region, out var isTrailingHit))
            {
                var udcodeUnitIndex = region.CharacterIndex;
                // A trailing hit means the point lies on the far half of the character, so the
                // index moves past it; for a surrogate pair it moves by two, e.g. a trailing hit
                // on an emoji at index 5 gives 7.
                if (isTrailingHit)
                {
                    if (char.IsHighSurrogate(_textContents.Text, udcodeUnitIndex))
                        udcodeUnitIndex += 1;
                    udcodeUnitIndex += 1;
                }
                codeUnitIndex = udcodeUnitIndex;
                return true;
            }
            codeUnitIndex = -1;
            return false;
        }

        protected override Task DoUpdateTextLayout(bool invalidate)
        {
            // Without a background visual there is no width to wrap against, so the previous
            // layout is kept.
            if (BackgroundVisual == null)
                return Task.CompletedTask;

            // The base format always uses Normal style; bold, italic, underline and strikethrough
            // are applied per range after the layout is built.
            var textFormat = new CanvasTextFormat
            {
                FontFamily = _fontFamily,
                FontSize = _fontPointSize,
                FontStyle = global::Windows.UI.Text.FontStyle.Normal,
                WordWrapping = CanvasWordWrapping.WholeWord,
            };

            _textLayout?.Dispose();
            _textLayout = null;

            // The background's client width sets where whole-word wrapping breaks lines.
            var layoutWidth = BackgroundVisual.ClientRect.Width;
            _textLayout = new CanvasTextLayout(Composition.CanvasDevice, _textContents.Text, textFormat, layoutWidth, 0)
            {
                Options = CanvasDrawTextOptions.EnableColorFont | CanvasDrawTextOptions.NoPixelSnap,
                Direction = GrammarIsRightToLeft ? CanvasTextDirection.RightToLeftThenTopToBottom : CanvasTextDirection.LeftToRightThenTopToBottom,
            };

			foreach (var (attribute, range) in _textContents.GetTextRangesForAttributes(TextAttribute.Bold | TextAttribute.Italic | TextAttribute.Underline | TextAttribute.Strikethrough))
			{
				// documentRange deals with token-offset, which is character-offset, but characters can be
				// multiple bytes here, and thus at different code-unit-offsets from the character-offsets
				// they were specified as in the document range
				ApplyTextAttributes(_textLayout, attribute, ConvertToCodeUnit(range));
			}

            // Redraw and reposition only when the caller asks for it and the view is already
            // rendered.
            if (invalidate && Rendered)
            {
                Invalidate();
                UpdateTextOffset(false);
                UpdateTextCaret(false);
            }
            
            return Task.CompletedTask;
        }

        protected override void UpdateTextOffset(bool recompute)
        {
            if (TextVisual == null || _textLayout == null)
                return;

            // The tallest line serves as a fixed line step, both for the target's bottom edge and
            // for the total content height.
            var lineHeight = _textLayout.LineMetrics.Max(line => line.Height);
            // When recomputing, visibility is judged against a viewport at the top of the text
            // rather than at the current offset.
            var offset = recompute ? 0f : TextOffset;

            CanvasTextLayoutRegion[] regions;
            // The scroll target is the highlighted token if there is one, otherwise the caret when
            // not speaking; when speaking with no token range the offset is left unchanged.
            if (_currentTextHighlight.HighlightRange.Length > 0)
            {
                var tokenCodeUnitRange = ConvertToCodeUnit(_currentTextHighlight.HighlightRange);
                regions = _textLayout.GetCharacterRegions(tokenCodeUnitRange.Location, tokenCodeUnitRange.Length);
            }
            else if (!_currentTextHighlight.IsSpeaking)
            {
                var caretCodeUnitIndex = ConvertToCodeUnit(_textCaret.EffectiveIndex);
                regions = _textLayout.GetCharacterRegions(caretCodeUnitIndex, 1);
            }
            else
            {
                return;
            }

            // The target's top is the highest of its regions, and its bottom is that top plus one
            // line height.
            var regionTop = (float)regions.Select(r => r.LayoutBounds.FullExtent()).Min(r => r.Top);
            var regionBottom = regionTop + lineHeight;
            var viewportHeight = TextVisual.Frame.Height;
            var viewportTop = offset;
            var viewportBottom = viewportTop + viewportHeight;

            // scroll only when the region is not fully visible
            if (regionTop < viewportTop || regionBottom > viewportBottom)
            {
                // E.g. viewport 100, line height 20, 10 lines, offset 0 and region top 140: bottom
                // 160 exceeds 100, so offset becomes 140, content height is max(100,200)=200, and
                // 140+100>200 clamps it to 100.
                offset = regionTop;
                var contentHeight = System.Math.Max(viewportHeight, lineHeight * _textLayout.LineCount);
                if (offset + viewportHeight > contentHeight)
                    offset = contentHeight - viewportHeight;
            }

            TextOffset = offset;
        }

		#region Drawing

        protected override void RenderTextVisual(CanvasDrawingSession ds)
        {
            // Only the translation of the existing transform is replaced, so layout y equal to the
            // offset is drawn at the top of the visual.
            var t = ds.Transform;
            t.Translation = new Vector2(0, -_textOffset);
            ds.Transform = t;

			#region Highlight

			// Highlight rectangles are filled before the text is drawn, so the glyphs appear on
			// top of them.
			if (_currentTextHighlight.HighlightRange.Length > 0)
            {
                var tokenCodeUnitRange = ConvertToCodeUnit(_currentTextHighlight.HighlightRange);

                var regions = _textLayout.GetCharacterRegions(tokenCodeUnitRange.Location, tokenCodeUnitRange.Length);

                for (var i = 0; i < regions.Length; i++)
                {
                    var region = regions[i].LayoutBounds.FullExtent();
                    ds.FillRectangle(region, _highlightColor.ToWColor(Microsoft.UI.Colors.Yellow));
                }
            }

			#endregion Highlight

			// draw non-colored normal text
			ds.DrawTextLayout(_textLayout, 0, 0, _textColor.ToWColor(Microsoft.UI.Colors.Black));
        }


        #endregion

        #region Layout

        protected override CharacterRegion DoGetCharacterRegion(int codeUnitIndex, bool trailingSideOfCharacter)
        {
            // X comes from Win2D's caret position, y and height from the containing line, and
            // width is at least 1 so zero-width positions such as line ends still yield a usable
            // region.
            var y = GetYPositionForCodeUnitIndex(codeUnitIndex, out var lineIndex);
            var caretPos = _textLayout.GetCaretPosition(codeUnitIndex, trailingSideOfCharacter, out var characterRegion);
            return CharacterRegion.Factory(caretPos.X, y, System.Math.Max(1, characterRegion.LayoutBounds.Width), _textLayout.LineMetrics[lineIndex].Height);
        }

        protected override CharacterRegion[] DoGetCharacterRegions(BritezaRange<int> codeUnitRange)
        {
            // One region per code unit, so a surrogate pair contributes two regions.
            IEnumerable<CharacterRegion> EnumerateRegions()
            {
                for (var i = codeUnitRange.Location; i < codeUnitRange.Location + codeUnitRange.Length; i++)
                    yield return DoGetCharacterRegion(i, false);
            }

            var rcs = EnumerateRegions().ToArray();
            // An empty range yields a one-element array holding EmptyRegion rather than an empty
            // array.
            if (rcs.Length == 0)
            {
                return [EmptyRegion];
            }
            
            return rcs;
        }

        #endregion

        #region Unicode

        protected override int ConvertToClusterIndex(int codeUnitIndex)
        {
            // pure ascii optimization loses us nothing-
            if (_textLayout.ClusterMetrics.Length == _textContents.Text.Length)
                return codeUnitIndex;
            
            // Indices before the start clamp to cluster 0, and indices at or past the end map to
            // the cluster count.
            if (codeUnitIndex <= 0)
                return 0;

            if (codeUnitIndex >= _textContents.Text.Length)
                return _textLayout.ClusterMetrics.Length;

            var codeUnitRange = new BritezaRange<int>(codeUnitIndex, 1);

            // it's guaranteed that every character concatenated back to back must cover the text range from [0,text.length)
            var charRange = 0;
            var clusterIndex = 0;
            // The loop stops before the last cluster, so an index not matched earlier resolves to
            // the last cluster.
            for (clusterIndex = 0; clusterIndex < _textLayout.ClusterMetrics.Length - 1; clusterIndex++)
            {
                var metric = _textLayout.ClusterMetrics[clusterIndex];
                if (!new BritezaRange<int>(charRange, metric.CharacterCount).Intersect(codeUnitRange).IsEmpty())
                {
                    break;
                }
                charRange += metric.CharacterCount;
            }

            return clusterIndex;
        }

        protected override int ConvertFromClusterIndex(int clusterIndex)
        {
            // pure ascii optimization loses us nothing-
            if (_textLayout.ClusterMetrics.Length == _textContents.Text.Length)
                return clusterIndex;

            if (clusterIndex <= 0) 
                return 0;

            // select the index after the last character
            if (clusterIndex >= _textLayout.ClusterMetrics.Length) 
                return _textContents.Text.Length;

            // Sums the code-unit counts of all clusters before the given one; e.g. cluster 2 in
            // "a😀b" gives 1+2 = 3.
            var codeUnitIndex = 0;
            for (var i = 0; i < clusterIndex; i++)
            {
                var metric = _textLayout.ClusterMetrics[i];
                codeUnitIndex += metric.CharacterCount;
            }
            
            return codeUnitIndex;
        }

        #endregion
    }
}
