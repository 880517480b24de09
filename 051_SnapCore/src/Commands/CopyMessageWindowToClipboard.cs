/*
 * Copies the message window's content to the clipboard through IMessageWindowClipboardHandler,
 * resolved from the container on each use, both as a button command and as a share destination.
 * The command has no parameters, so deep copy does nothing and any two instances are equal. It
 * takes part in visit mode but does not extend it.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using System.Globalization;
using System.Threading.Tasks;
using Briteza.LanguageModel.Core;
namespace Snap.Core.Commands
{
    /// <summary>
    /// Copy message window to clipboard command.
    /// </summary>
    [Command(nameof(Strings.CopyMessageWindowToClipboardCmdNameKey2), nameof(Strings.CopyMessageWindowToClipboardCmdDescKey2), CommandCategoryType.MessageWindow)]
    public class CopyMessageWindowToClipboard : CommandHandler<IPageSet>, IButtonAutoPopulator, IShareMessageWindowAction
    {
        private static readonly int SymbolId = 9846;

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
            // The auto-populate image comes from the page set's symbol lookup, while the share
            // destination image is loaded from a resource file.
            return pageSet.GetImage(0, SymbolId);
        }

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The label uses the description key rather than the name key.
            return Localizer.Instance.Localize(nameof(Strings.CopyMessageWindowToClipboardCmdDescKey2), languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public IBritezaImage GetShareDestinationImage(IPageSet pageSet)
        {
            return CoreIoc.Provider.Resolve<IResourceService>().GetImage("copy.emf");
        }

        /// <inheritdoc/>
        public string GetShareDestinationLabel(CultureInfo localizationCulture)
        {
            return Localizer.Instance.Localize(nameof(Strings.CopyTitle), localizationCulture);
        }

        /// <inheritdoc/>
        public Task ShareMessageWindowSelectedTextAsync(IPageSet pageSet)
        {
            // Passes the whole message window with no check for visibility or text; what happens
            // with an empty window depends on the handler.
            CoreIoc.Provider.Resolve<IMessageWindowClipboardHandler>().CopyMessageWindowToClipboard(pageSet.MessageWindow);

            // The work above is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // Without parameters, a type match is enough for equality.
            return other is CopyMessageWindowToClipboard;
        }

        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<CopyMessageWindowToClipboard>>();

        /// <inheritdoc/>
        public override void Execute(IPageSet pageSet)
        {
            // The returned task is not awaited; FireAndForget receives the logger.
            ShareMessageWindowSelectedTextAsync(pageSet).FireAndForget(_logger);
        }
    }
}
