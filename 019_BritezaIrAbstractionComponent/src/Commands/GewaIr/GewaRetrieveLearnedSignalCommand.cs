/*
 * Fetches a learned signal from the Gewa device. It requires an open port and a caller signal that
 * decodes to text containing CRLF. It then repeatedly writes a get-learned-data frame, waits, and
 * reads the reply until a reply containing ":00000001FF" parses successfully. Parsing walks
 * colon-prefixed records, checks each checksum, and collects the data hex characters as bytes.
 * Null is returned for a closed port, an unusable input, or when every attempt fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Briteza.IrAbstractionComponent.SerialPortWrapper;
using Briteza.IrAbstractionComponent.Utilities.GewaIr;

namespace Briteza.IrAbstractionComponent.Commands.GewaIr
{
    internal class GewaRetrieveLearnedSignalCommand : IRetrieveLearnedSignalCommand
    {
        /// <summary>
        /// The counter is incremented before the loop condition is checked, so up to 11 attempts
        /// run before giving up.
        /// </summary>
        private const int MaxRetryAttempts = 10;

        private readonly ISerialPortWrapper _serialPortWrapper;

        #region Construction

        public GewaRetrieveLearnedSignalCommand(ISerialPortWrapper serialPortWrapper)
        {
            _serialPortWrapper = serialPortWrapper ?? throw new ArgumentNullException();
        }

        #endregion

        #region IRetrieveLearnedSignalCommand

        public async Task<List<byte>> Execute(List<byte> signal)
        {
            if (!await _serialPortWrapper.GetIsPortOpen())
                return null;

            // The input is only checked, never sent; if it fails to decode, is empty, or lacks
            // CRLF, null is returned before anything is written.
            var stringSignal = TryGetUtf8String(signal.ToArray());
            if (string.IsNullOrEmpty(stringSignal) || !stringSignal.Contains("\r\n") )
                return null;

            var commandBytes = GewaCommandFrameCreator.CreateCommandFrame(GewaCommunicationConstants.GetLearnedDataCommandCode);

            var retryAttempts = 0;

            do
            {
                retryAttempts++;
                // Reset to null on each pass, so an exception or a failed parse leaves it null and
                // the loop tries again.
                List<byte> result = null;
                try
                {
                    await _serialPortWrapper.Write(commandBytes);
                    // A fixed wait of 1500 ms; the read then takes whatever has arrived by that
                    // time.
                    await Task.Delay(1500);
                    result = new List<byte>(await _serialPortWrapper.Read());
                    var resultSignalString = TryGetUtf8String(result.ToArray());
                    // Inside a do-while, continue jumps straight to the loop condition and skips
                    // the return below, even though result already holds the raw reply.
                    if (!resultSignalString.Contains(":00000001FF"))
                        continue;
                    // A null from parsing, caused by a missing record or a checksum mismatch,
                    // triggers another attempt.
                    result = RemoveHeaderAndCheckSums(result);
                }
                catch (Exception)
                {
                    // ignored
                }

                if (result != null)
                    return result;
            } while (retryAttempts <= MaxRetryAttempts);

            return null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Parses exactly eight records, each made of a colon, a two-digit hex length, six more
        /// header digits, the data pairs and a two-digit checksum. It returns the data hex text as
        /// UTF-8 bytes, or null if a colon is missing or a checksum fails. A truncated record or a
        /// non-hex digit throws instead, and the caller's catch turns that into a retry.
        /// </summary>
        private static List<byte> RemoveHeaderAndCheckSums(List<byte> signal)
        {
            var asciiHexSignal = TryGetUtf8String(signal.ToArray());
            var asciiUtf8Bytes = new List<byte>();

            var colonIndex = -1;

            for (var i = 0; i < 8; i++)
            {
                // Each search starts just after the previous colon, so every pass moves on to the
                // next record.
                colonIndex = asciiHexSignal.IndexOf(':', colonIndex + 1);

                if (colonIndex == -1)
                {
                    return null;
                }

                var length = Convert.ToInt32(asciiHexSignal.Substring(colonIndex + 1, 2), 16);

                var calculatedCheckSum = 0;
                var safeHex = string.Empty;

                // The four header bytes, the first of which is the length, are subtracted into the
                // checksum. For example, ":00000001FF" gives 0-0-0-1 = -1.
                for (var headerByteIndex = 0; headerByteIndex < 4; headerByteIndex++)
                {
                    safeHex = asciiHexSignal.Substring(colonIndex + 1 + 2 * headerByteIndex, 2);
                    calculatedCheckSum -= Convert.ToInt32(safeHex, 16);
                }

                for (var dataByteIndex = 0; dataByteIndex < length; dataByteIndex++)
                {
                    // Data begins 9 characters after the colon. Pairs are kept as text, so "1A"
                    // adds the bytes for '1' and 'A', not the value 0x1A.
                    safeHex = asciiHexSignal.Substring(colonIndex + 9 + 2 * dataByteIndex, 2);
                    calculatedCheckSum -= Convert.ToInt32(safeHex, 16);
                    asciiUtf8Bytes.AddRange(Encoding.UTF8.GetBytes(safeHex));
                }


                // Convert.ToString with base 16 writes a negative int as eight two's-complement
                // digits, so -1 becomes "ffffffff" and its last two digits "ff" match "FF"
                // ignoring case.
                var hexCalculatedCheckSum = Convert.ToString(calculatedCheckSum, 16);
                var signalCheckSum = hexCalculatedCheckSum.Substring(hexCalculatedCheckSum.Length - 2);

                if (!signalCheckSum.Equals(asciiHexSignal.Substring(colonIndex + 9 + 2 * length, 2),
                    StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return asciiUtf8Bytes;
        }

        /// <summary>
        /// Decodes the bytes as UTF-8; any exception during decoding returns an empty string
        /// instead, which the callers treat as having no usable text.
        /// </summary>
        private static string TryGetUtf8String(byte[] data)
        {
            try
            {
                return Encoding.UTF8.GetString(data, 0, data.Length);
            }
            catch (Exception)
            {
                // ignored
            }

            return string.Empty;
        }

        #endregion
    }
}
