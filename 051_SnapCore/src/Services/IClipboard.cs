using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// The system clipboard.
    /// </summary>
    public interface IClipboard
    {
        /// <summary>
        /// Puts the text on the clipboard, as plain text and/or HTML.
        /// </summary>
        void CopyText(string plainText = null, string htmlText = null);

        Task<string> GetTextAsync();
    }
}
