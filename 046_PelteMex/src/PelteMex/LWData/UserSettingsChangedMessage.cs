using System.Collections.Generic;

namespace PelteMex.LWData
{
  /// <summary>
  /// The settings that changed together, by name, with their new values.
  /// </summary>
  public class UserSettingsChangedMessage
  {
    public UserSettingsChangedMessage(IDictionary<string, string> changes)
    {
      Changes = changes;
    }

    public IDictionary<string, string> Changes { get; }
  }
}
