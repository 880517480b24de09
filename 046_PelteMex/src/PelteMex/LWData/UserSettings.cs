using System;

namespace PelteMex.LWData
{
  /// <summary>
  /// Typed access to the user's settings, read and written by name through the settings
  /// provider. A setting the provider does not have, or whose text does not parse as the asked
  /// type, gives the default the caller passes.
  /// </summary>
  public class UserSettings
  {
    private readonly IUserSettingsProvider _provider;

    public UserSettings(IUserSettingsProvider provider)
    {
      _provider = provider;
    }

    public string GetString(string name)
    {
      return GetString(name, null);
    }

    public string GetString(string name, string defaultValue)
    {
      return TryGet(name, out var value) ? value : defaultValue;
    }

    public int GetInteger(string name, int defaultValue)
    {
      return TryGet(name, out var value) && int.TryParse(value, out var result) ? result : defaultValue;
    }

    public bool GetBoolean(string name, bool defaultValue)
    {
      return TryGet(name, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;
    }

    /// <summary>
    /// The setting holds the name of the enum value.
    /// </summary>
    public T GetEnum<T>(string name, T defaultValue) where T : struct, Enum
    {
      return TryGet(name, out var value) && Enum.TryParse(value, out T result) ? result : defaultValue;
    }

    public void SetString(string name, string value)
    {
      _provider?.SetSetting(name, value);
    }

    /// <summary>
    /// Each value is handed to the provider when it is set, so nothing is left to write.
    /// </summary>
    public void Flush()
    {
    }

    private bool TryGet(string name, out string value)
    {
      value = null;
      return _provider != null && _provider.TryGetSetting(name, out value);
    }
  }
}
