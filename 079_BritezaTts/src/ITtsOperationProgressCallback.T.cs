using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Progress of a long operation that gives a result when it completes.
    /// </summary>
    public interface ITtsOperationProgressCallback<in T>
    {
        float ProgressFrequencyRatio { get; }

        void OnProgressChanged(long unitsReceived, long totalUnits);

        void OnOperationCompleted(bool wasCancelled, Exception error, T returnObject);
    }
}
