/*
 * Builds the physical off-screen buttons for the supported GibbonGaze hardware types and drives
 * their LEDs from accessibility highlight changes. FactoryButtons picks one of four sets of five
 * fixed screen rectangles by hardware type and mirrors them for right-to-left layouts. It then
 * creates one view model per button. AccessibilityHighlight maps the button to an LED, switches
 * off the LED lit by any earlier button, and then either animates or sets the intensity for the
 * highlight state. Every instance shares one static record of which LED is lit, so lighting one
 * button's LED turns off the one lit before it.
 */
using Microsoft.Extensions.Logging;
using Snap.Core;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using System;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.GibbonGazeAccessories;
using Briteza.HardwareInfo;

namespace Snap.Windows.WinUI.Common.GibbonGaze;

public class GibbonGazeOffscreenButtonViewModel : OffscreenButtonViewModel
{
    /// <summary>
    /// Shared across all instances; holds the LED left lit most recently, or null once it has been
    /// set below 0.1 intensity.
    /// </summary>
    private static GibbonGazeLed? _activeLed;

    /// <summary>
    /// Stays null on other hardware, which makes AccessibilityHighlight do nothing.
    /// </summary>
    private readonly ISnapGibbonGazeAsync? _gibbonGaze;

    public GibbonGazeOffscreenButtonViewModel(
        OffscreenButton button,
        IOffscreenButtonHandler offscreenButtonHandler,
        BritezaAccessRect screenRect,
        Func<bool>? canExecute)
        : base(button, offscreenButtonHandler, screenRect, canExecute)
    {
        // optionally grab the gaze interface if we are a gibbon gaze
        if (CoreIoc.Provider.Resolve<IHardwareInfoProvider>().GetHardwareInfo().IsGibbonGazeHardware())
        {
            _gibbonGaze = CoreIoc.Provider.Resolve<ISnapGibbonGazeAsync>();
        }
    }

    private static readonly BritezaAccessRect Gg13TriangleButtonRect = new(-222, 1176, 440, 500);

    private static readonly BritezaAccessRect Gg13SquareButtonRect = new(223, 1176, 445, 500);
    private static readonly BritezaAccessRect Gg13MenuButtonRect = new(673, 1176, 562, 500);
    private static readonly BritezaAccessRect Gg13VolumeDownButtonRect = new(1245, 1176, 440, 500);
    private static readonly BritezaAccessRect Gg13VolumeUpButtonRect = new(1690, 1176, 445, 500);

    private static readonly BritezaAccessRect Gg16TriangleButtonRect = new(-202, 1176, 400, 500);
    private static readonly BritezaAccessRect Gg16SquareButtonRect = new(203, 1176, 405, 500);
    private static readonly BritezaAccessRect Gg16MenuButtonRect = new(613, 1176, 694, 500);
    private static readonly BritezaAccessRect Gg16VolumeDownButtonRect = new(1312, 1176, 400, 500);
    private static readonly BritezaAccessRect Gg16VolumeUpButtonRect = new(1717, 1176, 405, 500);

    private static readonly BritezaAccessRect GgTd13TriangleButtonRect = new(240, 1253, 184, 184);
    private static readonly BritezaAccessRect GgTd13SquareButtonRect = new(424, 1253, 184, 184);
    private static readonly BritezaAccessRect GgTd13MenuButtonRect = new(628, 1253, 671, 184);
    private static readonly BritezaAccessRect GgTd13VolumeDownButtonRect = new(1319, 1253, 184, 184);
    private static readonly BritezaAccessRect GgTd13VolumeUpButtonRect = new(1503, 1253, 184, 184);

    private static readonly BritezaAccessRect GgTd16TriangleButtonRect = new(344, 1228, 156, 156);
    private static readonly BritezaAccessRect GgTd16SquareButtonRect = new(500, 1228, 156, 156);
    private static readonly BritezaAccessRect GgTd16MenuButtonRect = new(676, 1228, 568, 156);
    private static readonly BritezaAccessRect GgTd16VolumeDownButtonRect = new(1264, 1228, 156, 156);
    private static readonly BritezaAccessRect GgTd16VolumeUpButtonRect = new(1420, 1228, 156, 156);

    /// <summary>
    /// Any hardware type outside the four GibbonGaze types returns an empty array. The rectangles
    /// are screen coordinates passed to the base view model as each button's screen rect.
    /// </summary>
    public static OffscreenButtonViewModel[] FactoryButtons(HardwareType hardwareType)
    {
        if (hardwareType != HardwareType.GibbonGaze13
            && hardwareType != HardwareType.GibbonGaze16
            && hardwareType != HardwareType.GibbonGaze
            && hardwareType != HardwareType.GibbonGazeSlate)
        {
            return Array.Empty<OffscreenButtonViewModel>();
        }

        var triangleButtonRect = new BritezaAccessRect();
        var squareButtonRect = new BritezaAccessRect();
        var volumeDownButtonRect = new BritezaAccessRect();
        var volumeUpButtonRect = new BritezaAccessRect();
        var menuButtonRect = new BritezaAccessRect();

        if (hardwareType == HardwareType.GibbonGaze13)
        {
            triangleButtonRect = Gg13TriangleButtonRect;
            squareButtonRect = Gg13SquareButtonRect;
            volumeDownButtonRect = Gg13VolumeDownButtonRect;
            volumeUpButtonRect = Gg13VolumeUpButtonRect;
            menuButtonRect = Gg13MenuButtonRect;
        }
        else if (hardwareType == HardwareType.GibbonGaze16)
        {
            triangleButtonRect = Gg16TriangleButtonRect;
            squareButtonRect = Gg16SquareButtonRect;
            volumeDownButtonRect = Gg16VolumeDownButtonRect;
            volumeUpButtonRect = Gg16VolumeUpButtonRect;
            menuButtonRect = Gg16MenuButtonRect;
        }
        else if (hardwareType == HardwareType.GibbonGaze)
        {
            triangleButtonRect = GgTd13TriangleButtonRect;
            squareButtonRect = GgTd13SquareButtonRect;
            volumeDownButtonRect = GgTd13VolumeDownButtonRect;
            volumeUpButtonRect = GgTd13VolumeUpButtonRect;
            menuButtonRect = GgTd13MenuButtonRect;
        }
        else if (hardwareType == HardwareType.GibbonGazeSlate)
        {
            triangleButtonRect = GgTd16TriangleButtonRect;
            squareButtonRect = GgTd16SquareButtonRect;
            volumeDownButtonRect = GgTd16VolumeDownButtonRect;
            volumeUpButtonRect = GgTd16VolumeUpButtonRect;
            menuButtonRect = GgTd16MenuButtonRect;
        }

        // The mirroring span runs from the triangle button's left edge to the volume-up button's
        // right edge, so RTL flips the whole row around its own middle.
        var offscreenBoundsX = triangleButtonRect.Left;
        var offscreenBoundsWidth = volumeUpButtonRect.Right - triangleButtonRect.Left;

        var offscreenButtonHandler = CoreIoc.Provider.Resolve<IOffscreenButtonHandler>();
        return
        [
            new GibbonGazeOffscreenButtonViewModel(
                OffscreenButton.Triangle,
                offscreenButtonHandler,
                MaybeAdjustForRTL(triangleButtonRect, offscreenBoundsX, offscreenBoundsWidth),
                null),
            new GibbonGazeOffscreenButtonViewModel(
                OffscreenButton.Square,
                offscreenButtonHandler,
                MaybeAdjustForRTL(squareButtonRect, offscreenBoundsX, offscreenBoundsWidth),
                null),
            new GibbonGazeOffscreenButtonViewModel(
                OffscreenButton.VolumeDown,
                offscreenButtonHandler,
                MaybeAdjustForRTL(volumeDownButtonRect, offscreenBoundsX, offscreenBoundsWidth),
                null),
            new GibbonGazeOffscreenButtonViewModel(
                OffscreenButton.VolumeUp,
                offscreenButtonHandler,
                MaybeAdjustForRTL(volumeUpButtonRect, offscreenBoundsX, offscreenBoundsWidth),
                null),
            new GibbonGazeOffscreenButtonViewModel(
                OffscreenButton.Menu,
                offscreenButtonHandler,
                MaybeAdjustForRTL(menuButtonRect, offscreenBoundsX, offscreenBoundsWidth),
                null)
        ];
    }

    public override void AccessibilityHighlight(HighlightInfo highlightInfo)
    {
        if (_gibbonGaze == null)
        {
            return;
        }

        // Under eye gestures, LEDs are driven only while access is paused.
        if (_buttonHandler.User.AccessMethodState == AccessMethodState.EyeGestures && !PauseAccessible)
        {
            return;
        }

        try
        {
            var led = ButtonToLed(OffscreenButton);

            if (led != _activeLed && _activeLed != null)
            {
                // we have to explicitly shut down the last active led here, because
                // if it is for the same screen button then the code below won't realize that the
                // highlight state has changed as it uses a reference to the button that is bound
                _gibbonGaze.SetLedIntensityAsync((GibbonGazeLed)_activeLed, 0f).FireAndForget();
                _activeLed = null;
            }

            if (led == null)
            {
                return; // no LED for buttonless screens
            }

            var sharpen = AccessMethodSharpen.Disabled;
            // The selected-with-timing case is the only one that can yield a sharpen setting;
            // every other state uses the fixed intensities below.
            if (_buttonHandler != null && highlightInfo.State == HighlightState.Selected && highlightInfo.Timing != null)
            {
                sharpen = _buttonHandler.User.Settings.GetAccessMethodSharpen(highlightInfo.Timing.Value);
            }

            if (sharpen.Type != SharpenType.None)
            {
                // Fraction of the dwell already passed, where a zero total counts as complete. For
                // example, a total of 1000 with 250 left gives 0.75, and the LED animates from
                // 0.75 to full over the remaining 250.
                var timeElapsed = sharpen.Timing.TotalTime == 0 ? 1f : 1f - (float)sharpen.Timing.TimeLeft / sharpen.Timing.TotalTime;
                // The LED calls are started without awaiting, so this method returns before the
                // hardware changes; failures there do not reach the catch below.
                _gibbonGaze.AnimateLedIntensityAsync((GibbonGazeLed)led, timeElapsed, 1.0f, sharpen.Timing.TimeLeft).FireAndForget();
                _activeLed = led;
            }
            else
            {
                float value = 0f;

                if (highlightInfo.State == HighlightState.Unselected)
                {
                    value = 0f;
                }
                else if (highlightInfo.State == HighlightState.Highlighted)
                {
                    value = 0.5f;
                }
                else if (highlightInfo.State == HighlightState.Selected)
                {
                    value = 1f;
                }

                _gibbonGaze.SetLedIntensityAsync((GibbonGazeLed)led, value).FireAndForget();
                // Unselected and any unmatched state give 0, so the LED is not kept as active.
                _activeLed = value < 0.1 ? null : led;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The menu button, and any other button, has no LED and maps to null.
    /// </summary>
    private static GibbonGazeLed? ButtonToLed(OffscreenButton button)
    {
        switch (button)
        {
            case OffscreenButton.Triangle:
                return GibbonGazeLed.Button1;
            case OffscreenButton.Square:
                return GibbonGazeLed.Button2;
            case OffscreenButton.VolumeDown:
                return GibbonGazeLed.Button3;
            case OffscreenButton.VolumeUp:
                return GibbonGazeLed.Button4;
            default:
                return null;
        }
    }

    /// <summary>
    /// Reflects the rect about the span's midpoint. For example, with span x 0 and width 100, a
    /// rect at left 10 and width 20 gives midpoint 50 and distance -40, so the new left is 50 + 40
    /// - 20 = 70, covering 70 to 90 instead of 10 to 30.
    /// </summary>
    private static BritezaAccessRect MaybeAdjustForRTL(BritezaAccessRect rect, float screenX, float screenW)
    {
        if (SnapLayoutHelper.UserInterfaceLayoutDirection != UserInterfaceLayoutDirection.RightToLeft)
        {
            return rect;
        }

        var screenMidpointX = screenX + (screenW / 2.0f);
        var distFromScreenMid = rect.Left - screenMidpointX;
        return new BritezaAccessRect(screenMidpointX - distFromScreenMid - rect.Width, rect.Top, rect.Width, rect.Height);
    }
}
