/*
 * Toggles native desktop access through NativeAccessService. A one-second debounce shared by all
 * instances drops repeated presses. The toggle goes ahead only when the current user's access
 * method is GazeSelection and the device reports native access support. Otherwise a notification
 * with the reason is queued and nothing is toggled.
 */
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using System;
using Briteza.Access;
using Snap.Core.Services.Impl;

namespace Snap.Core.Commands
{
    [Command(nameof(Strings.ToggleDesktopAccessCmdNameKey), nameof(Strings.ToggleDesktopAccessCmdDescKey), CommandCategoryType.AccessMethod)]
    public class ToggleDesktopAccess : CommandHandlerGeneric
    {
        /// <summary>
        /// Static, so the debounce window is shared by every instance. It starts at 0.
        /// </summary>
        private static int _lastExecuteTick;

        /// <inheritdoc/>
        public override bool ParticipatesInVisitMode { get { return true; } }

        /// <inheritdoc/>
        public override bool ExtendsVisitMode { get { return false; } }

        public override void Execute()
        {
            var currentTick = Environment.TickCount;
            // The difference is in milliseconds. For example, if the last accepted press was at
            // tick 5000 and this one is at 5600, the difference is 600, which is under 1000, so
            // the press is dropped.
            if ((currentTick - _lastExecuteTick) < 1000)
            {
                return;
            }

            // The tick is recorded before the checks, so a press that is later refused still
            // starts a new one-second window.
            _lastExecuteTick = currentTick;

            string errorMessage = null;
            IUser user = CoreIoc.Provider.Resolve<IUserService>().CurrentUser;
            var nativeAccessService = CoreIoc.Provider.Resolve<NativeAccessService>();

            // A missing user or settings counts as MouseDwell and is refused; only GazeSelection can
            // proceed.
            if ((user?.Settings?.AccessMethodType ?? AccessMethodType.MouseDwell) != AccessMethodType.GazeSelection)
            {
                // The access method is checked first, so a user without gaze selection gets this
                // message even on a device that lacks support.
                errorMessage = Strings.GazeInteractionOperationNotSupportedForAccessMethod;
            }
            else if (!nativeAccessService.IsNativeAccessSupported)
            {
                errorMessage = Strings.OperationNotSupportedOnDevice;
            }

            // Either failure queues a notification and returns before the toggle.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                CoreIoc.Provider.Resolve<IUINotificationPublishingService>().QueueNotification(UINotification.Create(errorMessage));
                return;
            }

            nativeAccessService.ToggleNativeAccess();
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            return other is ToggleDesktopAccess;
        }

        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

    }
}
