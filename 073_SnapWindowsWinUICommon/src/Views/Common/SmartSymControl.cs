/*
 * Hosts a SmartSymVisual composition visual that draws text and/or an image inside this element,
 * and keeps it in step with the control's dependency properties. The visual is built lazily in
 * OnLoaded from the current property values. Before that, every change callback except the Frame
 * one only stores its value. Once built, content properties (text, image, color, font, direction)
 * are pushed straight onto the visual. Layout properties only call Invalidate; the control passes
 * itself to the visual and exposes them through its explicit ISmartSymLayoutProperties members.
 * Frame, size and MaxSmartSymSize changes all recompute the drawing rectangle through
 * GetSmartSymRect, and Dispose tears down both visuals.
 */
using System;
using Briteza.DataStructures;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Snap.Core.Common;
using Snap.Windows.WinUI.Common.Common;

namespace Snap.Windows.WinUI.Common.Views.Common;

/// <summary>
/// Implements ISmartSymLayoutProperties explicitly, so its members are reachable only through that
/// interface and return float or flag forms of the public double and string properties.
/// </summary>
public class SmartSymControl : DataContextControl, IFrameView, ISmartSymLayoutProperties
{
    /// <summary>
    /// Container attached to this element in OnLoaded; null before the first load and after
    /// Dispose.
    /// </summary>
    private ContainerVisual? _rootVisual;
    /// <summary>
    /// Drawing visual; every change handler tests it for null, so values set before Loaded are read
    /// from the dependency properties when OnLoaded builds it.
    /// </summary>
    private SmartSymVisual? _visual;

    public SmartSymControl()
    {
        // Kept left-to-right; right-to-left content is signalled to the visual separately through
        // GrammarIsRightToLeft.
        FlowDirection = FlowDirection.LeftToRight;

        // OnLoaded builds the visual; OnSizeChanged only updates its frame once it exists.
        Loaded += OnLoaded;
        SizeChanged += OnSizeChanged;
    }

    public BritezaColor TextColor
    {
        get => (BritezaColor)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public BritezaRect Frame
    {
        get => (BritezaRect)GetValue(FrameProperty);
        set => SetValue(FrameProperty, value);
    }

    /// <summary>
    /// Registered without a default; when Frame is empty, GetSmartSymRect falls back to ActualWidth
    /// and ActualHeight.
    /// </summary>
    public static readonly DependencyProperty FrameProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(Frame),
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnFrameChanged(smartSymControl, args));

    public static readonly DependencyProperty TextColorProperty =
        DependencyPropertyHelper
            .CreateDependencyProperty(nameof(TextColor), SmartSymDefaults.DefaultTextColor,
                (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                    OnTextColorChanged(smartSymControl, args));

    public BritezaFontStyle BritezaFontStyle
    {
        get => (BritezaFontStyle)GetValue(BritezaFontStyleProperty);
        set => SetValue(BritezaFontStyleProperty, value);
    }

    public static readonly DependencyProperty BritezaFontStyleProperty =
        DependencyPropertyHelper
            .CreateDependencyProperty(nameof(BritezaFontStyle),
                (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                    OnFontStyleChanged(smartSymControl, args));

    public string FontKey
    {
        get => (string)GetValue(FontKeyProperty);
        set => SetValue(FontKeyProperty, value);
    }

    /// <summary>
    /// The font key string is handed to the visual as its FontFamily, both in OnLoaded and in
    /// OnFontKeyChanged.
    /// </summary>
    public static readonly DependencyProperty FontKeyProperty =
        DependencyPropertyHelper
            .CreateDependencyProperty(nameof(FontKey), defaultValue: "Cambridge",
                (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                    OnFontKeyChanged(smartSymControl, args));

    public double FontPointSize
    {
        get => (double)GetValue(FontPointSizeProperty);
        set => SetValue(FontPointSizeProperty, value);
    }

    /// <summary>
    /// Held as a double but narrowed to float with Convert.ToSingle wherever it reaches the visual.
    /// </summary>
    public static readonly DependencyProperty FontPointSizeProperty =
        DependencyPropertyHelper
            .CreateDependencyProperty(nameof(FontPointSize), 14.0,
                (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                    OnFontPointSizeChanged(smartSymControl, args));

    public BritezaHorizontalAlignment SmartSymHorizontalAlignment
    {
        get => (BritezaHorizontalAlignment)GetValue(SmartSymHorizontalAlignmentProperty);
        set => SetValue(SmartSymHorizontalAlignmentProperty, value);
    }

    public static readonly DependencyProperty SmartSymHorizontalAlignmentProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(SmartSymHorizontalAlignment),
            BritezaHorizontalAlignment.Center,
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnSmartSymHorizontalAlignmentChanged(smartSymControl, args));

    public BritezaVerticalAlignment SmartSymVerticalAlignment
    {
        get => (BritezaVerticalAlignment)GetValue(SmartSymVerticalAlignmentProperty);
        set => SetValue(SmartSymVerticalAlignmentProperty, value);
    }

    public static readonly DependencyProperty SmartSymVerticalAlignmentProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(SmartSymVerticalAlignment),
            BritezaVerticalAlignment.Center,
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnSmartSymVerticalAlignmentChanged(smartSymControl, args));

    public RelativeElementPlacement RelativeElementPlacement
    {
        get => (RelativeElementPlacement)GetValue(RelativeElementPlacementProperty);
        set => SetValue(RelativeElementPlacementProperty, value);
    }

    public static readonly DependencyProperty RelativeElementPlacementProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(RelativeElementPlacement),
            RelativeElementPlacement.Middle,
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnRelativeElementPlacementChanged(smartSymControl, args));

    public double Spacing
    {
        get => (double)GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    /// <summary>
    /// Not copied onto the visual; it is read as a float through ISmartSymLayoutProperties.Spacing,
    /// and changes only invalidate.
    /// </summary>
    public static readonly DependencyProperty SpacingProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(Spacing), -1.0,
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnSpacingChanged(smartSymControl, args));

    public double ImageRatio
    {
        get => (double)GetValue(ImageRatioProperty);
        set => SetValue(ImageRatioProperty, value);
    }

    public static readonly DependencyProperty ImageRatioProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(ImageRatio), 0.5,
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnImageRatioChanged(smartSymControl, args));

    public double ImagePadding
    {
        get => (double)GetValue(ImagePaddingProperty);
        set => SetValue(ImagePaddingProperty, value);
    }

    public static readonly DependencyProperty ImagePaddingProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(ImagePadding), (object)0.0,
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnImagePaddingChanged(smartSymControl, args));

    public SmartSymLayout SmartSymLayout
    {
        get => (SmartSymLayout)GetValue(SmartSymLayoutProperty);
        set => SetValue(SmartSymLayoutProperty, value);
    }

    public static readonly DependencyProperty SmartSymLayoutProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(SmartSymLayout),
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnSmartSymLayoutChanged(smartSymControl, args));

    public bool GrammarIsRightToLeft
    {
        get => (bool)GetValue(GrammarIsRightToLeftProperty);
        set => SetValue(GrammarIsRightToLeftProperty, value);
    }

    public static readonly DependencyProperty GrammarIsRightToLeftProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(GrammarIsRightToLeft),
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnGrammarIsRightToLeftChanged(smartSymControl, args));

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public static readonly DependencyProperty TextProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(Text),
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnTextChanged(smartSymControl, args));

    public IBritezaImage? Image
    {
        get => (IBritezaImage?)GetValue(ImageProperty);
        set => SetValue(ImageProperty, value);
    }

    public static readonly DependencyProperty ImageProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(Image),
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnImageChanged(smartSymControl, args));

    public BritezaSize? MaxSmartSymSize
    {
        get => (BritezaSize?)GetValue(MaxSmartSymSizeProperty);
        set => SetValue(MaxSmartSymSizeProperty, value);
    }

    public static readonly DependencyProperty MaxSmartSymSizeProperty =
        DependencyPropertyHelper.CreateDependencyProperty(nameof(MaxSmartSymSize),
            (SmartSymControl smartSymControl, DependencyPropertyChangedEventArgs args) =>
                OnMaxSmartSymSizeChanged(smartSymControl, args));

    /// <summary>
    /// These explicit members are how the layout-only properties reach the visual, which is why
    /// their change handlers call Invalidate instead of assigning a value.
    /// </summary>
    BritezaHorizontalAlignment ISmartSymLayoutProperties.HorizontalAlignment => SmartSymHorizontalAlignment;

    BritezaVerticalAlignment ISmartSymLayoutProperties.VerticalAlignment => SmartSymVerticalAlignment;

    SmartSymLayout ISmartSymLayoutProperties.SmartSymLayout => SmartSymLayout;

    RelativeElementPlacement ISmartSymLayoutProperties.RelativeElementPlacement => RelativeElementPlacement;

    /// <summary>
    /// Spacing, ImageRatio and ImagePadding are narrowed from double to float here.
    /// </summary>
    float ISmartSymLayoutProperties.Spacing => Convert.ToSingle(Spacing);

    float ISmartSymLayoutProperties.ImageRatio => Convert.ToSingle(ImageRatio);

    float ISmartSymLayoutProperties.ImagePadding => Convert.ToSingle(ImagePadding);

    /// <summary>
    /// A null, empty or whitespace-only Text counts as no text, even though the visual is still
    /// given the raw string.
    /// </summary>
    bool ISmartSymLayoutProperties.HasText => !string.IsNullOrWhiteSpace(Text);

    bool ISmartSymLayoutProperties.HasImage => Image != null;

    /// <summary>
    /// Releases the composition objects before handing the same flags to the base Dispose.
    /// </summary>
    protected override void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        if (disposing)
        {
            // These haven't been created if the control was never loaded
            if (_rootVisual != null)
            {
                // Children, including the SmartSymVisual's own visual, are detached before the
                // container itself is disposed.
                _rootVisual.Children.RemoveAll();
                _rootVisual.Dispose();
                _rootVisual = null;
            }

            // Null when the control never loaded, or when Dispose already ran.
            _visual?.Dispose();
            _visual = null;
        }

        base.Dispose(disposing, unconventionalDispose);
    }

    /// <summary>
    /// Loaded can fire more than once, for example when the element is re-added to the tree, so
    /// this guard prevents a second root visual and a second SmartSymVisual.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (_visual != null)
        {
            return;
        }

        _rootVisual = this.AttachVisual();

        // Only content properties and the frame are copied here; alignment, layout, placement,
        // spacing, ratio and padding are read later through the control passed as the second
        // argument.
        _visual = new SmartSymVisual(this.GetComposition(), this)
        {
            TextColor = TextColor,
            FontStyle = BritezaFontStyle,
            FontFamily = FontKey,
            FontSize = Convert.ToSingle(FontPointSize),
            GrammarIsRightToLeft = GrammarIsRightToLeft,
            Text = Text,
            Image = Image,
            Frame = GetSmartSymRect()
        };

        // Places the drawing visual above any other children of the attached container.
        _rootVisual.Children.InsertAtTop(_visual.Visual);
    }

    /// <summary>
    /// Builds the visual's rectangle at origin (0,0), so Frame's X and Y never reach the visual;
    /// only its size does. MaxSmartSymSize then shrinks each axis separately and centres it in the
    /// space it gave up. For example, an empty Frame with an actual size of 200 by 100 and a
    /// maximum of 120 by 150 gives width 120 and left (200 - 120) / 2 = 40. Height 100 is not above
    /// 150, so top stays 0, giving (40, 0, 120, 100).
    /// </summary>
    private BritezaRect GetSmartSymRect()
    {
        // IsEmpty decides the source: an explicit Frame wins; otherwise the element's laid-out
        // size is used, cast from double to float.
        var rect = !Frame.IsEmpty
            ? new BritezaRect(0, 0, Frame.Width, Frame.Height)
            : new BritezaRect(0, 0, (float)ActualWidth, (float)ActualHeight);
        if (MaxSmartSymSize.HasValue)
        {
            var left = rect.Left;
            var top = rect.Top;
            var width = rect.Width;
            var height = rect.Height;
            if (width > MaxSmartSymSize.Value.Width)
            {
                width = MaxSmartSymSize.Value.Width;
                // Half of the removed width goes to each side, which keeps the narrowed rectangle
                // centred.
                left = rect.Left + (rect.Width - width) / 2;
            }

            if (height > MaxSmartSymSize.Value.Height)
            {
                height = MaxSmartSymSize.Value.Height;
                // Same vertical centring: with rect height 300 and maximum 100, top becomes 0 +
                // (300 - 100) / 2 = 100.
                top = rect.Top + (rect.Height - height) / 2;
            }

            rect = new BritezaRect(left, top, width, height);
        }

        return rect;
    }

    /// <summary>
    /// Needed when Frame is empty, because the rectangle then follows ActualWidth and ActualHeight;
    /// before OnLoaded there is nothing to update.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (_visual != null)
        {
            _visual.Frame = GetSmartSymRect();
        }
    }

    /// <summary>
    /// Unlike the other handlers, this passes the frame on through SetFrame even before the visual
    /// exists. It then recomputes the rectangle rather than using the new value directly, so
    /// MaxSmartSymSize still applies.
    /// </summary>
    private static void OnFrameChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        var frame = (BritezaRect)args.NewValue;
        smartSymControl.SetFrame(frame);
        if (smartSymControl._visual != null)
            smartSymControl._visual.Frame = smartSymControl.GetSmartSymRect();
    }

    /// <summary>
    /// Content handlers cast NewValue and assign it directly; a change before load is picked up
    /// later by OnLoaded.
    /// </summary>
    private static void OnTextColorChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.TextColor = (BritezaColor)args.NewValue;
        }
    }

    private static void OnFontStyleChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.FontStyle = (BritezaFontStyle)args.NewValue;
        }
    }

    private static void OnFontKeyChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.FontFamily = (string)args.NewValue;
        }
    }

    /// <summary>
    /// NewValue is boxed as a double, so Convert.ToSingle is used rather than a direct cast to
    /// float.
    /// </summary>
    private static void OnFontPointSizeChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.FontSize = Convert.ToSingle(args.NewValue);
        }
    }

    /// <summary>
    /// Alignment values are not stored on the visual, so the handler only asks it to redraw and
    /// re-read them through ISmartSymLayoutProperties.
    /// </summary>
    private static void OnSmartSymHorizontalAlignmentChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Invalidate();
        }
    }

    private static void OnSmartSymVerticalAlignmentChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Invalidate();
        }
    }

    private static void OnRelativeElementPlacementChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Invalidate();
        }
    }

    /// <summary>
    /// Switching the layout mode likewise only invalidates; the new SmartSymLayout is read back
    /// through the explicit interface member.
    /// </summary>
    private static void OnSmartSymLayoutChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Invalidate();
        }
    }

    /// <summary>
    /// Direction is stored on the visual itself, so it is assigned instead of invalidated.
    /// </summary>
    private static void OnGrammarIsRightToLeftChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.GrammarIsRightToLeft = (bool)args.NewValue;
        }
    }

    /// <summary>
    /// Spacing, ImageRatio and ImagePadding all reach the visual only as floats through the
    /// interface, so these three handlers just invalidate.
    /// </summary>
    private static void OnSpacingChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Invalidate();
        }
    }

    private static void OnImageRatioChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Invalidate();
        }
    }

    private static void OnImagePaddingChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Invalidate();
        }
    }

    private static void OnTextChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Text = (string)args.NewValue;
        }
    }

    /// <summary>
    /// A null image is passed through as is, and HasImage then reports false.
    /// </summary>
    private static void OnImageChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Image = (IBritezaImage?)args.NewValue;
        }
    }

    /// <summary>
    /// The maximum affects only the computed rectangle, so the frame is rebuilt from scratch;
    /// clearing it restores the full Frame or actual size.
    /// </summary>
    private static void OnMaxSmartSymSizeChanged(SmartSymControl smartSymControl,
        DependencyPropertyChangedEventArgs args)
    {
        if (smartSymControl._visual != null)
        {
            smartSymControl._visual.Frame = smartSymControl.GetSmartSymRect();
        }
    }
}
