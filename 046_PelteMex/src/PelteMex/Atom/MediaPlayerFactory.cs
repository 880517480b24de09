using System;
using PelteMex.AppManager;
using PelteMex.Core;

namespace PelteMex.Atom
{
    /// <summary>
    /// Makes the video players of the player type the host registered (the player registers its
    /// own).
    /// </summary>
    public static class MediaPlayerFactory
    {
        private static Func<IMainWindowHost, Atom, IVideoPlayerCommander> _creator;

        public static void SetCreator(Func<IMainWindowHost, Atom, IVideoPlayerCommander> creator)
        {
            _creator = creator;
        }

        public static IVideoPlayerCommander Create(IMainWindowHost host, Atom atomOwner)
        {
            if (_creator == null)
                throw new InvalidOperationException("No video player type is registered with MediaPlayerFactory.");
            return _creator(host, atomOwner);
        }
    }
}
