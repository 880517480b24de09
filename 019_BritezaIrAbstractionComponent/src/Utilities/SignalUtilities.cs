/*
 * Small signal helpers: hex text to bytes and back, the 20% level comparison behind signal
 * equality, and big-endian splitting of 16-bit words.
 */
namespace Briteza.IrAbstractionComponent.Utilities {
    using System;
    using System.Linq;
    using Exceptions;

    internal static class SignalUtilities {
        private const double SignalVariabilityFactor = 0.2;

        /// <summary>
        /// Spaces are removed first, so 0A 1F gives {10, 31}. A non-hex pair makes Convert.ToByte
        /// throw FormatException.
        /// </summary>
        public static byte[] HexToBinary(string s) {
            s = s.Replace(" ", "");
            var l = s.Length;
            if ((l & 1) == 1) {
                throw new SignalFormatException("Odd number of hex characters in signal");
            }

            var nb = l / 2;
            var bytes = new byte[nb];
            for (var i = 0; i < nb; i++) {
                bytes[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        public static string PrintBytes(byte[] byteArray) {
            return byteArray.Aggregate(string.Empty, (current, b) => current + string.Format("{0:X2} ", b)).Trim();
        }

        /// <summary>
        /// The range is taken from otherLevel, so 85 is close to 100 (range 80 to 120) but 100 is
        /// not close to 80 (range 64 to 96). An otherLevel of 0 matches only 0.
        /// </summary>
        public static bool IsIrLevelClose(this ushort level, ushort otherLevel) {
            var lowestCloseLevel = otherLevel * (1 - SignalVariabilityFactor);
            var highestCloseLevel = otherLevel * (1 + SignalVariabilityFactor);

            return level >= lowestCloseLevel && level <= highestCloseLevel;
        }

        public static bool IsIrLevelClose(this byte level, byte otherLevel) {
            return level >= otherLevel * (1 - SignalVariabilityFactor) && level <= otherLevel * (1 + SignalVariabilityFactor);
        }

        /// <summary>
        /// High byte first, so 0x80A2 gives {0x80, 0xA2}, the order the HBG encoder writes.
        /// </summary>
        public static byte[] ToByteArray(this ushort data) {
            return new[] {
                (byte)(data >> 8),
                (byte)(data)
            };
        }
    }
}
