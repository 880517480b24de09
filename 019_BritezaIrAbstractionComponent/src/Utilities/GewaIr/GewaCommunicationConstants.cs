/*
 * Protocol constants for the Gewa chip: serial speed, the command bytes used by
 * GewaCommandFrameCreator, and the text markers that GewaLearnedSignalValidator searches for in
 * decoded learning replies.
 */
namespace Briteza.IrAbstractionComponent.Utilities.GewaIr
{
    internal static class GewaCommunicationConstants
    {
        public const int BaudRate = 9600;
        public const int SignalLength = 202;
        /// <summary>
        /// Prefixed to every frame that GewaCommandFrameCreator builds.
        /// </summary>
        public const byte StartCode = 0x21;
        public const byte GetFirmwareVersionCommandCode = 0x56;
        public const byte SendSignalPreCommandCode1 = 0x53;
        public const byte SendSignalPreCommandCode2 = 0x52;
        public const byte SendSignalSpacerCommandCode = 0x20;
        public const byte SendSignalContinuouslyCommandCode = 0xFF;
        public const int SendSignalContinuouslyCommandInt = -1;
        /// <summary>
        /// Compared with the first two response bytes, read as a big-endian 16-bit value by
        /// GewaCommandResponseValidator.
        /// </summary>
        public const ushort SendSignalSuccessCode = 0xD0A;
        public static readonly byte[] StartLearnCommandCode = new byte[] { 0x52, 0x20, 0x31, 0x43 };
        public static readonly byte[] GetLearnedDataCommandCode = new byte[] { 0x44, 0x20, 0x30, 0x62, 0x38, 0x36, 0x20, 0x30, 0x30, 0x36, 0x35, 0x20, 0x30, 0x30, 0x20, 0x30, 0x30 };

        /// <summary>
        /// The markers below are matched as substrings anywhere in the decoded text.
        /// </summary>
        public const string ReadyForPressString = "P";
        public const string ReadyForReleaseString = "R";
        public const string ReadyForRetrievalString = "\r\n";
        public const string ErrorString = "?";

        public const string SuccessString = ":00000001FF";
    }
}
