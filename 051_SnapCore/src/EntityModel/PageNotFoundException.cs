using System;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Thrown when a page that is referred to is not in the page set.
    /// </summary>
    public class PageNotFoundException : Exception
    {
        public PageNotFoundException(string message)
            : base(message)
        {
        }
    }
}
