/*
 * Maps the concrete type of the view model that owns a mix-panel voice picker to the picker
 * context it uses: user speaking voice settings, language-specific voices, or access-method
 * feedback. Any other owner, null included, is logged as an error and gives null.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.MixPanel;
using Snap.Core.ViewModels;

namespace Snap.Core.ViewModels.MixPanel;

public static class MixPanelVoicePickerContextResolver
{
    public static MixPanelVoicePickerContext? FromOwner(SnapViewModelBase ownerInstance, ILogger logger)
    {
        switch (ownerInstance)
        {
            case Editor.UserSettings.UserSettingsViewModel:
                return MixPanelVoicePickerContext.UserSpeakingVoiceSettings;
            case Common.LanguageVoiceEditorViewModel:
                return MixPanelVoicePickerContext.LanguageSpecificVoicesSettings;
            case Editor.UserSettings.Access.AccessMethodSettingFeedbackVoiceViewModel:
                return MixPanelVoicePickerContext.AccessMethodFeedback;
            default:
                logger.LogError("Unhandled {OwnerInstanceName} of type {Name}", nameof(ownerInstance), ownerInstance?.GetType().Name);
                return null;
        }
    }
}
