using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.LanguageModel.Impl;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;
namespace Snap.Core.Commands
{
    /// <summary>
    /// Delete the MessageWindow or Send.
    /// If text selected, then the selected text will be deleted.
    /// If text cursor is within a word, then the entire word to the left of the text cursor is removed.
    /// If text cursor is not within a word (surrounded by spaces) or at the very end of the message, then the next preceding word is deleted.
    /// </summary>
    [Command(nameof(Strings.DeleteTextCmdNameKey), nameof(Strings.DeleteTextCmdDescKey), CommandCategoryType.MessageWindow)]
    public class DeleteText : CommandHandler<IPageSet>, IButtonAutoPopulator
    {
        /// <summary>
        /// These ids are paired with the left-to-right library symbol and the right-to-left bundled
        /// image.
        /// </summary>
        private const int DeleteSymbolId = 43606;
        private const int DeleteRightSymbolId = 190003;

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode => false;

        /// <inheritdoc/>
        public override bool ExtendsVisitMode => false;

        /// <inheritdoc/>
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize(nameof(Strings.DeleteTextCmdNameKey), languageModel.CultureInfo);
        }

        /// <inheritdoc/>
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            // Left-to-right cultures use the page set's symbol. Right-to-left cultures use a
            // bundled image under its own id.
            if (!languageModel.CultureInfo.TextInfo.IsRightToLeft)
            {
                return pageSet.GetImage(0, DeleteSymbolId);
            }

            var image = CoreIoc.Provider.Resolve<IResourceService>().GetImage("delete_rtl_190003.emf");
            return SymbolLibrary.FactoryLibrarySymbolImage(DeleteRightSymbolId, () => { return image.Data; });
        }

        /// <inheritdoc/>
        public override void Execute(IPageSet pageSet)
        {
            // A selection takes priority; a word is deleted only when nothing is selected, never
            // both.
            if (pageSet.MessageWindow.IsTextSelected)
            {
                pageSet.MessageWindow.DeleteSelection();
            }
            else
            {
                pageSet.MessageWindow.DeleteWord();
            }
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is DeleteText;
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
