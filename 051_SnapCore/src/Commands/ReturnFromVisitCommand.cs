using Snap.Core.EntityModel;

namespace Snap.Core.Commands
{
    /// <summary>
    /// This command returns from visit mode.
    /// It will return from visit mode only if the page that it is being activated on is a visit page.
    /// </summary>
    [Command(
        "ReturnFromVisitCmdNameKey",
        "ReturnFromVisitCmdDescKey",
        CommandCategoryType.Navigation,
        false,
        CommandScope.System)]
    public class ReturnFromVisitCommand : CommandHandler<IPageSet>
    {
        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode
        {
            // The exit from visit mode neither takes part in it nor extends it.
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public override bool WillChangeScreen(Button button)
        {
            // The screen changes only while visit mode is active.
            return button.Page.PageSet.Navigator.InVisitMode;
        }

        /// <inheritdoc />
        public override void Execute(IPageSet pageSet)
        {
            // Execute does not check InVisitMode itself; only WillChangeScreen consults it.
            pageSet.Navigator.ReturnFromVisit();
        }

        /// <inheritdoc />
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc />
        public override bool Equals(CommandHandler other)
        {
            return other is ReturnFromVisitCommand;
        }
    }
}
