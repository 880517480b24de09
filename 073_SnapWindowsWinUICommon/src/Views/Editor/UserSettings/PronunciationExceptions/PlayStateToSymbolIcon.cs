/*
 * Converts a pronunciation exception preview state into the Symbol a XAML binding shows: pause
 * while playing, volume for every other state; ConvertBack returns null.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Snap.Core.ViewModels.Editor.UserSettings.PronunciationExceptions;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.PronunciationExceptions;

public class PlayStateToSymbolIcon : IValueConverter
{
    public object Convert(object value,
                          Type targetType,
                          object parameter,
                          string language)
    {
        // The unboxing cast requires a PronunciationExceptionPreviewState, so a null or
        // differently typed value throws.
        return (PronunciationExceptionPreviewState)value == PronunciationExceptionPreviewState.Playing
            ? Symbol.Pause
            : Symbol.Volume;
    }

    public object ConvertBack(object value,
                              Type targetType,
                              object parameter,
                              string language)
    {
        return null;
    }
}
