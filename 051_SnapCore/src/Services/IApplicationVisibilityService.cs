using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// Tells whether the program's window can be seen, and when that changes.
    /// </summary>
    public interface IApplicationVisibilityService
    {
        bool Visible { get; }

        event EventHandler ApplicationDidBecomeVisible;

        event EventHandler ApplicationNoLongerVisible;
    }
}
