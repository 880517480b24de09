/*
 * Tracks whether a window is visible and raises separate became-visible and no-longer-visible
 * events. Visibility changes pass through a queue, so a change raised from inside an event handler
 * is delivered after the current one, in order, and is never delivered nested within it.
 */
using System;
using System.Collections.Generic;

using Microsoft.UI.Xaml;

using Snap.Core.Services;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiApplicationVisibilityService : IApplicationVisibilityService, IDisposable
{
    private readonly Queue<bool> _eventQueue;
    private readonly Window _window;

    public WinUiApplicationVisibilityService(Window window)
    {
        _window = window;
        _window.VisibilityChanged += OnWindowVisibilityChanged;
        Visible = _window.Visible;
        _eventQueue = new Queue<bool>();
    }

    public bool Visible { get; private set; }

    public event EventHandler ApplicationDidBecomeVisible;

    public event EventHandler ApplicationNoLongerVisible;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            _window.VisibilityChanged -= OnWindowVisibilityChanged;
        }
    }

    private void OnWindowVisibilityChanged(object sender, WindowVisibilityChangedEventArgs args)
    {
        // The call that finds the queue empty owns the delivery loop. Nested calls made during
        // delivery only enqueue their value.
        var isFirst = _eventQueue.Count == 0;
        _eventQueue.Enqueue(args.Visible);
        if (isFirst)
        {
            while (_eventQueue.Count > 0)
            {
                // Peek comes before Dequeue so the queue stays non-empty while handlers run.
                // Because of this, a reentrant change sees isFirst as false and waits its turn.
                SendEvent(_eventQueue.Peek());
                _eventQueue.Dequeue();
            }
        }
    }

    private void SendEvent(bool visible)
    {
        // Visible is updated before the event is raised, so handlers already read the new value.
        Visible = visible;
        if (visible)
        {
            ApplicationDidBecomeVisible?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            ApplicationNoLongerVisible?.Invoke(this, EventArgs.Empty);
        }
    }
}
