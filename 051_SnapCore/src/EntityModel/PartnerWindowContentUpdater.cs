/*
 * Drives the partner-window brightness and power buttons from three properties of the secondary
 * display controller: HasSecondaryDisplay, Enabled and Brightness. StartUpdating opens one weak
 * subscription per property, all routed to a single handler that calls UpdateActiveButtons.
 * Localize, StartUpdating and StopUpdating also call that method. UpdateActiveButtons reads the
 * three values once, then gives each button an image key and a label by its content type and
 * commands. Brightness buttons map the clamped level to one of three numbered image bins through
 * BrightnessBinFromLevel. Every managed button is disabled whenever no secondary display is
 * present.
 */
using System;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using Snap.Core.Commands;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.WeakSubscription;

namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Updates buttons that control the operation of a partner display.
    /// </summary>
    public class PartnerWindowContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        /// Each handle is null until StartUpdating subscribes and again after StopUpdating disposes
        /// it.
        /// </summary>
        [CanBeNull] private IDisposable _partnerWindowAvailableSubscription;
        [CanBeNull] private IDisposable _partnerWindowBrightnessSubscription;
        [CanBeNull] private IDisposable _partnerWindowModeSubscription;
        [CanBeNull] private IResourceService _resourceService;
        [CanBeNull] private ISecondaryDisplayController _secondaryDisplayController;

        /// <summary>
        /// Creates a new updater for buttons on <paramref name="ownerPage" />.
        /// </summary>
        public PartnerWindowContentUpdater(Page ownerPage) : base(ownerPage)
        {
        }

        [NotNull]
        private ISecondaryDisplayController SecondaryDisplayController
        {
            // Resolved from the container on first use and cached on this instance, so all
            // subscriptions and reads target the same controller.
            get { return _secondaryDisplayController ?? (_secondaryDisplayController = CoreIoc.Provider.Resolve<ISecondaryDisplayController>()); }
        }

        [NotNull]
        private IResourceService ResourceService
        {
            // Resolved on first use and cached on this instance.
            get { return _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>()); }
        }

        /// <inheritdoc />
        public override bool ActiveInNonUseMode => true;

        /// <inheritdoc />
        public void Localize()
        {
            UpdateActiveButtons();
        }

        /// <inheritdoc />
        public override void StartUpdating()
        {
            if (_partnerWindowAvailableSubscription == null)
            {
                // All three subscriptions share one handler, so a change to any one property
                // triggers a full refresh of every managed button.
                _partnerWindowAvailableSubscription = SecondaryDisplayController.SafeWeakSubscribe<bool>
                (
                    nameof(ISecondaryDisplayController.HasSecondaryDisplay),
                    OnSecondaryDisplayPropertyChanged
                );
            }
            if (_partnerWindowModeSubscription == null)
            {
                _partnerWindowModeSubscription = SecondaryDisplayController.SafeWeakSubscribe<bool>
                (
                    nameof(ISecondaryDisplayController.Enabled),
                    OnSecondaryDisplayPropertyChanged
                );
            }
            if (_partnerWindowBrightnessSubscription == null)
            {
                // Brightness is subscribed as a float, unlike the two boolean properties above.
                _partnerWindowBrightnessSubscription = SecondaryDisplayController.SafeWeakSubscribe<float>
                (
                    nameof(ISecondaryDisplayController.Brightness),
                    OnSecondaryDisplayPropertyChanged
                );
            }
            // Refresh right away so buttons match the controller before the first notification.
            UpdateActiveButtons();
        }

        /// <inheritdoc />
        public override void StopUpdating()
        {
            // Each handle is disposed and cleared on its own, so stopping works even if only some
            // subscriptions exist.
            if (_partnerWindowAvailableSubscription != null)
            {
                _partnerWindowAvailableSubscription.Dispose();
                _partnerWindowAvailableSubscription = null;
            }
            if (_partnerWindowModeSubscription != null)
            {
                _partnerWindowModeSubscription.Dispose();
                _partnerWindowModeSubscription = null;
            }
            if (_partnerWindowBrightnessSubscription != null)
            {
                _partnerWindowBrightnessSubscription.Dispose();
                _partnerWindowBrightnessSubscription = null;
            }
            // After unsubscribing, one final refresh records the controller state at the moment
            // updating stops.
            UpdateActiveButtons();
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        protected override bool IsManagedButton(Button button) => button.ActiveContentType == Common.ActiveContentType.PartnerWindowBrightness ||
                                                                  button.ActiveContentType == Common.ActiveContentType.PartnerWindowPowerState;

        private void OnSecondaryDisplayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateActiveButtons();
        }

        private void UpdateActiveButtons()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0)
            {
                return;
            }

            if (ContentUpdateCancellationToken.IsCancellationRequested)
            {
                return;
            }

            // The three values are read once per refresh and used for every button in the loop.
            var hasPartnerWindow = SecondaryDisplayController.HasSecondaryDisplay;
            var isPartnerWindowOn = SecondaryDisplayController.Enabled;
            var currentBrightness = SecondaryDisplayController.Brightness;

            foreach (var button in ManagedButtons)
            {
                // Each branch below assigns imgKey, since the power branch covers every
                // combination of the two booleans.
                string imgKey = null;
                if (button.ActiveContentType == Common.ActiveContentType.PartnerWindowBrightness)
                {
                    // The clamp is stored back into currentBrightness, so later buttons in the
                    // loop see the clamped value; clamping again changes nothing. For example,
                    // with the display on, 1.4 becomes 1; with it off, 0.8 becomes 0.
                    currentBrightness = (!isPartnerWindowOn || currentBrightness < 0) ? 0 : currentBrightness > 1 ? 1 : currentBrightness;
                    var brightnessBin = BrightnessBinFromLevel(currentBrightness);

                    // The first up or down command on the button picks the image family; a button
                    // with neither gets the plain brightness image.
                    var brightnessCommand = button.CommandSequence.Commands.FirstOrDefault
                    (
                        (c => c is PartnerWindowBrightnessUp || c is PartnerWindowBrightnessDown)
                    );

                    switch (brightnessCommand)
                    {
                        case PartnerWindowBrightnessUp _:
                            // For example, a level of 0.5 falls in bin "2", so an up button gets
                            // partner_window_brightness_up_2.emf.
                            imgKey = $"partner_window_brightness_up_{brightnessBin}.emf";
                            break;
                        case PartnerWindowBrightnessDown _:
                            imgKey = $"partner_window_brightness_down_{brightnessBin}.emf";
                            break;
                        default:
                            imgKey = $"partner_window_brightness_{brightnessBin}.emf";
                            break;
                    }

                    // The label shows the level as a whole percentage, so 0.5 reads as the
                    // localized partner-window label followed by ": 50%".
                    button.CurrentLabel = !hasPartnerWindow
                        ? "PartnerWindowUnavailable".Localize(button.LanguageModel.CultureInfo)
                        : $"{"PartnerWindowLabel".Localize(button.LanguageModel.CultureInfo)}: {currentBrightness * 100:F0}%";
                }
                else
                {
                    // Buttons with a PartnerWindowTogglePower command show the action they would
                    // perform; buttons without it show the current power state.
                    var isTogglePartnerWindowPowerButton = button.CommandSequence.Commands.Any((c => c is PartnerWindowTogglePower));

                    string labelKey = null;
                    // Without a display the off image is used, whatever the commands. When the
                    // display is on, a toggle button offers TurnOffPartnerWindow with the off
                    // image, and a state button reads PartnerWindowOn with the on image. When it
                    // is off, both pairings are reversed.
                    if (!hasPartnerWindow)
                    {
                        labelKey = "PartnerWindowUnavailable";
                        imgKey = "partner_window_off.emf";
                    }
                    else if (hasPartnerWindow && isPartnerWindowOn)
                    {
                        labelKey = isTogglePartnerWindowPowerButton ? "TurnOffPartnerWindow" : "PartnerWindowOn";
                        imgKey = isTogglePartnerWindowPowerButton ? "partner_window_off.emf" : "partner_window_on.emf";
                    }
                    else if (hasPartnerWindow && !isPartnerWindowOn)
                    {
                        labelKey = isTogglePartnerWindowPowerButton ? "TurnOnPartnerWindow" : "PartnerWindowOff";
                        imgKey = isTogglePartnerWindowPowerButton ? "partner_window_on.emf" : "partner_window_off.emf";
                    }

                    // The null-conditional passes null through as the label if no branch set a
                    // key.
                    button.CurrentLabel = labelKey?.Localize(button.LanguageModel.CultureInfo);
                }
                button.CurrentImage = ResourceService.GetImage(imgKey);
                // Brightness and power buttons alike are disabled whenever no secondary display is
                // present.
                button.Disabled = !hasPartnerWindow;
            }
        }

        /// <summary>
        /// Converts from screen brightness level to a named brightness bin (for use in constructing image filenames).
        /// </summary>
        [NotNull]
        private static string BrightnessBinFromLevel(float brightness)
        {
            // negative values, like -1, are stand-ins for "not yet determined".
            var brightnessClamp = brightness < 0 ? 0 : brightness > 1 ? 1 : brightness;
            // Bins split the clamped range into thirds: 0.2 gives "1", 0.5 gives "2", 0.7 gives
            // "3", and 0.33 exactly still gives "1".
            if (brightnessClamp <= 0.33)
            {
                // one brightness bin
                return "1";
            }
            if ((brightnessClamp > 0.33) && (brightnessClamp <= 0.66))
            {
                // two brightness bins
                return "2";
            }
            // three brightness bins
            return "3";
        }
    }
}
