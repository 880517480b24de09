namespace PelteMex.Rubicon.Infrastructure
{
    /// <summary>
    /// Keeps the tasks an activity has started and not yet finished, so they can be cancelled
    /// before its window shuts down.
    /// </summary>
    public interface IAsyncTaskTracker
    {
        void CancelPendingTasks();
    }
}
