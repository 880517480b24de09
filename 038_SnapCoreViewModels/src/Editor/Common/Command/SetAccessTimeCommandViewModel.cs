/*
 * Editor view model for SetAccessTime that reads the user's settings to name the access time in
 * both its editor and its summary. Both the name key and the presets come from static
 * SetAccessTime helpers given those settings.
 */
using System;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class SetAccessTimeCommandViewModel : CommandViewModel<SetAccessTime>
    {
        public SetAccessTimeCommandViewModel(SetAccessTime setAccessTimeCommand, IPageSetEditor editor)
            : base(setAccessTimeCommand, editor)
        {
        }

        public override bool CanEdit => true;

        public override bool AutoPushToParameterViewModel => true;

        public override ICommandParametersEditorViewModel CreateParameterViewModel(string parentTitleKey, ILanguageModel languageModel, Action onDone)
        {
            var userSettings = _editor?.PageSet?.User?.Settings;
            // Without an editor, page set, user or settings there is nothing to name the time by,
            // so no parameter editor is created and null is returned.
            if (userSettings == null)
            {
                return null;
            }

            var accessTimeNameKey = SetAccessTime.GetAccessMethodTimeNameKey(userSettings);
            return new SetAccessTimeParametersViewModel(GetCommandCopy(), _editor, accessTimeNameKey, parentTitleKey, SetAccessTime.GetAccessMethodTimePresets(userSettings));
        }

        protected override string GetDescriptionText()
        {
            // "AccessTime" is the fallback name key when settings are unavailable.
            var accessTimeNameKey = "AccessTime";
            var userSettings = _editor?.PageSet?.User?.Settings;
            if (userSettings != null)
            {
                accessTimeNameKey = SetAccessTime.GetAccessMethodTimeNameKey(userSettings);
            }

            // Milliseconds become seconds with one decimal in the current culture: 2500 ms gives
            // "2.5s" and 1000 ms gives "1.0s".
            return string.Format(Localizer.Instance.Localize("SetAccessTimeDescriptionFormat", Strings.Culture), 
                Localizer.Instance.Localize(accessTimeNameKey, Strings.Culture), 
                string.Format("{0:F1}s", (Command.AccessTimeMs / 1000f)));
        }
    }
}
