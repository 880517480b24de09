/*
 * Requests the Gewa firmware version with command 86 and checks that the reply is text of the form
 * "0:" followed by CR+LF. Each try rebuilds and rewrites the request, waits 200 ms, then reads
 * once. Failures are retried up to five tries in total, and the last failure is rethrown with its
 * original exception. A successful reply is returned without its trailing CR and LF characters.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities.GewaIr;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaGetFirmwareVersionCommand : IGetFirmwareVersionCommand
    {
        /// <summary>
        /// Milliseconds between each write and its read.
        /// </summary>
        private const int WaitBeforeReadTimeMs = 200;
        /// <summary>
        /// Total tries, counting the first.
        /// </summary>
        private const int MaxTryCount = 5;

        private readonly ISerialPortWrapper _serialPortWrapper;

        public GewaGetFirmwareVersionCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
        }

        public async Task<string> Execute()
        {
            int tryIndex = 0;
            while (tryIndex < MaxTryCount)
            {
                // The request is rewritten on every try, unlike the BritezaMicro version, which
                // only rereads.
                byte[] command = GewaCommandFrameCreator.CreateCommandFrame(86);
                await _serialPortWrapper.Write(command);
                await Task.Delay(WaitBeforeReadTimeMs);

                try
                {
                    return await ReadResult();
                }
                catch (Exception)
                {
                    // Only the final try rethrows, so the caller sees the real cause. Earlier
                    // failures fall through to tryIndex++ and retry.
                    if (tryIndex == MaxTryCount - 1)
                    {
                        throw;
                    }
                }

                tryIndex++;
            }

            throw new UnexpectedReadDataException("GewaGetFirmwareVersionCommand failed to retrieve the firmware version.");
        }

        private async Task<string> ReadResult()
        {
            byte[] result = await _serialPortWrapper.Read();
            // Replies shorter than 4 bytes are rejected before decoding.
            if (result.Length < 4)  // ASCII 0:X.Y..ZZ\r\n, CR+LF excluded
            {
                throw new UnexpectedReadDataException("GewaGetFirmwareVersionCommand did not read > 0 bytes.");
            }

            string firmwareStr; 
            try
            {
                firmwareStr = Encoding.UTF8.GetString(result, 0, result.Length);
            }
            catch (Exception ex)
            {
                throw new UnexpectedReadDataException(
                    "GewaGetFirmwareVersionCommand received data, but in an unexpected format.", ex);
            }

            // A lone "?" or a bare CR+LF is treated as the device reporting an error or nothing.
            if (string.IsNullOrEmpty(firmwareStr) 
                || firmwareStr.Equals("?") 
                || firmwareStr.Equals("\r\n"))
            {
                throw new UnexpectedReadDataException("GewaGetFirmwareVersionCommand received data, but it was empty or indicated an error code.");
            }

            // The text must start with '0', have ':' at index 1 and contain CR+LF somewhere.
            if (firmwareStr.IndexOf('0') == 0 
                && firmwareStr.IndexOf(':') == 1  // example response: "0:2.4l\r\n" 
                && firmwareStr.Contains("\r\n"))
            {
                // TrimEnd removes only trailing CR and LF characters. Because of the Contains
                // check above, an inner CR+LF could exist, and any text after it is kept.
                return firmwareStr.TrimEnd(new char[] { '\r', '\n' });  // return without CR+LF to save as device firmware version
            }

            throw new UnexpectedReadDataException("GewaGetFirmwareVersionCommand received data, but in an unexpected format.");
        }
    }
}
