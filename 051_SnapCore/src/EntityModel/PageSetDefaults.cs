/*
 * Holds three button-search flags for a page set; DeepCopy builds a fresh instance and copies
 * exactly these three flags through CopyMonitor.PerformCopy.
 */
using Newtonsoft.Json;

namespace Snap.Core.EntityModel
{
    public class PageSetDefaults
    {
        public bool ButtonSearchAllowDuplicateMatches { get; set; }

        public bool ButtonSearchShowHiddenPaths { get; set; }

        public bool ButtonSearchPathIsAccessible { get; set; }

        /// <summary>
        /// The page set export calls this so the new set gets its own instance rather than sharing
        /// the source's.
        /// </summary>
        public PageSetDefaults DeepCopy()
        {
            var copy = new PageSetDefaults();

            CopyMonitor.PerformCopy(this, copy, context =>
            {
                // Note that any sync-identifying members, like "Id" and "UniqueId", should explicitly not be copied
                context.Copy(nameof(ButtonSearchAllowDuplicateMatches));
                context.Copy(nameof(ButtonSearchShowHiddenPaths));
                context.Copy(nameof(ButtonSearchPathIsAccessible));
            });

            return copy;
        }
    }
}
