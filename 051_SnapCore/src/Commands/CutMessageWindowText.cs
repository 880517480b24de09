/*
 * Cuts the message window's text to the clipboard through IMessageWindowClipboardHandler, resolved
 * from the container on each run. It has no parameters, so any two instances are equal and deep
 * copy does nothing.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;
namespace Snap.Core.Commands
{
    /// <summary>
    /// Cut Text from Message Window to clipboard.
    /// </summary>
    [Command(nameof(Strings.CutMessageWindowTextCmdNameKey), nameof(Strings.CutMessageWindowTextCmdDescKey), CommandCategoryType.MessageWindow)]
    public class CutMessageWindowText : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        private static readonly int SymbolId = 3116;

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode
        {
            get
            {
                return true;
            }
        }

        /// <inheritdoc/>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Image is looked up through the page set by symbol identifier.
            return pageSet.GetImage(0, SymbolId);
        }

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Label reuses the command's name key.
            return Localizer.Instance.Localize(nameof(Strings.CutMessageWindowTextCmdNameKey), languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // Without parameters, a type match is enough for equality.
            return other is CutMessageWindowText;
        }

        /// <inheritdoc/>
        public override void Execute(IPageSet pageSet)
        {
            // Runs synchronously, with no task and no logger, unlike the copy commands.
            CoreIoc.Provider.Resolve<IMessageWindowClipboardHandler>().CutMessageWindowToClipboard(pageSet.MessageWindow);
        }
    }
}
