/*
 * Switches the current user to another page set, chosen by PageSetId and looked up by UniqueId in
 * the user's page sets, which are reached through a cast of the user to IPageSetManagement. The
 * new page set opens in Edit mode when the current one is in Edit mode, and in Use mode otherwise.
 * Changing PageSetId raises both a PageSetId and a CommandFlags change, because the navigate-icon
 * flag is derived from that id. The auto-populate label names the target page set when it can be
 * found.
 */
using Snap.Core.Common;
using System;
using System.Linq;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.SwitchPageSetCmdNameKey), nameof(Strings.SwitchPageSetCmdDescKey), CommandCategoryType.Navigation)]
    public class SwitchPageSet : CommandHandler<IPageSet>, IButtonAutoPopulator, ICommandFlagsProvider
    {
        public override bool ExtendsVisitMode { get { return false; } }
        public override bool ParticipatesInVisitMode { get { return false; } }

        /// <inheritdoc />
        public string GetAutoPopulateLabel(IPageSet pageSet, ILanguageModel languageModel)
        {
            // When no page set matches, the label falls back to the generic command name;
            // otherwise the target's friendly name is put into a localized format. A null language
            // model passes a null culture here.
            var ps = ((IPageSetManagement)pageSet.User).PageSets.FirstOrDefault(x => x.UniqueId == PageSetId);
            return ps == null 
                ? Strings.SwitchPageSetCmdNameKey.Localize(languageModel?.CultureInfo) 
                : string.Format(Strings.SwitchPageSetFormat.Localize(languageModel?.CultureInfo), ps.FriendlyName);
        }

        /// <inheritdoc />
        public IBritezaImage GetAutoPopulateImage(IPageSet pageSet, ILanguageModel languageModel)
        {
            return null;
        }

        private Guid _pageSetId;

        /// <summary>
        /// Equal values return early, so no events fire. CommandFlags is raised as well because its
        /// value is derived from this id.
        /// </summary>
        public Guid PageSetId { get { return _pageSetId; } set { if (_pageSetId == value) { return; } _pageSetId = value; OnPropertyChanged(BehaviorSupportChangeEvent.CommandFlags); OnPropertyChanged(BehaviorSupportChangeEvent.PageSetId); } }

        /// <inheritdoc />
        public ButtonCommandFlags CommandFlags
        {
            // With no target set, the flags are None. Any other id shows the navigate icon, even
            // when no page set has that id.
            get { return PageSetId.Equals(Guid.Empty) ? ButtonCommandFlags.None : ButtonCommandFlags.NavigateIcon; }
        }

        public override bool WillChangeScreen(Button button)
        {
            // This is true only when the id matches an existing page set, which is the same case
            // in which Execute actually switches.
            return ((IPageSetManagement)button.Page.PageSet.User).PageSets.Any(ps => ps.UniqueId == PageSetId);
        }


        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
            // A destination of any other type is left unchanged. Assigning through the setter
            // raises the change events on the copy.
            var switchPageSet = dstCommandHandler as SwitchPageSet;
            if (switchPageSet != null)
            {
                switchPageSet.PageSetId = PageSetId;
            }
        }

        public override bool IsValid(IPageSet pageSet)
        {
            // Only checks that an id is set; it does not check that a page set with that id still
            // exists.
            return PageSetId != Guid.Empty;
        }

        public override bool Equals(CommandHandler other)
        {
            // Two instances are equal only when they target the same page set id.
            return other is SwitchPageSet pageSet && pageSet.PageSetId == PageSetId;
        }

        public override void Execute(IPageSet currentPageSet)
        {
            var user = currentPageSet.User;
            var pageSet = ((IPageSetManagement)user).PageSets.FirstOrDefault(ps => ps.UniqueId == PageSetId);
            if (pageSet != null)
            {
                // Every mode other than Edit maps to Use, so the switch keeps Edit mode and
                // otherwise opens the page set for use.
                var isEditMode = currentPageSet.Mode == PageSetMode.Edit;
                ((IPageSetManagement)user).SetCurrentPageSet(pageSet, isEditMode ? PageSetMode.Edit : PageSetMode.Use);
            }
        }
    }
}
