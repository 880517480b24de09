using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// A generic approach to passing callbacks and data to a long-running transfer operation (UI may be blocked,
    /// or see also the added backgroundOperation concept which can unblock it)
    /// </summary>
    public interface IOperationProgressCallback
    {
        /// <summary>
        /// For file or networking operations, frequent progress notifications can come at a
        /// high frequency and cause performance issues if e.g., populating UI elements.
        /// This <see cref="System.Single"/> is applied to any frequency in milliseconds and can
        /// be used to slow the progress events and under different threading contexts
        /// </summary>
        float ProgressFrequencyRatio { get; }
        /// <summary>
        /// For tracking network transfer progress
        /// </summary>
        void OnProgressChanged(long unitsReceived, long totalUnits);
        /// <summary>
        /// For signalling that a long file transfer like network access is completed and indicating
        /// the degree to which cancellation of that operation finished
        /// </summary>
        void OnOperationCompleted(bool wasCancelled, Exception error);
    }

    /// <summary>
    /// For transfer specific operations where an object is returned on the completion signal
    /// </summary>
    public interface IOperationProgressCallback<in T>
    {
        /// <summary>
        /// Ratio applied to the progress notification frequency
        /// </summary>
        float ProgressFrequencyRatio { get; }
        /// <summary>
        /// For tracking network transfer progress
        /// </summary>
        void OnProgressChanged(long unitsReceived, long totalUnits);
        /// <summary>
        /// For signalling that a long file transfer like network access is completed and indicating
        /// the degree to which cancellation of that operation finished
        /// </summary>
        void OnOperationCompleted(bool wasCancelled, Exception error, T returnObject);
    }
}
