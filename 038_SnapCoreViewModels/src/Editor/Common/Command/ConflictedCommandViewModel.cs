/*
 * Read-only placeholder view model for a conflicted command: it wraps a fresh
 * ConflictedCommandStub, cannot be edited or moved, and shows the stub's DescriptionKey localized
 * with Strings.Culture.
 */
using Snap.Core.DataModel;
using static Snap.Core.EntityModel.ConflictedCommandSequence;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class ConflictedCommandViewModel : CommandViewModel<ConflictedCommandStub>
    {
        /// <summary>
        /// The command is always a new stub, so this constructor takes no command argument.
        /// </summary>
        public ConflictedCommandViewModel(IPageSetEditor editor)
            : base(new ConflictedCommandStub(), editor)
        {
        }

        public override bool CanEdit => false;
         
        public override bool CanMove => false;

        protected override string GetDescriptionText()
        {
            return Localizer.Instance.Localize(Command.DescriptionKey, Strings.Culture);
        }
    }
}
