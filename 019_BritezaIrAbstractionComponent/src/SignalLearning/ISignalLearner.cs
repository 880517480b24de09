/*
 * Public learning workflow: start and stop learning, fetch the learned signal as a string, and
 * follow progress through events for button press, button release, success, stop, failure and
 * timeout.
 */
using System;
using System.Threading.Tasks;

namespace Briteza.IrAbstractionComponent.SignalLearning
{
    public interface ISignalLearner : IDisposable
    {
        #region Events

        event EventHandler OnReadyForButtonPress;

        event EventHandler OnReadyForButtonRelease;

        event EventHandler OnLearningSucceeded;

        event EventHandler OnLearningStopped;

        event EventHandler OnLearningFailed;

        event EventHandler OnLearningTimedOut;

        #endregion

        Task StartSignalLearning();

        Task StopSignalLearning();

        Task<string> GetLearnedSignal();
    }
}
