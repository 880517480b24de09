/*
 * Connects message-window copy, cut and paste to the system clipboard, both as public calls and as
 * Ctrl+C, Ctrl+X and Ctrl+V shortcuts. The constructor subscribes to the keyboard service's
 * key-down event and Dispose unsubscribes, so each key press acts on whichever user's page set is
 * current at that moment.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using System;
using System.Threading.Tasks;

namespace Snap.Core.Services.Impl
{
    internal sealed class MessageWindowClipboardHandler : IMessageWindowClipboardHandler, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IKeyboardService _keyboardService;
        private readonly IUserService _userService;

        public MessageWindowClipboardHandler(
            ILogger<MessageWindowClipboardHandler> logger, IKeyboardService keyboardService, IUserService userService)
        {
            _logger = logger;
            _keyboardService = keyboardService;
            keyboardService.KeyDownEvent += OnKeyDown;
            _userService = userService;
        }

        public void Dispose()
        {
            _keyboardService.KeyDownEvent -= OnKeyDown;
        }

        /// <summary>
        /// Puts both the plain text and an HTML rendering of the effective contents on the
        /// clipboard; null or empty text leaves the clipboard untouched.
        /// </summary>
        public void CopyMessageWindowToClipboard(IMessageWindow messageWindow)
        {
            LanguageModel.IAttributedText text = messageWindow.GetEffectiveTextContents();
            if (string.IsNullOrEmpty(text.Text))
            {
                return;
            }

            string html = AttributedTextConverter.ToHtml(text);

            CoreIoc.Provider.Resolve<IClipboard>().CopyText(text.Text, html);
        }

        /// <summary>
        /// Copies first, then removes only the selection if there is one, or else clears the whole
        /// window; the removal runs even when the copy found no text.
        /// </summary>
        public void CutMessageWindowToClipboard(IMessageWindow messageWindow)
        {
            CopyMessageWindowToClipboard(messageWindow);

            if (messageWindow.IsTextSelected)
            {
                messageWindow.DeleteSelection();
                return;
            }

            messageWindow.Clear();
        }

        /// <summary>
        /// Awaits the clipboard read and inserts only non-empty text, passing
        /// speakOnInsertToMessageWindow through to InsertText.
        /// </summary>
        public async Task PasteTextAsync(IMessageWindow messageWindow, bool speakOnInsertToMessageWindow)
        {
            string text = await CoreIoc.Provider.Resolve<IClipboard>().GetTextAsync();

            if (!string.IsNullOrEmpty(text))
            {
                messageWindow.InsertText(text, speakOnInsertToMessageWindow);
            }
        }

        private void OnKeyDown(object sender, IKeyEvent e)
        {
            // Modifiers must equal Control exactly; any other value, including a combination that
            // contains Control, is ignored.
            if (e.Modifiers != KeyModifier.Control)
            {
                // CTRL must be pressed.
                return;
            }

            // A null current user gives a null page set through the null-conditional access.
            Snap.Core.EntityModel.PageSet pageSet = ((IPageSetManagement)_userService.CurrentUser)?.PageSet;

            if (pageSet == null)
            {
                // No page set to work on.
                return;
            }

            switch (e.Key)
            {
                case KeyCode.C:
                    CopyMessageWindowToClipboard(pageSet.MessageWindow);
                    break;

                case KeyCode.V:
                    // Paste is started without awaiting, so the key handler returns at once; the
                    // logger is handed to FireAndForget for a paste that fails.
                    Snap.Core.Utilities.TaskExtensions.FireAndForget(
                        PasteTextAsync(
                            pageSet.MessageWindow,
                            pageSet.User.Settings.SpeakOnInsertToMessageWindow),
                        _logger);
                    break;

                case KeyCode.X:
                    CutMessageWindowToClipboard(pageSet.MessageWindow);
                    break;
            }
        }
    }
}
