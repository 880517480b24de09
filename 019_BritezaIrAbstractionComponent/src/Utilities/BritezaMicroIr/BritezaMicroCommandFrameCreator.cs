/*
 * Builds BritezaMicro command frames. Each frame is a big-endian length word and the command word,
 * followed for data frames by a 0x0001 marker word and the data. Every 16-bit word is then
 * byte-swapped by SwapByteOrder before sending.
 */
namespace Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr {
    using System.Linq;

    internal static class BritezaMicroCommandFrameCreator {
        /// <summary>
        /// A frame with no data has length word 2 followed by the command, so command 0x1234
        /// becomes 02 00 34 12 after the swap.
        /// </summary>
        public static byte[] CreateCommandFrame(ushort command) {
            return SwapByteOrder(new byte[] { 0x00, 0x02, (byte)(command >> 8), (byte)command });
        }

        public static byte[] CreateCommandFrame(ushort command, byte[] dataBytes) {
            var dataLength = dataBytes.Length;
            // odd data lengths get one zero pad byte so the last data byte survives the word swap
            var cmdBytes = new byte[dataLength + 6 + dataLength % 2];
            // The length covers the command word, the marker word and the data, but not itself or
            // the pad byte. For example, 3 data bytes give length 7 and a 10-byte frame 07 00 lo
            // hi 01 00 d1 d0 00 d2.
            var lenBytes = (ushort)(dataLength + 4);
            cmdBytes[0] = (byte)(lenBytes >> 8);
            cmdBytes[1] = (byte)lenBytes;
            cmdBytes[2] = (byte)(command >> 8);
            cmdBytes[3] = (byte)command;
            cmdBytes[4] = 0x00;
            cmdBytes[5] = 0x01;
            for (var i = 0; i < dataLength; i++) {
                cmdBytes[i + 6] = dataBytes[i];
            }

            return SwapByteOrder(cmdBytes);
        }

        public static byte[] SwapByteOrder(this byte[] bytes) {
            // Works on a copy, so the caller's array is unchanged. Swapping twice restores the
            // original, which is why the validator also uses this method to decode replies.
            var workArray = bytes.ToArray();

            // drop the last byte of odd lengths
            if (workArray.Length % 2 != 0) {
                workArray = workArray.Take(workArray.Length - 1).ToArray();
            }

            for (var i = 0; i < workArray.Length; i += 2) {
                var tmp = workArray[i];
                workArray[i] = workArray[i + 1];
                workArray[i + 1] = tmp;
            }

            return workArray;
        }
    }
}
