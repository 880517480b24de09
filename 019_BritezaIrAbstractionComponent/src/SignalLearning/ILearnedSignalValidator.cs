/*
 * Checks a learned signal and returns a LearningStatus; because the signal is passed by ref,
 * implementations may replace the caller's list.
 */
using System.Collections.Generic;
using Briteza.IrAbstractionComponent.Logging;

namespace Briteza.IrAbstractionComponent.SignalLearning
{
    internal interface ILearnedSignalValidator
    {
        LearningStatus ValidateLearningSignal(ref List<byte> signal, ILogger logger = null);
    }
}
