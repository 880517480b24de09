using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Editor.Common.Command.AccessIt;
using Snap.Core.Commands.MessageWindow;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    /// <summary>
    /// Factory class than can create command view models for specific commands.
    /// </summary>
    public static class CommandViewModelFactory
    {
        /// <summary>
        /// Create a view model for the specified command.
        /// </summary>
        /// <param name="command">The command to build the view model for.</param>
        /// <param name="editor">The page set editor.</param>
        /// <param name="doClone">Indicates if we should clone the command to determine the view model type from the clone. The command is unchanged if false.</param>
        /// <returns>The created <see cref="CommandViewModel"/> instance.</returns>
        /// <remarks>
        /// This only returns the <see cref="CommandViewModel"/> for view models specific to the type of
        /// command. In all other cases the generic instance is returned.
        /// </remarks>
        public static CommandViewModel CreateViewModel(CommandHandler command, IPageSetEditor editor, bool doClone)
        {
            // With doClone, the view model wraps a deep copy, so its edits do not reach the
            // caller's command. Without it, the caller's command itself is wrapped and edited.
            CommandHandler cmd = doClone ? command.DeepCopy() : command;

            // Cases are tested from top to bottom and the first match wins. A command type derived
            // from another listed type must come before its base, or it gets the base's view
            // model.
            switch (cmd)
            {
                case DoMessage c:
                    return new DoMessageCommandViewModel(c, editor);
                case Link c:
                    return new LinkCommandViewModel(c, editor);
                case SendIrSignal c:
                    return new SendIrSignalCommandViewModel(c, editor);
                case VisualTimer c:
                    return new VisualTimerCommandViewModel(c, editor);
                case SetVolume c:
                    return new SetVolumeCommandViewModel(c, editor);
                case FirstThen c:
                    return new FirstThenCommandViewModel(c, editor);
                case MiniSchedule c:
                    return new MiniScheduleCommandViewModel(c, editor);
                case Script c:
                    return new ScriptCommandViewModel(c, editor);
                case LaunchStudentCenter c:
                    return new LaunchStudentCenterCommandViewModel(c, editor);
                case LaunchApplication c:
                    return new LaunchApplicationCommandViewModel(c, editor);
                case SwitchPageSet c:
                    return new SwitchPageSetCommandViewModel(c, editor);
                case AccessItSendKey c:
                    return new AccessItSendKeyboardKeyCommandViewModel(c, editor);
                case AccessItSendMove c:
                    return new AccessItSendMouseMovementCommandViewModel(c, editor);
                case AccessItSendClick c:
                    return new AccessItSendMouseClicksCommandViewModel(c, editor);
                case AccessItReset c:
                    return new AccessItResetCommandViewModel(c, editor);
                case AccessItSendText c:
                    return new AccessItSendTextCommandViewModel(c, editor);
                case CopyMessageWindowToButton c:
                    return new CopyMessageWindowToButtonCommandViewModel(c, editor);
                case SendGoogleAssistantCommand c:
                    return new SendGoogleAssistantCommandViewModel(c, editor);
                case SetAccessTime c:
                    return new SetAccessTimeCommandViewModel(c, editor);
                case OpenAtlasLibraryItem c:
                    return new OpenAtlasLibraryItemCommandViewModel(c, editor);
                case MoveCursor c:
                    return new MoveCursorCommandViewModel(c, editor);
                case SelectText c:
                    return new SelectTextCommandViewModel(c, editor);
                case OpenDashboard c:
                    return new OpenDashboardCommandViewModel(c, editor);
                case OpenKeyboard c:
                    return new OpenKeyboardCommandViewModel(c, editor);
                case ChangeAccessMethod c:
                    return new ChangeAccessMethodCommandViewModel(c, editor);
                case PlayYouTubeVideo c:
                    return new PlayYouTubeVideoCommandViewModel(c, editor);
                default:
                    // cmd is typed as CommandHandler, so T is inferred as CommandHandler, not as
                    // the runtime type. Every command type not listed above therefore gets a
                    // CommandViewModel<CommandHandler>.
                    return CreateViewModelGeneric(cmd, editor);
            }
        }

        /// <summary>
        /// Create a generically typed command view model for the specified command.
        /// </summary>
        /// <param name="command">The command to build the view model for.</param>
        /// <param name="editor">The page set editor.</param>
        /// <returns>The created <see cref="CommandViewModel{T}"/> instance.</returns>
        private static CommandViewModel<T> CreateViewModelGeneric<T>(T command, IPageSetEditor editor) where T: CommandHandler
        {
            return new CommandViewModel<T>(command, editor);
        }
    }
}
