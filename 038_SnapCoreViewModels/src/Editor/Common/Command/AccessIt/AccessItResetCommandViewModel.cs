/*
 * Editor view model for the AccessItReset command: it edits the command through
 * ResetAccessItParametersViewModel and builds a one-line summary from the command's Flags bit
 * mask. Each set bit among ReleaseKeys, ReleaseClicks, StopMoves and StopText adds its localized
 * label, in that fixed order, separated by commas.
 */
using System;
using Snap.Core.Commands.AccessIt;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    public class AccessItResetCommandViewModel : CommandViewModel<AccessItReset>
    {
        public AccessItResetCommandViewModel(AccessItReset accessItCommand, IPageSetEditor editor)
            : base(accessItCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override bool AutoPushToParameterViewModel => false;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            // onDone is not passed on here; the parameter view model gets the command from
            // GetCommandCopy, the editor and the parent title key.
            return new ResetAccessItParametersViewModel(GetCommandCopy(), _editor, parentTitleKey);
        }

        protected override string GetDescriptionText()
        {
            // Joins labels with ", " and never adds a leading separator: an empty input yields
            // just toAppend.
            string AppendDesc(string input, string toAppend)
            {
                if (string.IsNullOrEmpty(input))
                {
                    return toAppend;
                }

                return input + ", " + toAppend;
            }

            // A command that is invalid for the current page set yields an empty description; with
            // no editor, IsValid receives a null page set.
            if (!Command.IsValid(_editor?.PageSet))
            {
                return string.Empty;
            }
          
            var desc = "";
            
            // Example: with ReleaseKeys and StopText set, the result is the keys label, then ", ",
            // then the stop-text label; with no bits set the result stays an empty string.
            if ((Command.Flags & AccessItReset.ReleaseKeys) != 0)
            {
                desc = AppendDesc(desc, Strings.AccessItResetKeys);
            }
            if ((Command.Flags & AccessItReset.ReleaseClicks) != 0)
            {
                desc = AppendDesc(desc, Strings.AccessItResetClicks);
            }
            if ((Command.Flags & AccessItReset.StopMoves) != 0)
            {
                desc = AppendDesc(desc, Strings.AccessItResetMoves);
            }
            if ((Command.Flags & AccessItReset.StopText) != 0)
            {
                desc = AppendDesc(desc, Strings.AccessItResetStopText);
            }

            return desc;
        }
    }
}
