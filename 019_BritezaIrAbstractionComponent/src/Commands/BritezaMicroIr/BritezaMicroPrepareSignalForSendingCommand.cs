/*
 * Normalises a stored signal string with the injected converter, then turns the hex text into the
 * byte array that the BritezaMicro send command wraps in a frame.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroPrepareSignalForSendingCommand : IPrepareSignalForSendingCommand
    {
        private readonly ISignalFormatConverter _signalFormatConverter;

        public BritezaMicroPrepareSignalForSendingCommand(ISignalFormatConverter signalFormatConverter)
        {
            _signalFormatConverter = signalFormatConverter ?? throw new ArgumentNullException();
        }

        public Task<byte[]> Execute(string signal)
        {
            // Passed by ref, so the converter may replace the string. HexToBinary then sees the
            // replaced value, not the caller's.
            _signalFormatConverter.EnsureProperFormat(ref signal);
            return Task.FromResult(SignalUtilities.HexToBinary(signal));
        }
    }
}
