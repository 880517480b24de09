/*
 * Builds the byte frames sent to the Gewa chip, each beginning with StartCode. A plain command
 * gets only that prefix. The send-signal frame has a fixed layout: a four-byte header, exactly 101
 * data bytes, a spacer and two trailing bytes.
 */
using System;

namespace Briteza.IrAbstractionComponent.Utilities.GewaIr
{
    internal static class GewaCommandFrameCreator
    {
        /// <summary>
        /// Any other data length makes CreateSendSignalCommandFrame throw ArgumentException.
        /// </summary>
        private const int SendSignalDataByteCount = 101;
        private const string SendSignalCheckSumHexCode = "0123456789ABCDEF";

        public static byte[] CreateCommandFrame(byte command) =>
            new byte[]
            {
                GewaCommunicationConstants.StartCode,
                command
            };

        public static byte[] CreateCommandFrame(byte[] command)
        {
            int numCommands = command.Length;
            byte[] commandFrame = new byte[numCommands + 1];
            commandFrame[0] = GewaCommunicationConstants.StartCode;
            // Shifts each command byte up one slot: for example, a three-byte command gives
            // [StartCode, c0, c1, c2].
            for(int i = 1; i <= numCommands; i++)
            {
                commandFrame[i] = command[i - 1];
            }
            return commandFrame;
        }

        public static byte[] CreateSendSignalCommandFrame(byte[] dataBytes)
        {
            int numPreBytes = dataBytes.Length;
            if(numPreBytes != SendSignalDataByteCount)
            {
                throw new ArgumentException("Invalid number of Gewa SendSignal command bytes");
            }

            // 101 + 7 = 108 bytes: header at indices 0–3, data at 4–104, spacer at 105, trailing
            // bytes at 106 and 107.
            byte[] commandBytes = new byte[numPreBytes + 7];

            commandBytes[0] = GewaCommunicationConstants.StartCode;
            commandBytes[1] = GewaCommunicationConstants.SendSignalPreCommandCode1;
            commandBytes[2] = GewaCommunicationConstants.SendSignalPreCommandCode2;
            commandBytes[3] = GewaCommunicationConstants.SendSignalSpacerCommandCode;

            int commandIdx = 4;
            foreach(byte preByte in dataBytes)
            {
                commandBytes[commandIdx] = preByte;
                commandIdx++;
            }

            commandBytes[commandIdx++] = GewaCommunicationConstants.SendSignalSpacerCommandCode;

            // The trailing bytes are always the character codes of '0' and '1' taken from the
            // constant string; they are not computed from the data.
            commandBytes[commandIdx++] = Convert.ToByte(SendSignalCheckSumHexCode[0]);
            commandBytes[commandIdx] = Convert.ToByte(SendSignalCheckSumHexCode[1]);

            return commandBytes;
        }
    }
}
