using Snap.Core.DataModel.Impl;
using System.Threading.Tasks;

namespace Snap.Core.Services
{
    /// <summary>
    /// Copy and cut complete synchronously. Only paste returns a Task and only paste can speak, so
    /// callers should await it before reading the window's text or assuming speech has started.
    /// </summary>
    public interface IMessageWindowClipboardHandler
    {
        /// <summary>
        /// Copies the text contained in the specified <see cref="IMessageWindow"/> to the clipboard.
        /// </summary>
        /// <param name="messageWindow">The <see cref="IMessageWindow"/> whose text should be copied to the clipboard.</param>
        void CopyMessageWindowToClipboard(IMessageWindow messageWindow);

        /// <summary>
        /// Cuts the text contained in the specified <see cref="IMessageWindow"/> to the clipboard.
        /// </summary>
        /// <param name="messageWindow">The <see cref="IMessageWindow"/> whose text should be cut to the clipboard.</param>
        void CutMessageWindowToClipboard(IMessageWindow messageWindow);

        /// <summary>
        /// Pastes the text contained in the clipboard in the specified <see cref="IMessageWindow"/>.
        /// </summary>
        /// <param name="messageWindow">The <see cref="IMessageWindow"/> that should receive the text from the clipboard.</param>
        /// <param name="speakOnInsertToMessageWindow">Indicates whether the text should be spoken upon being inserted into the specified <see cref="IMessageWindow"/>.</param>
        Task PasteTextAsync(IMessageWindow messageWindow, bool speakOnInsertToMessageWindow);
    }
}
