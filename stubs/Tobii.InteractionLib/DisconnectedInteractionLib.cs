// Stand-in for the Tobii interaction library (device SDK): no eye tracker is connected, so no gaze
// event is ever raised; interactors are kept as given.
using System.Collections.Generic;
using System.Threading;

namespace Tobii.InteractionLib
{
    /// <summary>
    /// An interaction library whose eye tracker is never connected.
    /// </summary>
    internal sealed class DisconnectedInteractionLib : IInteractionLib
    {
        private readonly Dictionary<ulong, Rectangle> _interactors = new Dictionary<ulong, Rectangle>();

        public event GazeFocusCallback GazeFocusEvent
        {
            add { }
            remove { }
        }

        public event GazeOriginDataCallback GazeOriginDataEvent
        {
            add { }
            remove { }
        }

        public void CoordinateTransformAddOrUpdateDisplayArea(float widthMm, float heightMm, float virtualWidth, float virtualHeight,
            float virtualX, float virtualY, string monitorId)
        {
        }

        public void CoordinateTransformSetOriginOffset(float x, float y)
        {
        }

        public void BeginInteractorUpdates()
        {
        }

        public void ClearInteractors()
        {
            _interactors.Clear();
        }

        public void AddOrUpdateInteractor(ulong id, Rectangle rect, float z)
        {
            _interactors[id] = rect;
        }

        public void CommitInteractorUpdates()
        {
        }

        /// <summary>
        /// Waits the whole timeout, as no device data comes, and reports the device not connected.
        /// </summary>
        public Result WaitAndUpdate(int timeoutMs)
        {
            Thread.Sleep(timeoutMs);
            return Result.DeviceNotConnected;
        }

        public void Dispose()
        {
            _interactors.Clear();
        }
    }
}
