// Stand-in for the Tobii interaction library (device SDK): the library's calls the program makes.
using System;

namespace Tobii.InteractionLib
{
    /// <summary>
    /// An instance of the interaction library: interactors, coordinate transform, gaze events.
    /// </summary>
    public interface IInteractionLib : IDisposable
    {
        event GazeFocusCallback GazeFocusEvent;

        event GazeOriginDataCallback GazeOriginDataEvent;

        void CoordinateTransformAddOrUpdateDisplayArea(float widthMm, float heightMm, float virtualWidth, float virtualHeight,
            float virtualX, float virtualY, string monitorId);

        void CoordinateTransformSetOriginOffset(float x, float y);

        void BeginInteractorUpdates();

        void ClearInteractors();

        void AddOrUpdateInteractor(ulong id, Rectangle rect, float z);

        void CommitInteractorUpdates();

        /// <summary>
        /// Waits for device data up to <paramref name="timeoutMs"/> and raises the events it brings.
        /// </summary>
        Result WaitAndUpdate(int timeoutMs);
    }
}
