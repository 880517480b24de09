/*
 * Strips the non-signal framing bytes from learned HBG data and returns the rest as a Base64
 * string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Utilities;

namespace Briteza.IrAbstractionComponent.Commands.HbgIr
{
    internal class HbgConstructLearnedSignalCommand : IConstructLearnedSignalCommand
    {
        public Task<string> Execute(List<byte> initialSignal)
        {
            // At least 6 bytes are needed so that removing 3 leading and 2 trailing bytes leaves
            // something. Example: 10 bytes give GetRange(3, 5), which is indexes 3 through 7.
            if (initialSignal.Count <= 5)
            {
                throw new SignalFormatException("Attempting to construct HBG signal of <= 5 learned bytes.");
            }

            // The raw signal is in the middle when you remove all non-signal bytes
            return Task.FromResult(Base64Converter.EncodeBytes64(initialSignal.GetRange(3, initialSignal.Count - 5).ToArray()));
        }
    }
}
