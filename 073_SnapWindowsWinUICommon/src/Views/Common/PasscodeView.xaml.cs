/*
 * Shows a passcode dialog bound to a PasscodeViewModel and feeds it the digits typed on the
 * keyboard. When the dialog loads, it subscribes to KeyDown on its parent window's content, and on
 * disposal it removes that handler. Each fresh key press is mapped to a number and passed to the
 * view model's NumberPressedCommand. Top-row and numeric-pad digit keys give 0–9, Backspace gives
 * 255, and the command is not run for any other key.
 */
using Microsoft.UI.Xaml;
using Snap.Core.ViewModels.Common;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class PasscodeView : SnapDialog
{

    public PasscodeView(PasscodeViewModel viewModel) :
        base("SnapContentDialogStyle")
    {
        this.InitializeComponent();

        this.DataContextHandler.DataContext = viewModel;
    }

    /// <summary>
    /// Gets the ViewModel
    /// </summary>
    public PasscodeViewModel ViewModel => (PasscodeViewModel)this.DataContext;

    protected override void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
    {
        var window = this.GetParentWindow();
        // If no parent window is found, nothing is subscribed and keyboard entry has no effect on
        // this dialog.
        if (window != null)
        {
            // Subscribing on the window content catches key presses routed to it, not only those
            // aimed at the dialog itself.
            window.Content.KeyDown += OnKeyDown;
        }

        base.OnLoaded(sender, routedEventArgs);
    }

    protected override void Dispose(bool disposing)
    {
        var window = this.GetParentWindow();
        if (window != null)
        {
            // This undoes the OnLoaded subscription so the window content stops calling into the
            // disposed dialog; it relies on the same parent window being found again.
            window.Content.KeyDown -= OnKeyDown;
        }

        base.Dispose(disposing);
    }

    private void OnKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Dismiss the repeated Key press
        if (args.KeyStatus.WasKeyDown)
        {
            return;
        }

        // For example, NumberPad7 yields 7 and runs the command, while a letter key returns false
        // and is skipped.
        if (CharacterFromKey(out var number, ref args))
        {
            this.ViewModel.NumberPressedCommand.Execute(number);
        }
    }

    /// <summary>
    /// Gets the number from key.
    /// </summary>
    /// <param name="number">The number the key stands for, 255 for backspace,
    /// otherwise 42</param>
    /// <param name="args">The key event arguments.</param>
    /// <returns>true if the key event has an associated number, false otherwise </returns>
    private static bool CharacterFromKey(out int number, ref KeyRoutedEventArgs args)
    {
        switch (args.Key)
        {
            case VirtualKey.Number0:
            case VirtualKey.NumberPad0:
                number = 0;
                return true;
            case VirtualKey.Number1:
            case VirtualKey.NumberPad1:
                number = 1;
                return true;
            case VirtualKey.Number2:
            case VirtualKey.NumberPad2:
                number = 2;
                return true;
            case VirtualKey.Number3:
            case VirtualKey.NumberPad3:
                number = 3;
                return true;
            case VirtualKey.Number4:
            case VirtualKey.NumberPad4:
                number = 4;
                return true;
            case VirtualKey.Number5:
            case VirtualKey.NumberPad5:
                number = 5;
                return true;
            case VirtualKey.Number6:
            case VirtualKey.NumberPad6:
                number = 6;
                return true;
            case VirtualKey.Number7:
            case VirtualKey.NumberPad7:
                number = 7;
                return true;
            case VirtualKey.Number8:
            case VirtualKey.NumberPad8:
                number = 8;
                return true;
            case VirtualKey.Number9:
            case VirtualKey.NumberPad9:
                number = 9;
                return true;
            case VirtualKey.Back:
                // Backspace is passed to the command as 255 rather than as a digit.
                number = 255;
                return true;
            default:
                // The false return tells the caller to discard this value.
                number = 42;
                return false;
        }
    }
}
