/*
 * Serial protocol constants for HBG chips: the baud rate, the signal length limits, the frame
 * start and end bytes, and command and reply codes.
 */
namespace Briteza.IrAbstractionComponent.Utilities.HbgIr
{
    internal static class HbgCommunicationConstants
    {
        public const int BaudRate = 19200;

        public const int MaxSignalLength = 208;

        public const int MinSignalLength = 7;

        public const int MinLearnedSignalLength = 12;

        public const byte StartCode = 0x16;
        public const byte EndCode = 0x08;

        /// <summary>
        /// In these values a success reply is the command plus 0x80 and a failure reply is the
        /// command plus 0xC0. For example, 0x08 gives 0x88 and 0xC8, and 0x07 gives 0x87 and 0xC7.
        /// </summary>
        public const byte GetFirmwareVersionCommandCode = 0x08;
        public const byte GetVersionSuccess = 0x88;
        public const byte GetVersionFailed = 0xC8;

        public const byte SendSignalCommandCode = 0x07;
        public const byte SendSignalSuccess = 0x87;
        public const byte SendSignalFailed = 0xC7;

        public const byte StartLearnCommandCode = 0x06;
    }
}
