/*
 * Defines a system-scope command that holds a fixed Text and sends it to the AccessIt service as
 * keystrokes. The command is valid only when the base checks pass and Text is non-empty. Equality
 * and deep copy both take Text into account, so a copied command compares equal to its source.
 */
using Snap.Core.Commands;
using Snap.Core.Commands.AccessIt;
using System.Globalization;
using Briteza.LanguageModel.Core;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Utilities;

namespace Snap.Core.Commands.AccessIt
{
    [Command("AccessItSendTextCmdName", "AccessItSendTextCmdDesc", CommandCategoryType.AccessIt, hidden: false, CommandScope.System)]
    public class AccessItSendText : AccessItCommand<AccessItSendText, ILanguageModel>
    {
        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                // Raises a change notification only when the value really differs, using an
                // ordinal string comparison.
                if (!string.Equals(_text, value))
                {
                    _text = value;
                    OnPropertyChanged(nameof(Text));
                }
            }
        }
        public override bool IsValid(IPageSet pageSet)
        {
            if (!base.IsValid(pageSet))
            {
                return false;
            }
            if (string.IsNullOrEmpty(Text))
            {
                return false;
            }
            return true;
        }

        public override bool Equals(CommandHandler other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            var cot = (AccessItSendText)other;

            if (!SnapUtils.SafeEqualityCheck(Text, cot.Text, (l, r) => l.Equals(r)))
            {
                return false;
            }

            return true;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            if (dstCommandHandler is AccessItSendText dstCastedCommandHandler)
            {
                // Only Text is copied, and only when the target is also an AccessItSendText. Other
                // targets are left untouched.
                dstCastedCommandHandler.Text = Text;
            }
        }

        public override string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            var culture = languageModel?.CultureInfo;
            // With Text "hello", the label is the localized command name followed by ": hello". A
            // null language model passes a null culture to Localize.
            return $"{"AccessItSendTextCmdName".Localize(culture)}: {Text}";
        }

        public override void Execute(ILanguageModel languageModel)
        {
            // Nothing is sent for a null or empty Text. The stroke is started without waiting.
            if (!string.IsNullOrEmpty(Text))
            {
                AccessItService.Stroke(Text).FireAndForget(Logger);
            }
        }
    }
}
