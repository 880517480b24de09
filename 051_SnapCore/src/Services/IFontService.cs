using System.Collections.Generic;

namespace Snap.Core.Services
{
    /// <summary>
    /// The fonts available for button and message text: those shipped with the program and the
    /// system's.
    /// </summary>
    public interface IFontService
    {
        IEnumerable<string> AppFontFamilies { get; }

        IEnumerable<string> SystemFontFamilies { get; }

        IEnumerable<string> DistinctSystemFontFamilies { get; }

        string GetBestMatchingFontId(string familyName, bool bold);

        string GetAppFamilyFontPath(string familyName);
    }
}
