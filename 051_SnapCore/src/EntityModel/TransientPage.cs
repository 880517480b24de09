using Snap.Core.Common;
using System;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// TransientPages are Pages that are created via Snap Learning Center (SLC) and are not in a finalized
    /// state, meaning they cannot be saved/removed
    /// </summary>
    public abstract class TransientPage : Page
    {
        protected TransientPage(IPageSet owningPageSet, PageType pageType) : base(owningPageSet, pageType)
        {
        }

        /// <summary>
        /// Throwing rather than returning false makes any save attempt fail, even for callers that
        /// ignore the bool result.
        /// </summary>
        public override bool Save(bool saveChildren = true)
        {
            // We don't want to save transient pages to make sure the database remains intact.
            throw new InvalidOperationException($"{GetType().Name}s cannot be saved.");
        }

        /// <summary>
        /// Same rule for removal.
        /// </summary>
        public override bool Remove()
        {
            // We don't want to remove transient pages to make sure the database remains intact.
            throw new InvalidOperationException($"{GetType().Name}s cannot be removed.");
        }
    }
}
