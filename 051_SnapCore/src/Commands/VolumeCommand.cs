/*
 * Base class for volume commands. Execute resolves an IVolumeService on first use, caches it, and
 * passes it to the subclass's Execute overload. Equality is decided by the type argument T, so
 * instances of the same subclass compare equal. SafeChangeVolume applies a change either directly
 * or after a confirmation dialog, depending on a validator. The work runs as a task that is not
 * awaited and is handed the logger through FireAndForget.
 */
using Microsoft.Extensions.Logging;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using System;
using System.Threading.Tasks;
using Briteza.LanguageModel.Core;

namespace Snap.Core.Commands
{
    public abstract class VolumeCommand<T> : CommandHandlerGeneric
    {
        /// <summary>
        /// Resolved when each instance is constructed, so the container must be ready before any
        /// volume command is created.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILoggerFactory>().CreateLogger("VolumeCommand");
        /// <summary>
        /// The step size on the 0-to-1 volume scale that the subclasses clamp to.
        /// </summary>
        protected const float VolumeDelta = 0.1f;

        private IVolumeService _volumeService;
        /// <summary>
        /// Resolved on first access and cached for the life of the instance.
        /// </summary>
        private IVolumeService VolumeService => _volumeService ?? (_volumeService = CoreIoc.Provider.Resolve<IVolumeService>());
        protected abstract void Execute(IVolumeService volumeService);

        /// <inheritdoc/>
        public override void DeepCopyParameters(CommandHandler dstCommandHandler)
        {
        }

        /// <inheritdoc/>
        public override bool Equals(CommandHandler other)
        {
            // Each subclass passes itself as T, so any two VolumeUp instances are equal, while a
            // VolumeUp and a VolumeDown are not.
            return other is T;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            Execute(VolumeService);
        }

        protected static bool IsVolumeCrossingAlertThreshold(float oldVolume, float newVolume)
        {
            // True only when the change crosses the threshold. For example, 0.3 to 0.2 prompts,
            // but 0.2 to 0.1 does not, because old is not above 0.2. The 0.21 bound lets a result
            // such as 0.3f - 0.1f count even if float arithmetic leaves it just above 0.2.
            return oldVolume > 0.2f &&
                   newVolume <= 0.21f;
        }

        protected void SafeChangeVolume(Func<bool> showAlertValidatorFunc, Action performChangeAction)
        {
            // Returns without waiting for the dialog, so when confirmation is needed the change
            // happens after Execute has returned.
            this.SafeChangeVolumeAsync(showAlertValidatorFunc, performChangeAction).FireAndForget(_logger);
        }

        private async Task SafeChangeVolumeAsync(Func<bool> showAlertValidatorFunc, Action performChangeAction)
        {
            // When no alert is needed, the change runs before the first await, so it completes
            // before SafeChangeVolume returns.
            var willShowAlert = showAlertValidatorFunc();
            if (!willShowAlert)
            {
                performChangeAction();
                return;
            }

            var snapMessageAlert = CoreIoc.Provider.Resolve<ISnapMessageAlert>();
            var shouldProceed = await snapMessageAlert
                .ShowMessageDialog
                .WithCancelButtonTextKey(nameof(Strings.GenericCancel))
                .WithAcceptButtonTextKey(nameof(Strings.AlertMaxVolumeThresholdContinueButtonText))
                .WithMessageTextKey(nameof(Strings.AlertMaxVolumeThresholdMessageText))
                .WithTitleKey(nameof(Strings.AlertMaxVolumeThresholdTitle))
                .ShowAsync();

            // Cancelling the dialog leaves the volume or mute state unchanged.
            if (!shouldProceed)
            {
                return;
            }

            performChangeAction();
        }
    }
}
