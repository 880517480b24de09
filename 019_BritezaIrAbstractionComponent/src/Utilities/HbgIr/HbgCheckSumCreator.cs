/*
 * Computes HBG checksums as byte sums modulo 256, either over a framed command or over a whole
 * byte array.
 */
using System;
using System.Linq;

namespace Briteza.IrAbstractionComponent.Utilities.HbgIr {
    static class HbgCheckSumCreator {
        public static byte CreateCommandFrameCheckSum(byte[] dataWithHeader) {
            // Byte 2 holds the data length, so the sum covers the start byte, the command, the
            // length and that many data bytes. For example, 16 05 02 01 02 sums to 0x20.
            var count = dataWithHeader[2];
            var sum = 0;
            for (var i = 0; i < count + 3; i++) {
                sum += dataWithHeader[i];
            }

            return Convert.ToByte(sum % 256);
        }

        public static byte CreateCheckSum(byte[] data) {
            return Convert.ToByte(data.Aggregate(0, (current, t) => current + t) % 256);
        }
    }
}
