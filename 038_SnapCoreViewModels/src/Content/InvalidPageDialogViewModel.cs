/*
 * Backs a modal dialog that tells the user a page is tampered or pre-release, picking the title
 * and message from the page's DRM status and putting the page name into the message. When
 * auto-close is requested, a UI timer started with a 1000 ms interval counts down from
 * AutoCloseSeconds, shows the remaining seconds on the close button, and then runs the close
 * command. Localize builds all texts at construction and can be called again to refresh them.
 * Dispose stops the timer and drops it.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content;

public sealed class InvalidPageDialogViewModel : ModalViewModel, IDisposable, ILocalizable
{
    private const int AutoCloseSeconds = 15;
    private readonly PageDrmStatus _pageDrmStatus;
    private readonly string _pageName;

    private int _autoCloseSecondsRemain;
    private UITimer _autoCloseTimer;

    private string _title;
    private string _messageText;
    private string _closeButtonText;

    public InvalidPageDialogViewModel(
        Action<ModalResult> resultAction,
        string pageName,
        bool autoClose,
        PageDrmStatus pageDrmStatus)
        : base(resultAction)
    {
        _pageName = pageName;
        _pageDrmStatus = pageDrmStatus;
        // Closing by button and auto-close both go through this command, so in either case the
        // callback receives Cancel.
        CloseCommand = new MvxCommand(() => Close(ModalResult.Cancel));

        var mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();

        if (autoClose)
        {
            _autoCloseSecondsRemain = AutoCloseSeconds;
            _autoCloseTimer = new UITimer(mainThreadDispatcher);
            _autoCloseTimer.Start(1000, OnTimerTick);
        }

        Localize();
    }

    public string Title
    {
        get => _title;
        private set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
                return;
            _title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    public string MessageText
    {
        get => _messageText;
        private set
        {
            if (string.Equals(_messageText, value, StringComparison.Ordinal))
                return;
            _messageText = value;
            RaisePropertyChanged(nameof(MessageText));
        }
    }

    public string CloseButtonText
    {
        get => _closeButtonText;
        private set
        {
            if (string.Equals(_closeButtonText, value, StringComparison.Ordinal))
                return;
            _closeButtonText = value;
            RaisePropertyChanged(nameof(CloseButtonText));
        }
    }

    public IMvxCommand CloseCommand { get; }

    public void Dispose()
    {
        _autoCloseTimer?.Stop();
        _autoCloseTimer?.Dispose();
        _autoCloseTimer = null;
    }

    public void Localize()
    {
        // Any status other than Tampered gets the pre-release texts.
        var isTampered = _pageDrmStatus == PageDrmStatus.Tampered;

        Title = isTampered
            ? Strings.PageTamperedTitle
            : Strings.PreReleasePageTitle;

        // The format string is looked up in Strings.Culture, so the message uses the same culture
        // as the other Strings texts, with the page name filled in.
        MessageText = string.Format(
            Localizer.Instance.Localize(
                isTampered
                    ? "PageTamperedMessageWithPageName"
                    : "PreReleasePageMessageWithPageName", Strings.Culture), _pageName);

        // The countdown suffix appears only while a timer exists; after Dispose nulls the timer, a
        // later Localize shows the plain GenericOK text.
        CloseButtonText = _autoCloseTimer != null
            ? $"{Strings.GenericOK} ({_autoCloseSecondsRemain})"
            : Strings.GenericOK;
    }

    private void OnTimerTick()
    {
        // Starting at 15, the first tick shows GenericOK followed by (14), and the fifteenth tick
        // reaches 0 and runs the close command.
        _autoCloseSecondsRemain--;

        CloseButtonText = $"{Strings.GenericOK} ({_autoCloseSecondsRemain})";

        if (_autoCloseSecondsRemain <= 0)
        {
            // Auto-close goes through the same CloseCommand a tap would use, so both paths report
            // the same result.
            InvokeOnMainThread(() => CloseCommand.Execute());
        }
    }
}
