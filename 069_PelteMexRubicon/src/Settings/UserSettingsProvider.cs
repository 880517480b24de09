/*
 * Thin wrapper over an ISettingsService: TryGetSetting and SetSetting pass straight through to it.
 * It also exposes a SettingChanged message source, created once per provider. SetSetting only
 * writes to the service; this class itself publishes nothing on SettingChanged.
 */
using PelteMex.LWData;

namespace PelteMex.Rubicon.Settings
{
    public class UserSettingsProvider : IUserSettingsProvider
    {
        private readonly ISettingsService _settingsService;

        public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; } = new WeakMessageSource<UserSettingsChangedMessage>();

        public UserSettingsProvider(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        public bool TryGetSetting(string name, out string value)
        {
            return _settingsService.TryGetSetting(name, out value);
        }

        public void SetSetting(string name, string value)
        {
            _settingsService.SetSetting(name, value);
        }
    }
}
