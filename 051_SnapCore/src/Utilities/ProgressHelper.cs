using Snap.Core.Services;
using System;
using System.Threading;

namespace Snap.Core.Utilities
{
    /// <summary>
    /// Adds up processed units and notifies the callback each time a chunk's worth has built up.
    /// Completion is reported through OperationCompleted or CheckForCancellation.
    /// </summary>
    public class ProgressHelper
    {
        private readonly CancellationToken _cancellationToken;
        private readonly IOperationProgressCallback _progressCallback;
        private readonly long _progressChunkSize;
        private readonly long _totalUnits;

        private bool _completedCallbackInvoked;
        private long _nCurrentChunkUnits;
        private long _totalUnitsProcessed;

        public ProgressHelper(long totalUnits, IOperationProgressCallback progressCallback)
            : this(totalUnits, default(CancellationToken), progressCallback) { }

        public ProgressHelper(long totalUnits, CancellationToken cancellationToken, IOperationProgressCallback progressCallback)
        {
            _totalUnits = totalUnits;
            _cancellationToken = cancellationToken;
            _progressCallback = progressCallback;

            if (_progressCallback != null && _progressCallback.ProgressFrequencyRatio > 0)
            {
                // For example, a ratio of 0.1 with 1005 units gives a chunk size of 101, because
                // the value is rounded up.
                _progressChunkSize = (long)Math.Ceiling(progressCallback.ProgressFrequencyRatio * totalUnits);
            }
            else
            {
                // With no callback or a ratio of 0 or less, progress is reported only once the
                // whole total has been reached.
                _progressChunkSize = totalUnits;
            }
        }

        /// <summary>
        /// Add progress by the specified amount.
        /// </summary>
        /// <param name="unitsProcessed">The number of units of work processed.</param>
        /// <remarks>"Unit" can be anything but what you decide to use when initializing progress on this instance.  For example
        /// if a byte is used as the unit of work and 12 were passed to this method, it would indicate that
        /// 12 bytes were processed.</remarks>
        public void AddProgress(long unitsProcessed)
        {
            _totalUnitsProcessed += unitsProcessed;
            _nCurrentChunkUnits += unitsProcessed;
            // A chunk size of 0 (for example, when totalUnits is 0) means progress is never
            // reported.
            if (_progressChunkSize > 0 && _nCurrentChunkUnits >= _progressChunkSize)
            {
                // The remainder carries over. With a chunk size of 100, adding 250 units reports
                // once and keeps 50.
                _nCurrentChunkUnits %= _progressChunkSize;
                _progressCallback?.OnProgressChanged(_totalUnitsProcessed, _totalUnits);
            }
        }

        /// <summary>
        /// Add progress by the specified amount.
        /// </summary>
        /// <param name="unitsProcessed">The number of units of work processed.</param>
        /// <returns>True if the process has been aborted and false otherwise.</returns>
        /// <remarks>This method updates work progress and checks for cancellation in a single call.</remarks>
        public bool AddProgressAndCheckForCancellation(long unitsProcessed)
        {
            AddProgress(unitsProcessed);
            return CheckForCancellation();
        }

        public void ReportFullProgress()
        {
            // Requires a non-null callback.
            _progressCallback.OnProgressChanged(_totalUnits, _totalUnits);
        }

        public void OperationCompleted(Exception error = null)
        {
            if (_progressCallback != null)
            {
                // On error, progress jumps to full before completion is reported.
                if (error != null)
                    ReportFullProgress();

                _progressCallback.OnOperationCompleted(_cancellationToken.IsCancellationRequested, error);
                _completedCallbackInvoked = true;
            }
        }

        /// <summary>
        /// Reports cancellation to the callback at most once. After any completion callback, this
        /// only returns the token's state.
        /// </summary>
        public bool CheckForCancellation()
        {
            if (_completedCallbackInvoked)
                return _cancellationToken.IsCancellationRequested;

            if (_cancellationToken.IsCancellationRequested)
            {
                _progressCallback?.OnOperationCompleted(true, null);
                _completedCallbackInvoked = true;
                return true;
            }

            return false;
        }
    }
}
