/*
 * Base class for applets run through the eye-control wrapper. Launching, the install check and the
 * platform check all pass the applet's Uri to the wrapper. Every such applet is gaze-enabled and
 * has no icon.
 */
using System;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Services;

namespace Snap.Core.Common
{
    public abstract class EyeControlApplet : LaunchableApplet
    {
        /// <summary>
        /// Resolved from the IoC container on first use and then cached for this applet.
        /// </summary>
        private IEyeControlWrapper _eyeControlWrapper;
        protected IEyeControlWrapper EyeControlWrapper =>
            _eyeControlWrapper ?? (_eyeControlWrapper = CoreIoc.Provider.Resolve<IEyeControlWrapper>());

        public override bool IsGazeEnabled => true;

        public override Func<Task<bool>> LaunchDelegate => () => EyeControlWrapper.LaunchApplet(Uri);
        public override IBritezaImage GetIcon() => null;
        public override Task<bool> IsInstalled() => EyeControlWrapper.IsAppletInstalled(Uri);
        public override Task<bool> IsAvailableForPlatform() => EyeControlWrapper.IsAppletAvailableForPlatform(Uri);
    }
}
