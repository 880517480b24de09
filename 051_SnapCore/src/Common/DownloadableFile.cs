/*
 * Immutable pair of a download URL and its checksum, with value equality on both fields.
 */
using System;

namespace Snap.Core.Common
{
    public class DownloadableFile
    {
        public DownloadableFile(Uri url, string checksum)
        {
            Url = url;
            Checksum = checksum;
        }

        public Uri Url { get; }
        public string Checksum { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires an exact type match, so a subclass instance never equals a base
            // DownloadableFile with the same values.
            if (obj.GetType() != GetType())
                return false;
            return Equals((DownloadableFile) obj);
        }

        public override int GetHashCode()
        {
            // Null fields hash as 0. The 397 multiplier spreads the URL hash before it is XORed
            // with the checksum hash.
            return ((Url != null ? Url.GetHashCode() : 0) * 397) ^ (Checksum != null ? Checksum.GetHashCode() : 0);
        }

        protected bool Equals(DownloadableFile other)
        {
            if (other == null)
                return false;
            // Checksum uses ordinal, case-sensitive string equality.
            return Equals(Url, other.Url) && Checksum == other.Checksum;
        }
    }
}
