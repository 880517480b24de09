/*
 * Sends a button's text to the AccessIt service as keystrokes, without waiting for the result.
 */
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Utilities;

namespace Snap.Core.Commands.AccessIt
{
    [Command("AccessItSendButtonTextCmdName", "AccessItSendButtonTextCmdDesc", CommandCategoryType.AccessIt, hidden: false, CommandScope.Button)]
    public class AccessItSendButtonText : AccessItCommand<AccessItSendButtonText, Button>
    {
        public override void Execute(Button button)
        {
            var text = button?.Message;
            // A blank or whitespace-only message falls back to the current label. A
            // whitespace-only label is still sent, while a null or empty one sends nothing.
            if (string.IsNullOrWhiteSpace(text))
            {
                text = button?.CurrentLabel;
            }
            if (!string.IsNullOrEmpty(text))
            {
                AccessItService.Stroke(text).FireAndForget(Logger);
            }
        }

    }
}
