/*
 * Extracts the payload of a learned BritezaMicro frame as a printable string. The bytes pass
 * through BritezaMicroCommandFrameCreator.SwapByteOrder, and the first two bytes are then read as
 * a big-endian length that must equal the frame size minus two. The bytes from offset 4 to the end
 * are handed to SignalUtilities.PrintBytes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.Utilities;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    internal class BritezaMicroConstructLearnedSignalCommand : IConstructLearnedSignalCommand
    {
        public Task<string> Execute(List<byte> initialSignal)
        {
            // Frames shorter than 14 bytes are rejected before any parsing, so the length read and
            // the copy below cannot index past a tiny array.
            if (initialSignal.Count < 14)
            {
                throw new SignalFormatException("Attempting to construct BritezaMicro raw signal of < 14 learned bytes.");
            }

            byte[] signalAsByteArray = BritezaMicroCommandFrameCreator.SwapByteOrder(initialSignal.ToArray());
            // Example: a 14-byte frame starting 0x00,0x0C gives 12. 14 - 2 == 12 passes, and 12 -
            // 2 = 10 bytes are copied from index 4, ending exactly at index 13.
            int commandLength = (signalAsByteArray[0] << 8) + signalAsByteArray[1];
            if (signalAsByteArray.Length - 2 != commandLength || commandLength < 2)
            {
                throw new SignalFormatException("Attempting to construct BritezaMicro signal of incorrect length.");
            }

            int lengthToCopy = commandLength - 2;
            byte[] constructedSignal = new byte[lengthToCopy];
            Array.Copy(signalAsByteArray, 4, constructedSignal, 0, lengthToCopy);

            return Task.FromResult(SignalUtilities.PrintBytes(constructedSignal));
        }
    }
}
