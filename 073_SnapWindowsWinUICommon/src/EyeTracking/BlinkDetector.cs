/*
 * Detects blinks from eye-tracker gaze samples by running a small per-eye state machine on each
 * eye's validity flag and raising start, confirm or cancel events. UpdateGazeData feeds every
 * sample to UpdateBlink once for the left eye and once for the right. Each call returns a new
 * immutable BlinkState plus the event that sample produced. The stored state is replaced, and then
 * only the event or events for TrackedEye are turned into public events. A blink is confirmed only
 * if the eye becomes valid again after the minimum time but before the maximum time.
 */
using System;
using Microsoft.UI.Xaml;
using Snap.Windows.Adapter.Contracts.FAC;
using Snap.Windows.WinUI.Common.Utilities;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Tobii.InteractionLib;
using WinRT.Interop;

namespace Snap.Windows.WinUI.Common.EyeTracking;

public class BlinkDetector 
{
    /// <summary>
    /// Stages advance one step per invalid sample, and only on invalid samples; None must stay the
    /// first member because UpdateBlink tests it as the enum default.
    /// </summary>
    private enum BlinkStage
    {
        None,
        Started,
        InValidBlinkRange,
        MaxBlinkTimeExceeded,
    }

    private enum BlinkEvent
    {
        None,
        Start,
        Confirm,
        Cancel,
    }

    /// <summary>
    /// Both limits are stored in microseconds to match GazeOriginData.timestamp_us, so a
    /// minBlinkTime of 100 becomes 100000.
    /// </summary>
    private readonly long _maxBlinkTime;

    private readonly long _minBlinkTime;

    /// <summary>
    /// Each eye keeps its own state, and both are updated on every sample whatever TrackedEye is
    /// set to.
    /// </summary>
    private BlinkState _leftEyeBlinkState = new(0, BlinkStage.None);

    private BlinkState _rightEyeBlinkState = new(0, BlinkStage.None);

    public BlinkDetector(AdapterTrackedEye trackedEye, int minBlinkTime, int maxBlinkTime)
    {
        TrackedEye = trackedEye;
        MinBlinkTime = minBlinkTime;
        MaxBlinkTime = maxBlinkTime;
        _minBlinkTime = MinBlinkTime * 1000;
        _maxBlinkTime = MaxBlinkTime * 1000;
    }

    public event EventHandler? BlinkStarted;

    public event EventHandler? BlinkConfirmed;

    public event EventHandler? BlinkCancelled;

    public AdapterTrackedEye TrackedEye { get; }

    public int MinBlinkTime { get; }

    public int MaxBlinkTime { get; }

    /// <summary>
    /// For Both, an event fires only when the two eyes yield the same event on the same sample. For
    /// example, if the left eye goes invalid one sample before the right, the two Start events fall
    /// on different samples and BlinkStarted is not raised. Any other TrackedEye value updates the
    /// state but fires nothing.
    /// </summary>
    public void UpdateGazeData(GazeOriginData e)
    {
        var leftResult = UpdateBlink(e.leftValidity, e.timestamp_us, _leftEyeBlinkState);
        _leftEyeBlinkState = leftResult.State;

        var rightResult = UpdateBlink(e.rightValidity, e.timestamp_us, _rightEyeBlinkState);
        _rightEyeBlinkState = rightResult.State;

        if (TrackedEye == AdapterTrackedEye.Left)
        {
            MaybeFireSingleEyeBlinkEvent(leftResult.BlinkEvent);
        }
        else if (TrackedEye == AdapterTrackedEye.Right)
        {
            MaybeFireSingleEyeBlinkEvent(rightResult.BlinkEvent);
        }
        else if (TrackedEye == AdapterTrackedEye.Both)
        {
            MaybeFireBothEyesBlinkEvent(leftResult.BlinkEvent, rightResult.BlinkEvent);
        }
    }

    /// <summary>
    /// Works on a copy of the struct and returns the replacement. For example, with min 100 ms and
    /// max 500 ms, an invalid sample at t=0 gives Started with Start. Invalid at t=150000 gives
    /// InValidBlinkRange. A valid sample then gives Confirm and resets the eye. If the eye went
    /// valid at t=50000 instead, the result would be Cancel. A validity value other than Valid or
    /// Invalid leaves the state unchanged and yields None.
    /// </summary>
    private BlinkUpdateResult UpdateBlink(Validity validity, long timestamp, BlinkState state)
    {
        BlinkState newState = state;
        BlinkEvent blinkEvent = BlinkEvent.None;
        if (validity == Validity.Invalid)
        {
            if (state.Stage == default)
            {
                newState = new BlinkState(timestamp, BlinkStage.Started);
                blinkEvent = BlinkEvent.Start;
            }
            else if (state.Stage == BlinkStage.Started && timestamp - state.Timestamp > _minBlinkTime)
            {
                // The original start timestamp is kept, so the maximum limit is measured from the
                // start of the blink, not from this transition.
                newState = new BlinkState(state.Timestamp, BlinkStage.InValidBlinkRange);
            }
            else if (state.Stage == BlinkStage.InValidBlinkRange && timestamp - state.Timestamp > _maxBlinkTime)
            {
                newState = new BlinkState(state.Timestamp, BlinkStage.MaxBlinkTimeExceeded);
            }
        }

        if (validity == Validity.Valid)
        {
            if (state.Stage != default)
            {
                // Started (too short) and MaxBlinkTimeExceeded (too long) both end as Cancel; only
                // InValidBlinkRange confirms.
                blinkEvent = state.Stage == BlinkStage.InValidBlinkRange
                    ? BlinkEvent.Confirm
                    : BlinkEvent.Cancel;

                newState = new BlinkState(default, BlinkStage.None);
            }
        }

        return new BlinkUpdateResult(newState, blinkEvent);
    }

    private void MaybeFireSingleEyeBlinkEvent(BlinkEvent blinkEvent)
    {
        if (blinkEvent == BlinkEvent.Start)
        {
            BlinkStarted?.Invoke(this, EventArgs.Empty);
        }
        else if (blinkEvent == BlinkEvent.Confirm)
        {
            BlinkConfirmed?.Invoke(this, EventArgs.Empty);
        }
        else if (blinkEvent == BlinkEvent.Cancel)
        {
            BlinkCancelled?.Invoke(this, EventArgs.Empty);
        }
    }

    private void MaybeFireBothEyesBlinkEvent(BlinkEvent leftBlinkEvent, BlinkEvent rightBlinkEvent)
    {
        if (leftBlinkEvent == BlinkEvent.Start && rightBlinkEvent == BlinkEvent.Start)
        {
            BlinkStarted?.Invoke(this, EventArgs.Empty);
        }
        else if (leftBlinkEvent == BlinkEvent.Confirm && rightBlinkEvent == BlinkEvent.Confirm)
        {
            BlinkConfirmed?.Invoke(this, EventArgs.Empty);
        }
        else if (leftBlinkEvent == BlinkEvent.Cancel && rightBlinkEvent == BlinkEvent.Cancel)
        {
            BlinkCancelled?.Invoke(this, EventArgs.Empty);
        }
    }

    private struct BlinkState
    {
        public BlinkState(long timestamp, BlinkStage stage)
        {
            Timestamp = timestamp;
            Stage = stage;
        }

        /// <summary>
        /// Holds the time the blink began, and is 0 while the stage is None.
        /// </summary>
        public long Timestamp { get; private set; }

        public BlinkDetector.BlinkStage Stage { get; private set; }
    }

    private struct BlinkUpdateResult
    {
        public BlinkUpdateResult(BlinkState state, BlinkEvent blinkEvent)
        {
            State = state;
            BlinkEvent = blinkEvent;
        }

        public BlinkState State { get; private set; }

        public BlinkEvent BlinkEvent { get; private set; }
    }
}
