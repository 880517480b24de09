/*
 * A sequence of string tokens that also reports whether it is empty.
 */
using System.Collections.Generic;

namespace Snap.Core.Services
{
    public interface ISecondaryDisplayTokenSequence : IEnumerable<string>
    {
        bool IsEmpty { get; }
    }
}
