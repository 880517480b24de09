/*
 * Editor view model for OpenAtlasLibraryItem. It marks editing as needing authentication, edits
 * through a parameter editor given the page set's user, and prefixes the item Name with a
 * localized type label.
 */
using System;
using Snap.Core.Atlas;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class OpenAtlasLibraryItemCommandViewModel : CommandViewModel<OpenAtlasLibraryItem>
    {
        public OpenAtlasLibraryItemCommandViewModel(OpenAtlasLibraryItem openAtlasLibraryItemCommand, IPageSetEditor editor)
            : base(openAtlasLibraryItemCommand, editor)
        {
        }

        public override bool CanEdit => true;

        /// <summary>
        /// Among these view models, only this one turns EditingRequiresAuthentication on.
        /// </summary>
        public override bool EditingRequiresAuthentication => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            return new OpenAtlasLibraryItemParameterEditorViewModel(GetCommandCopy(), _editor.PageSet.User, onDone);
        }

        protected override string GetDescriptionText()
        {
            // ActivitySet and Folder get their own labels; an Activity marked IsUtility also gets
            // a utility suffix.
            switch (Command.LibraryItemType)
            {
                case AtlasLibraryItemType.ActivitySet:
                    return $"{Localizer.Instance.Localize("ActivitySet", Strings.Culture)}: {Command.Name}";
                case AtlasLibraryItemType.Folder:
                    return $"{Localizer.Instance.Localize("Folder", Strings.Culture)}: {Command.Name}";
                case AtlasLibraryItemType.Activity:
                    if (Command.IsUtility)
                    {
                        return $"{Localizer.Instance.Localize("Activity", Strings.Culture)}: {Command.Name} - {Localizer.Instance.Localize("BoardmakerActivityAsUtility", Strings.Culture)}";
                    }
                    // A non-utility Activity breaks out to the default below, as does any other
                    // item type, and both are labeled as an activity.
                    break;
            }

            return $"{Localizer.Instance.Localize("Activity", Strings.Culture)}: {Command.Name}";
        }
    }
}
