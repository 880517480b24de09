// Stand-in for the TecSDK eye-tracker client SDK: the settings of the signed-in user only.
namespace Tobii.TecSDK.Client
{
    /// <summary>
    /// Entry point to the tracker's user settings.
    /// </summary>
    public class TecSettings
    {
        public TecSettings()
        {
            CurrentUser = new UserSettings();
        }

        public UserSettings CurrentUser { get; }
    }
}
