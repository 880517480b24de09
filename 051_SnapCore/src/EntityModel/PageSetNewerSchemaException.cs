using System;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Exception thrown when attempting to open a page set with newer schema than the SDK currently supports.
    /// </summary>
    public class PageSetNewerSchemaException : Exception
    {
        /// <summary>
        /// {0} is the file's schema version and {1} is the highest version this build supports.
        /// </summary>
        private static readonly string _baseMessage = "Page Set schema version ({0}) is greater than the current version ({1}).";

        public PageSetNewerSchemaException(Version version)
            : base(string.Format(_baseMessage, version, SnapVersions.PageSetSchemaVersion))
        {
            this.Version = version;
        }

        /// <summary>
        /// The message is used as given; Version is still recorded for callers.
        /// </summary>
        public PageSetNewerSchemaException(Version version, string message)
            : base(message)
        {
            this.Version = version;
        }

        public Version Version { get; }
    }
}
