/*
 * Converts WinUI keyboard, pointer and manipulation event args into the symbol editor's own event
 * types, so views can pass input to the editor core without WinUI types. Each method reads its
 * WinUI event once and builds a new editor value, and no state is shared between calls. Pointer
 * positions are measured against an element the caller supplies and rounded, while gesture
 * positions are truncated.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Services;
using Snap.Core.SymbolEditor;
using Snap.Windows.WinUI.Common.Common;
using SkiaSharp;
using System;

namespace Snap.Windows.WinUI.Common.Views.SymbolEditor;

public static class Extensions
{
    public static EditorKeyEvent ToEditorKeyEvent(this KeyRoutedEventArgs e)
    {
        // The key is translated by Utils.MapKey, but the modifier state comes from
        // Utils.GetKeyState rather than from the event args.
        return new EditorKeyEvent(Utils.MapKey(e.Key), Utils.GetKeyState());
    }

    public static EditorMouseEventArgs ToEditorMouseEventArgs(this PointerRoutedEventArgs e, UIElement relativeTo)
    {
        // Only Control and Shift are carried over; any other modifier on the event is dropped.
        var modifiers = KeyModifier.None;
        if (e.KeyModifiers.HasFlag(global::Windows.System.VirtualKeyModifiers.Control))
        {
            modifiers |= KeyModifier.Control;
        }
        if (e.KeyModifiers.HasFlag(global::Windows.System.VirtualKeyModifiers.Shift))
        {
            modifiers |= KeyModifier.Shift;
        }
        // Coordinates are relative to relativeTo, so the caller must pass the element whose space
        // the editor draws in.
        var point = e.GetCurrentPoint(relativeTo);
        var properties = point.Properties;
        var buttons = EditorMouseButtons.None;
        // Checking the update kind as well as the pressed flag lets a release event, where the
        // pressed flag is already false, still report its button; the else-if chain means Left
        // wins when several are held.
        if (properties.IsLeftButtonPressed
            || properties.PointerUpdateKind == Microsoft.UI.Input.PointerUpdateKind.LeftButtonPressed // This is the case for touch devices
            || properties.PointerUpdateKind == Microsoft.UI.Input.PointerUpdateKind.LeftButtonReleased)
        {
            buttons = EditorMouseButtons.Left;
        }
        else if (properties.IsRightButtonPressed
            || properties.PointerUpdateKind == Microsoft.UI.Input.PointerUpdateKind.RightButtonPressed
            || properties.PointerUpdateKind == Microsoft.UI.Input.PointerUpdateKind.RightButtonReleased)
        {
            buttons = EditorMouseButtons.Right;
        }
        else if (
            properties.IsMiddleButtonPressed
            || properties.PointerUpdateKind == Microsoft.UI.Input.PointerUpdateKind.MiddleButtonPressed
            || properties.PointerUpdateKind == Microsoft.UI.Input.PointerUpdateKind.MiddleButtonReleased)
        {
            buttons = EditorMouseButtons.Right;
        }
        // Math.Round rounds halves to even by default: X 10.5 gives 10, 11.5 gives 12.
        return new EditorMouseEventArgs(buttons,
            (int)Math.Round(point.Position.X),
            (int)Math.Round(point.Position.Y),
            modifiers);
    }

    public static EditorGestureEventArgs ToEditorGestureEventArgs(this ManipulationUpdatedEventArgs e)
    {
        // The cast truncates the position (10.7 becomes 10), unlike the rounding used for
        // pointers; scale, rotation and translation are cumulative since the manipulation began,
        // and rotation is tagged as degrees.
        return new EditorGestureEventArgs(
            (int)e.Position.X,
            (int)e.Position.Y,
            (float)e.Cumulative.Scale,
            (float)e.Cumulative.Rotation,
            EditorGestureEventArgs.RotationUnit.Degrees,
            new SKPoint((float)e.Cumulative.Translation.X, (float)e.Cumulative.Translation.Y)
        );
    }

    public static EditorGestureEventArgs ToEditorGestureEventArgs(this ManipulationStartedEventArgs e)
    {
        return new EditorGestureEventArgs(
            (int)e.Position.X,
            (int)e.Position.Y,
            (float)e.Cumulative.Scale,
            (float)e.Cumulative.Rotation,
            EditorGestureEventArgs.RotationUnit.Degrees,
            new SKPoint((float)e.Cumulative.Translation.X, (float)e.Cumulative.Translation.Y)
        );
    }

    public static EditorGestureEventArgs ToEditorGestureEventArgs(this ManipulationCompletedEventArgs e)
    {
        return new EditorGestureEventArgs(
            (int)e.Position.X,
            (int)e.Position.Y,
            (float)e.Cumulative.Scale,
            (float)e.Cumulative.Rotation,
            EditorGestureEventArgs.RotationUnit.Degrees,
            new SKPoint((float)e.Cumulative.Translation.X, (float) e.Cumulative.Translation.Y)
        );
    }
}
