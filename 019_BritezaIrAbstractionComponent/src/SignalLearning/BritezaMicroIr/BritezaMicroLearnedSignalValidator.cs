/*
 * Classifies the bytes read so far from the BritezaMicro chip during learning. It looks at the
 * byte at index 2 first, then at indices 4 and 5. A short buffer means keep waiting. The status
 * byte can end learning as failed, or it can clear the buffer and ask for the button to be
 * released.
 */
using System.Collections.Generic;

using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.SignalLearning.BritezaMicroIr
{
    internal class BritezaMicroLearnedSignalValidator : ILearnedSignalValidator
    {
        public LearningStatus ValidateLearningSignal(ref List<byte> signal, ILogger logger = null)
        {
            // With fewer than three bytes there is no status byte at index 2 yet, so the caller
            // keeps collecting.
            if(signal.Count < 3)
            {
                return LearningStatus.Learning;
            }

            if(signal[2] == 0x07)
            {
                logger?.Info("Failed to learn signal through BritezaMicro chip. NACK received from chip. " +
                             $"{SignalUtilities.PrintBytes(signal.ToArray())}");
                return LearningStatus.Failed;
            }

            if(signal[2] == 0x0A)
            {
                // Clearing drops the status reply so that the next check starts on the bytes that
                // follow it.
                signal.Clear();
                return LearningStatus.ReadyForButtonRelease;
            }

            // Indices 4 and 5 must both exist before the leading-zero check can run.
            if(signal.Count < 6)
            {
                return LearningStatus.Learning;
            }

            // For example, [.., .., 0x01, .., 0x00, 0x00] passes as Success, while a nonzero byte
            // at index 4 or 5 fails learning.
            if(signal[4] != 0x00 || signal[5] != 0x00)
            {
                logger?.Info("Failed to learn signal through BritezaMicro chip. Signal does not begin with '0000'. " +
                            $"{SignalUtilities.PrintBytes(signal.ToArray())}");
                return LearningStatus.Failed;
            }

            // Successfully learned!
            return LearningStatus.Success;
        }
    }
}
