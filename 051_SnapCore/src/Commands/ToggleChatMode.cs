/*
 * Toggles chat mode on the page set's message window. The command has no parameters, so equality
 * depends only on type and DeepCopyParameters copies nothing.
 */
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.Commands
{
    /// <summary>
    /// Command for switching the active chat mode.
    /// </summary>
    [Command(nameof(Strings.ToggleChatModeCmdNameKey), nameof(Strings.ToggleChatModeCmdDescKey), CommandCategoryType.MessageWindow)]
    public class ToggleChatMode : CommandHandler<IPageSet>
    {
        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return true; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return true; } }

        /// <inheritdoc/>
        public override void Execute(IPageSet pageSet)
        {
            // When the page set has no message window, the call is skipped and the command does
            // nothing.
            pageSet.MessageWindow?.ToggleChatMode();
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is ToggleChatMode;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

    }
}
