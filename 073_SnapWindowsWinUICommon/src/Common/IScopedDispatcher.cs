/*
 * Declares a dispatcher that takes actions, optionally with a priority and a previous handle, and
 * returns handles that expose completion, the worker and Cancel. It also creates batches that are
 * finished with Commit.
 */
using System;

namespace Snap.Windows.WinUI.Common.Common;

public enum ScopedDispatcherPriority
{
    Low,
    Normal,
    High
}

public interface IScopedDispatcher
{
    IDispatchAction Dispatch(Action action);
    IDispatchAction Dispatch(IDispatchAction previous, Action action);
    IDispatchAction Dispatch(ScopedDispatcherPriority priority, Action action);
    IDispatchAction Dispatch(IDispatchAction previous, ScopedDispatcherPriority priority, Action action);
    IScopedDispatcherBatch CreateScopedBatch();
}

public interface IDispatchAction
{
    bool Complete { get; }
    Action Worker { get; }
    void Cancel();
}

public interface IScopedDispatcherBatch
{
    void Commit();
}
