/*
 * Adapts two caller-supplied delegates into a progress callback, such as one handed to
 * ITtsZipFileService.ExtractZipFile. Progress reports and the completion notice each go straight
 * to their delegate, and the frequency ratio is kept as given.
 */
using System;

namespace Briteza.Tts
{
    /// <summary>
    /// An ITtsOperationProgressCallback made of two delegates.
    /// </summary>
    public class TtsConcreteProgressOperationCallback : ITtsOperationProgressCallback
    {
        private readonly Action<long, long> _onProgress;
        private readonly Action<bool, Exception> _onCompleted;

        public TtsConcreteProgressOperationCallback(float progressFrequencyRatio, Action<long, long> onProgress, Action<bool, Exception> onCompleted)
        {
            ProgressFrequencyRatio = progressFrequencyRatio;
            _onProgress = onProgress;
            _onCompleted = onCompleted;
        }

        public float ProgressFrequencyRatio { get; }

        public void OnProgressChanged(long unitsReceived, long totalUnits)
        {
            // A null delegate turns the report into a no-op, so a caller may pass only the
            // completion delegate.
            _onProgress?.Invoke(unitsReceived, totalUnits);
        }

        public void OnOperationCompleted(bool wasCancelled, Exception error)
        {
            _onCompleted?.Invoke(wasCancelled, error);
        }
    }
}
