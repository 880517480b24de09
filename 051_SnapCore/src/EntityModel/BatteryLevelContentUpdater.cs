/*
 * Shows the device battery charge on managed buttons as an icon, chosen by ten-point band and
 * charge status, and as a label with the percentage or the remaining time. StartUpdating
 * subscribes to the battery provider's change event and records the current status and percentage.
 * OnBatteryStateChanged moves each notification onto the main thread, and an event redraws the
 * buttons only when the percentage has moved by more than one point since the last event redraw or
 * the status has changed. UpdateBatteryLevelButtons always reads the provider's current state, not
 * the event arguments. The provider, resource service and dispatcher are resolved from CoreIoc on
 * first use.
 */
using System;
using Microsoft.Extensions.Logging;
using Briteza.Device.Battery;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    public class BatteryLevelContentUpdater : ButtonContentUpdater, ILocalizable
    {
        /// <summary>
        /// Plays two roles: the percentage change that must be strictly exceeded before an event
        /// redraws the buttons, and the fallback percentage when no battery state is available.
        /// </summary>
        private const float BatteryPctRelevantDifference = 1.0f;

        private readonly ILogger _logger;

        private IBatteryStateProvider _batteryStateProvider;
        private IMainThreadDispatcher _dispatcher;
        private BatteryStatus _previousBatteryStatus;
        /// <summary>
        /// Holds the percentage at the last threshold redraw and is replaced only when the
        /// threshold is crossed, so small steps add up until together they exceed it.
        /// </summary>
        private float _previousPercentage;
        private IResourceService _resourceService;
        private bool _startedUpdating;

        public BatteryLevelContentUpdater(Page ownerPage) : base(ownerPage) => _logger = CoreIoc.Provider.Resolve<ILogger<BatteryLevelContentUpdater>>();

        /// <summary>
        /// Resolved on first access and then cached; ResourceService and Dispatcher below work the
        /// same way.
        /// </summary>
        private IBatteryStateProvider BatteryStateProvider => _batteryStateProvider ?? (_batteryStateProvider = CoreIoc.Provider.Resolve<IBatteryStateProvider>());

        private IResourceService ResourceService => _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>());

        private IMainThreadDispatcher Dispatcher => _dispatcher ?? (_dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>());

        public override bool ActiveInNonUseMode => true;

        public void Localize()
        {
            UpdateBatteryLevelButtons();
        }

        public override void StartUpdating()
        {
            if (!_startedUpdating)
            {
                _startedUpdating = true;

                BatteryStateProvider.BatteryStateChanged += OnBatteryStateChanged;

                // Keeps the earlier status when the provider reports no state, while the
                // percentage falls back to BatteryPctRelevantDifference.
                _previousBatteryStatus = BatteryStateProvider.CurrentState?.Status ?? _previousBatteryStatus;
                _previousPercentage = BatteryStateProvider.CurrentState?.BatteryPercentage ?? BatteryPctRelevantDifference;
            }

            UpdateBatteryLevelButtons();
        }

        /// <summary>
        /// Redraws once more after unsubscribing, so the buttons show the state at the moment
        /// updates stop.
        /// </summary>
        public override void StopUpdating()
        {
            if (_startedUpdating)
            {
                _startedUpdating = false;

                BatteryStateProvider.BatteryStateChanged -= OnBatteryStateChanged;
            }

            UpdateBatteryLevelButtons();
        }

        protected override bool IsManagedButton(Button button) => button.ActiveContentType == ActiveContentType.BatteryLevel;

        private void OnBatteryStateChanged(object sender, IBatteryState args)
        {
            Dispatcher.RequestMainThreadAction(() =>
            {
                // Example: after a redraw at 50, an event at 51 differs by exactly 1, which is not
                // greater than 1, so the buttons redraw only if the status changed. An event at
                // 51.5 redraws them and makes 51.5 the new baseline.
                if (Math.Abs(args.BatteryPercentage - _previousPercentage) > BatteryPctRelevantDifference)
                {
                    _previousPercentage = args.BatteryPercentage;
                    UpdateBatteryLevelButtons();
                }
                else if (_previousBatteryStatus != args.Status) UpdateBatteryLevelButtons();
                // The status is recorded on every event, whether or not the buttons were redrawn.
                _previousBatteryStatus = args.Status;
            });
        }

        private void UpdateBatteryLevelButtons()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0) return;

            if (ContentUpdateCancellationToken.IsCancellationRequested) return;

            var state = BatteryStateProvider?.CurrentState;

            // Without a state the percentage is 1, which puts the icon in the "10" band below.
            var percentage = state?.BatteryPercentage ?? BatteryPctRelevantDifference;

            string chargeColor;
            // Each band includes its upper bound: 35 gives "40", 10 gives "10", and anything above
            // 90 gives "100".
            if (percentage <= 10f)
                chargeColor = "10";
            else if (percentage > 10f && percentage <= 20f)
                chargeColor = "20";
            else if (percentage > 20f && percentage <= 30f)
                chargeColor = "30";
            else if (percentage > 30f && percentage <= 40f)
                chargeColor = "40";
            else if (percentage > 40f && percentage <= 50f)
                chargeColor = "50";
            else if (percentage > 50f && percentage <= 60f)
                chargeColor = "60";
            else if (percentage > 60f && percentage <= 70f)
                chargeColor = "70";
            else if (percentage > 70f && percentage <= 80f)
                chargeColor = "80";
            else if (percentage > 80f && percentage <= 90f)
                chargeColor = "90";
            else
                chargeColor = "100";

            IBritezaImage image;
            // Idle shares the charging icon; any other status, or no state at all, gets
            // battery_no.emf.
            if (state?.Status == BatteryStatus.Idle || state?.Status == BatteryStatus.Charging)
                image = ResourceService.GetImage("battery_" + chargeColor + "_charging.emf");
            else if (state?.Status == BatteryStatus.Discharging)
                image = ResourceService.GetImage("battery_" + chargeColor + ".emf");
            else
                image = ResourceService.GetImage("battery_no.emf");

            var minutesRemaining = state?.BatteryRemainingMinutes;

            // N0 rounds to a whole number in the current culture, so 45.6 shows as "46".
            var chargeText = string.Format("{0:N0}", percentage);

            foreach (var button in ManagedButtons)
            {
                button.CurrentImage = image;
                // For cultures whose two-letter language name is "ar", the percent sign goes
                // before the number.
                var chargeRtlText = (button.LanguageModel.CultureInfo.TwoLetterISOLanguageName == "ar") ? "%" + chargeText : chargeText + "%";
                // Remaining time is shown only while discharging with a known estimate. Charging,
                // idle, or discharging without an estimate show the percentage, and any other
                // status shows the localized not-available text.
                button.CurrentLabel = state?.Status == BatteryStatus.Discharging && minutesRemaining != null ? 
                    GetMinutesRemainingString(minutesRemaining.Value, chargeText, button.LanguageModel.CultureInfo) : 
                    state?.Status == BatteryStatus.Discharging || state?.Status == BatteryStatus.Charging || state?.Status == BatteryStatus.Idle ? 
                    chargeRtlText :
                    Strings.BatteryInfoNotAvailable.Localize(button.LanguageModel.CultureInfo);
            }
        }

        /// <summary>
        /// Under an hour, fills the minute format with the minutes and the charge text. Otherwise
        /// the count is split through a TimeSpan into hours and minutes, so 135 gives 2 and 15.
        /// </summary>
        private string GetMinutesRemainingString(int minutesRemaining, string chargeText, System.Globalization.CultureInfo cultureInfo)
        {
            if (minutesRemaining < 60)
            {
                return string.Format(Strings.BatteryTimeRemainingMinFormat.Localize(cultureInfo), minutesRemaining, chargeText);
            }
            var timeSpan = new TimeSpan(0, minutesRemaining, 0);
            return string.Format(Strings.BatteryTimeRemainingHrMinFormat.Localize(cultureInfo), timeSpan.Hours, timeSpan.Minutes, chargeText);
        }
    }
}
