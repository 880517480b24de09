// Replacement of MvvmCross written for this build from the program's calls.
using System.Drawing;

namespace MvvmCross.UI
{
    /// <summary>
    /// Turns a colour into the platform's own colour object; the platform registers it in the
    /// container.
    /// </summary>
    public interface IMvxNativeColor
    {
        object ToNative(Color color);
    }
}
