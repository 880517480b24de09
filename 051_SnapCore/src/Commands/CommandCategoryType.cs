using System;
using Snap.Core.Locale;

namespace Snap.Core.Commands
{
    /// <summary>
    /// The categories the command editor lists commands under. A command may sit in several, so
    /// the values are flags; CommandLibrary reads the name key from each field's attribute.
    /// </summary>
    [Flags]
    public enum CommandCategoryType
    {
        /// <summary>
        /// None has no attribute and so no name key. A command with only None is listed under no
        /// category.
        /// </summary>
        None = 0,
        /// <summary>
        /// One bit per category, so commands combine them. For example Navigation | Speaking is 1 +
        /// 4 = 5.
        /// </summary>
        [CommandCategoryType(nameof(Strings.NavigationCmdCategoryNameKey))]
        Navigation = 1 << 0,
        [CommandCategoryType(nameof(Strings.MessageWindowCmdCategoryNameKey))]
        MessageWindow = 1 << 1,
        [CommandCategoryType(nameof(Strings.SpeakingCmdCategoryNameKey))]
        Speaking = 1 << 2,
        [CommandCategoryType(nameof(Strings.VolumeControlCmdCategoryNameKey))]
        VolumeControl = 1 << 3,
        [CommandCategoryType(nameof(Strings.AccessMethodCategoryCmdNameKey))]
        AccessMethod = 1 << 4,
        [CommandCategoryType(nameof(Strings.DeviceCategoryCmdNameKey))]
        Device = 1 << 5,
        [CommandCategoryType(nameof(Strings.LaunchAppsCmdCategoryNameKey))]
        LaunchApps = 1 << 6,
        [CommandCategoryType(nameof(Strings.MediaCmdCategoryNameKey))]
        Media = 1 << 7,
        [CommandCategoryType(nameof(Strings.EnvironmentalControlCmdCategoryNameKey))]
        EnvironmentalControl = 1 << 8,
        [CommandCategoryType(nameof(Strings.PartnerWindowCategoryCmdNameKey))]
        PartnerWindow = 1 << 9,
        [CommandCategoryType(nameof(Strings.PowerUserCmdCategoryNameKey))]
        PowerUser = 1 << 10,
        [CommandCategoryType(nameof(Strings.AccessItCategoryNameKey))]
        AccessIt = 1 << 11,
        [CommandCategoryType(nameof(Strings.VisualSupportsCmdCategoryNameKey))]
        BehaviorSupports = 1 << 12,
        [CommandCategoryType(nameof(Strings.BoardmakerActivitiesCategoryCmdNameKey))]
        BoardmakerActivities = 1 << 13,
        [CommandCategoryType(nameof(Strings.VocabularyFilterCmdCategoryNameKey))]
        VocabularyPlanner = 1 << 14,
        [CommandCategoryType(nameof(Strings.FavoritesCmdCategoryNameKey))]
        Favorites = 1 << 15,
        /// <summary>
        /// Bit 16 (65536). Values can go up to 1 &lt;&lt; 30 before reaching the sign bit of the
        /// int base.
        /// </summary>
        [CommandCategoryType(nameof(Strings.SearchResultCmdCategoryNameKey))]
        SearchResults = 1 << 16
    }
}
