/*
 * Adds a bitmask test to byte that is true when any bit of flag is set in value.
 */
namespace Briteza.AccessIt
{
    public static class ByteExtensions
    {
        public static bool HasFlag(this byte value, byte flag)
        {
            return (value & flag) != 0;
        }

    }



}
