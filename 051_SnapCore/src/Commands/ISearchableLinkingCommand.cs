using System;
using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// A command that links to a page, so search can find the button as a way to that page.
    /// </summary>
    public interface ISearchableLinkingCommand
    {
        Guid GetLinkedPageUniqueId(IPageSet pageSet);
    }
}
