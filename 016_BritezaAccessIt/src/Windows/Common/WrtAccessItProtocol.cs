using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;

namespace Briteza.AccessIt.Windows.Common
{
    /// <summary>
    /// Byte framing of AccessIt messages over the BLE characteristic. A frame is STX, the escaped
    /// message bytes, then ETX. A message byte equal to STX, ETX or ESC is sent as ESC followed by
    /// the byte XOR ESC2, so 0x55 becomes 0x99 0x70. A decoded message is laid out as
    /// [message id, data length, data bytes].
    /// </summary>
    internal static class WrtAccessItProtocol
    {
        public const int DecodedMsgBufIdx_MsgId = 0;
        public const int DecodedMsgBufIdx_DataLen = 1;
        public const int DecodedMsgBufIdx_Data0 = 2;

        /// <summary>
        /// Frames a message. Returns null when the message is empty or its frame would exceed
        /// MAX_TRANSFER_SIZE bytes.
        /// </summary>
        public static IBuffer Encode(byte[] message)
        {
            if (message == null || message.Length == 0)
            {
                return null;
            }

            var frame = new List<byte>(message.Length + 2) { AccessItProtocol.STX };
            foreach (var b in message)
            {
                if (b == AccessItProtocol.STX || b == AccessItProtocol.ETX || b == AccessItProtocol.ESC)
                {
                    frame.Add(AccessItProtocol.ESC);
                    frame.Add((byte)(b ^ AccessItProtocol.ESC2));
                }
                else
                {
                    frame.Add(b);
                }
            }
            frame.Add(AccessItProtocol.ETX);

            if (frame.Count > AccessItProtocol.MAX_TRANSFER_SIZE)
            {
                return null;
            }

            return frame.ToArray().AsBuffer();
        }

        /// <summary>
        /// Unframes a received frame. Returns null when the frame is not enclosed in STX and ETX,
        /// holds an unescaped marker or a dangling ESC, or when the message is shorter than its
        /// header or its data length says.
        /// </summary>
        public static byte[] Decode(IBuffer data)
        {
            if (data == null)
            {
                return null;
            }

            var frame = data.ToArray();
            if (frame.Length < 2 || frame[0] != AccessItProtocol.STX || frame[frame.Length - 1] != AccessItProtocol.ETX)
            {
                return null;
            }

            var message = new List<byte>(frame.Length - 2);
            for (var i = 1; i < frame.Length - 1; i++)
            {
                var b = frame[i];
                if (b == AccessItProtocol.STX || b == AccessItProtocol.ETX)
                {
                    return null;
                }

                if (b == AccessItProtocol.ESC)
                {
                    if (++i >= frame.Length - 1)
                    {
                        return null;
                    }

                    b = (byte)(frame[i] ^ AccessItProtocol.ESC2);
                }

                message.Add(b);
            }

            if (message.Count < DecodedMsgBufIdx_Data0 || message.Count != DecodedMsgBufIdx_Data0 + message[DecodedMsgBufIdx_DataLen])
            {
                return null;
            }

            return message.ToArray();
        }
    }
}
