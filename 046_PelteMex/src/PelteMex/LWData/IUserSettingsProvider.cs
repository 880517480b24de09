namespace PelteMex.LWData
{
  /// <summary>
  /// Reads and writes the user's settings by name and announces changes to them.
  /// </summary>
  public interface IUserSettingsProvider
  {
    WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; }
    bool TryGetSetting(string name, out string value);
    void SetSetting(string name, string value);
  }
}
