/*
 * Versions a synced item as UTC ticks paired with a random 64-bit hash, so two values stamped at
 * the same instant still differ. ToString and TryParse round-trip a value as 32 hex digits,
 * timestamp first.
 */
using System;
using System.Security.Cryptography;

namespace Snap.Core.Sync
{
    public struct SyncValue
    {
        /// <summary>
        /// TryParse returns this value whenever parsing fails.
        /// </summary>
        public static SyncValue Invalid = new SyncValue(-1, -1);

        public long Timestamp { get; }

        public long SyncHash { get; }

        public SyncValue(DateTime dateTime)
        {
            // Local and unspecified times are converted to UTC, so ticks compare across time
            // zones.
            Timestamp = dateTime.ToUniversalTime().Ticks;
            SyncHash = NewSyncHash();
        }

        public SyncValue(DateTime timestamp, long syncHash)
        {
            Timestamp = timestamp.ToUniversalTime().Ticks;
            SyncHash = syncHash;
        }

        /// <summary>
        /// Ticks are stored as given with no UTC conversion; TryParse uses this overload.
        /// </summary>
        public SyncValue(long timestamp, long syncHash)
        {
            Timestamp = timestamp;
            SyncHash = syncHash;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SyncValue))
                return false;

            var otherSyncValue = (SyncValue)obj;

            return otherSyncValue.SyncHash == SyncHash && otherSyncValue.Timestamp.Equals(Timestamp); 
        }

        public override int GetHashCode()
        {
            return SyncHash.GetHashCode() ^ Timestamp.GetHashCode();
        }

        public override string ToString()
        {
            // X16 prints a long's two's-complement bits as 16 digits, so widths stay fixed even
            // for negatives: Invalid gives FFFFFFFFFFFFFFFF twice.
            return Timestamp.ToString("X16") + SyncHash.ToString("X16");
        }

        public static bool TryParse(string stringRepresentation, out SyncValue syncValue)
        {
            // Any length other than 32 fails at once; a bad hex digit throws inside the try and
            // also fails.
            if (stringRepresentation.Length == 32)
            {
                try
                {
                    // A 16-digit hex value with its top bit set parses back as negative, so
                    // FFFFFFFFFFFFFFFF returns -1.
                    var timestamp = Convert.ToInt64(stringRepresentation.Substring(0, 16), 16);
                    var syncHash = Convert.ToInt64(stringRepresentation.Substring(16, 16), 16);
                    syncValue = new SyncValue(timestamp, syncHash);
                    return true;
                }
                catch (Exception) {}
            }
            syncValue = SyncValue.Invalid;
            return false;
        }

        private static long NewSyncHash()
        {
            using (var csp = new RNGCryptoServiceProvider())
            {
                // Eight random bytes are read in machine byte order as one long, so the hash may
                // be negative.
                var randomBytes = new byte[sizeof(long)];
                csp.GetBytes(randomBytes);

                return BitConverter.ToInt64(randomBytes, 0);
            }
        }
    }
}
