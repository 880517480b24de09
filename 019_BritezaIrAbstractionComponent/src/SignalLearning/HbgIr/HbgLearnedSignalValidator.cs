/*
 * Judges a learning reply from the HBG chip once at least 12 bytes have arrived, reading the byte
 * at index 1 as a status. The Success status starts a length check against the byte at index 2,
 * followed by a checksum check done by HbgLearnedSignalCheckSumValidator. The Failed status ends
 * learning, and any other value means keep waiting. This validator never clears the buffer.
 */
using System;
using System.Collections.Generic;

using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.HbgIr;

namespace Briteza.IrAbstractionComponent.SignalLearning.HbgIr
{
    internal class HbgLearnedSignalValidator : ILearnedSignalValidator
    {
        private const byte Failed = 0xC6;
        private const byte Success = 0x86;

        public LearningStatus ValidateLearningSignal(ref List<byte> signal, ILogger logger = null)
        {
            // Below 12 bytes the status byte is not read at all.
            if(signal.Count < 12)
            {
                return LearningStatus.Learning;
            }

            byte success = signal[1];
            if(success == Success)
            {
                // A byte converts to 0..255, so the check below rejects 209 through 255.
                int signalLength = Convert.ToInt32(signal[2]);

                // if the signal length is larger than 208 something is wrong.
                if(signalLength > 208)
                {
                    logger?.Info("Failed to learn signal through HBG chip. Signal length exceeds max signal length of 208. " +
                                $"{SignalUtilities.PrintBytes(signal.ToArray())}");
                    return LearningStatus.Failed;
                }

                // The total number of bytes received should be equal to the length (signal[2]) +
                // (3 bytes for the leader) + (1 byte for the check sum) + (1 byte for the success byte)
                // = signal.Count, so signalLength + 5 == signal.Count. 
                if(signalLength + 5 != signal.Count)
                {
                    // With signal[2] = 100, this keeps returning Learning until exactly 105 bytes
                    // are held.
                    return LearningStatus.Learning;
                }

                // The checksum is checked only once the byte count matches the declared length.
                bool validCheckSum = HbgLearnedSignalCheckSumValidator.ValidateLearnedSignalCheckSum(signal);
                if(!validCheckSum)
                {
                    logger?.Info("Failed to learn signal through HBG chip. Incorrect checksum. " +
                                 $"{SignalUtilities.PrintBytes(signal.ToArray())}");
                }

                if(!validCheckSum)
                {
                    return LearningStatus.Failed;
                }

                // Successfully learned!
                return LearningStatus.Success;
            }

            // Any status byte other than the two constants keeps the caller collecting.
            if(success != Failed)
            {
                return LearningStatus.Learning;
            }

            // Failed to learn!
            logger?.Info("Failed to learn signal through HBG chip. signal[1] == 0xC6 (failure). " +
                         $"{SignalUtilities.PrintBytes(signal.ToArray())}");
            return LearningStatus.Failed;
        }
    }
}
