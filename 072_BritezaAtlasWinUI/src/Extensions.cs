using System;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Types;
using Windows.Foundation;
using Windows.UI.Text.Core;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;

namespace Briteza.Atlas.WinUI;

/// <summary>
/// Provides extension methods for WinUI types.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Converts a Size to a BritezaAtlasSize.
    /// </summary>
    /// <param name="size">The size to convert.</param>
    /// <returns>A BritezaAtlasSize.</returns>
    public static BritezaAtlasSize ToAtlasSize(this Size size)
    {
        // Math.Round defaults to banker's rounding, so 10.5 becomes 10 and 11.5 becomes 12 before
        // the cast to int.
        return new BritezaAtlasSize((int)Math.Round(size.Width), (int)Math.Round(size.Height));
    }
    
    /// <summary>
    /// Converts a Point to a BritezaAtlasPoint.
    /// </summary>
    /// <param name="point">The point to convert.</param>
    /// <returns>A BritezaAtlasPoint.</returns>
    public static BritezaAtlasPoint ToAtlasPoint(this Point point)
    {
        return new BritezaAtlasPoint((int)Math.Round(point.X), (int)Math.Round(point.Y));
    }
    
    /// <summary>
    /// Converts pointer routed event arguments to a BritezaAtlasMouseEventArgs.
    /// </summary>
    /// <param name="e">The event arguments to convert.</param>
    /// <param name="relativeTo">The element that the x,y coordinates will be relative to.</param>
    /// <returns>A BritezaAtlasMouseEventArgs.</returns>
    public static BritezaAtlasMouseEventArgs ToAtlasMouseEventArgs(this PointerRoutedEventArgs e, UIElement relativeTo)
    {
        // Coordinates are taken relative to relativeTo, not to the window.
        var point = e.GetCurrentPoint(relativeTo);
        var properties = point.Properties;

        var button = BritezaAtlasMouseButtons.None;
        // The update kind is checked as well, so a release event, which no longer reports the
        // button as pressed, still names the button. Left is checked first and wins when several
        // buttons are down.
        if (properties.IsLeftButtonPressed || properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed ||
            properties.PointerUpdateKind == PointerUpdateKind.LeftButtonReleased)
        {
            button = BritezaAtlasMouseButtons.Left;
        }
        else if (properties.IsRightButtonPressed || properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed ||
                 properties.PointerUpdateKind == PointerUpdateKind.RightButtonReleased)
        {
            button = BritezaAtlasMouseButtons.Right;
        }
        else if (properties.IsMiddleButtonPressed || properties.PointerUpdateKind == PointerUpdateKind.MiddleButtonPressed ||
                 properties.PointerUpdateKind == PointerUpdateKind.MiddleButtonReleased)
        {
            button = BritezaAtlasMouseButtons.Middle;
        }
        
        // The position is rounded the same way as in ToAtlasPoint.
        return new BritezaAtlasMouseEventArgs(button, 1, (int)Math.Round(point.Position.X), (int)Math.Round(point.Position.Y), 0);
    }
    
    /// <summary>
    /// Converts a BritezaAtlasMousePointer to a CoreCursorShape.
    /// </summary>
    /// <param name="britezaAtlasMousePointer">The BritezaAtlasMousePointer to convert.</param>
    /// <returns>A CoreCursorShape.</returns>
    public static InputSystemCursorShape ToCoreCursorShape(this BritezaAtlasMousePointer britezaAtlasMousePointer)
    {
        // Every pointer other than IBeam and Hand shows the arrow.
        return britezaAtlasMousePointer switch
        {
            BritezaAtlasMousePointer.IBeam => InputSystemCursorShape.IBeam,
            BritezaAtlasMousePointer.Hand => InputSystemCursorShape.Hand,
            _ => InputSystemCursorShape.Arrow
        };
    }
    
    /// <summary>
    /// Converts a BritezaAtlasKeyboardIntent to a CoreTextInputScope.
    /// </summary>
    /// <param name="intent">The BritezaAtlasKeyboardIntent to convert.</param>
    /// <returns>A CoreTextInputScope.</returns>
    internal static CoreTextInputScope ToCoreTextInputScope(this BritezaAtlasKeyboardIntent intent)
    {
        // None and Text both map to the Text scope. Any value not listed falls back to
        // CoreTextInputScope.Default.
        return intent switch
        {
            BritezaAtlasKeyboardIntent.None => CoreTextInputScope.Text,
            BritezaAtlasKeyboardIntent.Text => CoreTextInputScope.Text,
            BritezaAtlasKeyboardIntent.Number => CoreTextInputScope.Number,
            BritezaAtlasKeyboardIntent.Internet => CoreTextInputScope.Url,
            BritezaAtlasKeyboardIntent.Phone => CoreTextInputScope.TelephoneNumber,
            _ => CoreTextInputScope.Default
        };
    }
}
