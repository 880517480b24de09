/*
 * Defines a parameterless command that switches the page set into whiteboard editing. For
 * auto-populated buttons it offers a localized label and a symbol taken from the page set by a
 * fixed id. It stays out of visit mode and always reports the navigate icon. Because it has no
 * parameters, any instance equals any other and copying has nothing to transfer.
 */
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.DataModel.SearchEngine.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using System;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Navigate to the whiteboard.
    /// </summary>
    [Command(
        "OpenWhiteboardCmdNameKey", 
        "OpenWhiteboardCmdDescKey",
        CommandCategoryType.Navigation,
        false,
        CommandScope.System)]
    public class OpenWhiteboard : CommandHandler<IPageSet>, IButtonAutoPopulator, ICommandFlagsProvider
    {
        private const int WhiteboardSymbolId = 9533;

        /// <inheritdoc />
        public override bool ParticipatesInVisitMode
        {
            get { return false; }
        }

        /// <inheritdoc />
        public override bool ExtendsVisitMode
        {
            get { return false; }
        }

        #region IButtonAutoPopulator

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            return Localizer.Instance.Localize("OpenWhiteboardCmdNameKey", languageModel.CultureInfo);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return pageSet.GetImage(0, WhiteboardSymbolId);
        }

        #endregion

        #region Command Flags

        /// <inheritdoc />
        [JsonIgnore]
        public ButtonCommandFlags CommandFlags
        {
            get
            {
                return ButtonCommandFlags.NavigateIcon;
            }
        }

        #endregion

        /// <inheritdoc />
        public override bool WillChangeScreen(Button button)
        {
            // Once the page set is already in whiteboard editing, a press is reported as no screen
            // change, which matches Execute only ever setting the flag.
            return !button.Page.PageSet.WhiteboardEditing;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet pageSet)
        {
            // This only turns editing on; nothing in this command turns it off.
            pageSet.WhiteboardEditing = true;
        }

        /// <inheritdoc />
        public override bool Equals(CommandHandler other)
        {
            // With no parameters to compare, any OpenWhiteboard instance equals any other.
            return other is OpenWhiteboard;
        }

        /// <inheritdoc />
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
