/*
 * Drives a wizard page that shows a long-running operation. Progress reported through
 * IOperationProgressCallback is stored and then marshalled to the main thread, where it becomes a
 * percentage and progress text. The outcome of the operation moves CurrentState between Idle,
 * InProgress and Done. Every state change runs OnStateChanged, which refreshes the texts and
 * button flags and records the start time on entering InProgress. On success, Done is held back
 * until at least one second has passed since that start time; cancellation or failure is logged
 * and returns the state to Idle. Subclasses supply the in-progress text and may override the
 * success check, the error text and the cancel handling.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Common;

public abstract class WizardOperationInProgressViewModel : WizardPageViewModelBase, IOperationProgressCallback
{
    /// <summary>
    /// Resolved from the container when the instance is constructed.
    /// </summary>
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WizardOperationInProgressViewModel>>();

    /// <summary>
    /// Minimum milliseconds between entering InProgress and showing Done.
    /// </summary>
    private const int MinimumProcessingTime = 1000;

    /// <summary>
    /// This class never creates it, but cancels it from Cancel, on navigating away while
    /// InProgress, and on disposal, and its token also bounds the minimum-time delay.
    /// </summary>
    protected CancellationTokenSource _cancellationTokenSource;
    protected OperationState _currentState;
    private DateTime _processingStartTime;
    /// <summary>
    /// The last reported totals, kept so OnStateChanged can rebuild the progress text after a state
    /// change.
    /// </summary>
    protected long _progressTotalUnits;
    protected long _progressUnitsReceived;
    private string _errorText;
    private float _progressPercentage;
    private string _statusText;
    private string _progressText;
    private bool _showProgress;

    protected WizardOperationInProgressViewModel(string titleKey = null, bool isLastPage = false)
        : base(titleKey, isLastPage)
    { }

    public string ErrorText
    {
        get => _errorText;
        protected set
        {
            if (string.Equals(_errorText, value, StringComparison.Ordinal))
            {
                return;
            }

            _errorText = value;
            RaisePropertyChanged(nameof(ErrorText));
        }
    }

    public float ProgressPercentage
    {
        get => _progressPercentage;
        protected set
        {
            if (_progressPercentage == value)
            {
                return;
            }

            _progressPercentage = value;
            RaisePropertyChanged(nameof(ProgressPercentage));
        }
    }

    public string StatusText
    {
        get => _statusText;
        protected set
        {
            if (string.Equals(_statusText, value, StringComparison.Ordinal))
            {
                return;
            }

            _statusText = value;
            RaisePropertyChanged(nameof(StatusText));
        }
    }

    public string ProgressText
    {
        get => _progressText;
        protected set
        {
            if (string.Equals(_progressText, value, StringComparison.Ordinal))
            {
                return;
            }

            _progressText = value;
            RaisePropertyChanged(nameof(ProgressText));
        }
    }

    public bool ShowProgress
    {
        get => _showProgress;
        protected set
        {
            if (_showProgress == value)
            {
                return;
            }

            _showProgress = value;
            RaisePropertyChanged(nameof(ShowProgress));
        }
    }

    public OperationState CurrentState
    {
        get => _currentState;
        protected set
        {
            if (_currentState == value)
            {
                return;
            }

            _currentState = value;

            // OnStateChanged runs after the notification, so the texts and flags it sets follow
            // the new state.
            RaisePropertyChanged(nameof(CurrentState));
            OnStateChanged();
        }
    }

    public float ProgressFrequencyRatio => 0.01f;

    /// <summary>
    /// The raw counts are stored on the calling thread, and the UI properties are updated on the
    /// main thread. For example, 250 of 1000 gives 25, while a zero or negative total gives 100.
    /// </summary>
    public void OnProgressChanged(long unitsReceived, long totalUnits)
    {
        _progressUnitsReceived = unitsReceived;
        _progressTotalUnits = totalUnits;

        InvokeOnMainThread(() =>
        {
            ProgressPercentage = totalUnits > 0 ?
                unitsReceived / (float)totalUnits * 100f :
                100f;

            UpdateProgressText(unitsReceived, totalUnits);
        });
    }

    public virtual void OnOperationCompleted(bool wasCancelled, Exception error)
    {
        // VerifySuccess runs only when the operation was neither cancelled nor failed, because of
        // short-circuit evaluation.
        if (!wasCancelled && error == null && VerifySuccess())
        {
            EnsureMinimumTimeHasPassed().ContinueWith(task =>
            {
                InvokeOnMainThread(() =>
                {
                    // A cancelled minimum-time delay counts as a cancellation even though the
                    // operation itself succeeded.
                    if (task.IsCanceled)
                    {
                        TryHandleCancelOrError(wasCancelled: true, error: null);
                    }
                    else
                    {
                        CurrentState = OperationState.Done;
                    }
                });
            });
        }
        else
        {
            InvokeOnMainThread(() => { TryHandleCancelOrError(wasCancelled, error); });
        }
    }

    public virtual void Cancel()
    {
        // Does nothing when no token source has been set or it has been released by disposal.
        _cancellationTokenSource?.Cancel();
    }

    public override void Localize()
    {
        base.Localize();

        // The Next button label is reset to the Done text on every localization.
        NextButtonLabel = Strings.GenericDone;

        UpdateStatusText();

        UpdateErrorText();
    }

    public override void OnNavigatingFrom()
    {
        // Leaving the page cancels only a running operation; Idle and Done pages are left
        // untouched.
        if (CurrentState == OperationState.InProgress)
        {
            Cancel();
        }

        base.OnNavigatingFrom();
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            // The cancel comes before disposal so a pending minimum-time delay stops. Clearing the
            // field afterwards turns later Cancel calls into no-ops.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        base.UnconventionalDispose(disposing);
    }

    protected virtual void UpdateStatusText()
    {
        // Any state not listed leaves StatusText unchanged.
        switch (CurrentState)
        {
            case OperationState.Idle:
                StatusText = string.Empty;
                break;
            case OperationState.InProgress:
                StatusText = GetInProgressText();
                break;
            case OperationState.Done:
                StatusText = GetSuccessText();
                break;
        }
    }

    protected virtual string GetSuccessText() => Strings.Success;

    protected virtual void UpdateErrorText()
    {
    }

    protected abstract string GetInProgressText();

    protected virtual void UpdateProgressText(long unitsReceived, long totalUnits)
    {
        // Idle shows no text. Otherwise the percentage is truncated, so 99.7 shows as "99%".
        ProgressText = CurrentState == OperationState.Idle
            ? string.Empty
            : $"{(int)ProgressPercentage}%";
    }

    protected virtual bool VerifySuccess()
    {
        return true;
    }

    protected virtual void OnCancelOrError(bool wasCancelled, Exception e)
    {
        UpdateErrorText();
    }

    /// <summary>
    /// Done hides progress, disables Cancel and enables and shows Next. InProgress shows progress
    /// and hides Next. Idle hides both and keeps Cancel enabled.
    /// </summary>
    protected virtual void OnStateChanged()
    {
        UpdateStatusText();
        UpdateProgressText(_progressUnitsReceived, _progressTotalUnits);

        ShowProgress = CurrentState == OperationState.InProgress;
        CancelEnabled = CurrentState != OperationState.Done;
        NextEnabled = ShowNextButton = CurrentState == OperationState.Done;

        if (CurrentState == OperationState.InProgress)
        {
            // The start time is recorded only on entering InProgress and measured with the local
            // clock.
            _processingStartTime = DateTime.Now;
        }
    }

    private void TryHandleCancelOrError(bool wasCancelled, Exception error)
    {
        try
        {
            // When both an error and a cancellation are reported, only the error is logged.
            if (error != null)
            {
                _logger.LogError(error, "Operation failed");
            }
            else if (wasCancelled)
            {
                _logger.LogInformation("Operation was cancelled");
            }

            OnCancelOrError(wasCancelled, error);
        }
        finally
        {
            // In finally so the state returns to Idle even if logging or OnCancelOrError
            // throws.
            CurrentState = OperationState.Idle;
        }
    }

    /// <summary>
    /// Example: if 300 ms have elapsed since entering InProgress, it waits 700 ms more. If
    /// InProgress was never entered, the start time keeps its default value, so the elapsed time is
    /// large and there is no wait.
    /// </summary>
    private async Task EnsureMinimumTimeHasPassed()
    {
        var elapsed = DateTime.Now - _processingStartTime;

        if (elapsed.TotalMilliseconds < MinimumProcessingTime)
        {
            // Without a token source the delay cannot be cancelled.
            await Task.Delay(MinimumProcessingTime - (int)elapsed.TotalMilliseconds, _cancellationTokenSource?.Token ?? CancellationToken.None);
        }
    }
}

/// <summary>
/// Adds the typed completion callback and passes it to the untyped one, dropping the returned
/// object.
/// </summary>
public abstract class WizardOperationInProgressViewModel<T> : WizardOperationInProgressViewModel, IOperationProgressCallback<T>
{
    public virtual void OnOperationCompleted(bool wasCancelled, Exception error, T returnObject)
    {
        base.OnOperationCompleted(wasCancelled, error);
    }
}
