/*
 * Asks a BritezaMicro device for its firmware version with command 3 and parses the reply. After
 * one write and a 20 ms pause, reads are repeated until more than four bytes arrive. The byte
 * order is swapped, the declared length is read from the first two bytes, and the text after the
 * 4-byte header is decoded as UTF-16 big-endian. Short replies, decoding errors and text without
 * the marker all end in UnexpectedReadDataException.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using Briteza.IrAbstractionComponent.Exceptions;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr;

namespace Briteza.IrAbstractionComponent.Commands.BritezaMicroIr
{
    /// <summary>
    /// Requests the version and accepts only a frame whose decoded text contains "BritezaMicro_".
    /// </summary>
    internal class BritezaMicroGetFirmwareVersionCommand : IGetFirmwareVersionCommand
    {
        /// <summary>
        /// Milliseconds slept before the first read and before each retry read.
        /// </summary>
        private const int WaitBeforeReadTime = 20;
        /// <summary>
        /// Extra reads allowed after the first, so at most 21 reads happen in total.
        /// </summary>
        private const int MaxReadTries = 20;

        private readonly ISerialPortWrapper _serialPortWrapper;

        public BritezaMicroGetFirmwareVersionCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
        }

        public async Task<string> Execute()
        {
            byte[] getFirmwareVersion = BritezaMicroCommandFrameCreator.CreateCommandFrame(3);
            await _serialPortWrapper.Write(getFirmwareVersion);
            await Task.Delay(WaitBeforeReadTime);
            return await ReadResult();
        }

        private async Task<string> ReadResult()
        {
            byte[] result = await _serialPortWrapper.Read();

            // BritezaMicro can occasionally send back odd data so retry to obtain correct ack/firmware version frame
            int readCount = 0;
            // Four bytes or fewer cannot hold the header plus any text, so such reads count as
            // noise and trigger another read. The request is not resent.
            while (result.Length <= 4 && readCount < MaxReadTries)
            {
                readCount++;
                await Task.Delay(WaitBeforeReadTime);
                result = await _serialPortWrapper.Read();
            }

            if (result.Length <= 4)
            {
                throw new UnexpectedReadDataException("BritezaMicroGetFirmwareVersionCommand did not read > 4 bytes.");
            }

            // ignore header and checksum
            result = BritezaMicroCommandFrameCreator.SwapByteOrder(result);
            // The declared length minus two gives the number of text bytes after offset 4.
            // Example: 0x00,0x1C declares 28, so 26 bytes are decoded, which is 13 UTF-16
            // characters.
            int firmwareLength = (result[0] << 8) + result[1] - 2;
            try
            {
                // If the declared length reaches past the array or is negative, GetString throws.
                // The catch below rewraps that as UnexpectedReadDataException, keeping the cause
                // as the inner exception.
                string firmwareStr = Encoding.BigEndianUnicode.GetString(result, 4, firmwareLength);
                if (firmwareStr.Contains("BritezaMicro_"))
                {
                    return firmwareStr;
                }
            }
            catch (Exception ex)
            {
                throw new UnexpectedReadDataException("BritezaMicroGetFirmwareVersionCommand received data, but in an unexpected format.", ex);
            }

            // Reached when decoding worked but the marker was missing, so no inner exception is
            // attached.
            throw new UnexpectedReadDataException("BritezaMicroGetFirmwareVersionCommand received data, but in an unexpected format.");
        }
    }
}
