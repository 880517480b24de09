using System.Collections.ObjectModel;
using Briteza.DataStructures;
using Briteza.Shared;

namespace Snap.Core.Common;

public interface IWritableColorPalette
{
    /// <summary>
    /// Callers can observe this list but change it only through AddOrMoveToFront and RemoveColor.
    /// </summary>
    ReadOnlyObservableCollection<BritezaColor> Colors { get; }

    /// <summary>
    /// Adds or moves the provided color to the front of the color queue
    /// </summary>
    /// <param name="color"></param>
    void AddOrMoveToFront(BritezaColor color);
    void RemoveColor(BritezaColor color);
}
