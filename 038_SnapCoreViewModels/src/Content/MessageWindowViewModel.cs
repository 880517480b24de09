/*
 * Presents a page set's message window to the view. A one-way binding copies symbol tokens, text,
 * highlights, carets and grammar culture from the model's message window into this view model, and
 * each setter raises change notifications and recomputes the state that depends on it. Border and
 * text-selection colors are derived from the text, page and window colors. Caret visibility and
 * blinking are recomputed from the page set mode, printing mode, open dialogs, app activity and
 * caret position. The constructor registers with the application event service and the dialog
 * presenter and subscribes to the highlight setting, and Dispose(true) undoes all of these, so
 * instances should be disposed when no longer shown.
 */
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using static Snap.Core.DataModel.Impl.MessageWindow;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Content;

public abstract class MessageWindowViewModel : AccessibilitySelectableViewModel, IDisposable, IApplicationEventHandler, IGazeSelectionAccessibilitySelectable {

    #region Constructors

    /// <summary>
    /// Without a page set view model (or one with no page set), the model binding and the
    /// highlight-setting subscription are never created and the tap command does nothing.
    /// </summary>
    protected MessageWindowViewModel(IPageSetViewModel pageSetViewModel, IDialogPresenter dialogPresenter)
    {
        _fontService = CoreIoc.Provider.Resolve<IFontService>();
        _appEventService = CoreIoc.Provider.Resolve<IApplicationEventService>();
        _appEventService.RegisterApplicationEventHandler(this);
        _dialogPresenter = dialogPresenter;
        _dialogPresenter.OnShowDialog += OnDialogPresenterShowDialog;
        _dialogPresenter.OnCloseTopDialog += OnDialogPresenterCloseTopDialog;
        PageSetViewModel = pageSetViewModel;
        PageSet = PageSetViewModel?.PageSet;
        if (PageSet != null)
        {
            // The binding description lists which model values flow into which properties here;
            // because it writes through the setters, the caret, label and culture updates in those
            // setters run for model changes too.
            _messageWindowBindingContext = new SimpleOneWayBindingContext<MessageWindowViewModel, IMessageWindow>(this, PageSet.MessageWindow, MessageWindowBindingDescription, true);
            // Only the HighlightColor notification is raised on a setting change; the getter reads
            // the setting itself, so no stored state needs updating.
            _highlightMessageWindowSubscription = PageSet.User?.Settings.SafeWeakSubscribe<bool>(nameof(UserSettings.HighlightMessageWindow), OnHighlightMessageWindowChanged);
        }
        // A single tap asks the model's message window to speak; the null-conditional calls make
        // it a no-op when the page set or its window is absent.
        SingleTappedCommand = new BritezaCommand(() => PageSet?.MessageWindow?.Speak());
        // Assigned last so the setter can fill AudioCue and AudioCueLanguage; if the culture is
        // null it equals the initial null field and the setter returns early.
        LocalizationCultureInfo = Locale.Strings.Culture;
    }

    #endregion

    #region Public Properties

    DataModel.Impl.MessageWindow.TextCaret _textCaret;
    /// <summary>
    /// No equality check: every assignment raises the notification and recomputes ShowCaret, even
    /// if the caret value is unchanged.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    public TextCaret TextCaret
    {
        get => _textCaret;
        set
        {
            _textCaret = value;
            this.SafeRaisePropertyChanged(nameof(TextCaret));
            UpdateShowCaret();
        }
    }

    SymbolCaret _symbolCaret;
    public SymbolCaret SymbolCaret
    {
        get => _symbolCaret;
        private set
        {
            _symbolCaret = value;
            this.SafeRaisePropertyChanged(nameof(SymbolCaret));
        }
    }

    public int CornerRadius => DefaultCornerRadius;

    public float BorderThickness => 3;

    /// <summary>
    /// This property returns a BritezaColor which is a constant blue.
    /// </summary>
    public BritezaColor CopyToBorderColor => BritezaColors.BlueCopyToButtonTopBar;

    BritezaColor _textColor;
    public BritezaColor TextColor
    {
        get => _textColor;
        set
        {
            // The static Equals also handles a null old or new color.
            if (Equals(_textColor, value))
                return;
            _textColor = value;
            this.SafeRaisePropertyChanged(nameof(TextColor));
            // BorderColor depends on both TextColor and PageBackgroundColor, so a change to either
            // recomputes it.
            UpdateBorderColor();
        }
    }

    BritezaFontStyle fontStyle;
    public BritezaFontStyle FontStyle
    {
        get => fontStyle;
        set
        {
            if (fontStyle == value)
                return;
            fontStyle = value;
            this.SafeRaisePropertyChanged(nameof(FontStyle));
        }
    }

    BritezaColor _backgroundColor;
    public BritezaColor BackgroundColor
    {
        get => _backgroundColor;
        set
        {
            if (Equals(_backgroundColor, value))
                return;
            _backgroundColor = value;
            this.SafeRaisePropertyChanged(nameof(BackgroundColor));
            // The selection color is derived from the window background, so it is recomputed here.
            UpdateTextSelectionColor();
        }
    }

    BritezaColor _pageBackgroundColor;
    public BritezaColor PageBackgroundColor
    {
        get => _pageBackgroundColor;
        set
        {
            if (Equals(_pageBackgroundColor, value))
                return;
            _pageBackgroundColor = value;
            this.SafeRaisePropertyChanged(nameof(PageBackgroundColor));
            UpdateBorderColor();
        }
    }

    BritezaColor textSelectionColor = DefaultTextSelectionColor;
    public BritezaColor TextSelectionColor
    {
        get => textSelectionColor;
        private set
        {
            if (Equals(textSelectionColor, value))
                return;
            textSelectionColor = value;
            this.SafeRaisePropertyChanged(nameof(TextSelectionColor));
        }
    }

    BritezaColor borderColor;
    public BritezaColor BorderColor
    {
        get => borderColor;
        private set
        {
            if (Equals(borderColor, value))
                return;
            borderColor = value;
            this.SafeRaisePropertyChanged(nameof(BorderColor));
        }
    }

    bool labelAboveSymbol;
    public bool LabelAboveSymbol
    {
        get => labelAboveSymbol;
        set
        {
            if (labelAboveSymbol == value)
                return;
            labelAboveSymbol = value;
            this.SafeRaisePropertyChanged(nameof(LabelAboveSymbol));
        }
    }

    BritezaColor _highlightColor;
    public BritezaColor HighlightColor
    {
        // The stored color is kept while highlighting is off and Clear is returned instead, so
        // turning the setting back on shows the previous color without a new assignment.
        get => PageSet.User.Settings.HighlightMessageWindow ?
               _highlightColor : BritezaColors.Clear;
        set
        {
            if (Equals(_highlightColor, value))
                return;
            _highlightColor = value;
            this.SafeRaisePropertyChanged(nameof(HighlightColor));
        }
    }

    string modelFontFamily;
    public string ModelFontFamily
    {
        get => modelFontFamily;
        set
        {
            if (string.Equals(modelFontFamily, value, StringComparison.Ordinal))
                return;
            modelFontFamily = value;
            // FontFamily is computed from this value, so its notification is raised as well.
            this.SafeRaisePropertyChanged(nameof(FontFamily));
            this.SafeRaisePropertyChanged(nameof(ModelFontFamily));
        }
    }

    /// <summary>
    /// Resolved through the font service on each read, which turns the model's family name into the
    /// best available font id.
    /// </summary>
    public string FontFamily => _fontService.GetBestMatchingFontId(ModelFontFamily, false);

    float fontSize;
    public float FontSize
    {
        get => fontSize;
        set
        {
            if (fontSize == value)
                return;
            fontSize = value;
            // FontPointSize is derived from FontSize, so both are notified.
            this.SafeRaisePropertyChanged(nameof(FontPointSize));
            this.SafeRaisePropertyChanged(nameof(FontSize));
        }
    }

    IGridLayoutValues gridLayoutValues;
    public IGridLayoutValues GridLayoutValues
    {
        get => gridLayoutValues;
        set
        {
            if (Equals(gridLayoutValues, value))
                return;
            gridLayoutValues = value;
            // FontPointSize also uses the grid's nominal size, so it is notified along with this
            // property.
            this.SafeRaisePropertyChanged(nameof(FontPointSize));
            this.SafeRaisePropertyChanged(nameof(GridLayoutValues));
        }
    }

    /// <summary>
    /// Font size expressed as a point
    /// </summary>
    public float FontPointSize
    {
        get
        {
            float pixelSize = FontSize;
            // Scales by the diagonal of the nominal size; for example a 3 by 4 size gives 5, and a
            // FontSize of 2 gives 0.1717 × 5 × 2 ≈ 1.72, which the next check raises to the
            // minimum of 2.
            double messageWindowSize = Math.Sqrt(Math.Pow(GridLayoutValues.NominalSize.Width, 2) + Math.Pow(GridLayoutValues.NominalSize.Height, 2));
            double fontPointSize = 0.17167381942272186 * messageWindowSize * pixelSize;
            if (fontPointSize < 2)
                fontPointSize = 2;
            return (float)fontPointSize;
        }
    }

    bool speakButtonVisible;
    public bool SpeakButtonVisible
    {
        get => speakButtonVisible;
        set
        {
            if (speakButtonVisible == value)
                return;
            speakButtonVisible = value;
            // AccessibilityState and WeightOnly both read SpeakButtonVisible, so they are notified
            // as well.
            this.SafeRaisePropertyChanged(nameof(AccessibilityState));
            this.SafeRaisePropertyChanged(nameof(WeightOnly));
            this.SafeRaisePropertyChanged(nameof(SpeakButtonVisible));
        }
    }

    IObservableSymbolTokenCollection symbolTokens;
    public IObservableSymbolTokenCollection SymbolTokens
    {
        get => symbolTokens;
        set
        {
            if (Equals(symbolTokens, value))
                return;
            symbolTokens = value;
            this.SafeRaisePropertyChanged(nameof(SymbolTokens));
        }
    }

    SymbolTokenHighlight currentSymbolTokenHighlight;
    public SymbolTokenHighlight CurrentSymbolTokenHighlight
    {
        get => currentSymbolTokenHighlight;
        set
        {
            if (EqualityComparer<SymbolTokenHighlight>.Default.Equals(currentSymbolTokenHighlight, value))
                return;
            currentSymbolTokenHighlight = value;
            this.SafeRaisePropertyChanged(nameof(CurrentSymbolTokenHighlight));
        }
    }

    IAttributedText _textContents;
    [PropertyChanged.DoNotCheckEquality]
    public IAttributedText TextContents
    {
        get => _textContents;
        set
        {
            _textContents = value;
            // Label returns the text of TextContents, so it changes with every new contents.
            this.SafeRaisePropertyChanged(nameof(Label));
            this.SafeRaisePropertyChanged(nameof(TextContents));
            // Whether the caret is at the end depends on the text length, so caret visibility is
            // recomputed.
            UpdateShowCaret();
        }
    }

    /// <inheritdoc cref="AccessibilityItem.Label"/>
    public override string Label => TextContents?.Text;

    TextTokenHighlight currentTextHighlight;
    public TextTokenHighlight CurrentTextHighlight
    {
        get => currentTextHighlight;
        set
        {
            if (EqualityComparer<TextTokenHighlight>.Default.Equals(currentTextHighlight, value))
                return;
            currentTextHighlight = value;
            this.SafeRaisePropertyChanged(nameof(CurrentTextHighlight));
        }
    }

    IPageSetViewModel PageSetViewModel { get; }
    public override IPageSet PageSet => base.PageSet;

    PageSetMode _pageSetMode;
    public PageSetMode PageSetMode
    {
        get => _pageSetMode;
        set
        {
            if (_pageSetMode == value)
                return;
            _pageSetMode = value;
            this.SafeRaisePropertyChanged(nameof(PageSetMode));
            // The mode decides whether the caret blinks and whether it shows in CopyTo mode; the
            // current app activity is passed because there is no new app event here.
            UpdateBlinkCaret(_appEventService.Active);
            UpdateShowCaret();
        }
    }

    CultureInfo _localizationCultureInfo;
    /// <summary>
    /// Language that the view should be localized to.
    /// </summary>
    public CultureInfo LocalizationCultureInfo
    {
        get => _localizationCultureInfo;
        set
        {
            if (Equals(_localizationCultureInfo, value))
                return;
            _localizationCultureInfo = value;
            this.SafeRaisePropertyChanged(nameof(LocalizationCultureInfo));
            // The cue is localized into the new culture; its language is the culture name
            // conformed to ISO form, or null when the culture is null.
            AudioCue = Localizer.Instance.Localize("MessageWindowCue", _localizationCultureInfo);
            AudioCueLanguage = _localizationCultureInfo?.Name != null ? LanguageUtilities.ConformToIso(_localizationCultureInfo?.Name) : null;
        }
    }

    CultureInfo effectiveGrammarCultureInfo;
    public CultureInfo EffectiveGrammarCultureInfo
    {
        get => effectiveGrammarCultureInfo;
        private set
        {
            if (Equals(effectiveGrammarCultureInfo, value))
                return;
            effectiveGrammarCultureInfo = value;
            this.SafeRaisePropertyChanged(nameof(EffectiveGrammarCultureInfo));
        }
    }

    CultureInfo _grammarCultureInfo;
    /// <summary>
    /// No equality check: each assignment from the model re-pushes the font and direction to the
    /// secondary display controller even if the culture is the same.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    CultureInfo GrammarCultureInfo
    {
        get => _grammarCultureInfo;
        set
        {
            _grammarCultureInfo = value;
            this.SafeRaisePropertyChanged(nameof(GrammarCultureInfo));
            // A null grammar culture falls back to the active language model's culture; this must
            // be set first because the direction and font lines below read it.
            EffectiveGrammarCultureInfo = _grammarCultureInfo ?? PageSet?.ActiveLanguageModel?.CultureInfo;
            GrammarIsRightToLeft = EffectiveGrammarCultureInfo?.TextInfo.IsRightToLeft ?? false;
            // The secondary display gets the default font for the effective culture and the same
            // direction flag, keeping it in step with this view.
            SecondaryDisplayController.FontFamily = CultureFontProvider.GetDefaultFontFamilyForCulture(EffectiveGrammarCultureInfo);
            SecondaryDisplayController.GrammarIsRightToLeft = GrammarIsRightToLeft;
        }
    }

    bool _alwaysShowMessageWindowCaret;
    public bool AlwaysShowMessageWindowCaret
    {
        get => _alwaysShowMessageWindowCaret;
        set
        {
            if (_alwaysShowMessageWindowCaret == value)
                return;
            _alwaysShowMessageWindowCaret = value;
            this.SafeRaisePropertyChanged(nameof(AlwaysShowMessageWindowCaret));
            UpdateShowCaret();
        }
    }

    /// <summary>
    /// Starts true and holds until the first UpdateBlinkCaret call.
    /// </summary>
    bool blinkCaret = true;
    public bool BlinkCaret
    {
        get => blinkCaret;
        private set
        {
            if (blinkCaret == value)
                return;
            blinkCaret = value;
            this.SafeRaisePropertyChanged(nameof(BlinkCaret));
        }
    }

    bool showCaret;
    public bool ShowCaret
    {
        get => showCaret;
        private set
        {
            if (showCaret == value)
                return;
            showCaret = value;
            this.SafeRaisePropertyChanged(nameof(ShowCaret));
        }
    }

    bool grammarIsRightToLeft;
    public bool GrammarIsRightToLeft
    {
        get => grammarIsRightToLeft;
        private set
        {
            if (grammarIsRightToLeft == value)
                return;
            grammarIsRightToLeft = value;
            this.SafeRaisePropertyChanged(nameof(GrammarIsRightToLeft));
        }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Becoming active lets the caret blink again, still subject to the dialog and mode checks in
    /// UpdateBlinkCaret.
    /// </summary>
    public Task OnAppDidBecomeActive()
    {
        UpdateBlinkCaret(true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The caret stops blinking while the app is inactive.
    /// </summary>
    public Task OnAppWillResignActive()
    {
        UpdateBlinkCaret(false);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Inactive when the base says so, when there is no user or the page set is in Edit mode, or
    /// when the speak button is visible for a gaze-selection or mouse-dwell user; for example a
    /// Use-mode user of another access method with the speak button visible gets Active.
    /// </summary>
    public override AccessibilityState AccessibilityState
    {
        get
        {
            if (base.AccessibilityState == AccessibilityState.Inactive)
                return AccessibilityState.Inactive;

            if (PageSet?.User == null || PageSet.Mode == PageSetMode.Edit)
                return AccessibilityState.Inactive;

            AccessMethodType accessMethodType = PageSet.User.AccessMethodType;

            if (SpeakButtonVisible && accessMethodType is AccessMethodType.GazeSelection or AccessMethodType.MouseDwell)
                return AccessibilityState.Inactive;

            return AccessibilityState.Active;
        }
    }

    /// <summary>
    /// Mirrors SpeakButtonVisible, which is why that setter notifies this property.
    /// </summary>
    public bool? WeightOnly => SpeakButtonVisible;

    /// <summary>
    /// Always null; no per-item dwell time is supplied here.
    /// </summary>
    public int? CustomDwellTime => null;

    /// <summary>
    /// Adjusts the fixed blue against the window background with the same 0.4 factor used for the
    /// border and selection colors.
    /// </summary>
    public BritezaColor GetCopyToBorderColor()
    {
        return SnapUtils.ComputeContrastingBrightness(CopyToBorderColor, BackgroundColor, 0.4);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Undoes every registration the constructor made, so the event service and dialog presenter
    /// stop holding references to this view model; the binding and subscription are nulled so a
    /// second call skips them.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _highlightMessageWindowSubscription?.Dispose();
            _highlightMessageWindowSubscription = null;
            _messageWindowBindingContext?.Dispose();
            _messageWindowBindingContext = null;
            _appEventService.UnRegisterApplicationEventHandler(this);
            _dialogPresenter.OnShowDialog -= OnDialogPresenterShowDialog;
            _dialogPresenter.OnCloseTopDialog -= OnDialogPresenterCloseTopDialog;
        }
    }

    /// <summary>
    /// The arguments are ignored; setting the tokens to null and back forces two change
    /// notifications, which the equality check in the setter would suppress if the same collection
    /// were assigned directly, so views rebind the same collection.
    /// </summary>
    public override void RefreshPremiumSymbolStatus(SnapProduct associatedProduct, bool enabled)
    {
        var temp = SymbolTokens;
        SymbolTokens = null;
        SymbolTokens = temp;
    }
    #endregion

    #region Bindings
    /// <summary>
    /// Each entry pairs a view model property with the model property it is copied from;
    /// GrammarCultureInfo is private yet still bound, so its setter runs on model changes.
    /// </summary>
    static readonly SimpleOneWayBindingDescription<MessageWindowViewModel, IMessageWindow> MessageWindowBindingDescription = new()
    {
        {vm => vm.SymbolTokens, m => m.SymbolTokens},
        {vm => vm.CurrentSymbolTokenHighlight, m => m.CurrentSymbolTokenHighlight},
        {vm => vm.TextContents, m => m.TextContents},
        {vm => vm.CurrentTextHighlight, m => m.CurrentTextHighlight},
        {vm => vm.GrammarCultureInfo, m => m.GrammarCultureInfo},
        {vm => vm.TextCaret, m => m.Caret},
        {vm => vm.SymbolCaret, m => m.SymbolTokenCaret}
    };

    protected readonly IApplicationEventService _appEventService;
    protected readonly IDialogPresenter _dialogPresenter;
    private readonly IFontService _fontService;
    private IDisposable _highlightMessageWindowSubscription;
    private SimpleOneWayBindingContext<MessageWindowViewModel, IMessageWindow> _messageWindowBindingContext;

    /// <summary>
    /// Both services are resolved from the container on every access rather than cached.
    /// </summary>
    protected ISecondaryDisplayController SecondaryDisplayController => CoreIoc.Provider.Resolve<ISecondaryDisplayController>();
    protected ICultureFontProvider CultureFontProvider => CoreIoc.Provider.Resolve<ICultureFontProvider>();

    private void OnHighlightMessageWindowChanged(object sender, PropertyChangedEventArgs e)
    {
        this.SafeRaisePropertyChanged(nameof(HighlightColor));
    }

    private void UpdateBlinkCaret(bool appActive)
    {
        // Blinks only when no dialog is shown, the page set is in Use mode and the app is active;
        // any one of these failing stops blinking.
        BlinkCaret = (_dialogPresenter.CurrentDialog == null) && (_pageSetMode == PageSetMode.Use) && appActive;
    }

    private void UpdateShowCaret()
    {
        // Hidden in CopyTo mode and while printing; otherwise shown when forced on or when the
        // caret is not at the end, e.g. with text "abc" (3 code points) and the caret at 3 with
        // length 0 it is at the end and hidden unless AlwaysShowMessageWindowCaret is set.
        ShowCaret = _pageSetMode != PageSetMode.CopyTo && !PageSetViewModel.PrintingMode && (AlwaysShowMessageWindowCaret || !CaretIsAtEnd());
    }

    private bool CaretIsAtEnd()
    {
        // Missing text counts as the caret being at the end.
        if (TextContents?.Text == null)
        {
            return true;
        }

        // Compares against the length in code points, and a location past that length still counts
        // as at the end; a caret with a selection (nonzero length) is never at the end.
        return TextCaret.Position.Length == 0 && TextCaret.Position.Location >= TextContents.Text.GetCodePointLength();
    }

    void UpdateBorderColor()
    {
        // When either color is not yet known the border falls back to pure black.
        if (TextColor is null || PageBackgroundColor is null)
        {
            BorderColor = BritezaColors.PureBlack;
            return;
        }

        BorderColor = SnapUtils.ComputeContrastingBrightness(TextColor, PageBackgroundColor, 0.4);
    }

    void UpdateTextSelectionColor()
    {
        TextSelectionColor = SnapUtils.ComputeContrastingBrightness(DefaultTextSelectionColor, BackgroundColor, 0.4);
    }

    private void OnDialogPresenterShowDialog(DialogInfo dialogInfo)
    {
        UpdateBlinkCaret(_appEventService.Active);
    }

    private void OnDialogPresenterCloseTopDialog()
    {
        UpdateBlinkCaret(_appEventService.Active);
    }
    #endregion

    /// <summary>
    /// Base selection color that UpdateTextSelectionColor adjusts against BackgroundColor; the
    /// selection color uses it unchanged until a background is set.
    /// </summary>
    static readonly BritezaColor DefaultTextSelectionColor = new(128, 128, 128, 128);
    static readonly int DefaultCornerRadius = 10;
}
