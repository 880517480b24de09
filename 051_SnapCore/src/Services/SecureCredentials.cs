/*
 * Holds two byte arrays as settable properties, with no other logic.
 */
namespace Snap.Core.Services
{
    internal sealed class SecureCredentials
    {
        public byte[] Part1 { get; set; }

        public byte[] Part2 { get; set; }
    }
}
