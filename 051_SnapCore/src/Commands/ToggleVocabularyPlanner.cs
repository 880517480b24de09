/*
 * Flips the page set's vocabulary planner flag. It does this only when the page set has the
 * planner capability and is in Use mode; otherwise the command does nothing. Equality depends only
 * on type.
 */
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.ToggleVocabularyFilterCmdNameKey), nameof(Strings.ToggleVocabularyFilterCmdDescKey), CommandCategoryType.VocabularyPlanner)]
    public class ToggleVocabularyPlanner : CommandHandler<IPageSet>
    {
        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return true; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return true; } }

        /// <inheritdoc/>
        public override void Execute(IPageSet pageSet)
        {
            // For example, in Edit mode, or on a page set without the capability, the flag stays
            // as it is.
            if (!pageSet.HasVocabPlannerCapability || pageSet.Mode != PageSetMode.Use)
            {
                return;
            }

            pageSet.VocabPlannerEnabled = !pageSet.VocabPlannerEnabled;
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is ToggleVocabularyPlanner;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }
    }
}
