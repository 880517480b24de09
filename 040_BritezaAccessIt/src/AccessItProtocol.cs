/*
 * Holds the STX, ETX, ESC and ESC2 byte values and a maximum transfer size of 64 for the device
 * protocol.
 */
namespace Briteza.AccessIt
{
    public class AccessItProtocol
    {
        public static byte STX = 0x55;
        public static byte ETX = 0xaa;
        public static byte ESC = 0x99;
        public static byte ESC2 = 0x25;
        public static int MAX_TRANSFER_SIZE = 64;
    }
}
