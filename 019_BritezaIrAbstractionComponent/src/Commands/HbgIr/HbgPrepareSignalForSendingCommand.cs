/*
 * Normalises a stored signal with the injected converter, Base64-decodes it, and wraps the bytes
 * in a command-7 HBG frame. HbgStartSendContinuousCommand writes these bytes to the port as they
 * are, so the frame must be complete here.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.HbgIr;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgPrepareSignalForSendingCommand : IPrepareSignalForSendingCommand
    {
        private readonly ISignalFormatConverter _signalFormatConverter;

        public HbgPrepareSignalForSendingCommand(ISignalFormatConverter signalFormatConverter)
        {
            _signalFormatConverter = signalFormatConverter ?? throw new ArgumentNullException();
        }

        public Task<byte[]> Execute(string signal)
        {
            _signalFormatConverter.EnsureProperFormat(ref signal);
            return Task.FromResult(AddHeaderAndCheckSumToSignal(Base64Converter.DecodeBytes(signal)));
        }

        private static byte[] AddHeaderAndCheckSumToSignal(byte[] signal)
        {
            // Header and checksum come from HbgCommandFrameCreator, with 7 as the command.
            return HbgCommandFrameCreator.CreateCommandFrame(7, signal);
        }
    }
}
