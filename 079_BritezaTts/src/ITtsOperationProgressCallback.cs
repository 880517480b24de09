using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Progress of a long operation such as unzipping a voice.
    /// </summary>
    public interface ITtsOperationProgressCallback
    {
        /// <summary>
        /// Applied to the progress notification interval; larger values report less often.
        /// </summary>
        float ProgressFrequencyRatio { get; }

        void OnProgressChanged(long unitsReceived, long totalUnits);

        void OnOperationCompleted(bool wasCancelled, Exception error);
    }
}
