/*
 * Puts the page set into copy-to mode so the message window's text can be placed on a button,
 * carrying this command's CopyToActionsOption into that mode. Execute and the share entry point
 * take the same path: ShareMessageWindowSelectedTextAsync does its work synchronously and returns
 * a completed task. It acts only when the message window is visible, the grid is large enough for
 * the message bar and the effective text is not empty; WillChangeScreen tests the same three
 * conditions, so it tells whether Execute will do anything. It also supplies the label and image
 * for auto-populated buttons and for the share destination list.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Services;
using Snap.Core.Utilities;
using System.Globalization;
using System.Threading.Tasks;
using Briteza.LanguageModel.Core;
namespace Snap.Core.Commands
{
    /// <summary>
    /// Copy message window to button command.
    /// </summary>
    [Command(nameof(Strings.CopyMessageWindowToButtonCmdNameKey), nameof(Strings.CopyMessageWindowToButtonCmdDescKey2), CommandCategoryType.MessageWindow)]
    public class CopyMessageWindowToButton : CommandHandler<IPageSet>, IButtonAutoPopulator, IShareMessageWindowAction
    {
        /// <summary>
        /// Identifier handed with the copy image to SymbolLibrary when building the auto-populate
        /// image.
        /// </summary>
        private const int CopySymbolId = 76918;

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            get
            {
                return true;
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

        /// <summary>
        /// Gets and sets the copy to action options.
        /// </summary>
        public CopyToActionsOption CopyToActionsOption
        {
            get => _copyToActionsOption;
            set
            {
                // Raises the notification only on an actual change.
                if (_copyToActionsOption == value) return;
                _copyToActionsOption = value;
                OnPropertyChanged(CommandProperties.CopyToActionsOption);
            }
        }

        private CopyToActionsOption _copyToActionsOption;

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Uses the same string resource as the share destination label; only the source of the
            // culture differs.
            return Localizer.Instance.Localize(nameof(Strings.CopyToButton), languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // The image is fetched once here; the lambda only hands out its Data when the symbol
            // image asks for it.
            var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("copy_mw_to_button_pcs.emf");
            return SymbolLibrary.FactoryLibrarySymbolImage(CopySymbolId, () => { return image.Data; });
        }

        /// <inheritdoc/>
        public IBritezaImage GetShareDestinationImage(IPageSet pageSet)
        {
            return CoreIoc.Provider.Resolve<IResourceService>().GetImage("copy_mw_to_button_dark.emf");
        }

        /// <inheritdoc/>
        public string GetShareDestinationLabel(CultureInfo localizationCulture)
        {
            return Localizer.Instance.Localize(nameof(Strings.CopyToButton), localizationCulture);
        }

        /// <inheritdoc/>
        public Task ShareMessageWindowSelectedTextAsync(IPageSet pageSet)
        {
            // All three must hold; if any fails the mode stays as it was and a completed task is
            // still returned.
            if (pageSet.ActiveMessageWindowVisible && pageSet.SufficientGridSizeToDisplayMessageBar
                && !string.IsNullOrEmpty(pageSet.MessageWindow.GetEffectiveText()))
            {
                // The mode switch comes first, then this command's option is written to the page
                // set's copy-to mode.
                pageSet.Mode = PageSetMode.CopyTo;
                pageSet.CopyToMode.CopyToActionsOption = CopyToActionsOption;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Determines whether or not the command will have visual indication to the user.
        /// </summary>
        public override bool WillChangeScreen(Button button)
        {
            var pageSet = button.Page.PageSet;
            // Same three conditions as ShareMessageWindowSelectedTextAsync, so this prediction
            // matches what Execute does.
            return pageSet.ActiveMessageWindowVisible
                   && pageSet.SufficientGridSizeToDisplayMessageBar
                   && !string.IsNullOrEmpty(pageSet.MessageWindow.GetEffectiveText());
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is CopyMessageWindowToButton command)
            {
                // The option is the only state this command carries, so it is all that needs
                // copying.
                command.CopyToActionsOption = CopyToActionsOption;
            }
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // Equal only to the same command type holding the same option.
            return other is CopyMessageWindowToButton commandOther && commandOther.CopyToActionsOption == CopyToActionsOption;
        }

        /// <summary>
        /// Resolved from the container once per instance, when the instance is constructed.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<CopyMessageWindowToButton>>();

        /// <inheritdoc/>
        public override void Execute(IPageSet currentPageSet)
        {
            // The returned task is not awaited; FireAndForget receives the logger.
            ShareMessageWindowSelectedTextAsync(currentPageSet).FireAndForget(_logger);
        }
    }
}
