using System;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using Panel = Microsoft.UI.Xaml.Controls.Panel;
using SolidColorBrush = Microsoft.UI.Xaml.Media.SolidColorBrush;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;
using Windows.UI;

namespace Briteza.Atlas.WinUI;

/// <summary>
/// Represents a caret service for text input in a WinUI application.
/// </summary>
public sealed class BritezaAtlasWinUITextCaretService : IBritezaAtlasTextCaretService
{
    /// <summary>
    /// Half of a blink cycle in milliseconds. The caret is visible from 0 to 500 ms, hidden from
    /// 500 to 1000 ms, and then the cycle repeats.
    /// </summary>
    private const int BlinkPeriod = 500;
    private readonly Rectangle _caret;
    private readonly Storyboard _blinkStoryboard;

    /// <summary>
    /// Initializes a new instance of the BritezaAtlasWinUITextCaretService class.
    /// </summary>
    /// <param name="owner">The owner of the caret service.</param>
    public BritezaAtlasWinUITextCaretService(Panel owner)
    {
        // The caret starts fully transparent, so adding it to the panel shows nothing until
        // ShowTextCaret is called.
        _caret = new Rectangle
        {
            Opacity = 0,
        };
        owner.Children.Add(_caret);
        _blinkStoryboard = new Storyboard();
        var animation = new DoubleAnimationUsingKeyFrames();
        animation.KeyFrames.Add(new DiscreteDoubleKeyFrame
        {
            KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
            Value = 1
        });
        animation.KeyFrames.Add(new DiscreteDoubleKeyFrame
        {
            KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(BlinkPeriod)),
            Value = 0
        });
        // This closing keyframe makes the timeline last 1000 ms, so the hidden phase gets its full
        // 500 ms before the repeat.
        animation.KeyFrames.Add(new DiscreteDoubleKeyFrame
        {
            KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(BlinkPeriod * 2)),
            Value = 1
        });
        Storyboard.SetTarget(animation, _caret);
        Storyboard.SetTargetProperty(animation, "Opacity");
        _blinkStoryboard.Children.Add(animation);
        _blinkStoryboard.RepeatBehavior = RepeatBehavior.Forever;
    }
    
    /// <summary>
    /// Gets a value indicating whether the caret is visible.
    /// </summary>
    public bool Visible
    {
        get; private set;
    }
    
    /// <summary>
    /// Gets the caret rectangle.
    /// </summary>
    public BritezaAtlasRect Rect
    {
        get; private set;
    }
    
    /// <summary>
    /// Occurs when the caret is updated.
    /// </summary>
    public event CaretUpdatedEvent? CaretUpdated;

    /// <summary>
    /// Shows the text caret.
    /// </summary>
    /// <param name="caretRect">The caret rectangle.</param>
    /// <param name="color">The caret color.</param>
    public void ShowTextCaret(BritezaAtlasRect caretRect, BritezaAtlasColor color)
    {
        Visible = true;
        Rect = caretRect;
        // Listeners are notified before the rectangle is resized and moved.
        CaretUpdated?.Invoke(true, caretRect);
        _caret.Width = caretRect.Width;
        _caret.Height = caretRect.Height;
        // Each channel is cast to byte, so channel values are expected in 0–255.
        _caret.Fill = new SolidColorBrush(Color.FromArgb((byte)color.A, (byte)color.R, (byte)color.G, (byte)color.B));
        // Canvas attached properties, which take effect when the owning panel is a Canvas.
        Microsoft.UI.Xaml.Controls.Canvas.SetLeft(_caret, caretRect.Left);
        Microsoft.UI.Xaml.Controls.Canvas.SetTop(_caret, caretRect.Top);
        _caret.Opacity = 1;
        // Begin restarts the timeline at 0, so every call shows the caret at once and resets the
        // blink phase.
        _blinkStoryboard.Begin();
    }
    
    /// <summary>
    /// Hides the text caret.
    /// </summary>
    public void HideTextCaret()
    {
        Visible = false;
        CaretUpdated?.Invoke(false, BritezaAtlasRect.Empty);
        _caret.Opacity = 0;
        // Stopping drops the animated value back to the local Opacity of 0, so the caret stays
        // hidden.
        _blinkStoryboard.Stop();
    }
}
