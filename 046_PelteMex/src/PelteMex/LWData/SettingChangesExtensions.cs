using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.LWData
{
  /// <summary>
  /// Reads the changed settings of a UserSettingsChangedMessage by name. Each TryGet is true when
  /// the setting is among the changes; its value is then the text parsed as UserSettings parses
  /// it, or the default passed when the text does not parse. A setting that did not change gives
  /// false and leaves the value at the default.
  /// </summary>
  public static class SettingChangesExtensions
  {
    public static bool ContainsAnyKey(this IDictionary<string, string> changes, params string[] keys)
    {
      return keys.Any(changes.ContainsKey);
    }

    public static bool TryGetString(this IDictionary<string, string> changes, string name, string defaultValue, out string value)
    {
      if (changes.TryGetValue(name, out value))
        return true;

      value = defaultValue;
      return false;
    }

    public static bool TryGetInteger(this IDictionary<string, string> changes, string name, int defaultValue, out int value)
    {
      value = defaultValue;
      if (!changes.TryGetValue(name, out var text))
        return false;

      if (int.TryParse(text, out var result))
        value = result;
      return true;
    }

    public static bool TryGetBoolean(this IDictionary<string, string> changes, string name, bool defaultValue, out bool value)
    {
      value = defaultValue;
      if (!changes.TryGetValue(name, out var text))
        return false;

      if (bool.TryParse(text, out var result))
        value = result;
      return true;
    }

    /// <summary>
    /// The setting holds the name of the enum value. A setting that did not change leaves value
    /// as it was.
    /// </summary>
    public static bool TryGetEnum<T>(this IDictionary<string, string> changes, string name, T defaultValue, ref T value) where T : struct, Enum
    {
      if (!changes.TryGetValue(name, out var text))
        return false;

      value = Enum.TryParse(text, out T result) ? result : defaultValue;
      return true;
    }
  }
}
