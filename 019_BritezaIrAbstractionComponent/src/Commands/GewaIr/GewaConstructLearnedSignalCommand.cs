/*
 * Decodes the raw learned Gewa bytes into a UTF-8 string and returns it as the signal text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaConstructLearnedSignalCommand : IConstructLearnedSignalCommand
    {
        public Task<string> Execute(List<byte> initialSignal)
        {
            string result = null;
            try
            {
                // A null list throws inside the try, so it is also reported as
                // SignalFormatException rather than a null reference error.
                result = Encoding.UTF8.GetString(initialSignal.ToArray(), 0, initialSignal.Count);
            }
            catch
            {
                throw new SignalFormatException("Could not convert Gewa learned signal data to UTF8 string.");
            }

            return Task.FromResult(result);
        }
    }
}
