// Stand-in for the TecSDK eye-tracker client SDK: the settings of one profile.
namespace Tobii.TecSDK.Client
{
    public class UserProfile
    {
        public UserProfile()
        {
            WindowsControlSettings = new WindowsControlSettings();
            InteractionSettings = new InteractionSettings();
            SystemMenuSettings = new SystemMenuSettings();
        }

        /// <summary>
        /// Null when the profile has no Windows control.
        /// </summary>
        public WindowsControlSettings WindowsControlSettings { get; set; }

        public TrackedEye TrackedEye { get; set; }

        public InteractionSettings InteractionSettings { get; set; }

        public SystemMenuSettings SystemMenuSettings { get; set; }
    }
}
