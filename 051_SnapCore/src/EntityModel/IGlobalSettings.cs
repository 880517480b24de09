/*
 * Defines app-wide settings that are saved and removed through IPersistable and are disposable:
 * the current user, passcode switches for each area, display and editor options, and custom colors
 * held as strings.
 */
using System;
using Snap.Core.DataModel;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    public interface IGlobalSettings :
        IPersistable,
        IDisposable
    {
        Guid CurrentUserId { get; set; }

        bool PasscodeEnabled { get; set; }

        int Passcode { get; set; }

        bool PasscodeForEditing { get; set; }

        bool PasscodeForSync { get; set; }

        bool PasscodeForSearch { get; set; }

        bool PasscodeForDataTracking { get; set; }

        bool PasscodeForLightbulb { get; set; }

        bool PasscodeForTopBarNavigation { get; set; }

        bool AudioCueEditorCollapsed { get; set; }

        bool GlobalVisbilityChangeEnabled { get; set; }

        bool WindowsFullScreenModeEnabled { get; set; }

        string EditorLanguage { get; set; }

        bool UseSecondaryDisplay { get; set; }

        SecondaryDisplayMode SecondaryDisplayMode { get; set; }

        SecondaryDisplayIndicatorStyle SecondaryDisplayIndicatorStyle { get; set; }

        bool AdaptiveVolumeButtonsEnabled { get; set; }
        string SerializedCustomColors { get; set; }

        string SerializedCustomSkinColors { get; set; }

        string SerializedCustomHairColors { get; set; }

        string SerializedSymbolReplacementColors { get; set; }

        /// <summary>
        /// Breadcrumbs and PowerUser are get-only, so changes go through their own members.
        /// </summary>
        Breadcrumbs Breadcrumbs { get; }

        PowerUserSettings PowerUser { get; }

        /// <summary>
        /// Takes a whole IUser, while CurrentUserId can be set from a Guid alone.
        /// </summary>
        void PersistCurrentUser(IUser user);
    }
}
