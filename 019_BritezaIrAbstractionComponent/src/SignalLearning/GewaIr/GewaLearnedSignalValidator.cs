/*
 * Decodes the collected learning bytes as UTF-8 text and maps marker substrings in it to a
 * learning status. The checks run in a fixed order: press, release, error, then retrieval. A
 * buffer holding several markers therefore reports the first one matched. The press and release
 * markers clear the buffer; the retrieval marker leaves it in place so the caller can pass those
 * bytes on.
 */
using System.Collections.Generic;
using System.Text;
using Briteza.IrAbstractionComponent.Logging;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.GewaIr;

namespace Briteza.IrAbstractionComponent.SignalLearning.GewaIr
{
    internal class GewaLearnedSignalValidator : ILearnedSignalValidator
    {
        public LearningStatus ValidateLearningSignal(ref List<byte> signal, ILogger logger = null)
        {
            if(signal.Count <= 0)
            {
                return LearningStatus.Learning;
            }

            string signalText;
            // Any exception while decoding is treated as an incomplete read, not as a failure.
            try
            {
                signalText = Encoding.UTF8.GetString(signal.ToArray(), 0, signal.Count);
            }
            catch
            {
                return LearningStatus.Learning;
            }

            if(string.IsNullOrEmpty(signalText))
            {
                return LearningStatus.Learning;
            }

            // Markers are matched anywhere in the text, so a single matching character in a longer
            // reply is enough.
            if(signalText.Contains(GewaCommunicationConstants.ReadyForPressString))
            {
                signal.Clear();
                return LearningStatus.ReadyForButtonPress;
            }

            if(signalText.Contains(GewaCommunicationConstants.ReadyForReleaseString))
            {
                signal.Clear();
                return LearningStatus.ReadyForButtonRelease;
            }

            if(signalText.Contains(GewaCommunicationConstants.ErrorString))
            {
                logger?.Info("Failed to learn signal through Gewa chip. Signal contains '?' (error string). " +
                             $"{SignalUtilities.PrintBytes(signal.ToArray())}");
                return LearningStatus.Failed;
            }

            // The bytes are kept here because the retrieval step receives this same list.
            if(signalText.Contains(GewaCommunicationConstants.ReadyForRetrievalString))
            {
                return LearningStatus.ReadyForSignalRetrieval;
            }

            // Text with none of the markers, such as a partial reply, means keep waiting.
            return LearningStatus.Learning;
        }

    }
}
