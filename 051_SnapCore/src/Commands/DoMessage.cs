using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
namespace Snap.Core.Commands
{
    /// <summary>
    /// The do message command
    /// </summary>
    [Command(nameof(Strings.DoMessageCmdNameKey), nameof(Strings.DoMessageCmdDescKey), CommandCategoryType.Speaking, false, CommandScope.Button)]
    public class DoMessage : CommandHandler<Button>
    {
        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode => true;

        /// <inheritdoc/>
        public override bool ExtendsVisitMode => false;

        /// <summary>
        /// Gets and sets the speak and/or insert option
        /// </summary>
        public ButtonMessageAction MessageAction
        {
            get => _messageAction;
            set
            {
                if (_messageAction == value) return;
                _messageAction = value;
                OnPropertyChanged(CommandProperties.MessageAction);
            }
        }

        private ButtonMessageAction _messageAction;

        /// <summary>
        /// Executes this command
        /// </summary>
        public override void Execute(Button button)
        {
            Execute(button, MessageAction);
        }

        /// <summary>
        /// Static execute method, exposed primarily for use by ConditionalCommand.
        /// </summary>
        /// <param name="button"></param>
        /// <param name="messageAction"></param>
        public static void Execute(Button button, ButtonMessageAction messageAction)
        {
            // The scope is Button, so the handler receives the button and reaches the page set
            // through it.
            var pageSet = button.Page.PageSet;
            var messageWindowVisible = pageSet.ActiveMessageWindowVisible;
            bool insert = false;
            bool speak = false;

            switch (messageAction)
            {
                // With the window visible, the button is inserted, and it is spoken too only if
                // SpeakOnInsertToMessageWindow is on. With the window hidden, it is spoken only.
                case ButtonMessageAction.Automatic:
                    speak = !messageWindowVisible || pageSet.User.Settings.SpeakOnInsertToMessageWindow;
                    insert = messageWindowVisible;
                    break;
                case ButtonMessageAction.Speak:
                    speak = true;
                    break;
                // Any other action value neither speaks nor inserts.
                default:
                    break;
            }

            if (insert)
            {
                // The speak flag is passed on so the message window handles speech for inserted
                // buttons.
                pageSet.MessageWindow.InsertButton(button, speak, false);
            }
            else if (speak)
            {
                button.Speak();

                // Reset inflection state only when speak only.
                // When button is inserted to message window, the method SpeakMessageBarAsync will handle
                // the state reset.
                pageSet.MessageWindow.ResetInflectionState();
            }
        }

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (!(dstCommandHandler is DoMessage command))
            {
                return;
            }

            command.MessageAction = MessageAction;
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is DoMessage cmd && MessageAction == cmd.MessageAction;
        }

        /// <inheritdoc/>
        public override bool WillProduceSound(Button button)
        {
            // Do message offers a few different modes in its messageAction. This method
            // determines if any sound output is produced given any single one of them
            // based upon the current context.

            // No message specified
            var message = !string.IsNullOrWhiteSpace(button.Message) ? button.Message : (!string.IsNullOrWhiteSpace(button.CurrentLabel) ? button.CurrentLabel : null);
            // The button message falls back to the current label. Whitespace-only text counts as
            // no message.
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }

            // Speak only
            if (MessageAction != ButtonMessageAction.Automatic)
            {
                return true;
            }

            // Configured to speak on message window insert
            if (!button.Page.PageSet.ActiveMessageWindowVisible || button.Page.PageSet.User.Settings.SpeakOnInsertToMessageWindow)
            {
                // This mirrors the speak condition in Execute for Automatic.
                return true;
            }

            // Recorded speech override
            return button.IsMessageRecordingUsable;
        }
    }
}
