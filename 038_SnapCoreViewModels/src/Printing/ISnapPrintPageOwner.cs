using System;

namespace Snap.Core.ViewModels.Printing
{
    /// <summary>
    /// Holds the platform view that renders a <see cref="SnapPrintPageViewModel"/> for printing.
    /// Disposing it removes that view.
    /// </summary>
    public interface ISnapPrintPageOwner : IDisposable
    {
    }
}
