/*
 * Defines a command that pastes the system clipboard text into the page set's message window.
 * Execute hands the work to a resolved clipboard handler and does not wait for it. Auto-populate
 * supplies a symbol from the page set by a fixed id and a localized label. The command has no
 * parameters, so copies carry nothing and all instances compare equal.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Lets the user paste the text currently in the system clipboard into the message window.
    /// </summary>
    [Command(
        "PasteClipboardIntoMessageWindowCmdNameKey",
        "PasteClipboardIntoMessageWindowCmdDescKey",
        CommandCategoryType.MessageWindow,
        hidden: false,
        CommandScope.System)]
    public class PasteClipboardIntoMessageWindow : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        /// <summary>
        /// The logger is resolved when the instance is created and is passed to FireAndForget for
        /// the detached paste task.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PasteClipboardIntoMessageWindow>>();
        /// <summary>
        /// A fixed symbol id, shared by all instances, used for the auto-populated image.
        /// </summary>
        private static readonly int SymbolId = 9900;

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode
        {
            get { return true; }
        }

        #region IButtonAutoPopulator

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The image is looked up in the page set by id, so the result depends on that page
            // set's symbols.
            return pageSet.GetImage(0, SymbolId);
        }

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("PasteClipboardIntoMessageWindowCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        #endregion

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is PasteClipboardIntoMessageWindow;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet pageSet)
        {
            // Execute returns as soon as the paste starts. The user's SpeakOnInsertToMessageWindow
            // setting is passed along to decide whether inserted text is spoken.
            CoreIoc.Provider.Resolve<IMessageWindowClipboardHandler>().PasteTextAsync(
                pageSet.MessageWindow,
                pageSet.User.Settings.SpeakOnInsertToMessageWindow).FireAndForget(_logger);
        }
    }
}
