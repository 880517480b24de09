/*
 * Holds a named eye-tracking profile; instances come only from Factory because the constructor is
 * private and Name has a private setter.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Input
{
    [RubiconObjectProxyable]
    public class EyeTrackingProfile
    {
        public static EyeTrackingProfile Factory(string profileName)
        {
            return new EyeTrackingProfile {Name = profileName};
        }

        private EyeTrackingProfile() {}

        public string Name { get; private set; }
    }
}
