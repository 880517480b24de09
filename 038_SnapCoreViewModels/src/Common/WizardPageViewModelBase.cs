/*
 * Holds the base state of one wizard page: a title localized from an optional key, and the flags
 * and label that the host wizard mirrors onto its Next, Back and Cancel buttons. Each setter
 * raises a change notification only when the value actually changes. The class also provides empty
 * navigation hooks that the navigation stack calls when the page is left or entered, and a dispose
 * chain that ends in UnconventionalDispose for subclasses to override.
 */
using System;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common;

public abstract class WizardPageViewModelBase : SnapViewModelBase, IDisposable, ILocalizable
{
    private readonly string _titleKey;
    private string _title;
    /// <summary>
    /// The defaults show Next and Back and enable Cancel, but leave Next disabled until the page
    /// enables it.
    /// </summary>
    private bool _showNextButton = true;
    private bool _showBackButton = true;
    private bool _nextEnabled;
    private bool _cancelEnabled = true;
    private string _nextButtonLabel;

    protected WizardPageViewModelBase(string titleKey, bool isLastPage = false)
    {
        _titleKey = titleKey;
        IsLastPage = isLastPage;
    }

    /// <summary>
    /// Fixed at construction; the wizard host closes with an Ok result when Next is pressed on such
    /// a page.
    /// </summary>
    public bool IsLastPage { get; }

    /// <summary>
    /// Defaults to the runtime type, and subclasses may override it.
    /// </summary>
    public virtual Type ActualViewModelType => GetType();

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public virtual void Localize()
    {
        // With no key, Title is left as it is rather than cleared.
        if (_titleKey != null)
        {
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
        }
    }

    /// <summary>
    /// With disposing false nothing is released, so UnconventionalDispose is only reached through
    /// Dispose().
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            UnconventionalDispose(disposing: true);
        }
    }

    /// <summary>
    /// Subclasses release their resources here and should call the base implementation.
    /// </summary>
    protected virtual void UnconventionalDispose(bool disposing)
    {
    }

    /// <summary>
    /// Called by the navigation stack while this page is still current, before the cursor moves
    /// away.
    /// </summary>
    public virtual void OnNavigatingFrom()
    {
    }

    public virtual void OnNavigatingTo()
    {
    }

    public string Title
    {
        get => _title;
        protected set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    public bool ShowNextButton
    {
        get => _showNextButton;
        protected set
        {
            if (_showNextButton == value)
            {
                return;
            }

            _showNextButton = value;
            RaisePropertyChanged(nameof(ShowNextButton));
        }
    }

    public bool ShowBackButton
    {
        get => _showBackButton;
        protected set
        {
            if (_showBackButton == value)
            {
                return;
            }

            _showBackButton = value;
            RaisePropertyChanged(nameof(ShowBackButton));
        }
    }

    public bool NextEnabled
    {
        get => _nextEnabled;
        protected set
        {
            if (_nextEnabled == value)
            {
                return;
            }

            _nextEnabled = value;
            RaisePropertyChanged(nameof(NextEnabled));
        }
    }

    public bool CancelEnabled
    {
        get => _cancelEnabled;
        protected set
        {
            if (_cancelEnabled == value)
            {
                return;
            }

            _cancelEnabled = value;
            RaisePropertyChanged(nameof(CancelEnabled));
        }
    }

    public string NextButtonLabel
    {
        get => _nextButtonLabel;
        protected set
        {
            if (string.Equals(_nextButtonLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _nextButtonLabel = value;
            RaisePropertyChanged(nameof(NextButtonLabel));
        }
    }
}
