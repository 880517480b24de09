/*
 * Acts as the accessibility container for the off-screen buttons, that is, buttons whose screen
 * rectangles lie outside the window content. It is never highlighted itself and only contributes
 * its buttons to the accessibility model. The constructor builds the button set from the hardware
 * type: GibbonGaze hardware gets that factory's buttons, and all other hardware gets one menu
 * button placed below the primary screen. Audio cue language changes are pushed down to every
 * button.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PInvoke;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.HardwareInfo;

namespace Snap.Windows.WinUI.Common.GibbonGaze;

public class WinUiOffscreenViewModel : SnapViewModelBase, IOffscreenViewModel
{
    private readonly OffscreenButtonViewModel[] _offscreenButtons;

    private readonly ILogger _logger;

    private readonly IOffscreenButtonHandler _offscreenButtonHandler;

    private readonly Window _window;

    private string? _audioCueLanguage;

    public WinUiOffscreenViewModel(ILogger<WinUiOffscreenViewModel> logger,
                                            IOffscreenButtonHandler offscreenButtonHandler,
                                            IHardwareInfoProvider hardwareInfoProvider,
                                            Window window)
    {
        _logger = logger;
        _offscreenButtonHandler = offscreenButtonHandler;
        _window = window;
        // Buttons are created once here; a later hardware change is not picked up.
        _offscreenButtons = FactoryOffscreenButtons(hardwareInfoProvider.GetHardwareInfo().HardwareType);

        // Pushes the current language, null at this point, to the new buttons.
        Localize();
    }

    public string? AudioCueLanguage
    {
        get =>  _audioCueLanguage;
        set
        {
            _audioCueLanguage = value;
            UpdateAudioCueLanguage();
        }
    }

    /// <summary>
    /// The container has no bounds of its own; only its buttons are placed in the model.
    /// </summary>
    public BritezaAccessRect AccessibilityBounds => default;

    public AccessibilityState AccessibilityState => AccessibilityState.Visible;

    public void AccessibilityHighlight(HighlightInfo highlightInfo)
    {
        // no op
    }

    public void PlayAccessibilityCue(AccessibilityCueOptions options, Action? finished)
    {
        // no op
        finished?.Invoke();
    }

    public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
        if (_offscreenButtons == null)
        {
            return;
        }

        foreach (var button in _offscreenButtons)
        {
            TryAddAccessibilityItemToScreenModel(model, button);
        }
    }

    public void Localize()
    {
        UpdateAudioCueLanguage();
    }

    /// <summary>
    /// Recomputes window-relative bounds from the screen rect each time the model is built, so the
    /// window can move between builds. A button is added only when it reports Visible after the
    /// update.
    /// </summary>
    private void TryAddAccessibilityItemToScreenModel(List<IAccessibilityItem> screenModel, OffscreenButtonViewModel button)
    {
        try
        {
            button.AccessibilityBounds = _window.ScreenToWindow(button.ScreenRect);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Exception thrown during Window.ScreenToWindow()");
            return; // the window may no longer exist so just fail
        }

        if (button.AccessibilityState == AccessibilityState.Visible)
        {
            screenModel.Add(button);
        }
    }

    private void UpdateAudioCueLanguage()
    {
        if (_offscreenButtons == null)
        {
            return;
        }

        foreach (var button in _offscreenButtons)
        {
            button.AudioCueLanguage = _audioCueLanguage;
        }
    }

    private OffscreenButtonViewModel[] FactoryOffscreenButtons( HardwareType hardwareType)
    {
        return hardwareType switch
        {
            HardwareType.GibbonGaze13 or
            HardwareType.GibbonGaze16 or
            HardwareType.GibbonGaze or
            HardwareType.GibbonGazeSlate => GibbonGazeOffscreenButtonViewModel.FactoryButtons(hardwareType),
            _ =>
            [
                new OffscreenButtonViewModel(
                    OffscreenButton.Menu,
                    _offscreenButtonHandler,
                    GetOffscreenMenuRect(),
                    null)
            ],
        };
    }

    /// <summary>
    /// Centres a half-width menu horizontally and places it 15 percent of the screen height below
    /// the bottom edge of the primary screen. For example, on a 1920 by 1080 screen it gives x 480,
    /// y 1242, width 960 and height 540.
    /// </summary>
    private static BritezaAccessRect GetOffscreenMenuRect()
    {
        var screenWidth = User32.GetSystemMetrics(User32.SystemMetric.SM_CXSCREEN);
	    var screenHeight = User32.GetSystemMetrics(User32.SystemMetric.SM_CYSCREEN);

	    const float OffscreenMenuPercentage = 0.5f;
	    int offscreenMenuX = 0;
	    int offscreenMenuY = screenHeight;
	    var offscreenMenuWidth = screenWidth * OffscreenMenuPercentage;
	    var offscreenMenuHeight = screenHeight / 2f; // set to half of the screen, so that the offscreen menu slides to normal menu position
	    var offscreenCenteredMenuX = offscreenMenuX + (screenWidth - offscreenMenuWidth) / 2f;
	    var offscreenCenteredMenuY = offscreenMenuY + screenHeight * 0.15f;

        return new BritezaAccessRect(offscreenCenteredMenuX, offscreenCenteredMenuY, offscreenMenuWidth, offscreenMenuHeight);
    }
}
