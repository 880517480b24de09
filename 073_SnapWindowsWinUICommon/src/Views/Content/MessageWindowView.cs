/*
 * Draws a message window's editable text as a rounded background shape holding a text surface,
 * with a caret visual on top, and turns arrow, Home/End and page keys into caret moves. Subclasses
 * supply the text layout, line metrics, hit-testing, cluster mapping and drawing. This class
 * converts between code-point indices, which TextCaret and the view model use, and the code-unit
 * indices the layout works in. Property setters store a field and then either rebuild the layout
 * or, once CreateVisualTree has set Rendered, push the change to the visuals. CreateVisualTree
 * must run before LayoutVisuals or any caret update. Dispose undoes the event subscriptions made
 * by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using static Snap.Core.DataModel.Impl.MessageWindow;
using Snap.Core.EntityModel;
using Snap.Core.LanguageModel;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using WinRT.Interop;
using Briteza.DataStructures;
using Snap.Core.Ioc;

namespace Snap.Windows.WinUI.Common.Views.Content;

public abstract class MessageWindowView : IUnconventionalDisposable, ICharacterRegionDelegate
{
    /// <summary>
    /// The keyboard service is resolved from the IoC provider on first use and shared by every
    /// instance. Constructing the first view triggers that resolution, because the constructor
    /// subscribes to the service.
    /// </summary>
    static readonly Lazy<IKeyboardService> _keyboardService = new(() => CoreIoc.Provider.Resolve<IKeyboardService>());
    protected static readonly CharacterRegion EmptyRegion;

    public CompositionShapeVisual BackgroundVisual { get; protected set; }
    public Snap.Windows.WinUI.Common.Views.Common.SurfaceVisual TextVisual { get; protected set; }

    protected Snap.Windows.WinUI.Common.Views.Common.ICompositionFactory Composition { get; }
    protected MessageWindowElementView Parent { get; }
    protected MessageWindowViewModel ViewModel { get; set; }

    protected bool Rendered { get; set; }

    public IAttributedText TextContents
    {
        get
        {
            return _textContents;
        }

        set
        {
            _textContents = value;

            // Assigning the text starts a layout rebuild through UpdateTextLayout. The rebuild is
            // fire-and-forget, so it may still be running when the setter returns.
            UpdateTextLayout();
        }
    }

    /// <summary>
    /// The family, point size and style setters also rebuild the layout rather than only
    /// repainting, since each one changes how glyphs measure.
    /// </summary>
    public string BritezaFontFamily
    {
        get
        {
            return _fontFamily;
        }

        set
        {
            _fontFamily = value;

            UpdateTextLayout();
        }
    }

    public float FontPointSize
    {
        get
        {
            return _fontPointSize;
        }

        set
        {
            _fontPointSize = value;

            UpdateTextLayout();
        }
    }

    public BritezaFontStyle BritezaFontStyle
    {
        get
        {
            return _fontStyle;
        }

        set
        {
            _fontStyle = value;
            UpdateTextLayout();
        }
    }

    public BritezaColor TextColor
    {
        get
        {
            return _textColor;
        }

        set
        {
            _textColor = value;

            // Before rendering only the field is stored. OnCreateVisualTree reads TextColor when
            // it builds the caret, and Invalidate repaints the surface through RenderSurface.
            if (Rendered)
            {
                Invalidate();

                // Change caret color
                _caretVisual.CaretColor = _textColor;
            }
        }
    }

    public BritezaColor TextSelectionColor
    {
        get
        {
            return _textSelectionColor;
        }

        set
        {
            _textSelectionColor = value;

            // The selection color is used only by the caret visual, so no surface repaint is
            // needed.
            if (Rendered)
            {
                _caretVisual.SelectionColor = _textSelectionColor;
            }
        }
    }

    public BritezaColor HighlightColor
    {
        get
        {
            return _highlightColor;
        }

        set
        {
            _highlightColor = value;

            // The highlight color only affects drawing, so a repaint is enough and no relayout
            // happens.
            if (Rendered)
            {
                Invalidate();
            }
        }
    }

    public BritezaColor BackgroundColor
    {
        get
        {
            return _backgroundColor;
        }

        set
        {
            _backgroundColor = value;

            if (Rendered)
            {
                BackgroundVisual.BackgroundColor = _backgroundColor;

                // The border is reapplied because SetBorderForMode also assigns the border color,
                // which depends on the current page-set mode.
                SetBorderForMode(_pageSetMode);
            }
        }
    }

    public bool GrammarIsRightToLeft
    {
        get
        {
            return _grammarIsRightToLeft;
        }

        set
        {
            _grammarIsRightToLeft = value;

            // Contents remeasure
            UpdateTextLayout();
        }
    }

    public TextCaret TextCaret
    {
        get
        {
            return _textCaret;
        }

        set
        {
            _textCaret = value;

            // Unless keepPreferredCaretXPosition is set, this variable is always cleared when
            // an explicit caret position is chosen.
            //
            // This variable is only kept when e.g. the up or down arrow key is pressed, in which case
            // there might be an intermediate step where we change the caret to keep its approximate previous
            // X position while advancing it vertically, but we don't want to always remember the X position.
            //
            if (!_keepPreferredCaretXPosition)
            {
                _preferredCaretXPosition = null;
            }

            // Both calls touch the caret visual, so they are skipped until the visual tree exists;
            // OnRendered makes the same calls at that point. Passing true restarts the blink
            // animation on every caret change.
            if (Rendered)
            {
                UpdateTextOffset(false);
                UpdateTextCaret(true);
            }
        }
    }

    public bool BlinkCaret
    {
        get
        {
            return _blinkCaret;
        }

        set
        {
            _blinkCaret = value;

            if (Rendered)
            {
                // Blinking maps directly to the caret visual's single-animation switch, and the
                // caret is redrawn with its animation restarted.
                _caretVisual.AnimateSingleEnabled = _blinkCaret;

                UpdateTextCaret(true);
            }
        }
    }

    public bool ShowCaret
    {
        get
        {
            return _showCaret;
        }

        set
        {
            _showCaret = value;

            if (Rendered)
            {
                // Only visibility changes here, so the blink animation is not restarted.
                UpdateTextCaret(false);
            }
        }
    }

    public PageSetMode PageSetMode
    {
        get
        {
            return _pageSetMode;
        }

        set
        {
            _pageSetMode = value;

            if (Rendered)
            {
                SetBorderForMode(_pageSetMode);
            }
        }
    }

    public BritezaColor BorderColor
    {
        get
        {
            return _borderColor;
        }

        set
        {
            _borderColor = value;

            if (Rendered)
            {
                SetBorderForMode(_pageSetMode);
            }
        }
    }

    /// <summary>
    /// Read live from the view model rather than cached, so it needs ViewModel to be set;
    /// Dispose(…, true) clears it.
    /// </summary>
    public float BorderThickness => ViewModel.BorderThickness;

    protected BritezaColor _backgroundColor;
    protected bool _blinkCaret;
    protected BritezaColor _borderColor;
    protected CaretVisual _caretVisual;
    protected string _fontFamily;
    protected float _fontPointSize;
    protected float _fontRatio;
    protected BritezaFontStyle _fontStyle;
    protected bool _grammarIsRightToLeft;
    protected BritezaColor _highlightColor;
    /// <summary>
    /// True only for the duration of the SetCaretPosition call in AdvanceTextCaret, so that a
    /// TextCaret assignment made during that call leaves _preferredCaretXPosition alone.
    /// </summary>
    protected bool _keepPreferredCaretXPosition;
    protected PageSetMode _pageSetMode;
    /// <summary>
    /// Non-null only after a vertical move lands on an empty line or misses every character region.
    /// The next vertical move then aims for this X instead of the current character's left edge.
    /// </summary>
    protected float? _preferredCaretXPosition;
    protected bool _showCaret;
    protected TextCaret _textCaret;
    protected BritezaColor _textColor;
    protected IAttributedText _textContents;
    protected float _textOffset;
    protected BritezaColor _textSelectionColor;


    protected abstract float TextOffset { get; set; }

    /// <summary>
    /// Per-line metrics of the current layout, in line order. GetLineIndices and
    /// GetYPositionForCodeUnitIndex walk this array and sum CharacterCount values to map code units
    /// to lines.
    /// </summary>
    protected abstract CanvasLineMetrics[] LineMetrics { get; }

    public abstract void InitializeBindings();

    protected abstract Vector2 MapPoint(global::Windows.Foundation.Point point);

    protected abstract bool HitTest(float x, float y, out int codeUnitIndex);

    protected abstract Task DoUpdateTextLayout(bool invalidate);

    protected abstract void UpdateTextOffset(bool recompute);

    protected abstract void RenderTextVisual(CanvasDrawingSession ds);

    /// <summary>
    /// These take code-unit indices. The ICharacterRegionDelegate methods below convert from code
    /// points before calling them.
    /// </summary>
    protected abstract CharacterRegion DoGetCharacterRegion(int codeUnitIndex, bool trailingSideOfCharacter);
    protected abstract CharacterRegion[] DoGetCharacterRegions(BritezaRange<int> codeUnitRange);

    /// <summary>
    /// Horizontal caret moves step in cluster indices, so a step of one crosses a whole cluster,
    /// then convert back to code units.
    /// </summary>
    protected abstract int ConvertToClusterIndex(int codeUnitIndex);
    protected abstract int ConvertFromClusterIndex(int clusterIndex);

    /// <summary>
    /// Subscribes to three events that Dispose removes again. Composition must be non-null here,
    /// and it must still be set when Dispose runs.
    /// </summary>
    protected MessageWindowView(ICompositionFactory composition, MessageWindowElementView parent, MessageWindowViewModel viewModel)
    {
        Composition = composition;
        Parent = parent;
        ViewModel = viewModel;

        KeyboardService.KeyDownEvent += OnKeyDown;

        Composition.CanvasDeviceReplaced += OnCanvasDeviceReplaced;
        Composition.RasterizationScaleChanged += OnRasterizationScaleChanged;
    }

    protected static IKeyboardService KeyboardService => _keyboardService.Value;

    /// <summary>
    /// A full dispose also disposes the view model. UnconventionalDispose releases only the visuals
    /// and the subscriptions and leaves the view model untouched.
    /// </summary>
    public void Dispose()
    {
        Dispose(true, true);
        GC.SuppressFinalize(this);
    }

    public void UnconventionalDispose()
    {
        Dispose(true, false);
    }

    /// <summary>
    /// Each path clears Rendered, so later property setters stop touching visuals that may now be
    /// null, and each path removes the three event handlers.
    /// </summary>
    protected virtual void Dispose(bool views, bool viewmodels)
    {
        if (views)
        {
            if (BackgroundVisual != null)
            {
                // Children, including the text visual inserted in OnCreateVisualTree, are detached
                // before the background is disposed.
                BackgroundVisual.Visual.Children.RemoveAll();
                BackgroundVisual.Dispose();
                BackgroundVisual = null;
            }

            TextVisual?.Dispose();
            TextVisual = null;
        }

        if (viewmodels)
        {
            ViewModel?.Dispose();
            ViewModel = null;
        }

        Rendered = false;

        KeyboardService.KeyDownEvent -= OnKeyDown;

        Composition.CanvasDeviceReplaced -= OnCanvasDeviceReplaced;
        Composition.RasterizationScaleChanged -= OnRasterizationScaleChanged;
    }

    /// <summary>
    /// Rendered becomes true only after the visuals exist, because setters that see Rendered
    /// dereference BackgroundVisual and _caretVisual. OnRendered then pushes values that setters
    /// only stored earlier.
    /// </summary>
    public void CreateVisualTree()
    {
        OnCreateVisualTree();

        Rendered = true;

        OnRendered();
    }

    /// <summary>
    /// Does nothing before CreateVisualTree. Otherwise it resizes the background to the parent's
    /// frame and relayouts the text without an extra invalidation. It then fits the text visual
    /// into the background's client rect and recomputes the text offset from scratch for the new
    /// size.
    /// </summary>
    public void LayoutVisuals()
    {
        if (Rendered)
        {
            BritezaRect backgroundFrame = new BritezaRect(0, 0, Parent.Frame.Width, Parent.Frame.Height);

            BackgroundVisual.Frame = backgroundFrame;

            UpdateTextLayout(false);

            TextVisual.Frame = BackgroundVisual.ClientRect;

            UpdateTextOffset(true);
            UpdateTextCaret(false);
        }
    }

    public bool PointerPressed(global::Windows.Foundation.Point position)
    {
        return false;
    }

    protected void UpdateTextCaret(bool restartAnimation)
    {
        // Requires _caretVisual, so this is only valid after OnCreateVisualTree. Visibility is
        // reapplied on every call.
        _caretVisual.Update(TextCaret, restartAnimation);
        _caretVisual.Visual.IsVisible = _showCaret;
    }

    /// <summary>
    /// Clamps at both ends before delegating. With a 4-code-unit text, -1 gives 0 and 5 gives 4.
    /// Note that the upper check compares the code-point argument against the code-unit length.
    /// </summary>
    protected int ConvertToCodeUnit(int codepoint)
    {
        if (codepoint <= 0)
        {
            return 0;
        }

        if (codepoint >= _textContents.Text.Length)
        {
            return _textContents.Text.Length;
        }

        return _textContents.Text.GetCodeUnitIndexForCodePointIndex(codepoint);
    }

    /// <summary>
    /// The inverse mapping, clamped the same way. Any code unit at or past the end maps to the
    /// text's code-point length.
    /// </summary>
    protected int ConvertToCodePoint(int codeunit)
    {
        if (codeunit <= 0)
        {
            return 0;
        }

        if (codeunit >= _textContents.Text.Length)
        {
            return _textContents.Text.GetCodePointLength();
        }

        return _textContents.Text.GetCodePointIndexForCodeUnitIndex(codeunit);
    }

    /// <summary>
    /// Converts both ends separately and takes their difference as the length. A 1-code-point range
    /// covering a surrogate pair therefore becomes 2 code units long.
    /// </summary>
    protected BritezaRange<int> ConvertToCodeUnit(BritezaRange<int> codepointRange)
    {
        var startIndex = ConvertToCodeUnit(codepointRange.Location);
        var endIndex = ConvertToCodeUnit(codepointRange.Location + codepointRange.Length);

        return new BritezaRange<int>(startIndex, endIndex - startIndex);
    }

    /// <summary>
    /// Applies the Bold, Italic, Underline and Strikethrough flags of attributes to the code-unit
    /// range of the layout; other flags are ignored.
    /// </summary>
    protected static void ApplyTextAttributes(CanvasTextLayout layout, TextAttribute attributes, BritezaRange<int> range)
    {
        if (attributes.HasFlag(TextAttribute.Bold))
        {
            layout.SetFontWeight(range.Location, range.Length, Microsoft.UI.Text.FontWeights.Bold);
        }

        if (attributes.HasFlag(TextAttribute.Italic))
        {
            layout.SetFontStyle(range.Location, range.Length, global::Windows.UI.Text.FontStyle.Italic);
        }

        if (attributes.HasFlag(TextAttribute.Underline))
        {
            layout.SetUnderline(range.Location, range.Length, true);
        }

        if (attributes.HasFlag(TextAttribute.Strikethrough))
        {
            layout.SetStrikethrough(range.Location, range.Length, true);
        }
    }

    protected (BritezaRange<int>, BritezaRange<int>) ConvertToCodeUnits((BritezaRange<int>, BritezaRange<int>) codepointRanges)
    {
        // Joins both ranges into one sequence for the sequence overload and returns the first two
        // converted ranges as the pair.
        var values = ConvertToCodeUnits(codepointRanges.Item1.AsEnumerable().Concat(codepointRanges.Item2.AsEnumerable())).ToList();

        return (values[0], values[1]);
    }

    /// <summary>
    /// An iterator, so each conversion runs only when the result is enumerated and reads
    /// _textContents at that moment.
    /// </summary>
    protected IEnumerable<BritezaRange<int>> ConvertToCodeUnits(IEnumerable<BritezaRange<int>> codepointRanges)
    {
        foreach (var codepointRange in codepointRanges)
        {
            var startIndex = ConvertToCodeUnit(codepointRange.Location);
            var endIndex = ConvertToCodeUnit(codepointRange.Location + codepointRange.Length);

            yield return new BritezaRange<int>(startIndex, endIndex - startIndex);
        }
    }

    /// <summary>
    /// Sums line heights until a line fully contains [index, index+1). The last line is never
    /// tested, so any index beyond the earlier lines falls into it. For example, with counts 5, 5,
    /// 3 and heights of 10, index 7 misses [0,5), then matches [5,10), giving y=10 and lineIndex=1.
    /// </summary>
    protected float GetYPositionForCodeUnitIndex(int codeUnitIndex, out int lineIndex)
    {
        lineIndex = 0;

        int start = 0;
        float y = 0;

        BritezaRange<int> searchRange = new BritezaRange<int>(codeUnitIndex, 1);

        while (lineIndex < LineMetrics.Length - 1)
        {
            CanvasLineMetrics lineMetrics = LineMetrics[lineIndex];

            if (new BritezaRange<int>(start, lineMetrics.CharacterCount).Intersect(searchRange).Length == searchRange.Length)
            {
                break;
            }

            start += lineMetrics.CharacterCount;
            y += lineMetrics.Height;

            ++lineIndex;
        }

        return y;
    }

    /// <summary>
    /// With counts 5, 5, 3 this yields (0,0,4), (1,5,9) and (2,10,13). The last line's end is one
    /// past its final character, so a caret at the end of the text still belongs to a line.
    /// </summary>
    protected IReadOnlyList<(int i, int start, int end)> GetLineIndices()
    {
        var totalIndex = 0;
        var lineIndices = new List<(int, int, int)>();

        for (int i = 0; i < LineMetrics.Length; ++i)
        {
            var metrics = LineMetrics[i];
            int startIndex = totalIndex;

            // CharacterCount for all but the last line includes a trailing line separator,
            // so we adjust the index to point to the last character before the line separator
            int endIndex = totalIndex + metrics.CharacterCount - 1;

            if (i == LineMetrics.Length - 1)
            {
                ++endIndex;
            }

            lineIndices.Add((i, startIndex, endIndex));
            totalIndex += metrics.CharacterCount;
        }

        return lineIndices;
    }

    protected virtual void SetBorderForMode(PageSetMode newMode)
    {
        // Only the exact combination of CopyFrom and CopyTo gets a dashed 5/5 border with round
        // caps in the view model's copy-to color. Any other mode, including either flag alone,
        // gets a solid border in _borderColor.
        if (newMode == (PageSetMode.CopyFrom | PageSetMode.CopyTo))
        {
            BackgroundVisual.Shape.StrokeDashArray.Clear();
            BackgroundVisual.Shape.StrokeDashArray.Add(5.0F);
            BackgroundVisual.Shape.StrokeDashArray.Add(5.0F);

            BackgroundVisual.Shape.StrokeStartCap = CompositionStrokeCap.Round;
            BackgroundVisual.Shape.StrokeDashCap = CompositionStrokeCap.Round;
            BackgroundVisual.Shape.StrokeEndCap = CompositionStrokeCap.Round;

            BackgroundVisual.BorderColor = ViewModel.GetCopyToBorderColor();
        }
        else
        {
            BackgroundVisual.Shape.StrokeDashArray.Clear();
            BackgroundVisual.BorderColor = _borderColor;
        }
    }

    /// <summary>
    /// Callers such as the caret visual use code points. Both methods convert to code units before
    /// asking the subclass.
    /// </summary>
    CharacterRegion ICharacterRegionDelegate.GetCharacterRegion(int codePointIndex, bool trailingSideOfCharacter)
    {
        return DoGetCharacterRegion(ConvertToCodeUnit(codePointIndex), trailingSideOfCharacter);
    }

    CharacterRegion[] ICharacterRegionDelegate.GetCharacterRegions(BritezaRange<int> codePointRange)
    {
        return DoGetCharacterRegions(ConvertToCodeUnit(codePointRange));
    }

    protected void Invalidate()
    {
        TextVisual?.Invalidate();
    }

    protected void UpdateTextLayout(bool invalidate = true)
    {
        // Without a canvas device the rebuild is silently skipped. OnCanvasDeviceReplaced rebuilds
        // the layout once a device is supplied.
        if (!Composition.IsCanvasDeviceAvailable())
        {
            return;
        }

        DoUpdateTextLayout(invalidate).FireAndForget();
    }

    /// <summary>
    /// Normalizes a region to a rect with positive size. A negative x or y is flipped to positive,
    /// and a negative width or height moves the origin back by that size. For example, location
    /// (10,-4) with size (-6,8) gives y=4, then x=10-6=4, width 6, so the rect is (4,4,6,8).
    /// </summary>
    internal static BritezaRect ToRect(CharacterRegion region)
    {
        float x = region.Location.X;
        float y = region.Location.Y;
        float width = region.Size.X;
        float height = region.Size.Y;

        if (x < 0)
        {
            x *= -1;
        }

        if (y < 0)
        {
            y *= -1;
        }

        if (width < 0)
        {
            x += width;
            width *= -1;
        }

        if (height < 0)
        {
            y += height;
            height *= -1;
        }

        return new BritezaRect(x, y, width, height);
    }

    private void OnCreateVisualTree()
    {
        BritezaRect backgroundFrame = new BritezaRect(0, 0, Parent.Frame.Width, Parent.Frame.Height);

        // The background takes its color, corner radius and thickness from the view model, but its
        // border color from the _borderColor field.
        BackgroundVisual = new Snap.Windows.WinUI.Common.Views.Common.CompositionRoundRectVisual(Composition, backgroundFrame, (float)ViewModel.CornerRadius, ViewModel.BackgroundColor, ViewModel.BorderThickness, _borderColor);

        // The surface draws through RenderSurface, which hands the session to the subclass's
        // RenderTextVisual.
        TextVisual = new Snap.Windows.WinUI.Common.Views.Common.SurfaceVisual(Composition, RenderSurface);

        UpdateTextLayout(false);

        TextVisual.Frame = BackgroundVisual.ClientRect;
        // Insets are left, top, right, bottom. The negative right inset widens the clip one unit
        // past the right edge of the text visual.
        TextVisual.Visual.Clip = Composition.Compositor.CreateInsetClip(0, 0, -1, 0);

        BackgroundVisual.Visual.Children.InsertAtTop(TextVisual.Visual);

        _caretVisual = new CaretVisual(Composition, this)
        {
            CaretColor = TextColor,
            SelectionColor = TextSelectionColor
        };

        // The caret is a child of the text visual, so it shares the text visual's frame and clip.
        TextVisual.Visual.Children.InsertAtTop(_caretVisual.Visual);
    }

    private Task RenderSurface(Snap.Windows.WinUI.Common.Views.Common.ICompositionFactory composition, CompositionDrawingSurface surface, object drawingLock)
    {
        // The caller's lock serializes drawing on the surface. The session is disposed inside the
        // lock, before another render can start.
        lock (drawingLock)
        {
            using CanvasDrawingSession ds = composition.CreateDrawingSession(surface);

            RenderTextVisual(ds);
        }

        return Task.CompletedTask;
    }

    private void OnRendered()
    {
        // Applies state that the setters stored while Rendered was false: blink, border mode, text
        // offset and caret.
        _caretVisual.AnimateSingleEnabled = _blinkCaret;

        SetBorderForMode(_pageSetMode);

        UpdateTextOffset(false);
        UpdateTextCaret(true);
    }

    TextCaret AdvanceCaretHorizontally(TextCaret caret, bool forward, bool select, bool move, int amount)
    {
        // Moving a selection only makes sense while selecting, so a move request without select is
        // treated as a plain step.
        if (move && !select)
        {
            move = false;
        }

        var backward = !forward;

        if (select)
        {
            // Find the end or beginning of selection being grown/moved
            var caretIndex = caret.Position.Location + caret.Position.Length;

            if (move)
            {
                var (forwardIndex, backwardIndex) = caret.GetOrderedIndices();

                if (forward)
                {
                    caretIndex = backwardIndex;
                }
                else
                {
                    caretIndex = forwardIndex;
                }
            }

            if (backward && caretIndex <= 0)
            {
                // The caret is already at the logical beginning of the line
                return caret;
            }

            if (forward && caretIndex >= _textContents.Text.GetCodePointLength())
            {
                // The caret is already at the logical end of the line
                return caret;
            }

            // Convert from code point space to code unit space
            int codeUnit = ConvertToCodeUnit(caretIndex);

            // Adjust index in search direction
            int searchAmount = backward ? -amount : amount;
            // Stepping in cluster space keeps combined characters together. For "a😀b" with the
            // emoji as one cluster, a forward step from code point 1 goes to code unit 1, then one
            // cluster on to code unit 3, which is code point 2.
            int nextClusterIndex = ConvertToClusterIndex(codeUnit) + searchAmount;

            // Convert back to code unit space
            int nextCodeUnit = ConvertFromClusterIndex(nextClusterIndex);

            // Convert back to code point space
            int nextIndex = ConvertToCodePoint(nextCodeUnit);

            if (move)
            {
                return TextCaret.Factory(caretIndex, nextIndex - caretIndex, caret.Overtype);
            }

            return TextCaret.Grow(caret, nextIndex - caretIndex);
        }
        else
        {
            var (forwardIndex, backwardIndex) = caret.GetOrderedIndices();

            // Move the caret to the beginning or end of the selection if there
            // is a selection
            if (forwardIndex != backwardIndex)
            {
                // With a selection, a plain left or right key only collapses it to one of its ends
                // and does not step further.
                return TextCaret.Factory(backward ? forwardIndex : backwardIndex, 0, caret.Overtype);
            }

            if (backward && forwardIndex <= 0)
            {
                // The caret is already at the logical beginning of the line
                return caret;
            }

            if (forward && forwardIndex >= _textContents.Text.GetCodePointLength())
            {
                // The caret is already at the logical end of the line
                return caret;
            }

            // Convert from code point space to code unit space
            int codeUnit = ConvertToCodeUnit(forwardIndex);

            // Adjust index in search direction
            int searchAmount = backward ? -amount : amount;
            int nextClusterIndex = ConvertToClusterIndex(codeUnit) + searchAmount;

            // Convert back to code unit space
            int nextCodeUnit = ConvertFromClusterIndex(nextClusterIndex);

            // Convert back to code point space
            int nextIndex = ConvertToCodePoint(nextCodeUnit);

            // Steps past either end are limited by ConvertToCodePoint, which clamps to the text
            // bounds.
            return TextCaret.Factory(nextIndex, 0, caret.Overtype);
        }
    }

    TextCaret AdvanceCaretVertically(TextCaret caret, bool down, bool select, int amount)
    {
        var caretPosition = caret.Position;

        // Vertical moves use the active end, Location+Length. First requires some line from
        // GetLineIndices to contain that code unit.
        var endIndex = caretPosition.Location + caretPosition.Length;
        var caretIndex = endIndex;

        var oldCodeUnit = ConvertToCodeUnit(endIndex);

        var lineIndices = GetLineIndices();
        var caretLine = lineIndices.First(metrics => oldCodeUnit >= metrics.start && oldCodeUnit <= metrics.end);

        var oldLineIndex = lineIndices.IndexOf(caretLine);
        var newLineIndex = down ? oldLineIndex + amount : oldLineIndex - amount;

        if (newLineIndex < 0)
        {
            newLineIndex = 0;
        }

        if (newLineIndex > lineIndices.Count - 1)
        {
            newLineIndex = lineIndices.Count - 1;
        }

        // If clamping leaves the caret on the same line, as on the first line with Up, the same
        // caret instance is returned.
        if (newLineIndex == oldLineIndex)
        {
            return caret;
        }

        // Capture the current character's X position.  I don't know what happens here
        // with right to left text, the current character on the left side may be the
        // next character on the right side
        var currentCharacterRegion = ToRect(DoGetCharacterRegion(oldCodeUnit, false));

        float xPosition;

        if (_preferredCaretXPosition != null)
        {
            // Should only exist iff we're in the middle of a state
            // where we're repeatedly trying to change the line that the
            // caret is on.  This value is not cleared when we also
            // try to pick the character closest to the one preceding
            // this sequence
            xPosition = _preferredCaretXPosition.Value;
        }
        else
        {
            xPosition = currentCharacterRegion.Left;
        }

        var newLine = lineIndices[newLineIndex];
        var newRange = new BritezaRange<int>(newLine.start, newLine.end - newLine.start);

        var characterRegions = DoGetCharacterRegions(newRange)
                                                               .Distinct()
                                                               .ToList()
                                                               .Select(r => ToRect(r))
                                                               .ToList();

        if (characterRegions.Count == 0)
        {
            // An empty line has no character regions, so the caret goes to its start while the
            // X position is kept for further vertical moves.
            _preferredCaretXPosition = xPosition;
            endIndex = ConvertToCodePoint(newLine.start);

            return select ? TextCaret.Grow(caret, endIndex - caretIndex) : TextCaret.Factory(endIndex, 0, caret.Overtype);
        }

        int indexToUse = -1;

        // The probe point lies at the preferred X, halfway down the first region of the target
        // line, and is tested against each region in turn.
        var newPosition = new BritezaPoint(xPosition, characterRegions[0].Top + characterRegions[0].Height * 0.5F);

        var foundIndex = characterRegions.FindIndex(r => r.Contains(newPosition));

        if (foundIndex >= 0)
        {
            // The region's position in the list is added to the line start to get a code unit.
            indexToUse = foundIndex + newLine.start;

            BritezaRect foundRegion = characterRegions[foundIndex];

            // A hit in the right half of a character puts the caret after it, skipping the low
            // surrogate of a pair. For example, with Left=40, Width=10 and X=47, the ratio is 0.7,
            // so the index advances.
            if ((xPosition - foundRegion.Left) / (foundRegion.Width) > 0.5F)
            {
                if (char.IsHighSurrogate(TextContents.Text, indexToUse))
                {
                    ++indexToUse;
                }

                ++indexToUse;
            }
        }

        if (indexToUse < 0)
        {
            // Couldn't find a matching character region
            //
            // Store the X position so we can keep trying to use it
            _preferredCaretXPosition = xPosition;

            // Pick the character closest to the left or right
            if (characterRegions[0].Left > xPosition)
            {
                // Pick the first character on the line
                indexToUse = GrammarIsRightToLeft ? newLine.end : newLine.start;
            }
            else
            {
                // Pick the last character on the line
                indexToUse = GrammarIsRightToLeft ? newLine.start : newLine.end;
            }
        }

        endIndex = ConvertToCodePoint(indexToUse);

        if (select)
        {
            // Selection grows by the distance from the old active end, so the anchor stays fixed.
            return TextCaret.Grow(caret, endIndex - caretIndex);
        }

        return TextCaret.Factory(endIndex, 0, caret.Overtype);
    }

    void AdvanceTextCaret(KeyCode key, KeyModifier modifiers)
    {
        var hasShift = modifiers.HasFlag(KeyModifier.Shift);
        var hasControl = modifiers.HasFlag(KeyModifier.Control);
        var hasAlt = modifiers.HasFlag(KeyModifier.Menu);

        var caret = _textCaret;

        // Control+Alt with Left/Right slides the current selection by one cluster instead of
        // growing it.
        if (key == KeyCode.Left || key == KeyCode.Right)
        {
            var hasCtrlAlt = (hasControl & hasAlt);
            caret = AdvanceCaretHorizontally(_textCaret, key == KeyCode.Right, hasShift || hasCtrlAlt, hasCtrlAlt, 1);
        }

        if (key == KeyCode.Home || key == KeyCode.End)
        {
            // Without Shift, an existing selection is first collapsed toward the key's direction
            // and the jump then starts from there.
            if (!hasShift)
            {
                if (caret.Position.Length != 0)
                {
                    caret = AdvanceCaretHorizontally(_textCaret, key == KeyCode.End, false, false, 1);
                }
            }

            var endIndex = caret.Position.Location + caret.Position.Length;

            var oldCodeUnit = ConvertToCodeUnit(endIndex);
            var oldClusterIndex = ConvertToClusterIndex(oldCodeUnit);

            var caretLine = GetLineIndices().First(metrics => oldCodeUnit >= metrics.start && oldCodeUnit <= metrics.end);

            var (_, newCodeUnit, lineEndIndex) = caretLine;

            int change = 0;
            bool right = key == KeyCode.End;

            if (right)
            {
                // The distance to the line's start or end is measured in clusters, so it can be
                // passed as the step amount to AdvanceCaretHorizontally.
                change = ConvertToClusterIndex(lineEndIndex) - oldClusterIndex;
            }
            else
            {
                var startCluster = ConvertToClusterIndex(newCodeUnit);

                change = oldClusterIndex - startCluster;
            }

            caret = AdvanceCaretHorizontally(caret, right, hasShift, false, change);
        }

        if (key == KeyCode.Up || key == KeyCode.Down)
        {
            // Control+Alt with Up/Down collapses to the first ordered index, moves one line, then
            // selects one cluster forward, so a one-character selection moves to the adjacent
            // line.
            var selectWithControl = hasControl & hasAlt;

            if (selectWithControl)
            {
                caret = TextCaret.Factory(caret.GetOrderedIndices().Item1, caret.Overtype);
            }

            caret = AdvanceCaretVertically(caret, key == KeyCode.Down, hasShift && !selectWithControl, 1);

            if (selectWithControl)
            {
                caret = AdvanceCaretHorizontally(caret, true, true, true, 1);
            }
        }

        if (key == KeyCode.PageDown || key == KeyCode.PageUp)
        {
            // Counts how many of the tallest lines fit strictly below the view height. With a view
            // of 100 and a maximum line height of 30, the totals 30, 60 and 90 fit and 120 does
            // not, giving 3 lines.
            float maxLineHeight = LineMetrics.Max(line => line.Height);

            int lines = 0;

            float totalHeight = 0;
            float viewHeight = TextVisual.Frame.Height;

            while (totalHeight + maxLineHeight < viewHeight)
            {
                totalHeight += maxLineHeight;
                ++lines;
            }

            caret = AdvanceCaretVertically(caret, key == KeyCode.PageDown, hasShift, lines);
        }

        // Preserve the prefereredCaretXPosition value while the arrow keys are pressed, since they do it intermediate steps
        // of changing the TextCaret.  This variable is otherwise always cleared when the caret is set.
        if (key == KeyCode.Left || key == KeyCode.Right || key == KeyCode.Home || key == KeyCode.End)
        {
            _preferredCaretXPosition = null;
        }

        // Keeps the preferred X for any TextCaret assignment made while the message window applies
        // the new position. The flag is cleared straight after.
        _keepPreferredCaretXPosition = true;
        ViewModel.PageSet.MessageWindow.SetCaretPosition(caret.Position);
        _keepPreferredCaretXPosition = false;
    }

    bool TryAdvanceTextCaret(KeyCode key, KeyModifier modifiers)
    {
        // Arrow keys accept no modifiers, Shift, or exactly Control+Alt. Home, End and the page
        // keys accept only no modifiers or Shift. Anything else, such as Control alone, is left
        // unhandled.
        var plainOrShift = modifiers == 0 || modifiers == KeyModifier.Shift;
        var ctrlAlt = modifiers == (KeyModifier.Control | KeyModifier.Menu);

        switch (key)
        {
            case KeyCode.Left:
            case KeyCode.Right:
            case KeyCode.Up:
            case KeyCode.Down:
                {
                    if (plainOrShift || ctrlAlt)
                    {
                        AdvanceTextCaret(key, modifiers);

                        return true;
                    }

                    break;
                }

            case KeyCode.Home:
            case KeyCode.End:
            case KeyCode.PageUp:
            case KeyCode.PageDown:
                {
                    if (plainOrShift)
                    {
                        AdvanceTextCaret(key, modifiers);

                        return true;
                    }

                    break;
                }
        }

        return false;
    }

    void OnKeyDown(object sender, IKeyEvent args)
    {
        TryAdvanceTextCaret(args.Key, args.Modifiers);
    }

    private Task OnCanvasDeviceReplaced(ICompositionCanvasDeviceReplacedArgs args)
    {
        // The render callback runs later. It checks BackgroundVisual so it does nothing when the
        // tree was never built or has been disposed, and otherwise repaints and refreshes the
        // offset and caret.
        args.Render += () =>
            {
                if (BackgroundVisual != null)
                {
                    Invalidate();

                    UpdateTextOffset(false);
                    UpdateTextCaret(false);
                }

                return Task.CompletedTask;
            };

        // The layout is rebuilt for the new device without an extra invalidation; the render
        // callback above handles the repaint.
        return DoUpdateTextLayout(false);
    }

    private void OnRasterizationScaleChanged(object sender, EventArgs args)
    {
        // A scale change only repaints the surface; the text layout is not rebuilt.
        Invalidate();
    }
}
