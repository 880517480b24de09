/*
 * Turns confirmed blinks into region activations on top of the gaze-dwell region tracking in
 * DwellRegionMonitor. Start subscribes to gaze origin data and forwards each sample to a
 * BlinkDetector. When a blink starts, the region that currently has focus is remembered, and enter
 * and leave notifications are held back until the blink ends. A confirmed blink activates the
 * remembered region and then leaves it. A cancelled blink only leaves it.
 */
using System;
using Microsoft.UI.Xaml;
using Snap.Windows.Adapter.Contracts.FAC;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Tobii.InteractionLib;

namespace Snap.Windows.WinUI.Common.EyeTracking;

public class BlinkRegionMonitor : DwellRegionMonitor
{
    private readonly BlinkDetector _blinkDetector;

    /// <summary>
    /// Set between BlinkStarted and the confirm or cancel event. While set, the base class still
    /// updates CurrentFocusId, but enter and leave events are not passed on.
    /// </summary>
    private bool _blinkInProgress;

    /// <summary>
    /// Focus at the moment the blink started; null if no region had focus, in which case confirm
    /// and cancel raise nothing.
    /// </summary>
    private int? _blinkRegion;

    public BlinkRegionMonitor(Window window, IInteractionLib intLib, AdapterTrackedEye trackedEye, int minBlinkTime, int maxBlinkTime)
        : base(window, intLib)
    {
        _blinkDetector = new BlinkDetector(trackedEye, minBlinkTime, maxBlinkTime);
        _blinkDetector.BlinkStarted += OnBlinkStarted;
        _blinkDetector.BlinkConfirmed += OnBlinkConfirmed;
        _blinkDetector.BlinkCancelled += OnBlinkCancelled;
    }

    public AdapterTrackedEye TrackedEye => _blinkDetector.TrackedEye;

    public int MinBlinkTime => _blinkDetector.MinBlinkTime;

    public int MaxBlinkTime => _blinkDetector.MaxBlinkTime;

    public override void Start(AccessMethodState accessMethodState)
    {
        // Base Start runs first so gaze focus tracking and AccessMethodState are set up before
        // blink samples arrive.
        base.Start(accessMethodState);
        _intLib.GazeOriginDataEvent += OnGazeOriginData;
    }

    public override void Stop()
    {
        base.Stop();
        _intLib.GazeOriginDataEvent -= OnGazeOriginData;
    }

    protected override void OnInteractionRegionEntered(int regionId)
    {
        if (_blinkInProgress)
        {
            // ignore region events when a blink is in progress
            return;
        }

        base.OnInteractionRegionEntered(regionId);
    }

    protected override void OnInteractionRegionLeft(int regionId)
    {
        if (_blinkInProgress)
        {
            // ignore region events when a blink is in progress
            return;
        }

        base.OnInteractionRegionLeft(regionId);
    }

    private void OnGazeOriginData(GazeOriginData gazeOriginData)
    {
        _blinkDetector.UpdateGazeData(gazeOriginData);
    }

    private void OnBlinkStarted(object? sender, EventArgs e)
    {
        _blinkInProgress = true;
        _blinkRegion = CurrentFocusId;
    }

    private void OnBlinkConfirmed(object? sender, EventArgs e)
    {
        // The flag is cleared before calling OnInteractionRegionLeft, because the override would
        // otherwise swallow the leave event.
        _blinkInProgress = false;
        if (_blinkRegion != null)
        {
            OnInteractionRegionActivated((int)_blinkRegion);
            OnInteractionRegionLeft((int)_blinkRegion);
        }
    }

    private void OnBlinkCancelled(object? sender, EventArgs e)
    {
        _blinkInProgress = false;
        if (_blinkRegion != null)
        {
            OnInteractionRegionLeft((int)_blinkRegion);
        }
    }
}
