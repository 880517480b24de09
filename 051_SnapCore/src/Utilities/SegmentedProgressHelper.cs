using Snap.Core.Services;
using System;
using System.Linq;

namespace Snap.Core.Utilities
{
    /// <summary>
    /// Splits one callback's 0–100 range into segments. The caller reports each segment as if it
    /// were a separate operation.
    /// </summary>
    public class SegmentedProgressHelper : IOperationProgressCallback
    {
        private readonly int _percentagePerCallback;
        private readonly IOperationProgressCallback _progressCallback;
        private readonly int[] _segmentProgressAllocations;
        private int _completedSegmentProgress;
        private int _currentSegment = -1;
        private int _lastCallbackPercentage;
        private Action<bool, Exception> _onCurrentSegmentCompleted;

        /// <summary>
        /// This lets you pass an <see cref="IOperationProgressCallback"/> instance and then treat it as if it were multiple
        /// different progress callbacks.  This is useful for things like copying multiple files at once using an async operation.
        /// </summary>
        /// <param name="progressCallback">The operation progress callback to delegate to.</param>
        /// <param name="segmentProgressAllocations">a range of percentages that describe how much of the overall progress callback
        /// each segment should get.  All of the segments together must total into one hundred.</param>
        public SegmentedProgressHelper(IOperationProgressCallback progressCallback, params int[] segmentProgressAllocations)
        {
            // Allocations must add up to exactly 100. A null array throws here.
            if (segmentProgressAllocations.Sum() != 100)
                throw new ArgumentException("Segment allocations do not total 100%");

            _progressCallback = progressCallback;
            _segmentProgressAllocations = segmentProgressAllocations;
            // For example, a ratio of 0.05 gives 5, so the overall percentage must move by more
            // than 5 points before another report.
            _percentagePerCallback = (int)(progressCallback.ProgressFrequencyRatio * 100);
        }

        /// <summary>
        /// 1 when there is no inner callback.
        /// </summary>
        public float ProgressFrequencyRatio => _progressCallback?.ProgressFrequencyRatio ?? 1;

        /// <summary>
        /// Reports progress through the current segment.
        /// </summary>
        /// <param name="unitsReceived">The units completed within the segment.</param>
        /// <param name="totalUnits">The total units within the segment.</param>
        public void OnProgressChanged(long unitsReceived, long totalUnits)
        {
            // BeginSegment must be called before any progress is reported.
            if (_currentSegment < 0)
                throw new InvalidOperationException("Progress segment has not been started");

            if (_progressCallback == null)
                return;

            // For example, with allocations [30, 70], while in the second segment at 50 of 100:
            // round(0.5 × 70) = 35, so the overall value is 30 + 35 = 65.
            double currentSegmentCompletedPercentage =
                Math.Round((double)unitsReceived / totalUnits * _segmentProgressAllocations[_currentSegment]);
            int overallCompletedPercentage = _completedSegmentProgress + (int)currentSegmentCompletedPercentage;

            // The check is strictly greater, so a change of exactly _percentagePerCallback points
            // is not reported yet.
            if (overallCompletedPercentage - _lastCallbackPercentage > _percentagePerCallback)
            {
                _progressCallback.OnProgressChanged(overallCompletedPercentage, 100);
                _lastCallbackPercentage = overallCompletedPercentage;
            }
        }

        /// <summary>
        /// Invokes the right methods on our assigned <see cref="IOperationProgressCallback"/> instance when the
        /// current segment is completed.  If the operation is complete (no segments left or the operation was cancelled or
        /// was given an error), this will call
        /// <see c="IOperationProgressCallback.OnOperationCompleted">IOperationProgressCallback.OnOperationCompleted</see>.
        /// Otherwise it will trigger a progress completed callback with whatever the last chunk's progress allocation was.
        /// </summary>
        /// <param name="wasCancelled">True if the operation was cancelled.</param>
        /// <param name="error">An error to be passed to the <see cref="IOperationProgressCallback"/> or if not null.</param>
        /// <remarks>If the operation is not complete, then this method fires the segment completed callback (see
        /// <see cref="BeginSegment">BeginSegment</see>).</remarks>
        public void OnOperationCompleted(bool wasCancelled, Exception error)
        {
            // Cancellation or an error goes straight to the inner callback. The segment does not
            // advance, and the segment callback is not invoked.
            if (wasCancelled || error != null)
            {
                _progressCallback?.OnOperationCompleted(wasCancelled, error);
                return;
            }

            // Ensure we call a progress completed callback for the right percent.
            // If the operation is complete, the proper callback is called below through the
            // segment completed callback passed from BeginSegment or BeginFinalSegment.
            OnProgressChanged(100, 100);
            // Added after the 100% report, so that report still uses the previous base.
            _completedSegmentProgress += _segmentProgressAllocations[_currentSegment];

            // Fire segment completed callback (if any)
            _onCurrentSegmentCompleted?.Invoke(wasCancelled, error);
        }

        /// <summary>
        /// Starts a new segment to track progress on.
        /// </summary>
        /// <param name="onSegmentCompleted">A method to call when the segment completes.  Pass null if no method is necessary
        /// upon the completion of the segment.</param>
        /// <exception cref="InvalidOperationException">Thrown if no more segments remain.  In other words, if you pass the
        /// total number of segments than what you passed into the constructor, this method will throw this exception.
        /// Use <see cref="BeginFinalSegment">BeginFinalSegment</see> for the last segment.</exception>
        public void BeginSegment(Action<bool, Exception> onSegmentCompleted = null)
        {
            // _currentSegment starts at -1, so n allocations allow exactly n calls.
            if (_currentSegment == _segmentProgressAllocations.Length - 1)
                throw new InvalidOperationException("No more segments remaining");

            _onCurrentSegmentCompleted = onSegmentCompleted;

            _currentSegment++;
        }

        /// <summary>
        /// Starts the final segment.  This is the same as calling <see cref="BeginSegment">BeginSegment</see> but
        /// instead indicates that the final segment is now being processed.  This just lets calling code be a little cleaner
        /// and not have to pass the callback to it's own method (like
        /// <see cref="IOperationProgressCallback.OnOperationCompleted">IOperationProgressCallback.OnOperationCompleted</see>,
        /// which is what this method does when it invokes
        /// <see cref="BeginSegment">BeginSegment</see>.
        /// </summary>
        public void BeginFinalSegment()
        {
            // The final segment's completion callback is the inner OnOperationCompleted, so
            // finishing the last segment completes the whole operation.
            if (_progressCallback != null)
                BeginSegment(_progressCallback.OnOperationCompleted);
            else
                BeginSegment();
        }
    }
}
