/*
 * Runs the action of the first conditional entry whose expression the page set's message window
 * evaluates as true; entries after the first match are never checked. WillChangeScreen walks the
 * same list in the same order, so it agrees with Execute on which entry wins as long as the
 * message window state does not change between the two calls. The action list is created lazily
 * and replaced whole through its setter, which raises a change notification. DeepCopyParameters
 * and Equals both cover the action list and the command flags.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
namespace Snap.Core.Commands
{
    /// <summary>
    /// The condition naviagtion command.
    /// Switches to one of the supplied page sets based
    /// upon the condition checking of the current input.
    /// </summary>
    [Command(nameof(Strings.ConditionalNavigationCmdNameKey), nameof(Strings.ConditionalNavigationCmdDescKey), CommandCategoryType.PowerUser)]
    public class ConditionalNavigation : CommandHandler<IPageSet>, ICommandFlagsProvider
    {
        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get; } = true;

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get; } = true;

        /// <summary>
        /// Gets or sets the page sets to switch to.
        /// </summary>
        public ObservableCollection<CondtionalAction> ConditionalActions
        {
            get
            {
                // Creates an empty collection on first read, so callers never get null; even after
                // the setter stores null, the next read returns a fresh empty collection. Reading
                // never raises a notification.
                return _conditionalNavigationParams ?? (_conditionalNavigationParams = new ObservableCollection<CondtionalAction>());
            }
            set
            {
                // The check goes through the getter and ObservableCollection's reference equality,
                // so assigning the same instance does nothing, while a different collection with
                // identical entries still replaces it and notifies.
                if (Equals(ConditionalActions, value)) return;
                _conditionalNavigationParams = value;
                OnPropertyChanged(CommandProperties.ConditionalActions);
            }
        }

        private ObservableCollection<CondtionalAction> _conditionalNavigationParams;

        /// <inheritdoc />
        public ButtonCommandFlags CommandFlags
        {
            get => _commandFlags;
            set
            {
                if (_commandFlags == value) return;
                _commandFlags = value;
                OnPropertyChanged(CommandProperties.CommandFlags);
            }
        }

        private ButtonCommandFlags _commandFlags;

        /// <inheritdoc />
        public override bool WillChangeScreen(Button button)
        {
            var pageSet = button.Page.PageSet;

            foreach (var conditional in ConditionalActions)
            {
                // Order decides the result: with entries [A true, B true] only A is used.
                if (pageSet.MessageWindow.EvaluateConditionExpression(conditional.Expression))
                {
                    // A matching entry with no action ends the search with false; later entries
                    // are not tried. If no entry matches, the result is false.
                    return conditional.Action != null;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet pageSet)
        {
            foreach (var conditional in ConditionalActions)
            {
                if (pageSet.MessageWindow.EvaluateConditionExpression(conditional.Expression))
                {
                    // A matching entry with a null action still ends the loop, so nothing runs for
                    // that press.
                    conditional.Action?.Execute(pageSet);
                    return;
                }
            }
        }

        /// <inheritdoc />
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is ConditionalNavigation dst))
            {
                return;
            }

            // Builds new entries and deep-copies each action, so editing the copy's actions leaves
            // this command's actions untouched; the copy is cast back to the page set handler
            // type.
            dst.ConditionalActions = new ObservableCollection<CondtionalAction>(ConditionalActions.Select(p => new CondtionalAction(p.Expression, (CommandHandler<IPageSet>)p.Action?.DeepCopy())));
            dst.CommandFlags = CommandFlags;
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            if (!(other is ConditionalNavigation comp))
            {
                return false;
            }

            // SequenceEqual uses CondtionalAction.Equals on each pair, so count and order both
            // matter: the same entries in a different order are not equal.
            return ConditionalActions.SequenceEqual(comp.ConditionalActions) && CommandFlags == comp.CommandFlags;
        }
    }
}
