/*
 * Builds HBG command frames laid out as 0x16, command, data length, data, checksum, 0x08.
 * HbgCheckSumCreator computes the checksum over every byte before it.
 */
namespace Briteza.IrAbstractionComponent.Utilities.HbgIr {
    using System;

    internal static class HbgCommandFrameCreator {
        public static byte[] CreateCommandFrame(byte command) {
            // With data length 0 the checksum lands at index 3, so command 0x05 gives 16 05 00 1B
            // 08.
            var cmdBytes = new byte[] { 0x16, command, 0x00, 0x00, 0x08 };
            var sum = HbgCheckSumCreator.CreateCommandFrameCheckSum(cmdBytes);
            cmdBytes[3] = sum;

            return cmdBytes;
        }

        public static byte[] CreateCommandFrame(byte command, byte[] dataBytes) {
            var dataLength = dataBytes.Length;
            var cmdBytes = new byte[dataLength + 5];
            cmdBytes[0] = 0x16; // start
            cmdBytes[1] = command;
            // Throws OverflowException for more than 255 data bytes.
            cmdBytes[2] = Convert.ToByte(dataLength);
            for (var i = 0; i < dataLength; i++) {
                cmdBytes[i + 3] = dataBytes[i];
            }

            cmdBytes[cmdBytes.Length - 2] = HbgCheckSumCreator.CreateCommandFrameCheckSum(cmdBytes);
            cmdBytes[cmdBytes.Length - 1] = 0x08; // end

            return cmdBytes;
        }
    }
}
