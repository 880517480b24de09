/*
 * Builds the delay-time editor as a GenericAccessTimeViewModel bound to the named time property of
 * propertyObject, passing fixed preset and limit numbers, three preset label keys, and the
 * caller's callback to run when a preset is selected.
 */
using System;
using Snap.Core.DataModel;
using Snap.Core.ViewModels.Editor.UserSettings.Access;

namespace Snap.Core.ViewModels.Editor.Common.Command.AccessIt
{
    public static class AccessItDelayTimeViewModel
    {
        public static GenericAccessTimeViewModel Factory(IPageSetEditor editor, object propertyObject, string timeProperty, string titleKey, string parentTitleKey, Action onPresetSelected) =>
            new (editor, propertyObject, timeProperty, titleKey, parentTitleKey,
                0, 2000, 4000, 0, 10000,
                "AccessItEventDelayNone", "AccessItEventDelayShort", "AccessItEventDelayLong")
            {
                PresetSelectedAction = onPresetSelected
            };
    }
}
