/*
 * Checks that learned HBG bytes form a complete frame: start byte 0x16, a length under 250 in byte
 * 2, that many data bytes, a matching mod-256 checksum and the 0x08 end byte.
 */
namespace Briteza.IrAbstractionComponent.Utilities.HbgIr {
    using System;
    using System.Collections.Generic;

    internal static class HbgLearnedSignalCheckSumValidator {
        public static bool ValidateLearnedSignalCheckSum(List<byte> data) {
            if (data.Count < 12) {
                return false;
            }

            var sum = 0;
            var count = Convert.ToInt32(data[2]) + 3;

            // For example, length 9 needs at least 14 bytes. The check sums bytes 0 to 11,
            // compares the result with byte 12 and expects 0x08 at byte 13.
            if (data[0] != 0x16 || data[2] >= 250 || data.Count < count + 2) {
                return false;
            }

            int i;
            for (i = 0; i < count; i++) {
                sum += data[i];
            }

            sum %= 256;

            return sum == data[i] && data[i + 1] == 0x08;
        }
    }
}
