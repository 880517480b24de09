/*
 * Serial protocol constants for BritezaMicro chips: the baud rate, the prefix expected in the
 * firmware version reply, the minimum learned signal length, and one-byte command and reply codes
 * stored as ushort.
 */
namespace Briteza.IrAbstractionComponent.Utilities.BritezaMicroIr
{
    internal static class BritezaMicroCommunicationConstants
    {
        public const int BaudRate = 19200;

        public const string GetFirmwareVersionHeader = "BritezaMicro_";

        public const int MinLearnedSignalLength = 14;

        public const ushort SendSignalCommandCode = 0x01;
        public const ushort StartLearnCommandCode = 0x02;
        public const ushort GetFirmwareVersionCommandCode = 0x03;
        public const ushort UpdateFirmwareCommandCode = 0x04;
        public const ushort AttentionTestCommandCode = 0x05;

        /// <summary>
        /// Ack and NoAck are the device's reply codes; the surrounding values are commands sent to
        /// it.
        /// </summary>
        public const ushort AckCode = 0x06;
        public const ushort NoAckCode = 0x07;

        public const ushort ExitOperationCommandCode = 0x09;

        public const ushort ReadyForLearnButtonReleaseCommandCode = 0x0A;
    }
}
