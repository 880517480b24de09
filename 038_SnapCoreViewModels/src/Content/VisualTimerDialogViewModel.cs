/*
 * Offers twelve fixed timer lengths, from 1 to 60 minutes, as selectable buttons. Choosing one
 * stores the minutes in SelectedMinutes and closes the dialog with Ok. The buttons are built once,
 * in the constructor. Each is an AccessibilitySelectableViewModel sharing the dialog's page set
 * and language, and BuildAccessibilityModel exposes them to scanning after the base dialog's own
 * items.
 */
using System;
using System.Collections.Generic;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Access;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Content;

public sealed class VisualTimerDialogViewModel : BehaviorSupportDialogViewModelBase
{
    /// <summary>
    /// Symbol ids passed to ISymbolService for button images; each one is paired with the minute
    /// value beside it in InitializeButtons.
    /// </summary>
    private static readonly int OneMinuteSymbolId = 762;
    private static readonly int TwoMinuteSymbolId = 763;
    private static readonly int ThreeMinuteSymbolId = 764;
    private static readonly int FiveMinuteSymbolId = 766;
    private static readonly int TenMinuteSymbolId = 771;
    private static readonly int FifteenMinuteSymbolId = 776;
    private static readonly int TwentyMinuteSymbolId = 781;
    private static readonly int TwentyFiveMinuteSymbolId = 786;
    private static readonly int ThirtyMinuteSymbolId = 791;
    private static readonly int FortyMinuteSymbolId = 12906;
    private static readonly int FortyFiveMinuteSymbolId = 10110;
    private static readonly int SixyMinuteSymbolId = 12912;

    public VisualTimerDialogViewModel(PageSet pageSet, ILanguageModel languageModel, Action<ModalResult> resultAction)
        : base(pageSet, languageModel, resultAction)
    {
        // The buttons copy PageSet and LanguageModel, so they are built here, after the base
        // constructor has run.
        InitializeButtons();
    }

    private AccessibilitySelectableViewModel[] _buttonData;
    public AccessibilitySelectableViewModel[] ButtonData
    {
        get { return _buttonData; }
        private set
        {
            if (Equals(_buttonData, value))
                return;
            _buttonData = value;
            RaisePropertyChanged(() => ButtonData);
        }
    }

    private int _selectedMinutes;
    public int SelectedMinutes
    {
        get { return _selectedMinutes; }
        private set
        {
            if (_selectedMinutes == value)
                return;
            _selectedMinutes = value;
            RaisePropertyChanged(() => SelectedMinutes);
        }
    }

    public override void Localize()
    {
        base.Localize();
        TitleText = Localizer.Instance.Localize("VisualTimerDialogTitle", LanguageModel.CultureInfo);
    }

    /// <inheritdoc />
    public override void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
    {
    }

    /// <inheritdoc />
    public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
        base.BuildAccessibilityModel(model, grouped);
        // Buttons are offered to AddToModelIfActive in array order, that is in ascending minutes.
        foreach (var buttonData in ButtonData)
            AddToModelIfActive(buttonData, model);
    }

    private void InitializeButtons()
    {
        ISymbolService symbolService = CoreIoc.Provider.Resolve<ISymbolService>();
        // Replaces the whole array in one assignment, so bindings see one ButtonData change.
        ButtonData = new[]
        {
            InitializeButton(1, OneMinuteSymbolId, symbolService),
            InitializeButton(2, TwoMinuteSymbolId, symbolService),
            InitializeButton(3, ThreeMinuteSymbolId, symbolService),
            InitializeButton(5, FiveMinuteSymbolId, symbolService),
            InitializeButton(10, TenMinuteSymbolId, symbolService),
            InitializeButton(15, FifteenMinuteSymbolId, symbolService),
            InitializeButton(20, TwentyMinuteSymbolId, symbolService),
            InitializeButton(25, TwentyFiveMinuteSymbolId, symbolService),
            InitializeButton(30, ThirtyMinuteSymbolId, symbolService),
            InitializeButton(40, FortyMinuteSymbolId, symbolService),
            InitializeButton(45, FortyFiveMinuteSymbolId, symbolService),
            InitializeButton(60, SixyMinuteSymbolId, symbolService),
        };
    }

    private AccessibilitySelectableViewModel InitializeButton(int minutes, int symbolId, ISymbolService symbolService)
    {
        // Label holds the short minutes text and AudioCue the longer form. No AudioCueKey is set,
        // so the stored AudioCue is what gets spoken. WillChangeScreen is true because a tap
        // closes the dialog. Each lambda captures its own minutes argument, so for example the
        // 5-minute button calls OnTimeSelected(5).
        return new AccessibilitySelectableViewModel
        {
            PageSet = PageSet,
            Image = symbolService.GetSymbolImage(symbolId),
            Label = VisualTimer.GetMinutesString(minutes, LanguageModel.CultureInfo),
            AudioCue = VisualTimer.GetMinutesStringIncludingMinutes(minutes, LanguageModel.CultureInfo),
            SingleTappedCommand = new BritezaCommand(() => OnTimeSelected(minutes)),
            AudioCueLanguage = LanguageModel.Name,
            WillChangeScreen = true
        };
    }

    private void OnTimeSelected(int timeInMinutes)
    {
        // Set before Close, so the value is already in place when the dialog reports its result.
        SelectedMinutes = timeInMinutes;
        Close(ModalResult.Ok);
    }
}
