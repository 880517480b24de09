/*
 * Normalises a stored signal string with the injected converter, then converts the hex text into
 * the bytes to send to a Gewa device.
 */
using System;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaPrepareSignalForSendingCommand : IPrepareSignalForSendingCommand
    {
        private readonly ISignalFormatConverter _signalFormatConverter;

        public GewaPrepareSignalForSendingCommand(ISignalFormatConverter signalFormatConverter)
        {
            _signalFormatConverter = signalFormatConverter ?? throw new ArgumentNullException();
        }

        public Task<byte[]> Execute(string signal)
        {
            // The converter works through ref, so HexToBinary receives whatever string it leaves
            // behind.
            _signalFormatConverter.EnsureProperFormat(ref signal);
            return Task.FromResult(SignalUtilities.HexToBinary(signal));
        }
    }
}
