/*
 * Keeps date, time, weekday and year buttons current by redrawing them from the system clock in
 * each button's culture. StartUpdating creates one UITimer on the main-thread dispatcher, and the
 * timer's callback redraws every managed button. StopUpdating stops and disposes the timer, then
 * redraws once more. Time and year images come from the page set's GetImage with fixed ids, and
 * the date and weekday images come from the resource service.
 */
using System;
using System.Globalization;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.EntityModel
{
    public class DateTimeContentUpdater : ButtonContentUpdater, ILocalizable
    {
        private const int ClockSymbolId = 2296;
        private const int YearSymbolId = 56852;

        private IResourceService _resourceService;
        /// <summary>
        /// Non-null while updating; StartUpdating creates it only when it is absent, so repeated
        /// starts keep a single timer.
        /// </summary>
        private UITimer _timer;

        public DateTimeContentUpdater(Page ownerPage) : base(ownerPage) { }

        private IResourceService ResourceService => _resourceService ?? (_resourceService = CoreIoc.Provider.Resolve<IResourceService>());

        public override bool ActiveInNonUseMode => true;

        public void Localize()
        {
            UpdateActiveButtons();
        }

        public override void StartUpdating()
        {
            if (_timer == null)
            {
                var dispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();

                _timer = new UITimer(dispatcher);
                // Started with 1000 and a callback that redraws all managed buttons, so the labels
                // follow the clock with no outside trigger.
                _timer.Start(1000, () => { UpdateActiveButtons(); });
            }

            UpdateActiveButtons();
        }

        public override void StopUpdating()
        {
            _timer?.Stop();
            _timer?.Dispose();
            _timer = null;

            UpdateActiveButtons();
        }

        protected override bool IsManagedButton(Button button) => button.ActiveContentType == ActiveContentType.Time ||
                                                                  button.ActiveContentType == ActiveContentType.Date ||
                                                                  button.ActiveContentType == ActiveContentType.DayOfTheWeek ||
                                                                  button.ActiveContentType == ActiveContentType.Year;

        private void UpdateActiveButtons()
        {
            if (ManagedButtons == null || ManagedButtons.Count == 0) return;

            if (ContentUpdateCancellationToken.IsCancellationRequested) return;

            // Clears the cached time zone data, so DateTime.Now reflects a change to the system
            // time zone made while the app runs.
            TimeZoneInfo.ClearCachedData();

            foreach (var button in ManagedButtons)
            {
                switch (button.ActiveContentType)
                {
                    case ActiveContentType.Date:
                        button.CurrentImage = ResourceService.GetImage("date.emf");
                        // Uses the short date pattern of the button's culture; Time below uses the
                        // short time pattern.
                        button.CurrentLabel = DateTime.Today.ToString("d", button.LanguageModel.CultureInfo);
                        break;
                    case ActiveContentType.Time:
                        button.CurrentImage = button.Page?.PageSet?.GetImage(0, ClockSymbolId);
                        button.CurrentLabel = DateTime.Now.ToString("t", button.LanguageModel.CultureInfo);
                        break;
                    case ActiveContentType.DayOfTheWeek:
                        // get the day of week relative to the calendar's first day of week
                        var firstDayOfWeekInt = (int)button.LanguageModel.CultureInfo.DateTimeFormat.FirstDayOfWeek;
                        var dayOfWeekInt = (int)DateTime.Now.DayOfWeek;
                        // DayOfWeek counts Sunday as 0, and adding 7 keeps the offset
                        // non-negative. Example: with Monday (1) as the first day and today Sunday
                        // (0), the value becomes 7, so (7 - 1) % 7 + 1 = 7 and the image is
                        // day_of_week_7.emf. On a Monday the image is day_of_week_1.emf.
                        if (dayOfWeekInt - firstDayOfWeekInt < 0) dayOfWeekInt += 7;
                        button.CurrentImage = ResourceService.GetImage($"day_of_week_{(((dayOfWeekInt - firstDayOfWeekInt) % 7) + 1)}.emf");
                        button.CurrentLabel = DateTime.Now.ToString("dddd", button.LanguageModel.CultureInfo);

                        // If the culture gives an empty weekday name and its name contains "ar",
                        // the weekday name is taken from the ar-AE culture instead.
                        if (string.IsNullOrEmpty(button.CurrentLabel) && button.LanguageModel.CultureInfo.ToString().Contains("ar"))
                        {
                            button.CurrentLabel = DateTime.Now.ToString("dddd", new CultureInfo("ar-AE"));
                        }

                        break;
                    case ActiveContentType.Year:
                        button.CurrentImage = button.Page?.PageSet?.GetImage(0, YearSymbolId);
                        // Uses the four-digit year in the button's culture.
                        button.CurrentLabel = DateTime.Now.ToString("yyyy", button.LanguageModel.CultureInfo);
                        break;
                }
            }
        }
    }
}
