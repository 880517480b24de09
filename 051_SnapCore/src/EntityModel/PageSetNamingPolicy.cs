using Snap.Core.Services.Impl;
using Snap.Core.Utilities;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Names the files page sets are stored in.
    /// </summary>
    public static class PageSetNamingPolicy
    {
        /// <summary>
        /// The friendly name, followed by the suffix when one is given, made a valid file name and
        /// given the page set extension: "Core First" gives "Core First.sps".
        /// </summary>
        public static string GeneratePageSetFileName(string friendlyName, string suffix)
        {
            return (friendlyName + suffix).MakeValidFileName() + LocalUserService.PageSetFileExtension;
        }
    }
}
