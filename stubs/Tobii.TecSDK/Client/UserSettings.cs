// Stand-in for the TecSDK eye-tracker client SDK: one user's profile kept in memory.
using System;

namespace Tobii.TecSDK.Client
{
    /// <summary>
    /// A user and the profile currently in use.
    /// </summary>
    public class UserSettings
    {
        private UserProfile _profile;

        public UserSettings()
        {
            Name = Environment.UserName;
            _profile = new UserProfile();
        }

        /// <summary>
        /// Raised after UpdateProfile stored a profile.
        /// </summary>
        public event EventHandler<UserProfileChangedEventArgs> UserProfileChanged;

        /// <summary>
        /// Raised when another profile becomes current; one stored profile never switches.
        /// </summary>
        public event EventHandler<UserProfileSwitchedEventArgs> UserProfileSwitched
        {
            add { }
            remove { }
        }

        public string Name { get; }

        public UserProfile GetProfile()
        {
            return _profile;
        }

        public void UpdateProfile(UserProfile profile)
        {
            _profile = profile;
            UserProfileChanged?.Invoke(this, new UserProfileChangedEventArgs());
        }
    }
}
