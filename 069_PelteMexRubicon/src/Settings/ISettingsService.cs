namespace PelteMex.Rubicon.Settings
{
    /// <summary>
    /// The platform's store of settings by name.
    /// </summary>
    public interface ISettingsService
    {
        bool TryGetSetting(string name, out string value);
        void SetSetting(string name, string value);
    }
}
